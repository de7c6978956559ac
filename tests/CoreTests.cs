/*
 * Checks the core library's parts that need no host: how DVDEntryMBItem turns a DVD node in
 * attribute or element form into fields, cover path, duration and sort order, how KeyCheck refuses
 * bad keys and reads a mode, and how the cover enums are written to XML. Each DVD test builds its
 * item from an XML string and an image folder.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using com.Jallalia.MediaBridge;
using Xunit;

// The parts share the registry, the discovery port and the player stand-ins: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.Jallalia.MediaBridge.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// The XML string's root element is the DVD node, so the markup must be well formed or
        /// LoadXml throws; imagePath is the folder searched for the cover.
        /// </summary>
        static DVDEntryMBItem Item(string imagePath, string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return new DVDEntryMBItem(imagePath, doc.DocumentElement);
        }

        /// <summary>
        /// A new GUID-named folder per call, so one test's cover files never show up in another's;
        /// the folders are left behind afterwards.
        /// </summary>
        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void DvdItemReadsAnAttributeStyleNode()
        {
            string dir = TempDir();
            // The empty file only has to exist: for ID 42 the cover is found as 42f.jpg in the
            // image folder.
            File.WriteAllText(Path.Combine(dir, "42f.jpg"), "");
            DVDEntryMBItem item = Item(dir, @"<DVD><ID>42</ID><SortTitle>Beta</SortTitle>
                <Notes>x [FILEPATH]D:\a.vob[/filepath] [filepath]D:\b.vob[/filepath]</Notes>
                <Discs><Disc><Location>Shelf</Location><Slot>3</Slot></Disc></Discs>
                <CollectionType>Owned</CollectionType><CollectionNumber>7</CollectionNumber>
                <Credits><Credit CreditSubtype='Writer' FirstName='W' LastName='R'/>
                  <Credit CreditSubtype='DIRECTOR' FirstName='Ada' LastName='Stone'/></Credits>
                <Studios><Studio>North</Studio></Studios><ProductionYear>1998</ProductionYear>
                <Rating>PG</Rating><RunningTime>95</RunningTime><Genres><Genre>Drama</Genre></Genres>
                <Overview>Story</Overview>
                <Actors><Actor FirstName='Ben' MiddleName='J.' LastName='Hale'/><Actor FirstName='Cora' LastName='Lind'/></Actors>
                <Features><FeatureSceneAccess>True</FeatureSceneAccess><FeatureOdd>True</FeatureOdd>
                  <FeatureGame>False</FeatureGame><FeatureTHXCertified>True</FeatureTHXCertified></Features></DVD>");

            // Filename is the first path between the FILEPATH tags of Notes, matched whatever
            // their case, so b.vob is ignored; Duration is RunningTime in seconds, 95 × 60 = 5700.
            Assert.Equal("42", item.UniqueKey);
            Assert.Equal(@"D:\a.vob", item.Filename);
            Assert.Equal(5700, item.Duration);
            Assert.Equal(dir + @"\42f.jpg", item.AlbumCover);
            // Director takes the credit whose subtype is Director in any case, skipping the
            // writer; Features names only known flags set True, so FeatureOdd and FeatureGame drop
            // out; an unknown field gives an empty string.
            string[] fields = { "Name", "Disc.Location", "Disc.Slot", "Collection.Type", "Collection.Number", "Director",
                "Studio", "Year", "ParentalRating", "Duration", "Genre", "Cast", "Synopsis", "Features", "Unknown" };
            string[] values = { "Beta", "Shelf", "3", "Owned", "7", "Ada Stone", "North", "1998", "PG", "95 minutes",
                "Drama", "Ben J. Hale, Cora Lind", "Story", "Scene access, THX certified", "" };
            for (int i = 0; i < fields.Length; i++)
                Assert.Equal(values[i], item[fields[i]]);
        }

        [Fact]
        public void DvdItemReadsAnElementStyleNodeWithoutFilepath()
        {
            string actors = "";
            for (int i = 1; i <= 12; i++)
                actors += "<Actor><FirstName>F" + i + "</FirstName><LastName>L</LastName></Actor>";
            DVDEntryMBItem item = Item(TempDir(), "<DVD><ID>7</ID><SortTitle>Alpha</SortTitle><Notes>none</Notes>"
                + "<Credits><Credit><FirstName>No</FirstName></Credit><Credit><CreditSubtype>Director</CreditSubtype><FirstName>Eli</FirstName><LastName>Moss</LastName></Credit></Credits>"
                + "<Actors>" + actors + "</Actors></DVD>");

            // Without FILEPATH in Notes the filename falls back to the sort title; no cover file
            // gives null and no RunningTime a duration of 0.
            Assert.Equal("Alpha", item.Filename);
            Assert.Null(item.AlbumCover);
            Assert.Equal(0, item.Duration);
            Assert.Equal("Eli Moss", item["Director"]);
            string cast = item["Cast"];
            // Twelve actors are given but the cast stops at ten, ending with F10 L.
            Assert.Equal(10, cast.Split(',').Length);
            Assert.EndsWith("F10 L", cast);
        }

        [Fact]
        public void DvdItemsSortBySortTitle()
        {
            DVDEntryMBItem[] items = { Item("", "<DVD><SortTitle>b</SortTitle></DVD>"), Item("", "<DVD><SortTitle>a</SortTitle></DVD>") };
            // Array.Sort uses the items' own ordering by SortTitle, so "a" ends up first though it
            // was added second.
            Array.Sort(items);
            Assert.Equal("a", items[0].Name);
        }

        [Fact]
        public void KeyCheckRefusesMalformedAndForeignKeysAndReadsTheMode()
        {
            // Refused in turn: a last group one letter short, a key without dashes, and a key of
            // the right shape that does not match the name.
            Assert.False(KeyCheck.CheckKey("Jane", "AAAAA-AAAAA-AAAAA-AAAA"));
            Assert.False(KeyCheck.CheckKey("Jane", "AAAAAAAAAAAAAAAAAAAAAAA"));
            Assert.False(KeyCheck.CheckKey("Jane", "ABCDE-FGHIJ-KLMNO-PQRST"));
            // GetMode reads the mode from the key alone; a key too short to hold one gives 0
            // instead of throwing.
            Assert.Equal(3u, KeyCheck.GetMode("AAAAA-AAAAA-AAAAA-AAAQE"));
            Assert.Equal(0u, KeyCheck.GetMode("AAAAA"));
        }

        [Fact]
        public void CoverSettingsAreStoredAsDigits()
        {
            // The cover enums are written as numbers, not member names: Back serializes as 1, and
            // 1 reads back as Full.
            StringWriter text = new StringWriter();
            new XmlSerializer(typeof(DVDCoverStyle)).Serialize(text, DVDCoverStyle.Back);
            Assert.Contains(">1<", text.ToString());
            XmlSerializer sizes = new XmlSerializer(typeof(DVDCoverSize));
            Assert.Equal(DVDCoverSize.Full, sizes.Deserialize(new StringReader("<DVDCoverSize>1</DVDCoverSize>")));
        }
    }
}
