/*
 * Stands in for the host: Bridges loads the plug-in assembly by name and instantiates its concrete
 * IMBBridge types, and Run picks one by Name, initializes it with no parent form, prints its root
 * paths, zones and albums, then replaces zone 0's queue with the first album and prints the queue,
 * current item, play state and volume.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using com.Jallalia.MediaBridge.Plugin;

namespace Examples
{
    /// <summary>
    /// Does the host's part for the J. River plug-in: finds its bridges, starts one and plays an album.
    /// </summary>
    public static class JRMCExample
    {
        /// <summary>
        /// Every IMBBridge class of the plug-in assembly, created as the host does (some are internal).
        /// </summary>
        public static List<IMBBridge> Bridges()
        {
            List<IMBBridge> bridges = new List<IMBBridge>();
            foreach (Type type in Assembly.Load("com.Jallalia.MediaBridge.Plugin.JRMC").GetTypes())
            {
                if (!type.IsAbstract && typeof(IMBBridge).IsAssignableFrom(type))
                    bridges.Add((IMBBridge)Activator.CreateInstance(type, true));
            }
            return bridges;
        }

        public static void Run(string name)
        {
            // An unknown name makes Find return null, so Initialize throws NullReferenceException.
            IMBBridge bridge = Bridges().Find(b => b.Name == name);
            bridge.Initialize(null);
            foreach (RootPath path in Enum.GetValues(typeof(RootPath)))
                Console.WriteLine("{0}: {1}", path, bridge.GetPath(path));

            IMBInstance instance = bridge.CreateInstance();
            foreach (IMBZone zone in instance.Zones)
                Console.WriteLine("zone: {0}", zone.Name);
            IMBItem[] albums = instance.GetChildren(bridge.GetPath(RootPath.Albums));
            foreach (IMBItem album in albums)
                Console.WriteLine("album: {0} by {1}", album.Name, album.Artist);

            IMBZone player = instance.Zones[0];
            // The path is the Albums root, a backslash and the first album's name; an empty album
            // list throws IndexOutOfRangeException here.
            player.PlayLibrary(bridge.GetPath(RootPath.Albums) + "\\" + albums[0].Name, -1, PlayMode.Replace);
            foreach (IMBItem item in player.CurrentPlaylist)
                Console.WriteLine("queued: {0} {1}", item.Name, item["TrackLength"]);
            Console.WriteLine("current: {0}", player.CurrentItem.Name);
            Console.WriteLine("playing: {0}", player.Playback.PlayState);
            Console.WriteLine("volume: {0}", player.Mixer.Volume);
        }
    }
}
