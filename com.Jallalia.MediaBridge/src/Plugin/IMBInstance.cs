/*
 * Declares what a connected player offers the host: an instance gives its zones and the items
 * under a library path, and each zone carries its own queue, an IMBPlayback for transport and
 * position, and an IMBMixer for volume, balance, mute and equalizer. The three IFunction
 * interfaces are not part of IMBZone or IMBInstance.
 */
namespace com.Jallalia.MediaBridge.Plugin
{
    public enum PlayMode
    {
        Replace,
        Append,
        Next,
        Insert,
        Remove
    }

    /// <summary>
    /// A connection to a running player: its zones, and the items below a library path.
    /// </summary>
    public interface IMBInstance
    {
        IMBZone[] Zones { get; }
        int CurrentZoneNumber { get; set; }
        IMBItem[] GetChildren(string path);
    }

    /// <summary>
    /// One output of a player with its own queue, playback and mixer.
    /// </summary>
    public interface IMBZone
    {
        string Name { get; }
        IMBPlayback Playback { get; }
        IMBMixer Mixer { get; }
        bool PlayFile(string path, PlayMode mode, int param);
        bool PlayLibrary(string path, int which, PlayMode mode);
        IMBItem[] CurrentPlaylist { get; }
        int CurrentPlaylistLength { get; }
        IMBItem GetCurrentPlaylistItem(int number);
        int PlaylistPosition { get; set; }
        IMBItem CurrentItem { get; }
    }

    public interface IMBPlayback
    {
        void Play();
        void Pause();
        void Stop();
        void NextTrack();
        void PreviousTrack();
        bool PlayState { get; set; }
        long TrackPosition { get; set; }
        bool ContinuousState { get; set; }
        bool ShuffleState { get; set; }
    }

    public interface IMBMixer
    {
        int Volume { get; set; }
        bool Mute { get; set; }
        int Balance { get; set; }
        bool EQOn { get; set; }
        int EQBandCount { get; }
        int GetEQBand(int band);
        void SetEQBand(int band, int val);
    }

    /// <summary>
    /// Each single-method interface here is reached only on an object whose class also declares it,
    /// so a caller holding an IMBZone or IMBInstance needs an is test or cast first.
    /// </summary>
    public interface IFunctionReorderPlayingNow
    {
        void ReorderPlayingNow(int from, int to);
    }

    public interface IFunctionCreatePlayListFromQueue
    {
        void CreatePlaylistFromQueue(string name);
    }

    public interface IFunctionClearPlayingNow
    {
        void ClearQueue();
    }
}
