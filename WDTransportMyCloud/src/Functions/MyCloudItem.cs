/*
 * Base class for MyCloud files and folders. It holds the path, name and session that subclass
 * constructors set, derives a Root folder on demand from the path root, and prints as
 * TransportPath.
 */
using System;
using WDTransport.Diagnostics;
using WDTransport.Factories;
using WDTransport.Functions;

namespace WDTransportMyCloud.Functions
{
	public abstract class MyCloudItem : BaseItem
	{
		#region PROPERTIES

		public override string TransportPath { get; protected set; }
		public override string FullName { get; protected set; }
		public override string Name { get; protected set; }
		public override ISession Session  { get; protected set; }

		private IFolder _rootFolder;
		public override IFolder Root
		{
			get
			{
				if( _rootFolder == null)
				{
					var path = PathHelper.GetPathRoot(TransportPath);
					// Root stays null when the path has no root or the item is itself the root,
					// compared case-insensitively; the lookup then repeats on each access.
					if (!string.IsNullOrEmpty(path) && 
						!string.Equals( path, TransportPath, StringComparison.InvariantCultureIgnoreCase ))
					{
						_rootFolder = new MyCloudFolder( Session, path );
					}
				}

				return _rootFolder;
			}
			protected set
			{
				
			}
		}

		#endregion PROPERTIES

		#region PUBLIC METHODS

		public override string ToString()
		{
			return TransportPath;
		}

		#endregion PUBLIC METHODS
	}
}
