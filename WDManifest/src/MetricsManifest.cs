using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;

namespace WDManifest
{
    /// <summary>
    /// Manage Metric events per session. Removed once submitted to server.
    /// </summary>
    public class MetricsManifest : Manifest, WDManifest.IMetricsManifest
    {
        /// <summary>
        /// The one and only allowed MetricsImplementation instance. All state is contained within the private instance.
        /// </summary>
        private readonly MetricsManifestImpl MetricsImplementation;

        /// <summary>
        /// Constructor. Just create the MetricsImplementation.
        /// </summary>
        /// <param name="db">Common, per account, db. Include platform specific directory as well.</param>
        /// <param name="name">Per serialNumber manifest name.</param>
        public MetricsManifest(String db, String name = null)
        {
            MetricsImplementation = new MetricsManifestImpl(db, name);
        }

        /// <summary>
        /// Each write runs under the instance lock and is committed right away, so no event stays
        /// pending in an open transaction.
        /// </summary>
        public void SaveMetricsEvent(string ec, string ea, string el)
        {
            lock (MetricsImplementation)
            {
                MetricsImplementation.SaveMetricsEvent(ec, ea, el);
                CommitTransaction();
            }
        }

        public void SetMetricsInfoCount(string ec, string ea, string el, int count)
        {
            lock (MetricsImplementation)
            {
                MetricsImplementation.SetMetricsInfoCount(ec,ea,el,count);
                CommitTransaction();
            }
        }

        /// <summary>
        /// The commit happens even though this is only a read. It closes whatever transaction is
        /// currently open.
        /// </summary>
        public int GetMetricsInfoCount(string ec, string ea, string el)
        {
            int result = 0;
            lock (MetricsImplementation)
            {
                result = MetricsImplementation.GetMetricsInfoCount(ec, ea, el);
                CommitTransaction();
            }
            return result;
        }

        public void ClearAllMetrics()
        {
            lock (MetricsImplementation)
            {
                MetricsImplementation.ClearAllMetrics();
                CommitTransaction();
            }
        }

        /// <summary>
        /// Reads are not committed, unlike the writes.
        /// </summary>
        public IEnumerable<IMetricsInfo> GetAllMetrics()
        {
            IEnumerable<IMetricsInfo> info;
            lock (MetricsImplementation)
            {
                info = MetricsImplementation.GetAllMetrics();
            }
            return info;
        }

        /// <summary>
        /// Set info intended to be submitted to the server after being filtered.
        /// </summary>
        /// <param name="ec">event context</param>
        /// <param name="ea">event action</param>
        /// <param name="el">event label</param>
        public void InsertMetricsInfo(String ec, String ea, String el)
        {
            lock (MetricsImplementation)
            {
                var info = new MetricsInfo(-1, ec, ea, el);
                MetricsImplementation.InsertMetricsInfo(info);
                CommitTransaction();
            }
        }

        /// <summary>
        /// Only Ec, Ea and El are stored; the ID and Count on the info are ignored, and the row
        /// starts with a count of 1.
        /// </summary>
        public void InsertMetricsInfo(IMetricsInfo info)
        {
            lock (MetricsImplementation)
            {
                MetricsImplementation.InsertMetricsInfo(info);
                CommitTransaction();
            }
        }

        /// <summary>
        /// Get the oldest MetricsInfo event if at least one exists.
        /// </summary>
        /// <returns></returns>
        public IMetricsInfo GetMetricsInfo()
        {
            IMetricsInfo info;
            lock (MetricsImplementation)
            {
                info = MetricsImplementation.GetMetricsInfo();
            }
            return info;
        }

        /// <summary>
        /// Delete the MetricsInfo event intended to be deleted after server submission.
        /// </summary>
        /// <param name="id"></param>
        public void DeleteMetricsInfo(long id)
        {
            lock (MetricsImplementation)
            {
                MetricsImplementation.DeleteMetricsInfo(id);
                CommitTransaction();
            }
        }

        /// <summary>
        /// Declare the beginning of a transaction.
        /// </summary>
        public override void BeginTransaction()
        {
            lock (MetricsImplementation)
            {
                MetricsImplementation.BeginTransaction();
            }
        }

        /// <summary>
        /// Declare the end of a transaction.
        /// </summary>
        public override void CommitTransaction()
        {
            lock (MetricsImplementation)
            {
                MetricsImplementation.CommitTransaction();
            }
        }

        /// <summary>
        /// Ignore any changes made within a transaction.
        /// </summary>
        public override void RollbackTransaction()
        {
            lock (MetricsImplementation)
            {
                MetricsImplementation.RollbackTransaction();
            }
        }

