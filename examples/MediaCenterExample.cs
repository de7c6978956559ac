using System;
using System.Collections;
using System.Threading;
using com.Jallalia.MediaBridge.Plugin.WXPMCE;
using Microsoft.MediaCenter.AddIn;
using Microsoft.Win32;

namespace Examples
{
    /// <summary>
    /// Does the host's part for the Media Center add-in, then drives it over remoting as the bridge does.
    /// </summary>
    public static class MediaCenterExample
    {
        const string Server = @"SOFTWARE\Jallalia\NetRemoteServer";
        const string Channel = Server + @"\NRMBMCChannel";

        /// <summary>
        /// Initializes the add-in and runs its Launch on a background thread, as the host does;
        /// returns that thread once the add-in has published its handler.
        /// </summary>
        public static Thread Launch(NRMBMCHandler addIn, AddInHost host)
        {
            Registry.CurrentUser.DeleteSubKeyTree(Channel, false);
            ((IAddInModule)addIn).Initialize(new Hashtable(), new Hashtable());
            Thread launch = new Thread(delegate() { ((IAddInEntryPoint)addIn).Launch(host); });
            launch.IsBackground = true;
            launch.Start();
            while (Published("URI") == null)
                Thread.Sleep(100);
            return launch;
        }

        /// <summary>
        /// Uninitializes the add-in and waits for its Launch to return, as the host does on unloading.
        /// </summary>
        public static void Unload(NRMBMCHandler addIn, Thread launch)
        {
            ((IAddInModule)addIn).Uninitialize();
            launch.Join();
            Registry.CurrentUser.DeleteSubKeyTree(Server, false);
        }

        public static object Published(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Channel))
                return key == null ? null : key.GetValue(name);
        }

        /// <summary>
        /// Where the add-in published its handler, from the port and URI it stored.
        /// </summary>
        public static string Url()
        {
            return String.Format("tcp://localhost:{0}/{1}", Published("Port"), Published("URI"));
        }

        /// <summary>
        /// The handler, reached over tcp remoting as the bridge does.
        /// </summary>
        public static AbstractHandler Connect(string url)
        {
            return (AbstractHandler)Activator.GetObject(typeof(AbstractHandler), url);
        }

        public static void Run(string[] files)
        {
            AddInHost host = new AddInHost();
            NRMBMCHandler addIn = new NRMBMCHandler();
            Thread launch = Launch(addIn, host);
            AbstractHandler handler = Connect(Url());
            Console.WriteLine("handler: {0}", Url());
            Console.WriteLine("volume: {0}", handler.Volume);
            handler.Volume = 30;
            Console.WriteLine("volume set to 30, host's mixer at {0}", host.AudioMixer.Volume);
            Console.WriteLine("played: {0}", handler.PlayMediaList(1, files, false));
            foreach (string entry in host.HostControl.Log)
                Console.WriteLine("host: {0}", entry);
            Unload(addIn, launch);
        }
    }
}
