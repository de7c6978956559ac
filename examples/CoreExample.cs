/*
 * Two console demos of core classes: Dvd loads an XML catalogue, wraps every DVD element in a
 * DVDEntryMBItem, sorts the list and prints each item's name, key, file, duration, cover and
 * Fields values; Key prints what KeyCheck returns for a name and key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using com.Jallalia.MediaBridge;

namespace Examples
{
    static class CoreExample
    {
        static readonly string[] Fields = { "Disc.Location", "Disc.Slot", "Collection.Type", "Collection.Number",
            "Director", "Studio", "Year", "ParentalRating", "Duration", "Genre", "Cast", "Synopsis", "Features" };

        /// <summary>
        /// Lists the DVD nodes of a catalogue file sorted by sort title, with their fields. Covers are
        /// looked for in the image folder, by default the catalogue's own.
        /// </summary>
        public static void Dvd(string catalogue, string imageFolder)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(catalogue);
            // GetFullPath comes first because GetDirectoryName of a bare name such as dvd.xml is
            // an empty string, while the full path yields the current directory.
            if (imageFolder == null)
                imageFolder = Path.GetDirectoryName(Path.GetFullPath(catalogue));

            List<DVDEntryMBItem> items = new List<DVDEntryMBItem>();
            foreach (XmlNode node in doc.SelectNodes("//DVD"))
                items.Add(new DVDEntryMBItem(imageFolder, node));
            // Sort with no comparer uses the items' own IComparable ordering and throws
            // InvalidOperationException if the type lacks one.
            items.Sort();

            foreach (DVDEntryMBItem item in items)
            {
                Console.WriteLine("{0} (key {1})", item.Name, item.UniqueKey);
                Console.WriteLine("  File: {0}", item.Filename);
                Console.WriteLine("  Seconds: {0}", item.Duration);
                Console.WriteLine("  Cover: {0}", item.AlbumCover ?? "none");
                foreach (string field in Fields)
                    Console.WriteLine("  {0}: {1}", field, item[field]);
            }
        }

        public static void Key(string name, string key)
        {
            Console.WriteLine("accepted: {0}", KeyCheck.CheckKey(name, key));
            Console.WriteLine("mode: {0}", KeyCheck.GetMode(key));
        }
    }
}
