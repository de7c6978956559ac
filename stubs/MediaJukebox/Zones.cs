// Stand-in for J. River Media Center's automation objects, a host program that cannot be had here:
// its zones, each with its own playing-now list, playback state and mixer.
using System.Collections.Generic;

namespace MediaJukebox
{
    public class MJZonesAutomation
    {
        private readonly MJZoneAutomation[] zones;

        public MJZonesAutomation(MJZoneAutomation[] zones)
        {
            this.zones = zones;
        }

        public int GetNumberZones()
        {
            return zones.Length;
        }

        public string GetZoneName(int index)
        {
            return zones[index].Name;
        }

        public IMJZoneAutomation GetZone(int index)
        {
            return zones[index];
        }

        /// <summary>
        /// Always answers zone 0 in this stub, whereas Media Center reports the index of whichever
        /// zone is active.
        /// </summary>
        public int GetActiveZone()
        {
            return 0;
        }
    }

    public class MJZoneAutomation : IMJZoneAutomation
    {
        private readonly MJPlaylistAutomation playlist;
        private readonly MJPlaybackAutomation playback;
        private readonly MJMixerAutomation mixer = new MJMixerAutomation();

        public MJZoneAutomation(MJAutomation player, string name)
        {
            Name = name;
            playlist = new MJPlaylistAutomation(player);
            playback = new MJPlaybackAutomation(playlist);
        }

        public string Name { get; private set; }

        public IMJCurPlaylistAutomation GetCurPlaylist()
        {
            return playlist;
        }

        public IMJPlaybackAutomation GetPlayback()
        {
            return playback;
        }

        public IMJMixerAutomation GetMixer()
        {
            return mixer;
        }
    }

    /// <summary>
    /// A list of files: a zone's playing-now list, or a playlist. Indexes past the end are held to it.
    /// </summary>
    public class MJPlaylistAutomation : IMJCurPlaylistAutomation
    {
        private readonly MJAutomation player;
        internal readonly List<IMJFileAutomation> Files = new List<IMJFileAutomation>();

        public MJPlaylistAutomation(MJAutomation player)
        {
            this.player = player;
        }

        public int Position { get; set; }
        public bool Continuous { get; set; }
        public bool Shuffle { get; set; }

        public int GetNumberFiles()
        {
            return Files.Count;
        }

        /// <summary>
        /// Null past the end, as on an empty list.
        /// </summary>
        public IMJFileAutomation GetFile(int index)
        {
            return index >= 0 && index < Files.Count ? Files[index] : null;
        }

        public void AddFile(string path, int index)
        {
            Files.Insert(System.Math.Min(index, Files.Count), player.FileFor(path));
        }

        public void RemoveFile(int index)
        {
            Files.RemoveAt(index);
        }

        public void RemoveAllFiles()
        {
            Files.Clear();
            Position = 0;
        }

        public void MoveFile(int from, int to)
        {
            IMJFileAutomation file = Files[from];
            Files.RemoveAt(from);
            Files.Insert(System.Math.Min(to, Files.Count), file);
        }
    }

    public class MJPlaybackAutomation : IMJPlaybackAutomation
    {
        private readonly MJPlaylistAutomation playlist;

        public MJPlaybackAutomation(MJPlaylistAutomation playlist)
        {
            this.playlist = playlist;
        }

        public MJPlaybackStates State { get; private set; }

        /// <summary>
        /// The position in the current track.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Plays the current file of the list from its start; an empty list stays stopped.
        /// </summary>
        public void Play()
        {
            // Play only changes State and Position in this stub; no file is opened or heard,
            // unlike Media Center.
            if (playlist.GetFile(playlist.Position) != null)
            {
                State = MJPlaybackStates.Playing;
                Position = 0;
            }
        }

        /// <summary>
        /// Pauses a playing track and resumes a paused one.
        /// </summary>
        public void Pause()
        {
            if (State == MJPlaybackStates.Playing)
                State = MJPlaybackStates.Paused;
            else if (State == MJPlaybackStates.Paused)
                State = MJPlaybackStates.Playing;
        }

        public void Stop()
        {
            State = MJPlaybackStates.Stopped;
            Position = 0;
        }

        public void Next()
        {
            if (playlist.Position < playlist.GetNumberFiles() - 1)
            {
                playlist.Position++;
                Position = 0;
            }
        }

        public void Previous()
        {
            if (playlist.Position > 0)
            {
                playlist.Position--;
                Position = 0;
            }
        }
    }

    public class MJMixerAutomation : IMJMixerAutomation
    {
        private readonly int[] bands = new int[11];

        public int Volume { get; set; }
        public bool Mute { get; set; }
        public int Balance { get; set; }
        public bool EQOn { get; set; }

        public int GetEQBand(int band)
        {
            return bands[band];
        }

        public void SetEQBand(int band, int value)
        {
            bands[band] = value;
        }
    }
}
