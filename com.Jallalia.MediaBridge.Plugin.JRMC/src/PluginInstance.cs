using System;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
    /// <summary>
    /// The host's connection to the player a JRMCPlugin drives: its zones, and the items below a
    /// library path.
    /// </summary>
    public class PluginInstance : IMBInstance
    {
        private JRMCPlugin plugin;
        private IMBZone[] zones;

        public PluginInstance(JRMCPlugin plugin)
        {
            this.plugin = plugin;
        }

        public MediaJukebox.MJAutomation JRMC
        {
            get { return plugin.JRMC; }
        }

        /// <summary>
        /// Only the versioned Media Center players (12 to 18) have zones with their own queue,
        /// playback and mixer.
        /// </summary>
        public bool SupportsDiscreteZones
        {
            get { return plugin is JRMCenter; }
        }

        public bool SupportsDiscreteZoneMixers
        {
            get { return plugin is JRMCenter; }
        }

        public bool AlwaysUseFullPlay
        {
            get;
            set;
        }

        public int CurrentZoneNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Made on first use: one Zone per player zone where zones are discrete, else one Zone named
        /// after the plug-in.
        /// </summary>
        public IMBZone[] Zones
        {
            get
            {
                if (zones == null)
                {
                    if (SupportsDiscreteZones)
                    {
                        MediaJukebox.MJZonesAutomation mjzones = JRMC.GetZones();
                        zones = new IMBZone[mjzones.GetNumberZones()];
                        for (int i = 0; i < zones.Length; i++)
                            zones[i] = new Zone(this, mjzones.GetZoneName(i), mjzones.GetZone(i));
                    }
                    else
                    {
                        zones = new IMBZone[] { new Zone(this, plugin.Name, null) };
                    }
                }
                return zones;
            }
        }

        /// <summary>
        /// The player's "All" node, when it comes first, is left out unless ShowNodeAll is set.
        /// </summary>
        public IMBItem[] GetChildren(string path)
        {
            IMBItem[] children = new MediaItemFolder(JRMC.GetViewItem(path)).Children;
            if (plugin.ShowNodeAll || children.Length == 0 || children[0].IsFile || !plugin.IsAllNode(children[0].Name))
                return children;
            IMBItem[] rest = new IMBItem[children.Length - 1];
            Array.Copy(children, 1, rest, 0, rest.Length);
            return rest;
        }
    }
}
