/*
 * Locates the Media Jukebox executable for the version 10 plugin. It reads a skin config path from
 * the current user's registry, then walks up from that path's directory until it finds a folder
 * holding the exe. No server executable is reported for this version.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
    public class JRMC10 : JRMCPlugin
    {
        public override IMBInstance CreateInstance()
        {
            return base.CreateInstance();
        }

        public override string Name
        {
            get
            {
                return "J River Media Center 10";
            }
        }

        static String GetExePath(DirectoryInfo dir,string MJBExe)
        {
            String dirName = null;
            // Climbs through parent folders while the folder is missing or lacks the exe; at the
            // drive root Parent is null, which ends the search.
            while (dir != null && (!dir.Exists || dir.GetFiles(MJBExe).Length == 0))
                dir = dir.Parent;
            if (dir == null)
                return null;
            FileInfo[] fi = dir.GetFiles(MJBExe);
            // GetFiles takes a search pattern, so more than one file could match; only a single
            // match gives a path, otherwise null is returned.
            if (fi.Length == 1)
                dirName = fi[0].FullName;
            return dirName;
        }

        static String FindSkinDir()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\J. River\Media Jukebox");
            if (rk == null)
                return null;

            String skin = (String)rk.GetValue("MiniSkinConfigFile");
            rk.Close();

            return skin;
        }

        protected override String FindJRMCPath()
        {
            string SkinDir = FindSkinDir();
            if (String.IsNullOrEmpty(SkinDir))
                return null;
            
            // The registry value may name either a file or a folder; for a file, the search starts
            // in its containing folder.
            DirectoryInfo dir = File.Exists(SkinDir) ? new FileInfo(SkinDir).Directory : new DirectoryInfo(SkinDir);
            return GetExePath(dir,"Media Jukebox.exe");
        }

        /// <summary>
        /// Always null, so version 10 has no separate server executable.
        /// </summary>
        protected override String FindJRMCServerPath()
        {
            return null;
        }

    }
}
