/*
 * Represents one MyCloud folder over Orion, Samba and WebDAV folder objects built from the owning
 * MyCloudSession's sub-sessions. The Orion and Samba getters are lazy and the WebDAV field is set
 * only in constructors, as in MyCloudFile. Constructors make the path end in a separator and keep
 * the last segment plus a separator as TransportName. Children are created as MyCloudFile and
 * MyCloudFolder objects under this folder. Listings wrap the Orion enumerator in MyCloudItems,
 * which turns each Orion entry into a MyCloud item, or in MyCloudItems2 for cursor listings.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WDTransport.Diagnostics;
using WDTransport.Factories;
using WDTransport.Functions;
using WDTransportMyCloud.Factories;

namespace WDTransportMyCloud.Functions
{
	/// <summary>
	/// A folder that routes operations like MyCloudFile does. Setters, Delete, Move and Create
	/// prefer Samba, then Orion. Getters other than AccessControl, and listings, use Orion only.
	/// </summary>
	public class MyCloudFolder : MyCloudItem , IFolder2
	{
		private IFolder _orionDelegate;
		/// <summary>
		/// Built in the constructors and released in Dispose; unlike the other two delegates, it
		/// has no lazy getter.
		/// </summary>
		private IFolder WebDAVDelegate;
		private IFolder _sambaDelegate;
		/// <summary>
		/// Cached at construction as Name plus DirectorySeparatorChar; for Name docs it is docs
		/// followed by the platform separator. It is not updated afterwards.
		/// </summary>
		private string _transportName;

		#region CONSTRUCTORS / DESTRUCTORS

		/// <summary>
		/// Builds a folder from a path under the session's BasePath. A null or empty path skips the
		/// rooted check and the separator append. A non-empty path that PathHelper does not treat
		/// as rooted raises FileNotFoundException.
		/// </summary>
		public MyCloudFolder(ISession session, string path, string orionTransportPath = null)
		{
			if (session == null)
			{
				throw new NullReferenceException("ISession session cannot be null.");
			}
			Session = session;

            if (!string.IsNullOrEmpty(path) && !PathHelper.IsRooted(path))
            {
                throw new FileNotFoundException(path);
            }

            // Appending a separator makes every non-empty folder path end in one; for example,
            // docs becomes docs followed by DirectorySeparatorChar.
            if (!string.IsNullOrEmpty(path) && !path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				path += Path.DirectorySeparatorChar;
			}
			FullName = PathHelper.Combine(session.BasePath, path, '\\');
			TransportPath = FullName;
			// Backslash is trimmed explicitly because Combine joins with a backslash while
			// DirectorySeparatorChar may be '/' on the running platform.
			Name = PathHelper.GetFileName(FullName.TrimEnd(new[] { Path.DirectorySeparatorChar , Path.AltDirectorySeparatorChar, '\\' }));
            _transportName = Name + Path.DirectorySeparatorChar;

            // A caller-supplied Orion path is used as given; only a null one is derived from
            // TransportPath.
            if( orionTransportPath == null )
            {
				orionTransportPath = MyCloudPath.ToOrionPath(TransportPath);
            }

			if (MyCloudSession.OrionSession != null)
			{
				OrionDelegate = MyCloudSession.OrionSession.Folder.Folder(orionTransportPath);
            }

			if (MyCloudSession.SambaSession != null)
			{
				SambaDelegate = MyCloudSession.SambaSession.Folder.Folder(MyCloudPath.ToSambaPath(TransportPath));
			}

			if (MyCloudSession.WebDAVSession != null)
			{
				WebDAVDelegate = MyCloudSession.WebDAVSession.Folder.Folder(MyCloudPath.ToWebDAVPath(TransportPath));
			}
        }

		/// <summary>
		/// Wraps a folder object returned by the Orion backend, as MyCloudItems does for listing
		/// entries. The MyCloud path is recovered with ToMyCloudPath, and the object becomes the
		/// Orion delegate when an Orion sub-session exists. The folder argument is not
		/// null-checked.
		/// </summary>
		public MyCloudFolder(IFolder parent, IFolder folder)
		{
			if (parent == null)
			{
				throw new NullReferenceException("IFolder parent cannot be null.");
			}

			Session = parent.Session;

			FullName = MyCloudPath.ToMyCloudPath(folder.TransportPath);
			TransportPath = FullName;
			Name = PathHelper.GetFileName(FullName.TrimEnd(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, '\\' }));
			_transportName = Name + Path.DirectorySeparatorChar;

			if (MyCloudSession.OrionSession != null)
		    {
			    OrionDelegate = folder;
            }

			if (MyCloudSession.SambaSession != null)
			{
				SambaDelegate = MyCloudSession.SambaSession.Folder.Folder(MyCloudPath.ToSambaPath(TransportPath));
			}

			if (MyCloudSession.WebDAVSession != null)
			{
				WebDAVDelegate = MyCloudSession.WebDAVSession.Folder.Folder(MyCloudPath.ToWebDAVPath(TransportPath));
			}
		}

		/// <summary>
		/// Builds a folder from a path relative to ancestorFolder's FullName, and that path may
		/// span several segments. Unlike the session constructor, it does not require the path to
		/// be rooted, and it rejects null or empty paths with NullReferenceException.
		/// </summary>
		public MyCloudFolder(IFolder ancestorFolder, string path)
		{
			if (ancestorFolder == null)
			{
				throw new NullReferenceException("IFolder parent cannot be null.");
			}

		    if (path == null)
		    {
		        throw new NullReferenceException("File name cannot be null.");
		    }
            if (string.IsNullOrEmpty(path))
            {
                throw new NullReferenceException("File name not specified.");
            }
			Session = ancestorFolder.Session;
			Root = Session.Folder;

            // Appends a separator so the combined FullName ends in one.
            if (!string.IsNullOrEmpty(path) && !path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				path += Path.DirectorySeparatorChar;
			}
			FullName = PathHelper.Combine(ancestorFolder.FullName, path, '\\');
			TransportPath = FullName;
			Name = PathHelper.GetFileName(FullName.TrimEnd(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, '\\' }));
            _transportName = Name + Path.DirectorySeparatorChar;

			if (MyCloudSession.OrionSession != null)
			{
				OrionDelegate = MyCloudSession.OrionSession.Folder.Folder(MyCloudPath.ToOrionPath(TransportPath));
            }

			if (MyCloudSession.SambaSession != null)
			{
				SambaDelegate = MyCloudSession.SambaSession.Folder.Folder(MyCloudPath.ToSambaPath(TransportPath));
			}

			if (MyCloudSession.WebDAVSession != null)
			{
				WebDAVDelegate = MyCloudSession.WebDAVSession.Folder.Folder(MyCloudPath.ToWebDAVPath(TransportPath));
			}
		}

        #endregion CONSTRUCTORS / DESTRUCTORS

        #region PROPERTIES

        /// <summary>
        /// Rebuilt from TransportPath via ToOrionPath when null, not from any orionTransportPath a
        /// constructor was given. A rebuilt delegate therefore uses the derived path.
        /// </summary>
        private IFolder OrionDelegate
        {
            get
	        {
				if (_orionDelegate == null && MyCloudSession.OrionSession != null)
				{
				    _orionDelegate = MyCloudSession.OrionSession.Folder.Folder(MyCloudPath.ToOrionPath(TransportPath));
                }
				return _orionDelegate;
	        }
            set
            {
                _orionDelegate = value;
            }
        }

		/// <summary>
		/// Follows the same lazy rule for Samba. A non-null result makes the Samba branch win in
		/// each method that tests it first.
		/// </summary>
		private IFolder SambaDelegate
		{
			get
			{
				if (_sambaDelegate == null && MyCloudSession.SambaSession != null)
				{
					_sambaDelegate = MyCloudSession.SambaSession.Folder.Folder(MyCloudPath.ToSambaPath(TransportPath));
				}
				return _sambaDelegate;
			}
			set
			{
				_sambaDelegate = value;
			}
		}

	    /// <summary>
	    /// Null for a session that is not a MyCloudSession, which makes every sub-session check
	    /// here throw.
	    /// </summary>
	    private MyCloudSession MyCloudSession
	    {
	        get { return Session as MyCloudSession; }
	    }

		public override string TransportName
		{
			get
			{
				return _transportName;
			}
		}

		/// <summary>
		/// Always reports true, yet ItemsFromCursor throws NotImplementedException when the Orion
		/// delegate does not implement IFolder2.
		/// </summary>
		public bool CursorSupported
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Both read and write go to Orion only, and this throws when there is no Orion
		/// sub-session, since OrionDelegate is then null.
		/// </summary>
		public override bool Exists
	    {
	        get
	        {
	            return OrionDelegate.Exists;
	        }
            set
            {
                OrionDelegate.Exists = value;
            }
	    }

		public override bool IsBlacklisted
		{
		    get
		    {
		        return OrionDelegate.IsBlacklisted;
		    }
		}

        
		public override IPath PathHelper
		{
			get { return Session.PathHelper; }
		}

		#endregion PROPERTIES

        #region IItem IMPLEMENTATION
        /// <summary>
        /// Only AccessControl reads from Samba first; the remaining getters below read Orion.
        /// </summary>
        public override byte[] AccessControl
	    {
	        get
	        {
				if (SambaDelegate != null)
				{
					return SambaDelegate.AccessControl;
				}
	            return OrionDelegate.AccessControl;
	        }
            set
            {
				if (SambaDelegate != null)
				{
					SambaDelegate.AccessControl = value;
					return;
				}
                OrionDelegate.AccessControl = value;
            }
	    }

		/// <summary>
		/// As in MyCloudFile, a value written to Samba here is read back from Orion.
		/// </summary>
		public override ulong Size
		{
	        get
	        {
	            return OrionDelegate.Size;
	        }
            set
            {
				if (SambaDelegate != null)
				{
					SambaDelegate.Size = value;
					return;
				}
                OrionDelegate.Size = value;
            }
		}

	    public override ItemAttributes Attributes
	    {
	        get
	        {
	            return OrionDelegate.Attributes;
	        }
            set
            {
				if (SambaDelegate != null)
				{
					SambaDelegate.Attributes = value;
					return;
				}
                OrionDelegate.Attributes = value;
            }
	    }

		public override DateTime CreationTimeUTC
		{
	        get
	        {
	            return OrionDelegate.CreationTimeUTC;
	        }
            set
            {
				if (SambaDelegate != null)
				{
					SambaDelegate.CreationTimeUTC = value;
					return;
				}
                OrionDelegate.CreationTimeUTC = value;
            }
		}

		public override DateTime LastAccessTimeUTC
		{
	        get
	        {
	            return OrionDelegate.LastAccessTimeUTC;
	        }
            set
            {
				if (SambaDelegate != null)
				{
					SambaDelegate.LastAccessTimeUTC = value;
					return;
				}
                OrionDelegate.LastAccessTimeUTC = value;
            }
		}

		public override DateTime LastWriteTimeUTC
		{
	        get
	        {
	            return OrionDelegate.LastWriteTimeUTC;
	        }
            set
            {
				if (SambaDelegate != null)
				{
					SambaDelegate.LastWriteTimeUTC = value;
					return;
				}
                OrionDelegate.LastWriteTimeUTC = value;
            }
		}


        #endregion IItem IMPLEMENTATION
        #region IFolder IMPLEMENTATION
        public override void Delete()
	    {
			if (SambaDelegate != null)
			{
				SambaDelegate.Delete();
				return;
			}
	        OrionDelegate.Delete();
	    }

		/// <summary>
		/// The target path is given in MyCloud form and is converted for the backend that performs
		/// the move.
		/// </summary>
		public override void Move(string path, bool overwrite, DateTime? modifiedTimeUTC = null)
		{
			if (SambaDelegate != null)
			{
				SambaDelegate.Move(MyCloudPath.ToSambaPath(path), overwrite, modifiedTimeUTC);
				return;
			}
			OrionDelegate.Move(MyCloudPath.ToOrionPath(path), overwrite, modifiedTimeUTC);
		}

		/// <summary>
		/// Creates the folder on Samba when that delegate is non-null; otherwise it creates it on
		/// Orion.
		/// </summary>
		public void Create()
		{
			if (SambaDelegate != null)
			{
				SambaDelegate.Create();
				return;
			}
			OrionDelegate.Create();
	    }

		/// <summary>
		/// The name is joined onto this folder's FullName, and the new object gets its own backend
		/// delegates from the sub-sessions.
		/// </summary>
		public IFile File( string name )
		{
			return new MyCloudFile( this, name );
        }

		/// <summary>
		/// Uses the ancestor constructor, so the path may hold several segments below this folder
		/// and must not be null or empty.
		/// </summary>
		public IFolder Folder( string path )
		{
			return new MyCloudFolder( this, path );
		}

		/// <summary>
		/// Cursor listings are served by Orion alone, and the result is wrapped together with this
		/// folder and the same filter and pattern.
		/// </summary>
		public IItems2<IItem> ItemsFromCursor(string cursor = null, FilterBy by = FilterBy.Files | FilterBy.Folders, string find = "*")
		{
			var orionFolder2 = OrionDelegate as IFolder2;
			if (orionFolder2 != null)
			{
				return new MyCloudItems2(orionFolder2.ItemsFromCursor(cursor, by, find), this, by, find);
			}

			throw new NotImplementedException("IFolder2.ItemsFromCursor");
		}

		/// <summary>
		/// Listings come from Orion only. MyCloudItems wraps each Orion entry as a MyCloudFile or
		/// MyCloudFolder that reuses that entry as its Orion delegate.
		/// </summary>
		public IItems<IItem> Items(FilterBy by = FilterBy.Folders | FilterBy.Files, string find = "*")
		{
			return new MyCloudItems(OrionDelegate.Items(by, find), this, by, find);
		}
	
		/// <summary>
		/// This is a mutable protected static field, so replacing it changes how ItemsAsync wraps
		/// listings for every MyCloudFolder.
		/// </summary>
		protected static Func<IItems<IItem>, IFolder, FilterBy, string, IItems<IItem>> asyncItems =
			(itemsDelegate, folder, filterBy, filterPattern) =>
			{
				return new MyCloudItems(itemsDelegate, folder, filterBy, filterPattern);
			};
		
		public Task<IItems<IItem>> ItemsAsync( CancellationToken cancellationToken, FilterBy by = FilterBy.Folders | FilterBy.Files, string find = "*" )
	    {
	        // The Orion listing is requested on the calling thread before the task starts. Only
	        // the wrapping runs on the task, and the token can only stop that task from starting.
	        var itemsDelegate = OrionDelegate.Items(by, find);

			return Task.Factory.StartNew(() => asyncItems(itemsDelegate, this, by, find), cancellationToken );
		}
        #endregion IFolder IMPLEMENTATION

        #region IDisposable IMPLEMENTATION

        /// <summary>
		/// Returns whether the [dispose] has been called.
		/// </summary>
		private bool IsDisposed { get; set; }

		/// <summary>
		/// Destructor
		/// </summary>
		~MyCloudFolder()
		{
			// On the finalizer path the object is only marked disposed, and the delegates are left
			// alone.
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
		protected virtual void Dispose(bool isDisposing)
		{
			// After the first call, IsDisposed turns every later Dispose call into a no-op.
			if (!IsDisposed)
			{
				if (isDisposing)
				{
					// These checks use the lazy getters, so a delegate that was never built is
					// created here and then disposed.
					if (OrionDelegate != null)
					{
						OrionDelegate.Dispose();
	                    OrionDelegate = null;
					}
					if (SambaDelegate != null)
					{
						SambaDelegate.Dispose();
						SambaDelegate = null;
					}
					if (WebDAVDelegate != null)
					{
						WebDAVDelegate.Dispose();
						WebDAVDelegate = null;
					}
				}
			    // This is set on the finalizer path too, so nothing here runs twice.
			    IsDisposed = true;
			}
		}

        #endregion IDisposable IMPLEMENTATION
	}
}