        /// <summary>
        /// Necessary for lifecycle management, Garbage Collection
        /// </summary>
        public override void Dispose()
        {
            // The implementation is disposed after the base, so its commands are released after
            // the outer manifest closes.
            base.Dispose();
            if (MetricsImplementation != null)
                MetricsImplementation.Dispose();
        }

        #region MetricsImplementation

        /// <summary>
        /// Only accessible via the interface of IMetricsManifest.
        /// </summary>
        internal class MetricsManifestImpl : Manifest.ManifestImpl
        {
            /// <summary>Closed over commands</summary>
            private readonly SQLiteCommand InfoSaveEventCommand, InfoSetCountCommand, InfoInsertCommand, InfoGetCommand,
                InfoGetCountCommand, InfoDeleteCommand, InfoClearAllCommand;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="db"></param>
            /// <param name="name"></param>
            public MetricsManifestImpl(String db, String name = null)
                : base(db, String.IsNullOrEmpty(name) ? "WDManifest.metricsManifest.txt" : name)
            {
                // Commands are prepared once against the current transaction and registered with
                // Add so the base class can manage them.
                InfoSaveEventCommand = PrepareMetricsInfoSaveEventCommand();
                InfoSetCountCommand = PrepareMetricsInfoSetCountCommand();
                InfoInsertCommand = PrepareMetricsInfoInsertCommand();
                InfoGetCommand = PrepareMetricsInfoGetCommand();
                InfoGetCountCommand = PrepareMetricsInfoGetCountCommand();
                InfoDeleteCommand = PrepareMetricsInfoDeleteCommand();
                InfoClearAllCommand = PrepareMetricsInfoClearAllCommand();
            }

            /// <summary>
            /// Necessary for lifecycle management, Garbage Collection
            /// </summary>
            public override void Dispose()
            {
                base.Dispose();
            }

            /// <summary>
            /// Create and store the SQLiteCommand
            /// </summary>
            /// <returns>The created SQLiteCommand</returns>
            private SQLiteCommand PrepareMetricsInfoInsertCommand()
            {
                var command = Connection.CreateCommand();
                command.Transaction = Transaction;
                // INSERT OR IGNORE means a row that would break a unique constraint is silently
                // skipped instead of raising an error.
                command.CommandText = "INSERT OR IGNORE INTO [MetricsInfo] ([Ec], [Ea], [El], [Count]) VALUES (@Ec, @Ea, @El, 1);";
                command.AddStringParam("@Ec");
                command.AddStringParam("@Ea");
                command.AddStringParam("@El");
                command.Prepare();
                Add(command);
                return command;
            }

            /// <summary>
            /// Create save event Command
            /// </summary>
            /// <returns></returns>
            private SQLiteCommand PrepareMetricsInfoSaveEventCommand()
            {
                var command = Connection.CreateCommand();
                command.Transaction = Transaction;
                // Upsert in two statements: the UPDATE adds one to an existing row, and the INSERT
                // runs only when changes() shows that the UPDATE touched nothing.
                command.CommandText = "UPDATE [MetricsInfo] SET [Count] = [Count] + 1 WHERE [Ec] = @Ec AND [Ea] = @Ea AND [El] = @El;"
                                    + " INSERT OR IGNORE INTO [MetricsInfo] ([Ec], [Ea], [El], [Count]) SELECT @Ec, @Ea, @El, 1 WHERE changes() = 0;";

                command.AddStringParam("@Ec");
                command.AddStringParam("@Ea");
                command.AddStringParam("@El");
                command.Prepare();
                Add(command);
                return command;
            }

            /// <summary>
            /// Create set event Command
            /// </summary>
            /// <returns></returns>
            private SQLiteCommand PrepareMetricsInfoSetCountCommand()
            {
                var command = Connection.CreateCommand();
                command.Transaction = Transaction;
                // Affects only a row that already exists. When there is no match, nothing is
                // inserted.
                command.CommandText = "UPDATE [MetricsInfo] SET [Count] = @Count WHERE [Ec] = @Ec AND [Ea] = @Ea AND [El] = @El;";

                command.AddStringParam("@Ec");
                command.AddStringParam("@Ea");
                command.AddStringParam("@El");
                command.AddInt32Param("@Count");
                command.Prepare();
                Add(command);
                return command;
            }

            /// <summary>
            /// Create and store the SQLiteCommand
            /// </summary>
            /// <returns>The created SQLiteCommand</returns>
            private SQLiteCommand PrepareMetricsInfoGetCommand()
            {
                var command = Connection.CreateCommand();
                command.Transaction = Transaction;
                // There is no ORDER BY, so the order of rows is whatever SQLite returns.
                command.CommandText = @"SELECT [ID], [Ec], [Ea], [El], [Count] FROM [MetricsInfo]";
                command.Prepare();
                Add(command);
                return command;
            }

