using System;
using WDTransport.Diagnostics;
using WDTransport.Functions;

namespace WDTransportMyCloud.Functions
{
	/// <summary>
	/// Enumerates an Orion listing and presents each entry as a MyCloudFile or MyCloudFolder under
	/// the given folder.
	/// </summary>
	public class MyCloudItems : BaseItems
	{
		private IItems<IItem> OrionDelegate;

		#region CONSTRUCTORS / DESTRUCTORS

		public MyCloudItems(IItems<IItem> OrionDelegate, IFolder folder, FilterBy filterBy = FilterBy.Files | FilterBy.Folders, string searchPattern = "*")
		{
			this.OrionDelegate = OrionDelegate;
			Init(folder, filterBy, searchPattern);
		}

		#endregion CONSTRUCTORS / DESTRUCTORS

		#region BaseItems IMPLEMENTATION

		protected override IItem CreateFolderItem(string name)
		{
			return Folder.Folder(name);
		}

		protected override IItem CreateFileItem(string name, ulong size)
		{
			return new MyCloudFile( Folder, name) ;
		}

		/// <summary>
		/// Folders are checked before files. An entry that is neither yields a null Item.
		/// </summary>
		protected IItem CreateItem(IItem item)
		{
			IFolder delegateFolder = item as IFolder;
			if( delegateFolder != null )
			{
			    return new MyCloudFolder( Folder, delegateFolder );
			}

			IFile delegateFile = item as IFile;
			if( delegateFile != null )
			{
			    return new MyCloudFile( Folder, delegateFile );
			}

			return null;
		}

		/// <summary>
		/// Item is cleared first so a rejected entry leaves no stale value. "." and ".." never
		/// match. Otherwise the name must fit Pattern and its kind must be set in FilterBy.
		/// </summary>
		protected override bool MatchFilter(string name, bool isFolder, ulong bytes)
		{
			Item = null;
			if (name.Equals("..") || name.Equals("."))
			{
				return false;
			}

			var match = Pattern.IsMatch(name);
			if (match)
			{
				if (isFolder)
				{
					if ((FilterBy & FilterBy.Folders) == FilterBy.Folders)
					{
						return true;
					}
				}
				else
				{
					if ((FilterBy & FilterBy.Files) == FilterBy.Files)
					{
						return true;
					}
				}
			}

			return false;
		}

		public override bool MoveNext()
		{
			// Item is set only when the Orion listing advances. At the end it keeps its last
			// value.
			var next = OrionDelegate.MoveNext();
			if (next)
			{
				Item = CreateItem(OrionDelegate.Current);
			}
			return next;
		}

		public override void Reset()
		{
			OrionDelegate.Reset();
		}

		#endregion BaseItems IMPLEMENTATION

		#region IDisposable IMPLEMENTATION

		/// <summary>
		/// Returns whether the [dispose] has been called.
		/// </summary>
		private bool IsDisposed { get; set; }

		/// <summary>
		/// Destructor
		/// </summary>
		~MyCloudItems()
		{
			Dispose(false);
		}

		/// <summary>
		/// This virtual method disposes the object. For overriding in derived classes.
		/// </summary>
		public override void Dispose()
		{
			// Dispose
			Dispose(true);
			// Suppress the finalize so Dispose will not get called again.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// This method sets the variables and resources to null.
		/// </summary>
		/// <param name="isDisposing">Receive the [dispose] call.</param>
		protected override void Dispose(bool isDisposing)
		{
			// Disposing releases the Orion listing once. The finalizer path leaves it alone.
			if (!IsDisposed)
			{
				if (isDisposing && OrionDelegate != null)
				{
					OrionDelegate.Dispose();
					OrionDelegate = null;
				}
				IsDisposed = true;
			}
		}

		#endregion IDisposable IMPLEMENTATION
	}
}
