// Stand-in for J. River Media Center's automation objects, a host program that cannot be had here.
// Its library is the tab-separated file that MJ_LIBRARY names: a header of field names, then one
// file a line. It has two zones; zone 0 is active and serves the application-level calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaJukebox
{
    public class MJAutomation
    {
        private readonly List<MJFileAutomation> library = new List<MJFileAutomation>();
        private readonly MJViewItemAutomation root;
        private readonly MJViewItemAutomation playlists;
        private readonly MJZoneAutomation[] zones;
        private int unknownFiles;

        /// <summary>
        /// Views: "Media Library" holds Audio, Video and Images; Audio holds the schemes Album,
        /// Artist/Album and Genre, each starting with an "All (n)" node. "Playlists" holds the
        /// playlists made by CreatePlaylist.
        /// </summary>
        public MJAutomation()
        {
            string file = Environment.GetEnvironmentVariable("MJ_LIBRARY");
            if (!String.IsNullOrEmpty(file))
            {
                string[] lines = File.ReadAllLines(file);
                string[] header = lines[0].Split('\t');
                foreach (string line in lines.Skip(1).Where(l => l.Length > 0))
                    library.Add(new MJFileAutomation(library.Count, header, line.Split('\t')));
            }
            zones = new MJZoneAutomation[] { new MJZoneAutomation(this, "Zone 1"), new MJZoneAutomation(this, "Zone 2") };

            root = new MJViewItemAutomation(this, "", null);
            MJViewItemAutomation media = root.Add("Media Library", null);
            MJViewItemAutomation audio = media.Add("Audio", null);
            AddScheme(audio.Add("Album", null), Of("Audio"), "Album");
            AddScheme(audio.Add("Artist/Album", null), Of("Audio"), "Artist", "Album");
            AddScheme(audio.Add("Genre", null), Of("Audio"), "Genre");
            media.Add("Video", Of("Video"));
            media.Add("Images", Of("Image"));
            playlists = root.Add("Playlists", null);
        }

        private List<IMJFileAutomation> Of(string mediaType)
        {
            return library.Where(f => f.Get("Media Type", false) == mediaType).ToList<IMJFileAutomation>();
        }

        private static void AddScheme(MJViewItemAutomation scheme, List<IMJFileAutomation> files, params string[] fields)
        {
            scheme.Add(String.Format("All ({0})", files.Count), files);
            AddLevel(scheme, files, fields, 0);
        }

        /// <summary>
        /// One node per value of the field, in order, down to the files of the last field.
        /// </summary>
        private static void AddLevel(MJViewItemAutomation node, List<IMJFileAutomation> files, string[] fields, int level)
        {
            foreach (var group in files.GroupBy(f => f.Get(fields[level], false)).OrderBy(g => g.Key))
            {
                if (level == fields.Length - 1)
                    node.Add(group.Key, group.ToList());
                else
                    AddLevel(node.Add(group.Key, null), group.ToList(), fields, level + 1);
            }
        }

        /// <summary>
        /// The library file with this name; a path that is not in the library becomes a file named
        /// after it.
        /// </summary>
        internal IMJFileAutomation FileFor(string path)
        {
            MJFileAutomation file = library.Find(f => f.Filename == path);
            if (file != null)
                return file;
            return new MJFileAutomation(library.Count + unknownFiles++, new[] { "Filename", "Name" }, new[] { path, path });
        }

        internal MJZoneAutomation ActiveZone
        {
            get { return zones[0]; }
        }

        /// <summary>
        /// The view at the path or, where there is none, the nearest one above it.
        /// </summary>
        public MJViewItemAutomation GetViewScheme(string path)
        {
            MJViewItemAutomation view = root;
            foreach (string name in path.Split('\\'))
            {
                MJViewItemAutomation child = view.Find(name);
                if (child == null)
                    break;
                view = child;
            }
            return view;
        }

        /// <summary>
        /// The view at the path, or an empty one where there is none.
        /// </summary>
        public MJViewItemAutomation GetViewItem(string path)
        {
            MJViewItemAutomation view = root;
            foreach (string name in path.Split('\\'))
            {
                view = view.Find(name);
                if (view == null)
                    return new MJViewItemAutomation(this, name, null);
            }
            return view;
        }

        /// <summary>
        /// There is no program window here to show.
        /// </summary>
        public void ShowProgram(int show)
        {
        }

        public IMJPlaylistsAutomation GetPlaylists()
        {
            return new MJPlaylistsAutomation(this, playlists);
        }

        public MJZonesAutomation GetZones()
        {
            return new MJZonesAutomation(zones);
        }

        public IMJMixerAutomation GetMJMixer()
        {
            return ActiveZone.GetMixer();
        }

        public IMJCurPlaylistAutomation GetCurPlaylist()
        {
            return ActiveZone.GetCurPlaylist();
        }

        public IMJPlaybackAutomation GetPlayback()
        {
            return ActiveZone.GetPlayback();
        }
    }

    /// <summary>
    /// The class the plug-in creates when no running player is registered.
    /// </summary>
    public class MJAutomationClass : MJAutomation
    {
    }

    public class MJFileAutomation : IMJFileAutomation
    {
        private readonly int key;
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        public MJFileAutomation(int key, string[] names, string[] values)
        {
            this.key = key;
            for (int i = 0; i < names.Length && i < values.Length; i++)
                fields[names[i]] = values[i];
        }

        public string Filename { get { return Get("Filename", false); } }
        public string Name { get { return Get("Name", false); } }
        public string Artist { get { return Get("Artist", false); } }
        public string Album { get { return Get("Album", false); } }
        public string AlbumArtist { get { return Get("Album Artist", false); } }
        public int Year { get { return Number("Year"); } }
        public int Duration { get { return Number("Duration"); } }

        public int Rating
        {
            get { return Number("Rating"); }
            set { fields["Rating"] = value.ToString(); }
        }

        private int Number(string field)
        {
            int value;
            int.TryParse(Get(field, false), out value);
            return value;
        }

        /// <summary>
        /// Any field of the library file; one it does not have is "".
        /// </summary>
        public string Get(string field, bool formatted)
        {
            string value;
            return fields.TryGetValue(field, out value) ? value : "";
        }

        public string GetImageFile(MJImageFileFlags flags)
        {
            return Get("Image File", false);
        }

        public int GetKey()
        {
            return key;
        }
    }

    public class MJFilesAutomation : IMJFilesAutomation
    {
        private readonly MJAutomation player;
        private readonly List<IMJFileAutomation> files;

        public MJFilesAutomation(MJAutomation player, List<IMJFileAutomation> files)
        {
            this.player = player;
            this.files = files;
        }

        public int GetNumberFiles()
        {
            return files.Count;
        }

        public IMJFileAutomation GetFile(int index)
        {
            return files[index];
        }

        /// <summary>
        /// Fills the active zone with these files and plays from the given one.
        /// </summary>
        public void Play(int index)
        {
            IMJCurPlaylistAutomation queue = player.ActiveZone.GetCurPlaylist();
            queue.RemoveAllFiles();
            foreach (IMJFileAutomation file in files)
                queue.AddFile(file.Filename, queue.GetNumberFiles());
            queue.Position = index;
            player.ActiveZone.GetPlayback().Play();
        }
    }

    /// <summary>
    /// A view holds either files or child views.
    /// </summary>
    public class MJViewItemAutomation : IMJViewItemAutomation
    {
        private readonly MJAutomation player;
        private readonly string name;
        private readonly List<IMJFileAutomation> files;
        private readonly List<MJViewItemAutomation> children = new List<MJViewItemAutomation>();

        public MJViewItemAutomation(MJAutomation player, string name, List<IMJFileAutomation> files)
        {
            this.player = player;
            this.name = name;
            this.files = files ?? new List<IMJFileAutomation>();
        }

        internal MJViewItemAutomation Add(string childName, List<IMJFileAutomation> childFiles)
        {
            MJViewItemAutomation child = new MJViewItemAutomation(player, childName, childFiles);
            children.Add(child);
            return child;
        }

        internal MJViewItemAutomation Find(string childName)
        {
            return children.Find(c => c.name == childName);
        }

        public string GetName()
        {
            return name;
        }

        public int GetNumberChildren()
        {
            return children.Count;
        }

        public MJViewItemAutomation GetChild(int index)
        {
            return children[index];
        }

        public MJFilesAutomation GetFiles()
        {
            return new MJFilesAutomation(player, files);
        }
    }

    public class MJPlaylistsAutomation : IMJPlaylistsAutomation
    {
        private readonly MJAutomation player;
        private readonly MJViewItemAutomation folder;

        public MJPlaylistsAutomation(MJAutomation player, MJViewItemAutomation folder)
        {
            this.player = player;
            this.folder = folder;
        }

        /// <summary>
        /// The new playlist is the view "Playlists\name".
        /// </summary>
        public IMJPlaylistAutomation CreatePlaylist(string parent, string name)
        {
            MJPlaylistAutomation playlist = new MJPlaylistAutomation(player);
            folder.Add(name, playlist.Files);
            return playlist;
        }
    }
}
