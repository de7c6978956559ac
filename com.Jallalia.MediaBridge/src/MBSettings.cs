using Microsoft.Win32;

namespace com.Jallalia.MediaBridge
{
    /// <summary>
    /// The bridge's settings. Plug-ins keep theirs as values under RegistryRoot, a key under
    /// HKEY_CURRENT_USER that exists once Instance is first used.
    /// </summary>
    public class MBSettings
    {
        private static readonly MBSettings instance = new MBSettings();

        public static MBSettings Instance
        {
            get { return instance; }
        }

        public string RegistryRoot
        {
            get { return @"Software\Jallalia\MediaBridge"; }
        }

        private MBSettings()
        {
            Registry.CurrentUser.CreateSubKey(RegistryRoot).Close();
        }
    }
}
