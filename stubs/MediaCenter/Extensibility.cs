// Stand-in for Windows Media Center, the program that hosts the add-in, which cannot be had here:
// its mixer, its pages and what it plays. The host records what it is asked in HostControl.Log.
using System;
using System.Collections.Generic;
using Microsoft.MediaCenter.AddIn;

namespace Microsoft.MediaCenter.Extensibility
{
    public enum MediaType
    {
        Audio = 1,
        Video = 2
    }

    public static class PageId
    {
        public static readonly Guid Start = new Guid("5a9c1d52-0d6e-4c1b-9f43-1f7f6d2b0a01");
        public static readonly Guid SlideShow = new Guid("5a9c1d52-0d6e-4c1b-9f43-1f7f6d2b0a02");
    }

    public static class PageId2
    {
        public static readonly Guid PhotoDetails = new Guid("5a9c1d52-0d6e-4c1b-9f43-1f7f6d2b0a03");
    }

    /// <summary>
    /// The names of the entries of MediaExperience.MediaMetadata.
    /// </summary>
    public static class MediaProperties
    {
        public const string MediaType = "MediaType";
    }

    /// <summary>
    /// The host's volume, which moves one step at a time between 0 and 100.
    /// </summary>
    public class AudioMixer
    {
        public AudioMixer()
        {
            Volume = 50;
        }

        public int Volume { get; private set; }

        public void VolumeUp()
        {
            Volume = Math.Min(Volume + 1, 100);
        }

        public void VolumeDown()
        {
            Volume = Math.Max(Volume - 1, 0);
        }
    }

    public class MediaExperience
    {
        public MediaExperience(MediaType type)
        {
            MediaMetadata = new Dictionary<string, object> { { MediaProperties.MediaType, type.ToString() } };
        }

        /// <summary>
        /// What plays, by MediaProperties name: its MediaType is the name of its type.
        /// </summary>
        public IDictionary<string, object> MediaMetadata { get; private set; }

        public bool IsFullScreen { get; private set; }

        public void GoToFullScreen()
        {
            IsFullScreen = true;
        }
    }

    public class HostControl
    {
        private static readonly Dictionary<Guid, string> pages = new Dictionary<Guid, string>
        {
            { PageId.Start, "Start" }, { PageId.SlideShow, "SlideShow" }, { PageId2.PhotoDetails, "PhotoDetails" }
        };

        private readonly AddInHost host;

        /// <summary>
        /// Pages navigated, media played and dialogs shown, in order.
        /// </summary>
        public readonly List<string> Log = new List<string>();

        public HostControl(AddInHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// What the user answers to the next dialog.
        /// </summary>
        public int DialogAnswer { get; set; }

        /// <summary>
        /// Goes to a page the host has and answers 0; any other page is refused with -1.
        /// </summary>
        public int NavigateToPage(Guid page, object parameters)
        {
            string name;
            if (!pages.TryGetValue(page, out name))
                return -1;
            Log.Add(String.Format("page {0} {1}", name, parameters).TrimEnd());
            return 0;
        }

        /// <summary>
        /// Plays the media, or queues it after what plays when add is set, in a new experience
        /// that is not full screen.
        /// </summary>
        public bool PlayMedia(MediaType type, object media, bool add)
        {
            Log.Add(String.Format("play {0} {1}{2}", type, media, add ? " (add)" : ""));
            host.CurrentExperience = new MediaExperience(type);
            return true;
        }

        public int Dialog(string text, string caption, int buttons, int timeout, bool modal)
        {
            Log.Add(String.Format("dialog {0}: {1}", caption, text));
            return DialogAnswer;
        }
    }
}
