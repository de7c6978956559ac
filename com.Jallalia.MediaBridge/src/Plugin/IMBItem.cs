namespace com.Jallalia.MediaBridge.Plugin
{
    public enum MBItemType
    {
        File,
        VIDEO
    }

    public enum ImageSize
    {
        LARGE,
        Everything
    }

    /// <summary>
    /// One entry a plug-in lists: a file, or a folder whose fields come from the files it holds.
    /// </summary>
    public interface IMBItem
    {
        MBItemType Type { get; }
        bool IsFile { get; }
        string Filename { get; }
        string this[string param] { get; }
        string UniqueKey { get; }
        int Rating { get; set; }
        string Artist { get; }
        string Album { get; }
        long Duration { get; }
        string Name { get; }
        string GetAlbumCover(ImageSize size);
        string AlbumCover { get; }
    }
}
