namespace com.Jallalia.MediaBridge {
	/// <summary>
	/// This class holds the name of a particular path 
	/// (that we want to display to the user when selecting a Category)
	/// and its associated filter.
	/// </summary>
	public class FilePathItem
	{

		/// <summary>
		/// Values are fixed at construction and have no setters, so a changed name, filter or path
		/// needs a new instance. Arguments are stored as given, null included.
		/// </summary>
		private string filter;
		private string name;
		private string path;

		/// <summary>
		/// Returns the name.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
		}
		/// <summary>
		/// Returns the filter
		/// </summary>
		public string Filter
		{
			get
			{
				return this.filter;
			}
		}

		/// <summary>
		/// Returns the path 
		/// </summary>
		public string Path {
			get {
				return path;
			}
		}
		/// <summary>
		/// Creates a new FilePathItem
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="filter">Filter</param>
		/// <param name="path">Path</param>
		public FilePathItem(string name,string filter, string path)
		{
			this.name = name;
			this.filter = filter;
			this.path = path;
		}
	}
}
