/*
 * Represents one MyCloud file by passing each operation to up to three backend file objects:
 * Orion, Samba and WebDAV. Each backend object comes from the matching sub-session of the owning
 * MyCloudSession, with the path translated by MyCloudPath. Reads other than AccessControl, and all
 * of Exists, go to Orion only. Metadata writes, Delete and Move prefer Samba and fall back to
 * Orion. Opening streams and copying try Samba, then WebDAV, then Orion. The Orion and Samba
 * delegates are rebuilt from TransportPath whenever their field is null and the sub-session
 * exists.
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
	public class MyCloudFile : MyCloudItem, IFile
	{
		/// <summary>
		/// Backing field for OrionDelegate, whose getter fills it when it is null and an Orion
		/// sub-session exists.
		/// </summary>
		private IFile _orionDelegate;
		/// <summary>
		/// Unlike the other two backends, this is a plain field with no lazy getter. It is set only
		/// in the constructors, so once it is null it stays null and the stream and copy methods
		/// skip WebDAV.
		/// </summary>
		private IFile WebDAVDelegate;
		private IFile _sambaDelegate;

		#region CONSTRUCTORS / DESTRUCTORS

		/// <summary>
		/// Builds a child file from its parent folder and a bare name. A null name and an empty
		/// name get separate messages, and both raise NullReferenceException.
		/// </summary>
		public MyCloudFile( IFolder parent, string name )
		{
			if (parent == null)
			{
				throw new NullReferenceException("IFolder parent cannot be null.");
			}
			if (name == null)
			{
				throw new NullReferenceException("File name cannot be null.");
			}
			if (string.IsNullOrEmpty(name))
			{
				throw new NullReferenceException("File name not specified.");
			}

			// Session must be set first, because PathHelper reads Session.PathHelper and the
			// sub-session checks read Session as MyCloudSession. A session of any other type makes
			// those checks throw.
			Session = parent.Session;

			// The name is joined with a backslash separator, and the same string serves as both
			// FullName and TransportPath.
			FullName = PathHelper.Combine(parent.FullName, name, '\\');
			TransportPath = FullName;
			Name = PathHelper.GetFileName(FullName);

			// Each backend delegate is created only if the session has that sub-session, and the
			// path is first converted to that backend's own form.
			if (MyCloudSession.OrionSession != null)
		    {
			    OrionDelegate = MyCloudSession.OrionSession.Folder.File(MyCloudPath.ToOrionPath(TransportPath));
            }

			if (MyCloudSession.SambaSession != null)
			{
				SambaDelegate = MyCloudSession.SambaSession.Folder.File(MyCloudPath.ToSambaPath(TransportPath));
			}

			if (MyCloudSession.WebDAVSession != null)
			{
				WebDAVDelegate = MyCloudSession.WebDAVSession.Folder.File(MyCloudPath.ToWebDAVPath(TransportPath));
			}
        }

		/// <summary>
		/// Wraps a file object already returned by the Orion backend, such as a listing entry. Its
		/// transport path is converted back to MyCloud form, and the object is reused as the Orion
		/// delegate instead of being looked up again. The file argument is not null-checked, so a
		/// null file fails at its first dereference.
		/// </summary>
		public MyCloudFile( IFolder parent, IFile file )
		{
			if (parent == null)
			{
				throw new NullReferenceException("IFolder parent cannot be null.");
			}

			Session = parent.Session;

			FullName = MyCloudPath.ToMyCloudPath(file.TransportPath);
			TransportPath = FullName;
			Name = PathHelper.GetFileName(FullName);

			if (MyCloudSession.OrionSession != null)
			{
			    // With no Orion sub-session the given object is dropped, and OrionDelegate stays
			    // null.
			    OrionDelegate = file;
            }

			if (MyCloudSession.SambaSession != null)
			{
				SambaDelegate = MyCloudSession.SambaSession.Folder.File(MyCloudPath.ToSambaPath(TransportPath));
			}

			if (MyCloudSession.WebDAVSession != null)
			{
				WebDAVDelegate = MyCloudSession.WebDAVSession.Folder.File(MyCloudPath.ToWebDAVPath(TransportPath));
			}
		}

	    /// <summary>
	    /// Builds a file from a path relative to the session's BasePath. When an Orion sub-session
	    /// exists, orionTransportPath is passed to it unchanged rather than derived with
	    /// ToOrionPath.
	    /// </summary>
	    public MyCloudFile(ISession session, string path, string orionTransportPath)
	    {
			if (session == null)
			{
				throw new NullReferenceException("ISession session cannot be null.");
			}
			Session = session;

            if (path == null)
			{
				throw new NullReferenceException("File name cannot be null.");
			}
			if (string.IsNullOrEmpty(path))
			{
				throw new NullReferenceException("File name not specified.");
			}

			FullName = PathHelper.Combine(session.BasePath, path, '\\');
			TransportPath = FullName;
			// Trailing separators of both kinds are trimmed first, so the name comes from the part
			// before any trailing separator.
			Name = PathHelper.GetFileName(FullName.TrimEnd(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }));

			if (MyCloudSession.OrionSession != null)
		    {
			    OrionDelegate = MyCloudSession.OrionSession.Folder.File( orionTransportPath );
            }

			if (MyCloudSession.SambaSession != null)
			{
				SambaDelegate = MyCloudSession.SambaSession.Folder.File(MyCloudPath.ToSambaPath(TransportPath));
			}

			if (MyCloudSession.WebDAVSession != null)
			{
				WebDAVDelegate = MyCloudSession.WebDAVSession.Folder.File(MyCloudPath.ToWebDAVPath(TransportPath));
			}
		}

        #endregion CONSTRUCTORS / DESTRUCTORS

        #region PROPERTIES

        /// <summary>
        /// When the field is null, the getter recreates the Orion file from TransportPath via
        /// ToOrionPath, even if a constructor was given an explicit Orion path. After Dispose
        /// clears the field, a later access therefore builds a fresh delegate if the sub-session
        /// still exists. The getter returns null when there is no Orion sub-session.
        /// </summary>
        private IFile OrionDelegate
        {
            get
	        {
				if (_orionDelegate == null && MyCloudSession.OrionSession != null)
				{
				    _orionDelegate = MyCloudSession.OrionSession.Folder.File(MyCloudPath.ToOrionPath(TransportPath));
				}
				return _orionDelegate;
	        }
            set
            {
                _orionDelegate = value;
            }
        }

		/// <summary>
		/// Follows the same lazy rule as OrionDelegate. A non-null result here takes metadata
		/// writes other than Exists, plus AccessControl reads, Delete, Move, streams and copies.
		/// </summary>
		private IFile SambaDelegate
		{
			get
			{
				if (_sambaDelegate == null && MyCloudSession.SambaSession != null)
				{
					_sambaDelegate = MyCloudSession.SambaSession.Folder.File(MyCloudPath.ToSambaPath(TransportPath));
				}
				return _sambaDelegate;
			}
			set
			{
				_sambaDelegate = value;
			}
		}

	    /// <summary>
	    /// Null when Session is not a MyCloudSession; in that case every sub-session check in this
	    /// class throws.
	    /// </summary>
	    private MyCloudSession MyCloudSession
	    {
	        get { return Session as MyCloudSession; }
	    }

		/// <summary>
		/// Both read and write go to Orion only. With no Orion sub-session, OrionDelegate is null
		/// and this throws.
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
        /// AccessControl is the only getter that also prefers Samba; the other getters read Orion
        /// even when a Samba delegate exists.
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
		/// Reads come from Orion while writes go to Samba when present, so a value set here may be
		/// read back from a different backend.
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
        #region PUBLIC METHODS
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
		/// The path is expected in MyCloud form and is converted for whichever backend performs the
		/// move.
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
		#endregion

        #region IFile IMPLEMENTATION

        /// <summary>
        /// Served by Orion only, like the other reads.
        /// </summary>
        public string Extension
        {
			get
			{
				return OrionDelegate.Extension;
			}
        }

		/// <summary>
		/// Stream and copy methods try Samba, then WebDAV, then Orion. The first non-null delegate
		/// serves the call, and the others are not consulted.
		/// </summary>
		public IStream OpenWrite( bool overwrite = false )
		{
			if (SambaDelegate != null)
			{
				return SambaDelegate.OpenWrite(overwrite);
			}
			if (WebDAVDelegate != null)
			{
				return WebDAVDelegate.OpenWrite(overwrite);
			}
			return OrionDelegate.OpenWrite(overwrite);
        }

		public IStream OpenRead()
		{
			if (SambaDelegate != null)
			{
				return SambaDelegate.OpenRead();
			}
			if (WebDAVDelegate != null)
			{
				return WebDAVDelegate.OpenRead();
			}
            return OrionDelegate.OpenRead();	
        }


        /// <summary>
        /// Copies sourceStream into this file through the chosen backend. notifyItem and notify
        /// pass through unchanged, so progress reports name whatever item the caller supplied.
        /// </summary>
        public void Copy(IItem notifyItem, IStream sourceStream, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong,ulong> notify = null)
        {
            if (SambaDelegate != null)
            {
                SambaDelegate.Copy(notifyItem, sourceStream, cancellationToken, overwrite, notify);
            }
            else if (WebDAVDelegate != null)
            {
                WebDAVDelegate.Copy(notifyItem, sourceStream, cancellationToken, overwrite, notify);
            }
            else
            {
                OrionDelegate.Copy(notifyItem, sourceStream, cancellationToken, overwrite, notify);
            }
        }

        /// <summary>
        /// Returns the backend's own task without wrapping it, so its faults and cancellation reach
        /// the caller directly.
        /// </summary>
        public Task CopyAsync(IItem notifyItem, IStream sourceStream, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong,ulong> notify = null)
        {
            if (SambaDelegate != null)
            {
                return SambaDelegate.CopyAsync(notifyItem, sourceStream, cancellationToken, overwrite, notify);
            }
            if (WebDAVDelegate != null)
            {
                return WebDAVDelegate.CopyAsync(notifyItem, sourceStream, cancellationToken, overwrite, notify);
            }
            return OrionDelegate.CopyAsync(notifyItem, sourceStream, cancellationToken, overwrite, notify);
        }

        /// <summary>
        /// The source file is handed to the backend as given, with no conversion to that backend's
        /// item type.
        /// </summary>
        public void Copy(IFile source, CancellationToken cancellationToken, bool overwrite=false,  FileCopyProgressDelegate<IItem, ulong,ulong> notify = null )
        {
            if (SambaDelegate != null)
            {
                SambaDelegate.Copy(source, cancellationToken, overwrite, notify);
            }
            else if (WebDAVDelegate != null)
            {
                WebDAVDelegate.Copy(source, cancellationToken, overwrite, notify);
            }
            else
            {
                OrionDelegate.Copy(source, cancellationToken, overwrite, notify);
            }
        }
        
        public Task CopyAsync(IFile source, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong,ulong> notify = null)
        {
            if (SambaDelegate != null)
            {
                return SambaDelegate.CopyAsync(source, cancellationToken, overwrite, notify);
            }
            if (WebDAVDelegate != null)
            {
                return WebDAVDelegate.CopyAsync(source, cancellationToken, overwrite, notify);
            }
            return OrionDelegate.CopyAsync(source, cancellationToken, overwrite, notify);
        }
        #endregion

        #region IDisposable IMPLEMENTATION

        /// <summary>
		/// Returns whether the [dispose] has been called.
		/// </summary>
		private bool IsDisposed { get; set; }

		/// <summary>
		/// Destructor
		/// </summary>
		~MyCloudFile()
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
					// These checks go through the lazy getters, so an Orion or Samba delegate that
					// was never built is created here and then disposed.
					if (OrionDelegate != null)
					{
						OrionDelegate.Dispose();
	                    // Clearing the field does not block later use, because the getter rebuilds
	                    // it while the Orion sub-session exists.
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
