using System.Threading;
using WDTransport.Functions;

namespace WDTransportMyCloud.Functions
{
	/// <summary>
	/// A cursor listing of the Orion route whose items are handed out as MyCloud items under the
	/// given folder; the cursor and hashes are the Orion listing's.
	/// </summary>
	public class MyCloudItems2 : IItems2<IItem>
	{
		private readonly IItems2<IItem> OrionDelegate;
		private readonly IFolder Folder;
		private readonly FilterBy By;
		private readonly string Find;

		public MyCloudItems2(IItems2<IItem> orionDelegate, IFolder folder, FilterBy by = FilterBy.Files | FilterBy.Folders, string find = "*")
		{
			OrionDelegate = orionDelegate;
			Folder = folder;
			By = by;
			Find = find;
		}

		public string LastFilesHash
		{
			get { return OrionDelegate.LastFilesHash; }
			set { OrionDelegate.LastFilesHash = value; }
		}

		public string LastFoldersHash
		{
			get { return OrionDelegate.LastFoldersHash; }
			set { OrionDelegate.LastFoldersHash = value; }
		}

		public string Cursor
		{
			get { return OrionDelegate.Cursor; }
		}

		public bool CursorReset
		{
			get { return OrionDelegate.CursorReset; }
		}

		public bool CursorSupported
		{
			get { return OrionDelegate.CursorSupported; }
		}

		/// <summary>
		/// The entries of folder (empty: the listing's own folder) wrapped under the MyCloud folder of
		/// the same path.
		/// </summary>
		public IItems<IItem> Items(string folder, CancellationToken cancellationToken)
		{
			var parent = string.IsNullOrEmpty(folder) ? Folder : Folder.Folder(folder);
			return new MyCloudItems(OrionDelegate.Items(folder, cancellationToken), parent, By, Find);
		}
	}
}
