/*
 * Holds static dictionaries shared within the assembly, mapping string keys for artists, albums,
 * movies, series, seasons, episodes and genres to integers; none is created here, so each is null
 * until assigned.
 */
using System.Collections.Generic;
using com.Jallalia.MediaBridge.Plugin;

namespace MPBridge
{
    class FanartHandler
    {
        internal static Dictionary<string, int> ArtistIndex;

        internal static Dictionary<string, int> AlbumIndex;

        internal static Dictionary<string, int> MovieIndex;

        internal static Dictionary<string, int> SeriesIndex;

        internal static Dictionary<string, int> SeasonIndex;

        internal static Dictionary<string, int> EpisodeIndex;

        internal static Dictionary<string, int> GenreIndex;
    }
}
