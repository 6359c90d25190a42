/*
 * Opens a SQLite database, gives the current Windows user full control over its folder and files,
 * runs a schema script embedded in the assembly, and manages one transaction at a time. Manifest
 * wraps a ManifestImpl and locks on it in each transaction method, so those calls are serialized
 * across threads. ManifestImpl is also a list of SQLiteCommand objects that BeginTransaction
 * attaches to the new transaction and that Dispose disposes after rolling back any open
 * transaction.
 */
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace WDManifest
{
	public class Manifest
		: IManifest, System.IDisposable
	{
		/// <summary>
		/// The transaction methods lock on this object, so it also serves as the lock that
		/// serializes them.
		/// </summary>
		private readonly ManifestImpl Implementation;

		protected Manifest() 
		{
		} 

		public Manifest(string db, string name)
		{
			Implementation = new Manifest.ManifestImpl(db, name);
		}

		public virtual void BeginTransaction()
		{
			lock (Implementation)
			{
				Implementation.BeginTransaction();
			}
		}

		public virtual void CommitTransaction() 
		{
			lock (Implementation)
			{
				Implementation.CommitTransaction();
			}
		}

		public virtual void RollbackTransaction()
		{
			lock (Implementation)
			{
				Implementation.RollbackTransaction();
			}
		}

		public virtual void Dispose()
		{
			if (Implementation != null)
			{
				Implementation.Dispose();
			}
		}

		internal class ManifestImpl
			: System.Collections.Generic.List<System.Data.SQLite.SQLiteCommand>, IManifest, System.IDisposable
		{
			internal System.Data.SQLite.SQLiteConnection Connection { get; set; }

			internal System.Data.SQLite.SQLiteTransaction Transaction { get; set; }

			/// <summary>
			/// Registers the case-insensitive collation once for the type, before any instance
			/// opens a connection.
			/// </summary>
			static ManifestImpl()
			{
				System.Data.SQLite.SQLiteFunction.RegisterFunction(typeof(SQLiteCaseInsensitiveCollation));
			}

			/// <summary>
			/// Gives the user full control on the path itself, then adds an inherit-only rule for
			/// child folders and files; returns false if either rule is not applied or anything
			/// throws.
			/// </summary>
			private bool SetAcl(string path)
			{
				try
				{
					FileSystemRights rights = FileSystemRights.FullControl;
					var sec = WindowsIdentity.GetCurrent().User;
					NTAccount account = (NTAccount)sec.Translate(typeof(NTAccount));
					string user = account.ToString();

					var rule = new FileSystemAccessRule(user, rights, InheritanceFlags.None,
						PropagationFlags.NoPropagateInherit, AccessControlType.Allow);

					var folderInfo = new DirectoryInfo(path);
					var dSecurity = folderInfo.GetAccessControl(AccessControlSections.Access);

					bool modified = false;
					dSecurity.ModifyAccessRule(AccessControlModification.Set, rule, out modified);
					if (!modified)
					{
						return false;
					}

					var iFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
					rule = new FileSystemAccessRule(user, rights, iFlags, PropagationFlags.InheritOnly, AccessControlType.Allow);

					// All objects 
					dSecurity.ModifyAccessRule(AccessControlModification.Add, rule, out modified);
					if (!modified)
					{
						return false;
					}

					folderInfo.SetAccessControl(dSecurity);
					return true;
				}
				catch
				{ }
				return false;
			}

			/// <summary>
			/// Errors are swallowed and SetAcl's result is ignored, so permission problems do not
			/// stop the database from opening.
			/// </summary>
			private void FixUpPermissions(string db)
			{
				try
				{
					string dbPath = System.IO.Path.GetDirectoryName(db);
					SetAcl(dbPath);
					string filename = System.IO.Path.GetFileName(db);
					// With db C:\data\m.db the pattern m.db* also matches the m.db-wal and
					// m.db-shm files that WAL mode creates.
					foreach (string file in System.IO.Directory.EnumerateFiles(dbPath, filename + "*"))
					{
						SetAcl(file);
					}
				}
				catch (System.Exception) { }
			}

			public ManifestImpl(string db, string name)
			{
				string connectionString = string.Format("Data Source={0}; Default Timeout=60; Synchronous=Full; Journal Mode=WAL; UseUTF16Encoding=True; Foreign Keys=True;", db);
				Connection = new System.Data.SQLite.SQLiteConnection(connectionString);
				Connection.Open();

				FixUpPermissions(db);

				using (var command = Connection.CreateCommand())
				{
					System.Reflection.Assembly asm = this.GetType().Assembly;
					
					// The schema script comes from the embedded resource named by name and runs as
					// one command text.
					using (var stream = asm.GetManifestResourceStream(name))
					using (var reader = new StreamReader(stream))
					{
						command.CommandText = reader.ReadToEnd();
					}
					
					command.ExecuteNonQuery();
					UpgradeTables(command);
				}
				
			}

			/// <summary>
			/// Gets the same command after the schema script has run; the base version does
			/// nothing, so a subclass overrides it to alter existing tables.
			/// </summary>
			protected virtual void UpgradeTables(System.Data.SQLite.SQLiteCommand command) { }

			public void BeginTransaction()
			{
				// A second call while a transaction is open does nothing, and commands added to
				// the list later are not attached.
				if (Transaction == null)
				{
					Transaction = Connection.BeginTransaction();
					foreach (var command in this)
					{
						command.Transaction = Transaction;
					}
				}
			}

			public void CommitTransaction() 
			{
				if (Transaction != null)
				{
					Transaction.Commit();
					Transaction.Dispose();
					// Clearing the field lets the next BeginTransaction start a new transaction;
					// with none open, commit does nothing.
					Transaction = null;
				}
			}

			public void RollbackTransaction()
			{
				if (Transaction != null)
				{
					Transaction.Rollback();
					Transaction.Dispose();
					Transaction = null;
				}
			}

			public virtual void Dispose()
			{
				try
				{
					if (Transaction != null)
					{
						// Un-committed transaction rollback.
						Transaction.Rollback();
						Transaction.Dispose();
						Transaction = null;
					}
					foreach (var command in this)
					{
						command.Dispose();
					}
					// Emptying the list keeps a second Dispose from disposing the same commands
					// again; any exception is swallowed.
					Clear();
					if (Connection != null)
					{
						Connection.Close();
					}
				}
				catch (System.Exception) {}
			}
		}
	}
}
