using System.Windows.Forms;

namespace com.Jallalia.MediaBridge.Plugin
{
    public enum RootPath
    {
        Audio,
        Video,
        Images,
        Albums,
        Artists,
        Genres
    }

    /// <summary>
    /// A media player the bridge drives. The host creates one per plug-in class, initializes it and
    /// then works through the instances it creates.
    /// </summary>
    public interface IMBBridge
    {
        string Name { get; }
        bool Initialize(Form parent);
        void Uninitialize();
        IMBInstance CreateInstance();
        string GetPath(RootPath path);
        bool IsAllNode(string firstName);
        void RefreshCache();
        bool UseCache { get; }
    }

    /// <summary>
    /// A plug-in whose settings the host shows in its own dialog and stores when the user accepts.
    /// </summary>
    public interface IConfigurable
    {
        Control GetConfigurationControl();
        void SaveConfiguration();
    }

    public static class CachingPlugin
    {
        /// <summary>
        /// Set by the host when a player it starts should be kept out of sight.
        /// </summary>
        public static bool ShouldHidePlayer;
    }
}
