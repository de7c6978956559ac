using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Plugin.JRMC;
using Microsoft.Win32;
using Xunit;

namespace com.Jallalia.MediaBridge.Tests
{
    /// <summary>
    /// One J River Media Center 18 plug-in, initialized with no player installed, for the whole class.
    /// </summary>
    public class JRMCFixture
    {
        /// <summary>
        /// The fixture starts one version 18 plug-in for the whole class, so every test here shares
        /// the same bridge, library file and registry settings.
        /// </summary>
        public readonly JRMCPlugin Bridge = JRMCTests.Start("J River Media Center 18");
    }

    /// <summary>
    /// Each test gets a fresh instance but the shared bridge, so anything a test changes on the
    /// bridge or in the registry is undone in Dispose.
    /// </summary>
    public class JRMCTests : IClassFixture<JRMCFixture>, IDisposable
    {
        const string Albums = @"Media Library\Audio\Album";
        /// <summary>
        /// The header row names the columns. Rows may stop early, and the missing trailing fields
        /// are left empty. Duration is in seconds: 185 reads back as "03:05" and 3700 as "61:40".
        /// </summary>
        const string Library = "Filename\tName\tArtist\tAlbum\tGenre\tYear\tDuration\tRating\tImage File\tMedia Type\tDate (month)\tDate (day)\tMood\n"
            + "a1\tOne\tAnn\tBlue\tJazz\t2001\t185\t3\tblue.jpg\tAudio\t4\t12\tcalm\n"
            + "a2\tTwo\tAnn\tBlue\tJazz\t2001\t3700\t0\t\tAudio\n"
            + "b1\tThree\tBob\tRed\tRock\t1999\t60\t0\t\tAudio\n"
            + "v1\tFilm\t\t\t\t\t\t\t\tVideo\n"
            + "p1\tPhoto\t\t\t\t\t\t\t\tImage\n";

        readonly JRMCPlugin bridge;
        readonly IMBInstance instance;
        readonly IMBZone zone;

        /// <summary>
        /// Zone 0's queue is cleared for every test so no test sees what an earlier one queued.
        /// </summary>
        public JRMCTests(JRMCFixture fixture)
        {
            bridge = fixture.Bridge;
            instance = bridge.CreateInstance();
            zone = instance.Zones[0];
            ((IFunctionClearPlayingNow)zone).ClearQueue();
        }

        /// <summary>
        /// Creates the named plug-in as the host does and initializes it over the test library.
        /// </summary>
        public static JRMCPlugin Start(string name)
        {
            // The library goes to a fresh temp file, and MJ_LIBRARY is set before Initialize runs
            // so the variable is already in place when the plug-in starts.
            string library = Path.GetTempFileName();
            File.WriteAllText(library, Library);
            Environment.SetEnvironmentVariable("MJ_LIBRARY", library);
            // List.Find gives null when no bridge has this name, and the Initialize call below
            // then throws.
            IMBBridge bridge = Examples.JRMCExample.Bridges().Find(b => b.Name == name);
            Assert.True(bridge.Initialize(null));
            return (JRMCPlugin)bridge;
        }

        /// <summary>
        /// Leaves the plug-in's settings as they were before the tests: not set.
        /// </summary>
        public void Dispose()
        {
            // ShowNodeAll lives on the shared bridge, so it is reset here or the "All" node would
            // leak into later tests.
            bridge.ShowNodeAll = false;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(MBSettings.Instance.RegistryRoot, true))
            {
                // Passing false to DeleteValue makes a value that was never saved no error.
                foreach (string name in new[] { "JRMC.AlwaysWait", "JRMC.ShowNodeAll", "JRMC.UseServer" })
                    key.DeleteValue(name, false);
            }
        }

        static string[] Names(IMBItem[] items)
        {
            return items.Select(i => i.Name).ToArray();
        }

