/*
 * Connects a host's media interfaces (IMBBridge, IMBItem, IMBZone and related) to the MediaJukebox
 * COM automation objects of a desktop media player. JRMCPlugin attaches to a running player or
 * launches one, gets the automation root, resolves the library view paths and keeps its options in
 * the current user's registry. Versioned subclasses change the display name, where the executable
 * is looked up, the command line and how an "All" node is recognised. Zone objects read the
 * automation root through their PluginInstance parent and drive one zone's queue, transport and
 * mixer. Library views appear as MediaItemFolder trees whose leaves are MediaItemFile wrappers,
 * and Initialize must succeed before JRMC is read.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
    /// <summary>
    /// Wraps one player file as a host item, built either from a file object directly or from a
    /// playlist plus an index that is resolved only on first use.
    /// </summary>
    public class MediaItemFile : IMBItem
    {
        /// <summary>
        /// Cached file object; stays null in playlist mode until the File getter first resolves it.
        /// </summary>
        private MediaJukebox.IMJFileAutomation file;
        private MediaJukebox.IMJCurPlaylistAutomation mjpl;
        /// <summary>
        /// Index into mjpl; -1 marks the direct-file mode, where it is never used.
        /// </summary>
        private int file_index;

        public MediaItemFile(MediaJukebox.IMJFileAutomation file)
        {
            this.file = file;
            mjpl = null;
            file_index = -1;
        }

        /// <summary>
        /// Lazy mode used by Zone.CurrentPlaylist, so building a long queue listing costs no
        /// per-file COM call until a member is read.
        /// </summary>
        public MediaItemFile(MediaJukebox.IMJCurPlaylistAutomation mjpl, int file_index)
        {
            file = null;
            this.mjpl = mjpl;
            this.file_index = file_index;
        }

        /// <summary>
        /// Resolves the playlist entry once and caches it, so later changes to the playlist do not
        /// change which file this item reports; returns null when neither a file nor a valid index
        /// was given.
        /// </summary>
        protected MediaJukebox.IMJFileAutomation File
        {
            get
            {
                if (file == null)
                {
                    if (mjpl != null && file_index >= 0)
                    {
                        file = mjpl.GetFile(file_index);
                    }
                }
                return file;
            }
        }

        public MBItemType Type
        {
            get { return MBItemType.File; }
        }

        public virtual bool IsFile
        {
            get { return true; }
        }

        public string Filename
        {
            get { return File.Filename; }
        }

        /// <summary>
        /// Maps host field names to typed automation properties and passes any other name straight
        /// to File.Get with the name as the field key.
        /// </summary>
        public string this[string param]
        {
            get
            {
                switch (param)
                {
                    // Duration is split into two-digit minutes and seconds, so 245 gives "04:05";
                    // minutes are not wrapped into hours, so 6000 gives "100:00".
                    case "TrackLength":
                        {
                            long totalTime = File.Duration;
                            return string.Format("{0:00}:{1:00}", totalTime / 60, (totalTime % 60));
                        }
                    case "Album":
                        return File.Album;
                    case "Artist":
                        return File.Artist;
                    case "Album Artist (auto)":
                        return File.AlbumArtist;
                    // Goes through the virtual Name, so a GroupedMediaItemFolder answers "Track"
                    // with its album name rather than the file name.
                    case "Track":
                        return this.Name;
                    // Year is formatted from its numeric value rather than read as a text field.
                    case "Year":
                        return string.Format("{0}", File.Year);
                    case "Month":
                        return File.Get("Date (month)", true);
                    case "Day":
                        return File.Get("Date (day)", true);
                    case "Image File":
                        return File.GetImageFile(MediaJukebox.MJImageFileFlags.Best);
                    default:
                        return File.Get(param, true);
                }
            }
        }

        /// <summary>
        /// The file key as text; Zone.CurrentItem compares this string to decide whether its cached
        /// item still matches the playing entry.
        /// </summary>
        public string UniqueKey
        {
            get { return Convert.ToString(File.GetKey()); }
        }

        public int Rating
        {
            get
            {
                return File.Rating;
            }
            set
            {
                File.Rating = value;
            }
        }

        public string Artist
        {
            get { return File.Artist; }
        }

        public string Album
        {
            get { return File.Album; }
        }

        public long Duration
        {
            get { return File.Duration; }
        }

        public virtual string Name
        {
            get { return File.Name; }
        }

        /// <summary>
        /// Casts the host size straight to the automation flag enum, so the numeric values of
        /// ImageSize must line up with MJImageFileFlags.
        /// </summary>
        public string GetAlbumCover(ImageSize size)
        {
            return File.GetImageFile((MediaJukebox.MJImageFileFlags)size);
        }

        public string AlbumCover
        {
            get
            {
                // Combines the local and Cache flags so the lookup is limited to images already on
                // disk or cached.
                return File.GetImageFile(MediaJukebox.MJImageFileFlags.local | MediaJukebox.MJImageFileFlags.Cache);
            }
        }
    }

    /// <summary>
    /// Base bridge: owns the automation root, the process and window it may have started, the
    /// persisted options, and the library view paths used by GetPath.
    /// </summary>
    public abstract class JRMCPlugin : IMBBridge, IConfigurable
    {
        /// <summary>
        /// Registry value names under MBSettings.Instance.RegistryRoot; each holds 1 or 0.
        /// </summary>
        private const string STR_JRMCAlwaysWait = "JRMC.AlwaysWait";
        private const string STR_JRMCShowNodeAll = "JRMC.ShowNodeAll";
        private const string STR_JRMCUseServer = "JRMC.UseServer";
        /// <summary>
        /// Automation root, set by Initialize and cleared by Uninitialize; Zone and the view code
        /// read it through JRMC.
        /// </summary>
        private MediaJukebox.MJAutomation jrmc;
        /// <summary>
        /// Player window to close on Uninitialize; stays zero when the window was already present
        /// at Initialize or never appeared.
        /// </summary>
        private IntPtr hwndToClose;
        /// <summary>
        /// Process launched by Initialize, killed on Uninitialize if it has not exited by then.
        /// </summary>
        private Process startedProcess;
        private bool alwaysWait = false;
        private bool showNodeAll = false;
        private JRMCConfigControl config;
        /// <summary>
        /// Default view paths; setupViewNames may swap each for its plural form after asking the
        /// player which scheme the path resolves to.
        /// </summary>
        private string m_AlbumViewName = @"Media Library\Audio\Album";
        private string m_ArtistViewName = @"Media Library\Audio\Artist/Album";
        private string m_GenresViewName = @"Media Library\Audio\Genre";

        /// <summary>
        /// Setting writes through to the registry at once, so the value survives the next
        /// construction.
        /// </summary>
        public bool AlwaysWait
        {
            get
            {
                return alwaysWait;
            }
            set
            {
                alwaysWait = value;
                RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(MBSettings.Instance.RegistryRoot);
                settingsKey.SetValue(STR_JRMCAlwaysWait, alwaysWait ? 1 : 0);
                settingsKey.Close();
            }
        }

        public bool ShowNodeAll
        {
            get
            {
                return showNodeAll;
            }
            set
            {
                showNodeAll = value;
                RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(MBSettings.Instance.RegistryRoot);
                settingsKey.SetValue(STR_JRMCShowNodeAll, showNodeAll ? 1 : 0);
                settingsKey.Close();
            }
        }

        public MediaJukebox.MJAutomation JRMC
        {
            get { return jrmc; }
        }

        /// <summary>
        /// Reads the three persisted flags; the settings key must already exist and each value,
        /// when present, must be stored as an integer for the casts to succeed.
        /// </summary>
        public JRMCPlugin()
        {
            RegistryKey settingsKey = Registry.CurrentUser.OpenSubKey(MBSettings.Instance.RegistryRoot);
            alwaysWait = ((int)settingsKey.GetValue(STR_JRMCAlwaysWait, 0) == 1);
            showNodeAll = ((int)settingsKey.GetValue(STR_JRMCShowNodeAll, 0) == 1);
            _UseServerIfAvailable = ((int)settingsKey.GetValue(STR_JRMCUseServer, 0) == 1);
            settingsKey.Close();
        }

        public void RefreshCache()
        {

        }

        public bool UseCache
        {
            get { return false; }
        }

        /// <summary>
        /// Needs jrmc set. For each of the album, artist and genre views it asks for the scheme at
        /// the singular path and, if the returned scheme's name lacks the expected prefix, switches
        /// the field to the plural path. A scheme named "Albums" passes the "Album" check, so the
        /// singular path is kept.
        /// </summary>
        void setupViewNames()
        {
            var s = jrmc.GetViewScheme(m_AlbumViewName);
            Trace.WriteLine("JRMC / Trying to find scheme name: " + m_AlbumViewName + " this returned a scheme with name: " + s.GetName());

            var schemeName = s.GetName();
            if (!schemeName.StartsWith("Album"))
            {
                m_AlbumViewName = @"Media Library\Audio\Albums";
                s = jrmc.GetViewScheme(m_AlbumViewName);
                Trace.WriteLine("JRMC / Trying to find scheme name: " + m_AlbumViewName + " this returned a scheme with name: " + s.GetName());
            }

            s = jrmc.GetViewScheme(m_ArtistViewName);
            Trace.WriteLine("JRMC / Trying to find scheme name: " + m_ArtistViewName + " this returned a scheme with name: " + s.GetName());
            schemeName = s.GetName();
            if (!schemeName.StartsWith("Artist"))
            {
                m_ArtistViewName = @"Media Library\Audio\Artists";
                s = jrmc.GetViewScheme(m_ArtistViewName);
                Trace.WriteLine("JRMC / Trying to find scheme name: " + m_ArtistViewName + " this returned a scheme with name: " + s.GetName());
            }

            s = jrmc.GetViewScheme(m_GenresViewName);
            Trace.WriteLine("JRMC / Trying to find scheme name: "+m_GenresViewName+" this returned a scheme with name: "+s.GetName());
            schemeName = s.GetName();
            if (!schemeName.StartsWith("Genre"))
            {
                m_GenresViewName = @"Media Library\Audio\Genres";
                s = jrmc.GetViewScheme(m_GenresViewName);
                Trace.WriteLine("JRMC / Trying to find scheme name: " + m_GenresViewName + " this returned a scheme with name: " + s.GetName());
                   
            }

        }
        /// <summary>
        /// Fixed roots for audio, video and images; albums, artists and genres use the paths chosen
        /// by setupViewNames; any other value gives null.
        /// </summary>
        public string GetPath(RootPath path)
        {
            switch (path)
            {
                case RootPath.Audio:
                    return @"Media Library\Audio";
                case RootPath.Video:
                    return @"Media Library\Video";
                case RootPath.Images:
                    return @"Media Library\Images";
                case RootPath.Albums:
                    return m_AlbumViewName;
                case RootPath.Artists:
                    return m_ArtistViewName;
                case RootPath.Genres:
                    return m_GenresViewName;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Walks the installer keys from index 18 down to 11 and stops at the first whose
        /// executable exists. If none exists, the path built from the last key found is returned
        /// anyway, or null when no key was found. For example, with keys for 17 and 12 present and
        /// only the 12 executable on disk, the 12 path is returned.
        /// </summary>
        protected virtual string FindJRMCPath()
        {
            string path = null;
            foreach (int index in new int[] { 18, 17, 16, 15, 14, 13, 12, 11 })
            {
                RegistryKey mjRegKey = Registry.CurrentUser.OpenSubKey(string.Format(@"Software\J. River\Media Center {0}\Installer", index));
                if (mjRegKey != null)
                {
                    string dir = (string)mjRegKey.GetValue("Install Directory");
                    // Only indexes above 11 carry the number in the executable name.
                    if (index > 11)
                    {
                        path = string.Format(@"{0}\Media Center {1}.exe", dir, index);
                    }
                    else
                    {
                        path = string.Format(@"{0}\Media Center.exe", dir);
                    }
                    mjRegKey.Close();
                    if (File.Exists(path)) break;
                }
            }
            return path;
        }

        /// <summary>
        /// The base class has no separate server executable; Initialize then falls back to
        /// FindJRMCPath.
        /// </summary>
        protected virtual string FindJRMCServerPath()
        {
            return null;
        }

        protected virtual string GetParameters()
        {
            return "";
        }
        /// <summary>
        /// Tries, in order, to attach to a running player, to launch its executable and poll for
        /// the automation object, or to create the automation object directly. It then waits for
        /// the main window of a newly started player. Any failure while getting the root is shown
        /// to the user and rethrown.
        /// </summary>
        public bool Initialize(Form parent)
        {
            // The window class is used to detect a running player before asking the Running Object
            // Table for its automation object.
            IntPtr hwnd = NativeWindows.FindWindow("MJFrame", null);
            if (hwnd != IntPtr.Zero)
            {
                try
                {
                    jrmc = (MediaJukebox.MJAutomation)Marshal.GetActiveObject("MediaJukebox Application");
                    // Called after the root is obtained so that the view paths match that player's
                    // schemes.
                    setupViewNames();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
            }

            if (jrmc == null)
            {
                try
                {
                    // The server executable wins when a subclass supplies one; otherwise the
                    // installed player path is used.
                    String exePath = FindJRMCServerPath();
                    if (String.IsNullOrEmpty(exePath))
                    {
                        exePath = FindJRMCPath();
                    }

                    if (!String.IsNullOrEmpty(exePath) && new FileInfo(exePath).Exists)
                    {
                        System.Diagnostics.Trace.WriteLine("JRMC is null - bootstrapping via file path");
                        // Arguments come from GetParameters, so subclasses can start the server
                        // mode.
                        startedProcess = Process.Start(exePath, GetParameters());
                        startedProcess.WaitForInputIdle();

                        // Polls every 2.5 s. When AlwaysWait is off, the timeout steps through 1
                        // s, 5 s, 10 s and 30 s: the first failed poll only adds to timeWaited (0
                        // < 1000), the second shows the dialog (2500 ≥ 1000), and each OK raises
                        // the timeout one step. Past 30 s the timeout stays put, so every further
                        // failed poll asks again.
                        int step = 2500;
                        long timeWaited = 0;
                        long timeout = 1000;
                        while (true)
                        {
                            Thread.Sleep(step);
                            try
                            {
                                // Retries the running-object lookup first and falls back to
                                // creating a new automation object in the same poll.
                                jrmc = (MediaJukebox.MJAutomation)Marshal.GetActiveObject("MediaJukebox Application");
                                setupViewNames();
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.ToString());
                                try
                                {
                                    jrmc = new MediaJukebox.MJAutomationClass();
                                }
                                catch (Exception)
                                {
                                    Trace.WriteLine(ex.ToString());
                                }
                            }
                            if (jrmc != null)
                                break;
                            // With AlwaysWait on, the loop keeps polling with no dialog until an
                            // automation object is obtained.
                            if (!AlwaysWait)
                            {
                                if (timeWaited >= timeout)
                                {
                                    var win = new SlowStartup();
                                    win.TopMost = true;
                                    if (win.ShowDialog() == DialogResult.OK)
                                    {
                                        // The choice is saved to the registry, so the next
                                        // constructed plugin reads it; this run goes on with the
                                        // flag it already had.
                                        if (win.AlwaysWait)
                                        {
                                            RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(MBSettings.Instance.RegistryRoot);
                                            settingsKey.SetValue(STR_JRMCAlwaysWait, 1);
                                            settingsKey.Close();
                                        }
                                        timeWaited += step;
                                        switch (timeout)
                                        {
                                            case 1000: timeout = 5000; break;
                                            case 5000: timeout = 10000; break;
                                            case 10000: timeout = 30000; break;
                                        }
                                    }
                                    else
                                    {
                                        // Cancelling the dialog ends the launch; the outer catch
                                        // reports and rethrows this.
                                        throw new Exception("Timed out loading player");
                                    }
                                }
                                else
                                {
                                    timeWaited += step;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no executable found, the automation class is created directly and
                        // the player is asked to show itself.
                        System.Diagnostics.Trace.WriteLine("JRMC is null - bootstrapping via new object");
                        jrmc = new MediaJukebox.MJAutomationClass();
                        jrmc.ShowProgram(1);
                        setupViewNames();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Error creating JRMC instance : {0}{1}", ex.Message, ex.StackTrace));
                    MessageBox.Show(string.Format("There was a problem creating the jrmc instance : {0}{1}", ex.Message, ex.StackTrace));
                    // Rethrows to the host after the message box, so Initialize returns nothing on
                    // this path.
                    throw ex;
                }

                int count = 0;
                int maxcount = 20;
                // A window that existed at entry is not recorded in hwndToClose, so Uninitialize
                // will not post a close to it.
                if (hwnd != IntPtr.Zero)
                    return true;
                hwnd = NativeWindows.FindWindow("MJFrame", null);
                // Checks for the window up to 20 more times at 250 ms intervals, about 5 s in all,
                // then waits a further second before using it.
                for (; (hwnd == IntPtr.Zero) && (count++ < maxcount); hwnd = NativeWindows.FindWindow("MJFrame", null))
                {
                    Thread.Sleep(250);
                }
                Thread.Sleep(1000);

                // A player whose window never appears still counts as initialized; there is then
                // nothing to close later.
                if (hwnd == IntPtr.Zero)
                    return true;

                hwndToClose = hwnd;
                if (CachingPlugin.ShouldHidePlayer)
                {
                    Trace.WriteLine("Hiding player");
                    // The show command is sent asynchronously, so this call does not wait on the
                    // player's message loop.
                    NativeWindows.ShowWindowAsync(hwnd, 7);
                }
            }
            return true;
        }

        /// <summary>
        /// Posts a close to a window this plugin brought up, releases every
        /// runtime-callable-wrapper reference to the root, then kills the launched process if it is
        /// still running. The pauses give the player time to exit before a new instance may be
        /// started.
        /// </summary>
        public void Uninitialize()
        {
            if (jrmc == null)
                return;
            if (!hwndToClose.Equals(IntPtr.Zero))
            {
                Trace.WriteLine("Closing JRMC");
                NativeWindows.PostMessage(hwndToClose, (uint)NativeWindows.WM_CLOSE, UIntPtr.Zero, IntPtr.Zero);
            }

            //Wait for the app to close
            Thread.Sleep(1000);

            // ReleaseComObject returns the remaining reference count, so the loop ends when it
            // reaches zero and the wrapper is fully released.
            int result = Marshal.ReleaseComObject(jrmc);
            while (result > 0)
            {
                result = Marshal.ReleaseComObject(jrmc);
            }

            //Allow time prior to starting another instance of jrmc
            Thread.Sleep(1500);

            jrmc = null;

            if (startedProcess != null)
            {
                if (!startedProcess.HasExited)
                {
                    Trace.WriteLine("Unfortunately had to hard kill process");
                    startedProcess.Kill();
                }
            }
        }

        public virtual IMBInstance CreateInstance()
        {
            return new PluginInstance(this);
        }

        public virtual string Name
        {
            get { return "J. River Media Center"; }
        }

        /// <summary>
        /// Recognises the aggregate node by a name such as "All (42)"; JRMCenterNewAllNode loosens
        /// the prefix.
        /// </summary>
        public virtual bool IsAllNode(string firstName)
        {
            return firstName.StartsWith("All (") && firstName.EndsWith(")");
        }

        private bool _UseServerIfAvailable = false;
        public bool UseServerIfAvailable
        {
            get { return _UseServerIfAvailable; }
            set
            {
                _UseServerIfAvailable = value;
                RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(MBSettings.Instance.RegistryRoot);
                settingsKey.SetValue(STR_JRMCUseServer, _UseServerIfAvailable ? 1 : 0);
                settingsKey.Close();
            }
        }

        /// <summary>
        /// Builds the settings control once and seeds it from the current flags; later calls return
        /// the same instance, with whatever the user has edited.
        /// </summary>
        public Control GetConfigurationControl()
        {
            if (config != null)
                return config;

            config = new JRMCConfigControl();
            config.ShowNodeAll = ShowNodeAll;
            config.WaitForever = AlwaysWait;
            config.UseServerIfAvailable = UseServerIfAvailable;
            return config;
        }

        /// <summary>
        /// Copies the control's values back through the property setters, so each one is also
        /// written to the registry; nothing happens if the control was never built.
        /// </summary>
        public void SaveConfiguration()
        {
            if (config == null)
                return;

            AlwaysWait = config.WaitForever;
            ShowNodeAll = config.ShowNodeAll;
            UseServerIfAvailable = config.UseServerIfAvailable;
        }
    }
    /// <summary>
    /// Player family keyed by a numeric Version that selects its installer key, executable names
    /// and server mode.
    /// </summary>
    public abstract class JRMCenter : JRMCPlugin
    {
        abstract public int Version { get; }

        #region Overrides of JRMC
        public override string Name
        {
            get { return string.Format("J River Media Center {0}", Version); }
        }

        /// <summary>
        /// Unlike the base search, this reads only its own version's key and returns the path
        /// without checking that the file exists.
        /// </summary>
        protected override string FindJRMCPath()
        {
            RegistryKey mjRegKey = Registry.CurrentUser.OpenSubKey(string.Format(@"Software\J. River\Media Center {0}\Installer", Version));
            if (mjRegKey == null)
            {
                return null;
            }

            string dir = (string)mjRegKey.GetValue("Install Directory");
            string path = string.Format(@"{0}\Media Center {1}.exe", dir, Version);
            mjRegKey.Close();
            return path;
        }

        /// <summary>
        /// With the server option on, looks for MC{Version}.exe in the system folder, e.g. MC18.exe
        /// for version 18; returns null when the option is off or the file is absent.
        /// </summary>
        protected override string FindJRMCServerPath()
        {
            if (UseServerIfAvailable)
            {
                string systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                string path = string.Format(@"{0}\MC{1}.exe", systemDir, Version);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// The server switch is passed whenever the option is on, even when Initialize ends up
        /// starting the regular executable.
        /// </summary>
        protected override string GetParameters()
        {
            return UseServerIfAvailable ? "/MediaServer" : "";
        }
        #endregion
    }

    /// <summary>
    /// Accepts names such as "All Artists (12)" as well as "All (12)", since only the "All " prefix
    /// and the closing parenthesis are checked.
    /// </summary>
    public abstract class JRMCenterNewAllNode : JRMCenter
    {
        public override bool IsAllNode(string firstName)
        {
            return firstName.StartsWith("All ") && firstName.EndsWith(")");
        }
    }

    internal class JRMC18 : JRMCenterNewAllNode
    {
        public override int Version
        {
            get { return 18; }
        }
    }

    /// <summary>
    /// Presents a file as a folder entry named after its album, so a list of these can be sorted by
    /// album.
    /// </summary>
    public class GroupedMediaItemFolder : MediaItemFile, IComparable
    {
        string name;
        public GroupedMediaItemFolder(MediaJukebox.IMJFileAutomation file) : base (file)
        {
            // The album is captured at construction; later changes to the file's album are not
            // reflected.
            name = file.Album;
        }

        public override bool IsFile
        {
            get
            {
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// The argument must be another GroupedMediaItemFolder, or the cast throws; ordering is the
        /// culture-aware string comparison of album names.
        /// </summary>
        public int CompareTo(object obj)
        {
            return name.CompareTo(((GroupedMediaItemFolder)obj).Name);
        }
    }
    /// <summary>
    /// Wraps a library view node. Its children are the view's files when it has any, otherwise its
    /// sub-views; its metadata comes from the first file.
    /// </summary>
    public class MediaItemFolder : IMBItem
    {
        private MediaJukebox.IMJViewItemAutomation view;
        private IMBItem firstChild;
        public MediaItemFolder(MediaJukebox.IMJViewItemAutomation view)
        {
            this.view = view;
        }

        public MBItemType Type
        {
            get { return MBItemType.File; }
        }

        public bool IsFile
        {
            get { return false; }
        }

        /// <summary>
        /// Built from the view's first file on first access and cached; stays null for a view with
        /// no files, so the getter re-queries on each later call.
        /// </summary>
        private IMBItem FirstChild
        {
            get
            {
                if (firstChild == null)
                {
                    MediaJukebox.IMJFilesAutomation f = view.GetFiles();
                    if (f.GetNumberFiles() > 0)
                    {
                        firstChild = new MediaItemFile(f.GetFile(0));
                    }
                }
                return firstChild;
            }
        }

        /// <summary>
        /// A view with files lists only those files and ignores any sub-views; only an empty file
        /// list leads to the child views, and a view with neither gives an empty array.
        /// </summary>
        public IMBItem[] Children
        {
            get
            {
                MediaJukebox.IMJFilesAutomation f = view.GetFiles();
                int num = f.GetNumberFiles();
                IMBItem[] i;
                if (num > 0)
                {
                    i = new IMBItem[num];
                    for (int n = 0; n < num; n++)
                        i[n] = new MediaItemFile(f.GetFile(n));
                    return i;
                }
                num = view.GetNumberChildren();
                i = new IMBItem[num];
                for (int n = 0; n < num; n++)
                    i[n] = new MediaItemFolder(view.GetChild(n));
                return i;
            }
        }

        /// <summary>
        /// Reads any field from the first file, or gives an empty string for a view without files.
        /// </summary>
        public String this[string param]
        {
            get
            {
                IMBItem i = FirstChild;
                if (i != null)
                    return i[param];
                return "";
            }
        }

        public string Filename
        {
            get { return null; }
        }

        public string UniqueKey
        {
            get { return null; }
        }

        public int Rating
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reads straight through FirstChild, so this needs the view to have at least one file.
        /// </summary>
        public string Artist
        {
            get
            {
                return FirstChild.Artist;
            }
        }

        public string Album
        {
            get
            {
                return FirstChild.Album;
            }
        }

        public long Duration
        {
            get
            {
                return 0;
            }
        }

        public string Name
        {
            get
            {
                return view.GetName();
            }
        }

        /// <summary>
        /// Returns null for a view without files instead of reading through an empty child.
        /// </summary>
        public string GetAlbumCover(ImageSize size)
        {
            IMBItem i = FirstChild;
            if (i == null)
                return null;
            return i.GetAlbumCover(size);
        }

        public string AlbumCover
        {
            get
            {
                // Asks for ImageSize.Everything, which GetAlbumCover passes on cast to the
                // automation image flags.
                return GetAlbumCover(ImageSize.Everything);
            }
        }
    }

    class JRMC17 : JRMCenterNewAllNode
    {
        public override int Version
        {
            get { return 17; }
        }
    }

    class JRMC16 : JRMCenterNewAllNode
    {
        public override int Version
        {
            get { return 16; }
        }
    }

    /// <summary>
    /// One playback zone: queue editing, transport and mixer, all acting on the automation objects
    /// chosen in the constructor.
    /// </summary>
    public class Zone : IMBZone, IMBPlayback, IMBMixer,
                 IFunctionReorderPlayingNow,
                 IFunctionCreatePlayListFromQueue,
                 IFunctionClearPlayingNow
    {
        /// <summary>
        /// Static switch checked by GetMultizoneMixer; when false, every zone keeps the global
        /// mixer.
        /// </summary>
        public static bool TRY_MIXER = true;
        private PluginInstance parent;
        private MediaJukebox.IMJZoneAutomation mjzone;
        private MediaJukebox.IMJPlaybackAutomation mjpb;
        private MediaJukebox.IMJCurPlaylistAutomation mjpl;
        private MediaJukebox.IMJMixerAutomation mixer;
        private string name;
        /// <summary>
        /// Last item returned by CurrentItem, reused while the playing file's key is unchanged.
        /// </summary>
        private MediaItemFile cur_item;

        public void ClearQueue()
        {
            mjpl.RemoveAllFiles();
        }
        public void ReorderPlayingNow(int from, int to)
        {
            mjpl.MoveFile(from, to);
        }
        /// <summary>
        /// Copies the queue in order into a new playlist of the given name, adding each entry by
        /// file path at its queue index.
        /// </summary>
        public void CreatePlaylistFromQueue(string name)
        {
            MediaJukebox.IMJPlaylistsAutomation mjpls = parent.JRMC.GetPlaylists();
            MediaJukebox.IMJPlaylistAutomation mjpla = mjpls.CreatePlaylist(null, name);
            for (int index = 0; index < mjpl.GetNumberFiles(); index++)
            {
                mjpla.AddFile(mjpl.GetFile(index).Filename, index);
            }
        }

        /// <summary>
        /// The global mixer is taken first and kept unless a zone mixer is obtained. When the
        /// instance reports discrete zones, the playlist and playback of the given zone are used;
        /// otherwise those of the whole player.
        /// </summary>
        public Zone(PluginInstance parent, string name, MediaJukebox.IMJZoneAutomation mjzone)
        {
            this.parent = parent;
            this.name = name;

            this.mixer = this.parent.JRMC.GetMJMixer();

            //If we are in a multiinstance session we need to use the given zone, if we are not we need to use the default zone
            if (parent.SupportsDiscreteZones)
            {
                Trace.WriteLine("JRMC supports discrete zones");
                this.mjzone = mjzone;
                this.mjpl = mjzone.GetCurPlaylist();
                this.mjpb = mjzone.GetPlayback();
            }
            else
            {
                Trace.WriteLine("JRMC does not support discrete zones");
                this.mjzone = null;
                this.mjpl = this.parent.JRMC.GetCurPlaylist();
                this.mjpb = this.parent.JRMC.GetPlayback();
            }

            this.mjpl.GetNumberFiles();

            // A failure to get the zone mixer is only logged, leaving the global mixer in place.
            if (parent.SupportsDiscreteZoneMixers)
            {
                try
                {
                    Trace.WriteLine("Attempting to get multizone mixer");
                    GetMultizoneMixer();
                    Trace.WriteLine("Successfully got multizone mixer");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Unable to get multizone mixer ({0})",ex.Message));
                }
            }
            else
            {
                Trace.WriteLine("Version of JRMC does not support multizone mixers");
            }
        }

        /// <summary>
        /// Replaces the mixer with the zone's own only when discrete zone mixers are supported and
        /// TRY_MIXER is set.
        /// </summary>
        public void GetMultizoneMixer()
        {
            if (parent.SupportsDiscreteZoneMixers && TRY_MIXER)
            {
                this.mixer = this.mjzone.GetMixer();
            }
        }

        /// <summary>
        /// Adds one file at a slot that depends on the mode. Replace stops, clears and starts from
        /// the top; Append goes to the end; Next goes param places after the current entry; other
        /// modes insert at the front. With Position 3, Next puts the file at 4 for param 0 and at 6
        /// for param 2.
        /// </summary>
        public bool PlayFile(string path, PlayMode mode, int param)
        {
            int pos = 0;
            if (mode == PlayMode.Replace)
            {
                mjpb.Stop();
                mjpl.RemoveAllFiles();
                pos = 0;
            }
            else if (mode == PlayMode.Append)
            {
                pos = mjpl.GetNumberFiles();
            }
            else if (mode == PlayMode.Next)
            {
                pos = mjpl.Position + param + 1;
            }

            mjpl.AddFile(path, pos);

            if (mode == PlayMode.Replace)
            {
                mjpl.Position = 0;
                mjpb.Play();
            }
            return true;
        }

        public IMBPlayback Playback
        {
            get { return this; }
        }

        /// <summary>
        /// "Playing Now" paths act on an existing queue index; library and playlist paths copy
        /// files from the named view into the queue; other paths return false.
        /// </summary>
        public bool PlayLibrary(string path, int which, PlayMode mode)
        {
            if (path.Equals("Playing Now"))
            {
                if (mode == PlayMode.Replace)
                {
                    // Replace on the queue jumps to the chosen entry rather than rebuilding the
                    // queue.
                    mjpl.Position = which;
                    mjpb.Play();
                }
                else if (mode == PlayMode.Next)
                {
                    int current = mjpl.Position;
                    // Next on the queue moves the chosen entry to just after the current one.
                    mjpl.MoveFile(which, current + 1);
                }
                else if (mode == PlayMode.Remove)
                {
                    mjpl.RemoveFile(which);
                }
            }
            else if (path.StartsWith("Media Library") || path.StartsWith("Playlists"))
            {
                MediaJukebox.MJViewItemAutomation vi = parent.JRMC.GetViewItem(path);
                MediaJukebox.MJFilesAutomation f = vi.GetFiles();
                int numFiles = f.GetNumberFiles();
                if (mode == PlayMode.Replace)
                {
                    mjpb.Stop();
                    mjpl.RemoveAllFiles();
                    // A whole-view Replace on the active zone, with AlwaysUseFullPlay off, hands
                    // playback to the view's file list and returns at once, skipping the copy
                    // below.
                    if (which == -1 && parent.CurrentZoneNumber == parent.JRMC.GetZones().GetActiveZone() && !parent.AlwaysUseFullPlay)
                    {
                        f.Play(0);
                        return true;
                    }
                }
                
                // Insertion start: the end for Append, the front for Insert or any other mode, and
                // just after the current entry for Next.
                int curPos = 0;
                if (mode == PlayMode.Append)
                {
                    curPos = mjpl.GetNumberFiles();
                }
                else if (mode == PlayMode.Insert)
                {
                    curPos = 0;
                }
                else if (mode == PlayMode.Next)
                {
                    curPos = mjpl.Position + 1;
                }

                // Post-increment keeps the added files in view order; with Next at Position 2 and
                // three files, they land at 3, 4 and 5. A which other than -1 adds just that one
                // file.
                if (which != -1)
                {
                    mjpl.AddFile(f.GetFile(which).Filename, curPos++);
                }
                else
                {
                    for (int i = 0; i < numFiles; i++)
                    {
                        mjpl.AddFile(f.GetFile(i).Filename, curPos++);
                    }
                }
                // The queue was cleared for Replace, so playback restarts from its first entry.
                if (mode == PlayMode.Replace)
                {
                    mjpl.Position = 0;
                    mjpb.Play();
                }
                return true;
            }
            return false;
        }

        public IMBItem GetCurrentPlaylistItem(int number)
        {
            return new MediaItemFile(mjpl.GetFile(number));
        }

        public string Name
        {
            get { return name; }
        }

        public int PlaylistPosition
        {
            get
            {
                return mjpl.Position;
            }
            set
            {
                mjpl.Position = value;
            }
        }

        public int CurrentPlaylistLength
        {
            get
            {
                return mjpl.GetNumberFiles();
            }
        }

        /// <summary>
        /// Entries are lazy playlist-backed items; the array's runtime type is MediaItemFile[], so
        /// storing any other IMBItem into it would throw.
        /// </summary>
        public IMBItem[] CurrentPlaylist
        {
            get
            {
                int count = mjpl.GetNumberFiles();
                IMBItem[] playlist = new MediaItemFile[count];
                for (int i = 0; i < count; i++)
                {
                    playlist[i] = new MediaItemFile(mjpl, i);
                }
                return playlist;
            }
        }

        public IMBMixer Mixer
        {
            get { return this; }
        }

        /// <summary>
        /// Returns the same wrapper while the playing entry's key matches, so callers can compare
        /// by reference to spot a track change; a null file clears the cache.
        /// </summary>
        public IMBItem CurrentItem
        {
            get
            {
                MediaJukebox.IMJFileAutomation o = mjpl.GetFile(mjpl.Position);
                if (o == null)
                {
                    cur_item = null;
                    return null;
                }
                if (cur_item == null)
                {
                    cur_item = new MediaItemFile(o);
                    return cur_item;
                }
                else
                {
                    if (!Convert.ToString(o.GetKey()).Equals(cur_item.UniqueKey))
                    {
                        cur_item = new MediaItemFile(o);
                    }
                }
                return cur_item;
            }
        }

        /// <summary>
        /// The automation position is an int, so the long is narrowed on write.
        /// </summary>
        public long TrackPosition
        {
            get
            {
                return mjpb.Position;
            }
            set
            {
                mjpb.Position = (int)value;
            }
        }

        public void Pause()
        {
            mjpb.Pause();
        }

        public bool PlayState
        {
            get
            {
                return mjpb.State == MediaJukebox.MJPlaybackStates.Playing;
            }
            // Starting from Paused calls Pause again, relying on it to toggle back to playing;
            // from any other state Play is called, and false always pauses.
            set
            {
                if (value)
                {
                    if (mjpb.State == MediaJukebox.MJPlaybackStates.Paused)
                    {
                        mjpb.Pause();
                    }
                    else
                    {
                        mjpb.Play();
                    }
                }
                else
                {
                    mjpb.Pause();
                }
            }
        }

        public void PreviousTrack()
        {
            mjpb.Previous();
        }

        public void Play()
        {
            mjpb.Play();
        }

        public void NextTrack()
        {
            mjpb.Next();
        }

        public bool ContinuousState
        {
            get
            {
                return mjpl.Continuous;
            }
            set
            {
                mjpl.Continuous = value;
            }
        }

        public void Stop()
        {
            this.mjpb.Stop();
        }

        public bool ShuffleState
        {
            get
            {
                return mjpl.Shuffle;
            }
            set
            {
                mjpl.Shuffle = value;
            }
        }

        public bool EQOn
        {
            get
            {
                return mixer.EQOn;
            }
            set
            {
                mixer.EQOn = value;
            }
        }

        /// <summary>
        /// Fixed count reported to the host; GetEQBand and SetEQBand pass band indexes straight to
        /// the mixer.
        /// </summary>
        public int EQBandCount
        {
            get { return 11; }
        }

        public int GetEQBand(int band)
        {
            return mixer.GetEQBand(band);
        }

        public void SetEQBand(int band, int val)
        {
            mixer.SetEQBand(band, val);
        }

        public int Volume
        {
            get
            {
                return mixer.Volume;
            }
            set
            {
                mixer.Volume = value;
            }
        }

        public bool Mute
        {
            get
            {
                return mixer.Mute;
            }
            set
            {
                mixer.Mute = value;
            }
        }

        public int Balance
        {
            get
            {
                return mixer.Balance;
            }
            set
            {
                mixer.Balance = value;
            }
        }
    }

    public class JRMC15 : JRMCenterNewAllNode
    {
        public override int Version
        {
            get { return 15; }
        }
    }

    /// <summary>
    /// Sibling family to JRMCenter that differs in its installer key and executable name and keeps
    /// the base IsAllNode and server handling.
    /// </summary>
    public abstract class JRMCJukebox : JRMCPlugin
    {
        abstract public int Version { get; }

        #region Overrides of JRMC
        public override string Name
        {
            get { return string.Format("J River Media Jukebox {0}", Version); }
        }

        /// <summary>
        /// Like JRMCenter's lookup, reads only this version's key and does not check that the
        /// executable exists.
        /// </summary>
        protected override string FindJRMCPath()
        {
            RegistryKey mjRegKey = Registry.CurrentUser.OpenSubKey(string.Format(@"Software\J. River\Media Jukebox {0}\Installer", Version));
            if (mjRegKey == null)
            {
                return null;
            }

            string dir = (string)mjRegKey.GetValue("Install Directory");
            string path = string.Format(@"{0}\Media Jukebox {1}.exe", dir, Version);
            mjRegKey.Close();
            return path;
        }
        #endregion
    }
    public class JRMC14Jukebox : JRMCJukebox
    {
        #region Overrides of JRMCJukebox
        public override int Version
        {
            get { return 14; }
        }
        #endregion
    }

    public class JRMC14 : JRMCenterNewAllNode    
    {
        #region Overrides of JRMCenter
        public override int Version
        {
            get { return 14; }
        }
        #endregion
    }
    
    public class JRMC13 : JRMCenterNewAllNode
    {
        #region Overrides of JRMCenter
        public override int Version
        {
            get { return 13; }
        }
        #endregion
    }

    /// <summary>
    /// Derives from JRMCenter directly, so it keeps the stricter "All (" check from
    /// JRMCPlugin.IsAllNode.
    /// </summary>
    public class JRMC12 : JRMCenter
    {
        #region Overrides of JRMCenter
        public override int Version
        {
            get { return 12; }
        }
        #endregion
    }
}
