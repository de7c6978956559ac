/*
 * Builds the Media Center 11 launch details from the registry install directory. When
 * UseServerIfAvailable is set, it also looks for MC11.exe in the Windows system folder and adds
 * the /MediaServer parameter.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
    public class JRMC11 : JRMCPlugin
    {
        public override IMBInstance CreateInstance()
        {
            return base.CreateInstance();
        }

        public override string Name
        {
            get
            {
                return "J River Media Center 11";
            }
        }

        protected override String FindJRMCPath()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\J. River\Media Center 11\Installer");
            if (rk == null)
                return null;


            String dir = (String)rk.GetValue("Install Directory");
            rk.Close();

            // If the Install Directory value is missing, dir is null and String.Format renders it
            // as empty, giving "\Media Center.exe".
            return String.Format(@"{0}\Media Center.exe", dir);
        }

        override protected String GetParameters()
        {
            // With server use turned off, no command-line parameters are passed.
            if (!UseServerIfAvailable)
                return "";

            return "/MediaServer";
        }

        protected override String FindJRMCServerPath()
        {
            if (UseServerIfAvailable==true)
            {
                String sysDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                String exePath = string.Format(@"{0}\MC11.exe", sysDir);
                // Returns null when server use is disabled or MC11.exe is absent from the system
                // folder.
                if (File.Exists(exePath))
                    return exePath;
            }

            return null;
        }        
    }
}