            /// <summary>
            /// Create and store the SQLiteCommand
            /// </summary>
            /// <returns>The created SQLiteCommand</returns>
            private SQLiteCommand PrepareMetricsInfoGetCountCommand()
            {
                var command = Connection.CreateCommand();
                command.Transaction = Transaction;

                command.CommandText = @"SELECT [Count] FROM [MetricsInfo] WHERE [Ec] = @Ec AND [Ea] = @Ea AND [El] = @El;";
                command.AddStringParam("@Ec");
                command.AddStringParam("@Ea");
                command.AddStringParam("@El");

                command.Prepare();
                Add(command);
                return command;
            }

            /// <summary>
            /// Create the delete command
            /// </summary>
            /// <returns>The created delete SQLiteCommand</returns>
            private SQLiteCommand PrepareMetricsInfoDeleteCommand()
            {
                var command = Connection.CreateCommand();
                command.Transaction = Transaction;
                command.CommandText = "DELETE FROM [MetricsInfo] WHERE [ID] = @ID";
                command.AddInt64Param("@ID");
                command.Prepare();
                Add(command);
                return command;
            }

            /// <summary>
            /// Takes no parameters and is never prepared.
            /// </summary>
            private SQLiteCommand PrepareMetricsInfoClearAllCommand()
            {
                var command = Connection.CreateCommand();
                command.Transaction = Transaction;
                command.CommandText = "DELETE FROM [MetricsInfo]";
                Add(command);
                return command;
            }

            /// <summary>
            /// Get all the stored MetricsInfo events.
            /// </summary>
            /// <returns>Enumeration of the MetricsInfo objects.</returns>
            public IEnumerable<IMetricsInfo> GetAllMetrics()
            {
                var interimResults = new List<MetricsInfo>();
                using (var reader = InfoGetCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        interimResults.Add(new MetricsInfo(reader.GetInt64(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetInt32(4)));
                    }
                }
                // The rows are copied into an array before returning, so the reader is closed and
                // the caller does not hold it open.
                return interimResults.ToArray();
            }

            public void SaveMetricsEvent(string ec, string ea, string el)
            {
                var command = InfoSaveEventCommand;
                command.Parameters["@Ec"].Value = ec;
                command.Parameters["@Ea"].Value = ea;
                command.Parameters["@El"].Value = el;
                command.ExecuteNonQuery();
            }

            public void SetMetricsInfoCount(string ec, string ea, string el, int count)
            {
                var command = InfoSetCountCommand;
                command.Parameters["@Ec"].Value = ec;
                command.Parameters["@Ea"].Value = ea;
                command.Parameters["@El"].Value = el;
                command.Parameters["@Count"].Value = count;
                command.ExecuteNonQuery();
            }

            public int GetMetricsInfoCount(string ec, string ea, string el)
            {
                var command = InfoGetCountCommand;
                command.Parameters["@Ec"].Value = ec;
                command.Parameters["@Ea"].Value = ea;
                command.Parameters["@El"].Value = el;
                // When there is no matching row, the scalar is null and Convert.ToInt32 turns it
                // into 0.
                return Convert.ToInt32(command.ExecuteScalar());
            }

            public void ClearAllMetrics()
            {
                InfoClearAllCommand.ExecuteNonQuery();
            }

            /// <summary>
            /// Insert info to the DB. Work around to not strictly enforce unique constraint in table.
            /// </summary>
            /// <param name="info"></param>
            public void InsertMetricsInfo(IMetricsInfo info)
            {
                var command = InfoInsertCommand;
                command.Parameters["@Ec"].Value = info.Ec;
                command.Parameters["@Ea"].Value = info.Ea;
                command.Parameters["@El"].Value = info.El;
                command.ExecuteNonQuery();
            }

            /// <summary>
            /// Get the first MetricsInfo event, or null if none exists.
            /// </summary>
            /// <returns></returns>
            public IMetricsInfo GetMetricsInfo()
            {
                IMetricsInfo info = null;
                using (var reader = InfoGetCommand.ExecuteReader())
                {
                    // Only the first row is read. With no rows, the result is null.
                    info =
                        (from row in reader.Cast<IDataRecord>()
                         select new MetricsInfo(row.GetInt64(0), row.GetString(1), row.GetString(2), row.GetString(3), row.GetInt32(4))
                        )
                        .FirstOrDefault();
                }
                return info;
            }
            /// <summary>
            /// Delete a MetricsInfo event.
            /// </summary>
            /// <param name="id"></param>
            public void DeleteMetricsInfo(long id)
            {
                // An ID that does not exist deletes nothing.
                var command = InfoDeleteCommand;
                command.Parameters["@ID"].Value = id;
                command.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