        [Fact]
        public void HostFindsEveryBridgeWithItsName()
        {
            // Range(10, 9) yields versions 10 through 18. Ordinal sorting puts every "Center" name
            // before "Jukebox" because 'C' < 'J'.
            string[] expected = Enumerable.Range(10, 9).Select(v => "J River Media Center " + v)
                .Concat(new[] { "J River Media Jukebox 14" }).ToArray();
            Assert.Equal(expected, Examples.JRMCExample.Bridges().Select(b => b.Name).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void InitializeWithoutPlayerFindsTheViewNames()
        {
            // This list follows the declaration order of the RootPath values.
            Assert.Equal(new[] { @"Media Library\Audio", @"Media Library\Video", @"Media Library\Images", Albums,
                @"Media Library\Audio\Artist/Album", @"Media Library\Audio\Genre" },
                Enum.GetValues(typeof(RootPath)).Cast<RootPath>().Select(bridge.GetPath));
        }

        [Theory]
        [InlineData("J River Media Center 18", @"Media Center 18\Installer", "Install Directory", "Media Center 18.exe")]
        [InlineData("J River Media Center 11", @"Media Center 11\Installer", "Install Directory", "Media Center.exe")]
        [InlineData("J River Media Jukebox 14", @"Media Jukebox 14\Installer", "Install Directory", "Media Jukebox 14.exe")]
        [InlineData("J River Media Center 10", @"Media Jukebox", "MiniSkinConfigFile", "Media Jukebox.exe")]
        [InlineData("J River Media Center 10", @"Media Jukebox", "MiniSkinConfigFile", "Media Jukebox.exe", "Mini.xml")]
        public void InitializeStartsTheInstalledPlayer(string name, string key, string value, string exe, string skinFile = null)
        {
            // A GUID folder keeps each case's fake install apart from the others.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string skins = Path.Combine(dir, "Skins", "Mini");
            Directory.CreateDirectory(skins);
            if (skinFile != null)
                File.WriteAllText(skins = Path.Combine(skins, skinFile), "");
            string player = Path.Combine(dir, exe);
            // The fake player writes its arguments to "started" beside itself and stays alive for
            // 5 seconds, so the file proves Initialize launched it.
            File.WriteAllText(player, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/started\"\nexec sleep 5\n");
            // Waiting for chmod ensures the file is executable before Initialize tries to start
            // it.
            Process.Start("chmod", "+x \"" + player + "\"").WaitForExit();
            // Version 10 is found through the skin setting, so that value gets the skins path. The
            // other versions get the install directory.
            using (RegistryKey installer = Registry.CurrentUser.CreateSubKey(@"Software\J. River\" + key))
                installer.SetValue(value, value == "MiniSkinConfigFile" ? skins : dir);
            try
            {
                IMBZone[] zones = Start(name).CreateInstance().Zones;
                Assert.True(File.Exists(Path.Combine(dir, "started")));
                // Only version 18 reports two zones. Older players show one zone named after the
                // bridge.
                Assert.Equal(name.EndsWith("18") ? "Zone 1 Zone 2" : name, String.Join(" ", zones.Select(z => z.Name)));
            }
            finally
            {
                // Removing the whole J. River tree in finally clears the key even when an
                // assertion fails.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\J. River");
            }
        }

        [Fact]
        public void InitializeWithARemovedSkinFolderCreatesThePlayerObject()
        {
            // The GUID folder is never created, so the skin setting names a file inside a folder
            // that does not exist.
            using (RegistryKey installer = Registry.CurrentUser.CreateSubKey(@"Software\J. River\Media Jukebox"))
                installer.SetValue("MiniSkinConfigFile", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Mini.xml"));
            try
            {
                Assert.NotNull(Start("J River Media Center 10").JRMC);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\J. River");
            }
        }

        [Fact]
        public void SlowStartupClosesWithKeepWaitingOrGiveUp()
        {
            foreach (DialogResult answer in new[] { DialogResult.OK, DialogResult.Cancel })
            {
                SlowStartup win = new SlowStartup();
                // Shown fires once the dialog is up. Clicking the button with the wanted
                // DialogResult closes it and becomes the return value of ShowDialog.
                win.Shown += delegate
                {
                    win.Controls.OfType<CheckBox>().Single().Checked = true;
                    win.Controls.OfType<Button>().Single(b => b.DialogResult == answer).PerformClick();
                };
                Assert.Equal(answer, win.ShowDialog());
                // The check box is ticked before either button is clicked, so AlwaysWait must hold
                // for both OK and Cancel.
                Assert.True(win.AlwaysWait);
            }
        }

        [Fact]
        public void SettingsSavedFromTheControlAreReadByANewPlugin()
        {
            JRMC12 first = new JRMC12();
            JRMCConfigControl control = (JRMCConfigControl)first.GetConfigurationControl();
            // All three settings start false only because Dispose deleted their registry values
            // after the previous test.
            Assert.False(control.ShowNodeAll || control.WaitForever || control.UseServerIfAvailable);
            control.ShowNodeAll = control.WaitForever = control.UseServerIfAvailable = true;
            first.SaveConfiguration();

            // A new JRMC12 must read back what the first one saved to the registry.
            JRMC12 again = new JRMC12();
            Assert.True(again.AlwaysWait && again.ShowNodeAll && again.UseServerIfAvailable);
            control = (JRMCConfigControl)again.GetConfigurationControl();
            Assert.True(control.ShowNodeAll && control.WaitForever && control.UseServerIfAvailable);
        }

        [Fact]
        public void BrowseListsViewsFoldersAndFiles()
        {
            IMBItem[] albums = instance.GetChildren(Albums);
            Assert.Equal(new[] { "Blue", "Red" }, Names(albums));
            Assert.Equal("Ann", albums[0].Artist);
            Assert.Equal("2001", albums[0]["Year"]);
            Assert.Equal(new[] { "Ann", "Bob" }, Names(instance.GetChildren(@"Media Library\Audio\Artist/Album")));
            Assert.Equal(new[] { "Jazz", "Rock" }, Names(instance.GetChildren(@"Media Library\Audio\Genre")));
            Assert.Equal(new[] { "Film" }, Names(instance.GetChildren(@"Media Library\Video")));
            Assert.Equal(new[] { "Photo" }, Names(instance.GetChildren(@"Media Library\Images")));

            IMBItem[] files = instance.GetChildren(Albums + @"\Blue");
            Assert.True(files[0].IsFile);
            // Minutes are not folded into hours: 3700 s is 61 min 40 s, giving "61:40".
            Assert.Equal(new[] { "03:05", "61:40" }, files.Select(f => f["TrackLength"]));
            // The "Date (month)" and "Date (day)" columns are read back as Month and Day.
            Assert.Equal(new[] { "4", "12", "blue.jpg", "calm" }, new[] { "Month", "Day", "Image File", "Mood" }.Select(f => files[0][f]));
            files[0].Rating = 5;
            Assert.Equal(5, instance.GetChildren(Albums + @"\Blue")[0].Rating);
        }

        [Fact]
        public void AllNodeIsShownWithShowNodeAll()
        {
            bridge.ShowNodeAll = true;
            // The count in "All (3)" is the three audio files a1, a2 and b1.
            Assert.Equal(new[] { "All (3)", "Blue", "Red" }, Names(instance.GetChildren(Albums)));
        }

        [Fact]
        public void PlayFileReplacesAppendsAndInsertsAfterTheCurrent()
        {
            zone.PlayFile("a1", PlayMode.Replace, 0);
            zone.PlayFile("b1", PlayMode.Append, 0);
            zone.PlayFile("v1", PlayMode.Append, 0);
            // The queue here is [One, Three, Film]. Next with 1 puts Two after index 1, giving
            // [One, Three, Two, Film].
            zone.PlayFile("a2", PlayMode.Next, 1);
            Assert.Equal(new[] { "One", "Three", "Two", "Film" }, Names(zone.CurrentPlaylist));
            Assert.True(zone.Playback.PlayState);
        }

        [Fact]
        public void PlayLibraryReplacesTheQueueOfItsOwnZone()
        {
            zone.PlayLibrary(Albums + @"\Blue", -1, PlayMode.Replace);
            // The other zone is made current before it plays, and zone 0's queue must stay [One,
            // Two].
            instance.CurrentZoneNumber = 1;
            IMBZone other = instance.Zones[1];
            other.PlayLibrary(Albums + @"\Red", -1, PlayMode.Replace);
            Assert.Equal(new[] { "One", "Two" }, Names(zone.CurrentPlaylist));
            Assert.Equal(new[] { "Three" }, Names(other.CurrentPlaylist));
            Assert.True(other.Playback.PlayState);
            // A path outside the library is refused with false.
            Assert.False(zone.PlayLibrary("Elsewhere", -1, PlayMode.Replace));
        }

        [Fact]
        public void PlayLibraryAppendsInsertsAndPlaysNext()
        {
            zone.PlayFile("v1", PlayMode.Replace, 0);
            zone.PlayLibrary(Albums + @"\Red", -1, PlayMode.Append);
            // The index 1 picks only Two from Blue. In the asserted order it comes first, with
            // Photo right after it.
            zone.PlayLibrary(Albums + @"\Blue", 1, PlayMode.Insert);
            zone.PlayLibrary(@"Media Library\Images", -1, PlayMode.Next);
            Assert.Equal(new[] { "Two", "Photo", "Film", "Three" }, Names(zone.CurrentPlaylist));
        }

        [Fact]
        public void PlayingNowJumpsMovesAndRemoves()
        {
            // The queue is [One, Two, Three]. Index 2 on "Playing Now" with Replace jumps to
            // Three.
            zone.PlayLibrary(Albums + @"\All (3)", -1, PlayMode.Replace);
            zone.PlayLibrary("Playing Now", 2, PlayMode.Replace);
            Assert.Equal("Three", zone.CurrentItem.Name);
            zone.PlaylistPosition = 0;
            // Next with 2 moves Three after the current One, giving [One, Three, Two]. Remove 0
            // then drops One.
            zone.PlayLibrary("Playing Now", 2, PlayMode.Next);
            zone.PlayLibrary("Playing Now", 0, PlayMode.Remove);
            Assert.Equal(new[] { "Three", "Two" }, Names(zone.CurrentPlaylist));
        }

        [Fact]
        public void QueueKeepsItsCurrentItemAndBecomesAPlaylist()
        {
            zone.PlayFile("a1", PlayMode.Replace, 0);
            zone.PlayFile("a2", PlayMode.Append, 0);
            Assert.Equal(2, zone.CurrentPlaylistLength);
            Assert.Equal("Two", zone.GetCurrentPlaylistItem(1).Name);
            IMBItem current = zone.CurrentItem;
            // Reading CurrentItem twice must give the same object, not a new wrapper.
            Assert.Same(current, zone.CurrentItem);
            zone.PlaylistPosition = 1;
            Assert.Equal("Two", zone.CurrentItem.Name);

            ((IFunctionReorderPlayingNow)zone).ReorderPlayingNow(1, 0);
            ((IFunctionCreatePlayListFromQueue)zone).CreatePlaylistFromQueue("Saved");
            ((IFunctionClearPlayingNow)zone).ClearQueue();
            Assert.Null(zone.CurrentItem);
            zone.PlayLibrary(@"Playlists\Saved", -1, PlayMode.Replace);
            Assert.Equal(new[] { "Two", "One" }, Names(zone.CurrentPlaylist));
        }

        [Fact]
        public void TransportDrivesThePlayback()
        {
            zone.PlayLibrary(Albums + @"\All (3)", -1, PlayMode.Replace);
            IMBPlayback playback = zone.Playback;
            playback.TrackPosition = 5000;
            playback.Pause();
            Assert.False(playback.PlayState);
            playback.PlayState = true;
            Assert.True(playback.PlayState);
            // The track position of 5000 survives the pause and resume.
            Assert.Equal(5000, playback.TrackPosition);
            playback.NextTrack();
            playback.NextTrack();
            playback.PreviousTrack();
            // Starting from One, two steps forward and one back end on Two.
            Assert.Equal("Two", zone.CurrentItem.Name);
            playback.Stop();
            Assert.False(playback.PlayState);
            playback.Play();
            Assert.True(playback.PlayState);
            playback.ContinuousState = playback.ShuffleState = true;
            Assert.True(playback.ContinuousState && playback.ShuffleState);
        }

        [Fact]
        public void EachZoneHasItsOwnMixer()
        {
            IMBMixer first = instance.Zones[0].Mixer;
            IMBMixer second = instance.Zones[1].Mixer;
            first.Volume = 30;
            second.Volume = 70;
            first.Mute = first.EQOn = true;
            first.Balance = -10;
            first.SetEQBand(3, 6);
            // The EQ band set on zone 0 leaves the same band on zone 1 at 0. Each mixer has 11
            // bands.
            Assert.Equal(new[] { 30, 70, -10, 6, 0, 11 }, new[] { first.Volume, second.Volume, first.Balance,
                first.GetEQBand(3), second.GetEQBand(3), first.EQBandCount });
            Assert.True(first.Mute && first.EQOn && !second.Mute);
        }

        [Fact]
        public void GroupedFolderStandsForItsAlbumAndSortsByIt()
        {
            MediaJukebox.MJFilesAutomation files = bridge.JRMC.GetViewItem(Albums + @"\All (3)").GetFiles();
            // File 2 is Three on Red and file 0 is One on Blue. The array is built in reverse so
            // that sorting by album has to swap them.
            GroupedMediaItemFolder[] folders = { new GroupedMediaItemFolder(files.GetFile(2)), new GroupedMediaItemFolder(files.GetFile(0)) };
            Array.Sort(folders);
            Assert.Equal(new[] { "Blue", "Red" }, Names(folders));
            Assert.False(folders[0].IsFile);
            Assert.Equal("Ann", folders[0].Artist);
        }
    }
}
