/*
 * Drives the Media Center add-in as the bridge does: a class fixture launches one NRMBMCHandler on
 * a test AddInHost and connects to it over remoting, and each test calls through that proxy and
 * checks the host's log or state. Because the fixture and its host last across tests, each test
 * clears the log first. One test runs a second add-in in its own application domain to see the
 * port move on and the connection drop on unload.
 */
using System;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using com.Jallalia.MediaBridge.Plugin.WXPMCE;
using Examples;
using Microsoft.MediaCenter.AddIn;
using Microsoft.MediaCenter.Extensibility;
using Xunit;

namespace com.Jallalia.MediaBridge.Tests
{
    /// <summary>
    /// One add-in launched for the whole class, reached over remoting as the bridge does.
    /// </summary>
    public class MediaCenterFixture : IDisposable
    {
        public readonly AddInHost Host = new AddInHost();
        public readonly NRMBMCHandler AddIn = new NRMBMCHandler();
        public readonly Thread Launch;
        public readonly object Port;
        public readonly AbstractHandler Handler;

        public MediaCenterFixture()
        {
            // Launch has to come first: the port is read and the handler reached only once the
            // add-in is running.
            Launch = MediaCenterExample.Launch(AddIn, Host);
            Port = MediaCenterExample.Published("Port");
            Handler = MediaCenterExample.Connect(MediaCenterExample.Url());
        }

        public void Dispose()
        {
            MediaCenterExample.Unload(AddIn, Launch);
        }
    }

    /// <summary>
    /// A second add-in, in an application domain of its own as in a host of its own.
    /// </summary>
    public class SecondAddIn : MarshalByRefObject
    {
        /// <summary>
        /// These stay in the second domain; only the URL string comes back to the test, and Unload
        /// is called across the domain boundary through the proxy.
        /// </summary>
        NRMBMCHandler addIn = new NRMBMCHandler();
        Thread launch;

        public string Launch()
        {
            launch = MediaCenterExample.Launch(addIn, new AddInHost());
            return MediaCenterExample.Url();
        }

        public void Unload()
        {
            MediaCenterExample.Unload(addIn, launch);
        }
    }

    public class MediaCenterTests : IClassFixture<MediaCenterFixture>
    {
        readonly MediaCenterFixture fixture;
        readonly AbstractHandler handler;
        readonly HostControl control;

        /// <summary>
        /// xUnit builds a new test class per test but shares the fixture, so the log is emptied
        /// here to hold only this test's calls.
        /// </summary>
        public MediaCenterTests(MediaCenterFixture fixture)
        {
            this.fixture = fixture;
            handler = fixture.Handler;
            control = fixture.Host.HostControl;
            control.Log.Clear();
        }

        /// <summary>
        /// Leaves media of the given type playing full screen, then clears the log so only the
        /// calls under test remain.
        /// </summary>
        void Playing(MediaType type)
        {
            control.PlayMedia(type, "before", false);
            fixture.Host.CurrentExperience.GoToFullScreen();
            control.Log.Clear();
        }

        [Fact]
        public void LaunchPublishesTheHandlerOnTheFirstFreePort()
        {
            // 25001 is the first free port, and a freshly launched add-in reports volume 50.
            Assert.Equal(25001, fixture.Port);
            Assert.Equal(50, handler.Volume);
        }

        [Fact]
        public void SecondAddInTakesTheNextPortAndUninitializeDisconnectsIt()
        {
            // The new domain gets this domain's setup so it loads the same assemblies; its add-in
            // finds 25001 held by the fixture and takes 25002.
            AppDomain domain = AppDomain.CreateDomain("second", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                SecondAddIn second = (SecondAddIn)domain.CreateInstanceAndUnwrap(typeof(SecondAddIn).Assembly.FullName, typeof(SecondAddIn).FullName);
                string url = second.Launch();
                Assert.StartsWith("tcp://localhost:25002/", url);
                AbstractHandler other = MediaCenterExample.Connect(url);
                other.Volume = 51;
                second.Unload();
                // After Unload the proxy fails with RemotingException; the finally unloads the
                // domain even when an assertion fails.
                Assert.Throws<RemotingException>(() => other.Volume);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public async Task VolumeStepsTheHostMixerToTheTargetOrItsEnd()
        {
            handler.Volume = 60;
            Assert.Equal(60, fixture.Host.AudioMixer.Volume);
            // Targets past either end must still finish, each within ten seconds, because stepping
            // halts at the mixer's end; after -5 the volume reads 0.
            foreach (int target in new[] { 150, -5 })
            {
                Task set = Task.Run(() => handler.Volume = target);
                Assert.Same(set, await Task.WhenAny(set, Task.Delay(10000)));
            }
            Assert.Equal(0, handler.Volume);
            handler.Volume = 20;
            Assert.Equal(20, handler.Volume);
        }

        [Fact]
        public void AudioPlaysEachFileQueuingAllButAReplacingFirst()
        {
            Playing(MediaType.Audio);
            // Type 1 is audio: the first file replaces what plays, the rest are added and the file
            // count is returned; with the last argument true even the first file is added.
            Assert.Equal(2, handler.PlayMediaList(1, new[] { @"C:\a.mp3", "b.mp3" }, false));
            Assert.Equal(1, handler.PlayMediaList(1, new[] { "c.mp3" }, true));
            Assert.Equal(new[] { @"play Audio C:\\a.mp3", "play Audio b.mp3 (add)", "play Audio c.mp3 (add)" }, control.Log);
        }

        [Fact]
        public void AudioOverFullScreenVideoGoesToStartFirst()
        {
            // Audio asked for over full-screen video goes to the Start page before playing.
            Playing(MediaType.Video);
            handler.PlayMediaList(1, new[] { "a.mp3" }, false);
            Assert.Equal(new[] { "page Start", "play Audio a.mp3" }, control.Log);
        }

        [Fact]
        public void VideoPlaysThenGoesFullScreen()
        {
            // Type 2 is video: it plays, then the experience goes full screen.
            Assert.Equal(1, handler.PlayMediaList(2, new[] { "v.avi" }, false));
            Assert.Equal(new[] { "play Video v.avi" }, control.Log);
            Assert.True(fixture.Host.CurrentExperience.IsFullScreen);
        }

        [Fact]
        public void PhotosStartASlideShowOrOpenTheOnePhoto()
        {
            // Type 9 is photos: two files start a slide show of the first one's folder, a single
            // file opens its details page.
            Assert.Equal(2, handler.PlayMediaList(9, new[] { "/photos/a.jpg", "/photos/b.jpg" }, false));
            Assert.Equal(1, handler.PlayMediaList(9, new[] { "/photos/a.jpg" }, false));
            Assert.Equal(new[] { "page SlideShow /photos", "page PhotoDetails /photos/a.jpg" }, control.Log);
        }

        [Fact]
        public void GoPageAndDialogAnswerAsTheHostDoes()
        {
            // GoPage is true for a known page and false for an unknown GUID; Dialog returns the
            // answer the host was set to give and logs caption, then text.
            Assert.True(handler.GoPage(PageId.Start, null));
            Assert.False(handler.GoPage(Guid.NewGuid(), null));
            control.DialogAnswer = 2;
            Assert.Equal(2, handler.Dialog("Sure?", "Bridge", 1, 0, true));
            Assert.Equal(new[] { "page Start", "dialog Bridge: Sure?" }, control.Log);
        }
    }
}
