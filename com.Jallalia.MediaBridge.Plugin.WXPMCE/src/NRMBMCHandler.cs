/*
 * Runs a Media Center add-in that, when launched, opens a TCP remoting channel accepting only
 * local requests on the first free port from 25001 to 30000. It publishes a handler object on that
 * channel and writes the port and the object's URI under the current user's registry so that
 * another local process can connect. Remote callers then use the handler to play file lists, set
 * the volume, change pages or show dialogs through the host given to Launch. Launch then sleeps in
 * a loop until Uninitialize clears the running flag, disconnects the handler and unregisters the
 * channel.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;

using Microsoft.Win32;

using Microsoft.MediaCenter.AddIn;
using Microsoft.MediaCenter.Extensibility;


namespace com.Jallalia.MediaBridge.Plugin.WXPMCE
{
    /// <summary>
    /// The contract remote callers see; deriving from MarshalByRefObject means clients hold a proxy
    /// and every call runs inside the add-in process.
    /// </summary>
    public abstract class AbstractHandler : MarshalByRefObject
    {
        public abstract int PlayMediaList(int type, string[] files, bool add);
        public abstract int Volume { get; set; }
        public abstract bool GoPage(Guid guidPageId, Object pageParameters);
        public abstract int Dialog(string text, string caption, int dialogType, int timeout, bool isModal);
    }

    public class NRMBMCHandler : MarshalByRefObject, IAddInModule, IAddInEntryPoint
    {
        /// <summary>
        /// Forwards each remote call to the AddInHost captured at construction; every member except
        /// PlayMediaList lets host exceptions travel back to the caller.
        /// </summary>
        public class ServerHandler : AbstractHandler
        {
            /// <summary>
            /// Values of the type argument that pick the audio and photo paths in PlayMediaList;
            /// other values are cast straight to MediaType.
            /// </summary>
            private const int AudioMediaType = 1;
            private const int PhotoMediaType = 9;

            private NRMBMCHandler parent;
            private AddInHost mcHost;

            public AddInHost MCHost
            {
                set { mcHost = value; }
            }

            public ServerHandler(NRMBMCHandler parent, AddInHost mcHost)
            {
                this.mcHost = mcHost;
                this.parent = parent;
            }

            public override int Volume
            {
                get
                {
                    return mcHost.AudioMixer.Volume;
                }
                // The mixer can only be stepped, so this calls VolumeUp or VolumeDown and re-reads
                // Volume until the target is reached or passed. If a step leaves the volume
                // unchanged, as at a limit, the loop stops instead of spinning. With steps of 2,
                // going from 10 to 13 reads 12, then 14, and ends at 14, overshooting the target.
                set
                {
                    AudioMixer audioMixer = mcHost.AudioMixer;
                    int current = audioMixer.Volume;
                    int target = value;

                    if (current < target)
                    {
                        while (current < target)
                        {
                            audioMixer.VolumeUp();
                            if (audioMixer.Volume == current) break;
                            current = audioMixer.Volume;
                        }
                    }
                    else if (current > target)
                    {
                        while (current > target)
                        {
                            audioMixer.VolumeDown();
                            if (audioMixer.Volume == current) break;
                            current = audioMixer.Volume;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the number of files handled, or 0 when there is no host or anything throws.
            /// An empty photo list falls into the single-photo branch, where filelist[0] throws, so
            /// the call returns 0 after showing the message.
            /// </summary>
            public override int PlayMediaList(int type, string[] filelist, bool add)
            {
                try
                {
                    if (mcHost == null) return 0;
                    int retval = 0;
                    if (type == PhotoMediaType)
                    {
                        retval = filelist.Length;
                        // Several photos open a slideshow of the folder holding the first file;
                        // the other files are not passed on.
                        if (retval > 1)
                        {
                            FileInfo fi = new FileInfo(filelist[0]);
                            mcHost.HostControl.NavigateToPage(PageId.SlideShow, fi.Directory.FullName);
                        }
                        else
                        {
                            mcHost.HostControl.NavigateToPage(PageId2.PhotoDetails, filelist[0]); 
                        }
                    }
                    else
                    {
                        MediaExperience mx = mcHost.CurrentExperience;
                        // Audio requested while a full-screen experience shows non-audio media
                        // first returns to the start page.
                        if (type == AudioMediaType &&
                            mx != null &&
                            mx.IsFullScreen &&
                            !mx.MediaMetadata[MediaProperties.MediaType].Equals("Audio"))
                        {
                            mcHost.HostControl.NavigateToPage(PageId.Start, null);
                        }

                        foreach (string file in filelist)
                        {
                            // Each backslash is doubled before the path goes to PlayMediaList, so
                            // C:\a\b.mp3 becomes C:\\a\\b.mp3.
                            string filename = file.Replace("\\", "\\\\");
                            mcHost.HostControl.PlayMedia((MediaType)type, filename, add);
                             // Only the first file honours the caller's add flag; every later file
                             // is appended to what is already queued.
                             add = true;
                            retval++;
                        }

                        // Non-audio media is switched to full screen after queuing; audio is left
                        // in the current view.
                        if (type != AudioMediaType) mcHost.CurrentExperience.GoToFullScreen();
                    }

                    return retval;
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception playing media : " + e.ToString());
                    return 0;
                }
            }

            public override bool GoPage(Guid guid, Object param)
            {
                // Reports success only when NavigateToPage returns 0.
                return (mcHost.HostControl.NavigateToPage(guid, param) == 0);
            }

            public override int Dialog(string text, string caption, int dialogType, int timeout, bool isModal)
            {
                return mcHost.HostControl.Dialog(text, caption, dialogType, timeout, isModal);
            }

            /// <summary>
            /// Lease times can only be set while the lease is still Initial, so the check guards
            /// the assignment. 8760 hours is one year, which keeps the published handler from
            /// expiring under the default lease.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                ILease lease = (ILease)base.InitializeLifetimeService();
                if (lease.CurrentState == LeaseState.Initial)
                {
                    lease.InitialLeaseTime = TimeSpan.FromHours(8760);
                }
                return lease;
            }
        }

        TcpChannel channel;
        ObjRef objRef;
        /// <summary>
        /// Polled by Launch to keep the add-in alive; cleared by Uninitialize.
        /// </summary>
        bool running;
        AbstractHandler handler;

        void IAddInModule.Initialize(IDictionary dictAppInfo, IDictionary dictEntryPoint)
        {
        }

        void IAddInModule.Uninitialize()
        {
            // The handler is disconnected before its channel is unregistered; both are skipped if
            // Launch never got that far.
            if (handler != null) RemotingServices.Disconnect(handler);
            if (channel != null) ChannelServices.UnregisterChannel(channel);
            running = false;
        }

        void IAddInEntryPoint.Launch(AddInHost host)
        {
            try
            {
                int start = 25001;
                int end = 30000;
                String uri = "localhost";
                int port;

                //Find a port
                for (port = start; port <= end; port++)
                {
                    try
                    {
                        IDictionary props = new Hashtable();
                        props["port"] = port;
                        // Makes the channel refuse connections from other machines.
                        props["rejectRemoteRequests"] = true;
                        channel = new TcpChannel(props, null, null);
                        ChannelServices.RegisterChannel(channel);
                        break;
                    }
                    catch (SocketException )                                       //if that port is in use - keep looking
                    {
                        // A SocketException is taken to mean the port is busy; any other exception
                        // goes to the outer catch and ends Launch.
                        continue;
                    }
                }

                // The loop only exits with port past end when every port failed, so no handler is
                // published and nothing is written to the registry.
                if (port > end)
                {
                    return;
                }

                handler = new ServerHandler(this, host);

                // Marshal publishes the handler under a generated URI, which clients need along
                // with the port.
                objRef = RemotingServices.Marshal(handler);

                //Store port and URI in registry - used for IPC
                RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Jallalia\NetRemoteServer\NRMBMCChannel");
                // CreateSubKey opens the key or creates it, so earlier values are overwritten on
                // each launch.
                if (rk != null)
                {
                    uri = objRef.URI;
                    rk.SetValue("Port", port);
                    rk.SetValue("URI", uri);
                    rk.Close();
                }
                else
                {
                    MessageBox.Show("Error saving name");
                }

                // Mark as running
                running = true;

                // Do nothing but wait to unload, letting remoting do the call backs
                while (running) Thread.Sleep(2500);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
