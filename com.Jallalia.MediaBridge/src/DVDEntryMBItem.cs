/*
 * Wraps one XML movie record as a video media item. The constructor reads the ID, sort title and a
 * file path from the record's Notes once and keeps them. Every other detail is queried from the
 * stored node each time it is asked for, mostly through the string indexer. Credits and actors are
 * read from attributes when those exist, and from child elements otherwise. The cover image path
 * is built from the image folder and the key, and is kept once the file is found.
 */
using System;
using System.Text;
using System.Xml;
using com.Jallalia.MediaBridge.Plugin;

namespace com.Jallalia.MediaBridge {
	public class DVDEntryMBItem : IMBItem, IComparable {
		private const int MaxCastMembers = 10;
		private string image;
		private string image_path;
		private String key;
		private string location;
		private string name;
		private XmlNode node;

		#region parsing helpers

		/// <summary>
		/// Returns the text between the first [filepath] and [/filepath] tags, ignoring case. The
		/// lazy match stops at the nearest closing tag, so
		/// "x[filepath]C:\m.avi[/filepath][filepath]y[/filepath]" yields "C:\m.avi". Because '.'
		/// does not cross a newline, the path must sit on one line. With no match the result is "".
		/// </summary>
		private static string ExtractPath(string input) {
			System.Text.RegularExpressions.Regex matcher =
				new System.Text.RegularExpressions.Regex("\\[filepath\\](?<PATH>.*?)\\[/filepath\\]",
				System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			System.Text.RegularExpressions.MatchCollection matches = matcher.Matches(input);
			for (int i = 0; i < matches.Count; i++) {
				System.Text.RegularExpressions.Match match = matches[i];
				for (int g = 0; g < match.Groups.Count; g++) {
					if (matcher.GroupNameFromNumber(g) == "PATH")
						return match.Groups[g].Value;
				}
			}
			return "";
		}

		#endregion

		/// <summary>
		/// If any read throws, including a null node, the exception is only traced. Fields not yet
		/// assigned then stay null, and later property reads see those nulls.
		/// </summary>
		public DVDEntryMBItem(string image_path, XmlNode node) {
			this.image_path = image_path;
			this.node = node;

			try {
				key = TextOf(node.SelectSingleNode("ID/text()"));
				name = TextOf(node.SelectSingleNode("SortTitle/text()"));
				location = ExtractPath(TextOf(node.SelectSingleNode("Notes/text()")));

				// When Notes carries no path tag, the sort title stands in as the location.
				if (location.Length == 0)
					location = name;
			}
			catch (XmlException xmlex) {
				System.Diagnostics.Trace.WriteLine(xmlex.Message);
			}
			catch (Exception ex) {
				System.Diagnostics.Trace.WriteLine(ex.Message);
			}
		}
		#region IMBItem Member


		public MBItemType Type {
			get {
				return MBItemType.VIDEO;
			}
		}

		public bool IsFile {
			get {
				return true;
			}
		}

		/// <summary>
		/// Gets a node value if the node exists.
		/// </summary>
		/// <param name="aNode">The node to retrieve from.</param>
		/// <returns>Node value, or empty string if the node was null.</returns>
		private static string TextOf(XmlNode aNode) {
			if (aNode != null)
				return aNode.Value;
			return "";
		}

		/// <summary>
		/// Turns a Features child element name into a display label. Unknown names give an empty
		/// string, which GetFeatures skips.
		/// </summary>
		private static string RealFeatureName(string baseName) {
			switch (baseName) {
				case "FeatureSceneAccess":
					return "Scene access";
				case "FeatureCommentary":
					return "Commentary";
				case "FeatureTrailer":
					return "Trailer";
				case "FeaturePhotoGallery":
					return "Photo gallery";
				case "FeatureDeletedScenes":
					return "Deleted scenes";
				case "FeatureMakingOf":
					return "Making of";
				case "FeatureProductionNotes":
					return "Production notes";
				case "FeatureGame":
					return "Game";
				case "FeatureDVDROMContent":
					return "DVDROM content";
				case "FeatureMultiAngle":
					return "Multi angle";
				case "FeatureMusicVideos":
					return "Music videos";
				case "FeatureInterviews":
					return "Interviews";
				case "FeatureStoryboardComparisons":
					return "Storyboard comparisons";
				case "FeatureOuttakes":
					return "Outtakes";
				case "FeatureClosedCaptioned":
					return "Closed captioned";
				case "FeatureTHXCertified":
					return "THX certified";
			}
			return String.Empty;
		}

		/// <summary>
		/// Gets the director of a movie.
		/// </summary>
		/// <returns>The name of the director, or "" if none found.</returns>
		private string GetDirectorCredit() {
			// Returns the first credit whose subtype is "director" in any case, formatted as
			// "First Last". A missing part leaves a blank, so a credit with only a last name gives
			// " Smith". If the CreditSubtype attribute exists, the child elements are never
			// consulted for that credit, even when the attribute is empty.
			foreach (XmlNode credit in node.SelectNodes("Credits/Credit")) {
				XmlNode subnode = credit.Attributes.GetNamedItem("CreditSubtype");
				if (subnode != null) {
					// Ninjitsu Database
					string subtype = subnode.Value;
					if (!String.IsNullOrEmpty(subtype) && subtype.ToLower().Equals("director")) {
						return String.Format("{0} {1}",
							TextOf(credit.Attributes.GetNamedItem("FirstName")),
							TextOf(credit.Attributes.GetNamedItem("LastName")));
					}
				}
				else {
					// OpenDDB Database
					subnode = credit.SelectSingleNode("CreditSubtype/text()");
					string subtype = TextOf(subnode);
					if (subtype.ToLower().Equals("director")) {
						return String.Format("{0} {1}",
							TextOf(credit.SelectSingleNode("FirstName/text()")),
							TextOf(credit.SelectSingleNode("LastName/text()")));
					}
				}
			}
			return "";
		}

		private string GetDiscLocation() {
			// Only the first Disc element counts, and so it does in GetDiscSlot.
			XmlNodeList nodeList = node.SelectNodes("Discs/Disc");
			if (nodeList.Count > 0)
				return TextOf(nodeList [0].SelectSingleNode("Location/text()"));
			return "";
		}

		private string GetDiscSlot() {
			XmlNodeList nodeList = node.SelectNodes("Discs/Disc");
			if (nodeList.Count > 0)
				return TextOf(nodeList [0].SelectSingleNode("Slot/text()"));
			return "";
		}

		/// <summary>
		/// Joins up to MaxCastMembers names with ", ". The attribute form is used when any of the
		/// three name attributes is present. A middle name appears only when it is non-empty.
		/// </summary>
		private string GetCastList() {
			StringBuilder outString = new StringBuilder();

			int n = 0;
			foreach (XmlNode castMember in node.SelectNodes("Actors/Actor")) {
				if (n > 0)
					outString.Append(", ");

				XmlNode first = castMember.Attributes.GetNamedItem("FirstName");
				XmlNode middle = castMember.Attributes.GetNamedItem("MiddleName");
				XmlNode last = castMember.Attributes.GetNamedItem("LastName");

				string xfirst;
				string xlast;
				string xmiddle;
				if (first != null || middle != null || last != null) {
					// Ninjitsu Database
					xfirst = TextOf(first);
					xlast = TextOf(last);
					xmiddle = TextOf(middle);
				}
				else {
					// OpenDDB Database
					xmiddle = TextOf(castMember.SelectSingleNode("MiddleName/text()"));
					xfirst = TextOf(castMember.SelectSingleNode("FirstName/text()"));
					xlast = TextOf(castMember.SelectSingleNode("LastName/text()"));
				}

				if (String.IsNullOrEmpty(xmiddle))
					outString.AppendFormat("{0} {1}", xfirst, xlast);
				else
					outString.AppendFormat("{0} {1} {2}", xfirst, xmiddle, xlast);

				// n counts names already appended, so with 12 actors the loop stops after the
				// tenth and no trailing separator is written.
				if (++n >= MaxCastMembers)
					break;
			}
			return outString.ToString();
		}

		private string GetFeatures() {
			StringBuilder outString = new StringBuilder();
			XmlNode featureNode = node.SelectSingleNode("Features");
			if (featureNode == null)
				return "";
			bool firstValueFound = false;
			foreach (XmlNode featureValueNode in featureNode.ChildNodes) {
				// Only children whose text is exactly "True", with that case, are counted, in
				// document order. With FeatureTrailer True, FeatureGame False and
				// FeatureCommentary True the result is "Trailer, Commentary". The separator goes
				// only before the second and later known labels.
				if (featureValueNode.InnerText.Equals("True")) {
					string realFeatureName = RealFeatureName(featureValueNode.Name);
					if (!String.IsNullOrEmpty(realFeatureName)) {
						if (firstValueFound)
							outString.Append(", ");
						firstValueFound = true;
						outString.Append(realFeatureName);
					}
				}
			}
			return outString.ToString();
		}

		/// <summary>
		/// Maps a property name to its text. Unknown names give "". Any exception is turned into a
		/// message string rather than thrown to the caller.
		/// </summary>
		public string this [string param] {
			get {
				string retval;
				try {
					switch (param) {
						case "Name":
							retval = name;
							break;
						case "Disc.Location":
							retval = GetDiscLocation();
							break;
						case "Disc.Slot":
							retval = GetDiscSlot();
							break;
						case "Collection.Type":
							retval = TextOf(node.SelectSingleNode("CollectionType/text()"));
							break;
						case "Collection.Number":
							retval = TextOf(node.SelectSingleNode("CollectionNumber/text()"));
							break;
						case "Director":
							retval = GetDirectorCredit();
							break;
						case "Studio":
							// Only the first Studio is returned; the same holds for Genre below.
							retval = TextOf(node.SelectSingleNode("Studios/Studio/text()"));
							break;
						case "Year":
							retval = TextOf(node.SelectSingleNode("ProductionYear/text()"));
							break;
						case "ParentalRating":
							retval = TextOf(node.SelectSingleNode("Rating/text()"));
							break;
						case "Duration":
							// A missing RunningTime still yields " minutes".
							retval = String.Format("{0} minutes", TextOf(node.SelectSingleNode("RunningTime/text()")));
							break;
						case "Genre":
							retval = TextOf(node.SelectSingleNode("Genres/Genre/text()"));
							break;
						case "Cast":
							retval = GetCastList();
							break;
						case "Synopsis":
							retval = TextOf(node.SelectSingleNode("Overview/text()"));
							break;
						case "Features":
							retval = GetFeatures();
							break;
						default:
							retval = "";
							break;
					}
				}
				catch (Exception e) {
					retval = String.Format("Exception raised when retrieving property: {0}", e.Message);
				}
				return retval;
			}
		}

		public string UniqueKey {
			get {
				return key;
			}
		}

		public int Rating {
			get {
				return 0;
			}
			set {
			}
		}

		public string Artist {
			get {
				// Movies don't have an artist
				return null;
			}
		}

		public string Album {
			get {
				// Movies don't have an album
				return null;
			}
		}

		public long Duration {
			get {
				// Minutes are converted to seconds: 95 becomes 5700. Missing or non-numeric text
				// gives 0.
				int minutes;
				Int32.TryParse(TextOf(node.SelectSingleNode("RunningTime/text()")), out minutes);
				return minutes * 60;
			}
		}

		public string Name {
			get {
				return name;
			}
		}

		#endregion

		#region IMBFile Members


		public string Filename {
			get {
				// If the location is empty, use the movie name
				if (location == "")
					return name;
				return location;
			}
		}

		#endregion

		#region IMBItem Members


		public string AlbumCover {
			get {
				return GetAlbumCover(ImageSize.LARGE);
			}
		}

		/// <summary>
		/// Returns the kept path if one exists; the size argument is ignored. Otherwise it builds
		/// "&lt;image_path&gt;\&lt;key&gt;f.jpg", so "C:\img" and key "42" give "C:\img\42f.jpg". A
		/// missing file returns null and is not remembered, so the file is checked again on the
		/// next call.
		/// </summary>
		public string GetAlbumCover(ImageSize size) {
			if (image != null)
				return image;
			string file = String.Format("{0}\\{1}f.jpg", image_path, key);
			if (!System.IO.File.Exists(file))
				return null;
			image = file;
			return image;
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// Orders items by Name using the culture-aware string comparison. An argument of another
		/// type throws InvalidCastException.
		/// </summary>
		public int CompareTo(object obj) {
			return this.Name.CompareTo(((DVDEntryMBItem)obj).Name);
		}

		#endregion
	}
}
