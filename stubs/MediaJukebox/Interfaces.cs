// Stand-in for J. River Media Center's automation objects, a host program that cannot be had here:
// the interfaces the plug-in calls, with only the members it uses.
using System;

namespace MediaJukebox
{
    [Flags]
    public enum MJImageFileFlags
    {
        local = 1,
        Cache = 2,
        Best = 4
    }

    public enum MJPlaybackStates
    {
        Stopped,
        Playing,
        Paused
    }

    public interface IMJFileAutomation
    {
        string Filename { get; }
        string Name { get; }
        string Artist { get; }
        string Album { get; }
        string AlbumArtist { get; }
        int Year { get; }
        int Duration { get; }
        int Rating { get; set; }
        string Get(string field, bool formatted);
        string GetImageFile(MJImageFileFlags flags);
        int GetKey();
    }

    public interface IMJFilesAutomation
    {
        int GetNumberFiles();
        IMJFileAutomation GetFile(int index);
    }

    public interface IMJViewItemAutomation
    {
        string GetName();
        int GetNumberChildren();
        MJViewItemAutomation GetChild(int index);
        MJFilesAutomation GetFiles();
    }

    public interface IMJPlaylistAutomation
    {
        void AddFile(string path, int index);
    }

    public interface IMJCurPlaylistAutomation : IMJFilesAutomation, IMJPlaylistAutomation
    {
        int Position { get; set; }
        bool Continuous { get; set; }
        bool Shuffle { get; set; }
        void RemoveFile(int index);
        void RemoveAllFiles();
        void MoveFile(int from, int to);
    }

    public interface IMJPlaylistsAutomation
    {
        IMJPlaylistAutomation CreatePlaylist(string parent, string name);
    }

    public interface IMJPlaybackAutomation
    {
        MJPlaybackStates State { get; }
        int Position { get; set; }
        void Play();
        void Pause();
        void Stop();
        void Next();
        void Previous();
    }

    public interface IMJMixerAutomation
    {
        int Volume { get; set; }
        bool Mute { get; set; }
        int Balance { get; set; }
        bool EQOn { get; set; }
        int GetEQBand(int band);
        void SetEQBand(int band, int value);
    }

    public interface IMJZoneAutomation
    {
        IMJCurPlaylistAutomation GetCurPlaylist();
        IMJPlaybackAutomation GetPlayback();
        IMJMixerAutomation GetMixer();
    }
}
