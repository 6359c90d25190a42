/*
 * Keeps per-bucket and per-hour counters for each host, plus a queue of analytics info records, in
 * SQLite tables, and serializes access to them. AnalyticsManifest is a thread-safe front that
 * locks on one shared AnalyticsManifestImpl and commits after each change. The impl's constructor
 * prepares parameterized commands and seeds one zeroed row per bucket and per hour. It then loads
 * the stored counts into in-memory dictionaries keyed "name-host". After that, each update adds to
 * the cached value and writes the total back, so the cache, not a fresh read, is the base for each
 * increment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using WDUtilities;

namespace WDManifest
{
    /// <summary>
    /// Every public call takes a lock on the single impl instance, so callers on different threads
    /// run one at a time against the shared connection and cached counts.
    /// </summary>
    public class AnalyticsManifest : Manifest, IAnalyticsManifest
    {
        /// <summary>
        /// All database work is delegated to the nested impl, which runs its table setup and count
        /// loading inside this constructor.
        /// </summary>
        public AnalyticsManifest(string db, string name = null)
        {
            AnalyticsImplementation = new AnalyticsManifestImpl(db, name);
        }

        /// <summary>
        /// The update and its commit share one lock, so no other thread's operation can run between
        /// the write and the commit. CommitTransaction takes the same lock again, which is allowed
        /// because Monitor locks are reentrant on the owning thread.
        /// </summary>
        public void UpdateFileBucket(BucketTypes bucket, HostTypes host, ulong count = 1)
        {
            lock (AnalyticsImplementation)
            {
                AnalyticsImplementation.UpdateFileBucket(bucket, host, count);
                CommitTransaction();
            }            
        }

        /// <summary>
        /// The impl returns an array it has already filled, so enumerating the result after the
        /// lock is released reads no more from the database.
        /// </summary>
        public IEnumerable<IFileBucket> GetFileBuckets()
        {
            IEnumerable<IFileBucket> buckets;

            lock (AnalyticsImplementation)
            {
                buckets = AnalyticsImplementation.GetFileBuckets();
            }

            return buckets;
        }

        /// <summary>
        /// Resets every bucket/host counter to zero in both the table and the cache, then commits.
        /// </summary>
        public void ClearFileBuckets()
        {
            lock (AnalyticsImplementation)
            {
                AnalyticsImplementation.ClearFileBuckets();
                CommitTransaction();
            }
        }

        /// <summary>
        /// Adds bytes to the stored total for the given hour and host; a zero byte count or an hour
        /// string the impl does not know changes nothing, but a commit still follows.
        /// </summary>
        public void UpdateBytesTransfer(string hour, HostTypes hostType, ulong bytes)
        {
            lock (AnalyticsImplementation)
            {
                AnalyticsImplementation.UpdateBytesTransfer(hour, hostType, bytes);
                CommitTransaction();
            }
        }

        public void ClearBytesTransfers()
        {
            lock (AnalyticsImplementation)
            {
                AnalyticsImplementation.ClearBytesTransfers();
                CommitTransaction();
            }
        }

        /// <summary>
        /// As with the bucket read, the rows are fully copied into an array while the lock is held.
        /// </summary>
        public IEnumerable<IBytesTransfer> GetBytesTransfers()
        {
            IEnumerable<IBytesTransfer> bytesTransfers;

            lock (AnalyticsImplementation)
            {
                bytesTransfers = AnalyticsImplementation.GetBytesTransfers();
            }
            
            return bytesTransfers;
        }

        /// <summary>
        /// Queues one info record and commits at once; a null info fails when the impl reads its
        /// properties.
        /// </summary>
        public void InsertAnalyticsInfo(IAnalyticsInfo info)
        {
            lock (AnalyticsImplementation)
            {
                AnalyticsImplementation.InsertAnalyticsInfo(info);
                CommitTransaction();
            }
        }

        /// <summary>
        /// Returns only the first stored record, or null when there is none; nothing is deleted by
        /// reading.
        /// </summary>
        public IAnalyticsInfo GetAnalyticsInfo()
        {
            IAnalyticsInfo info;

            lock (AnalyticsImplementation)
            {
                info = AnalyticsImplementation.GetAnalyticsInfo();
            }

            return info;
        }

        /// <summary>
        /// Removes the record with this id and commits; an id that matches no row deletes nothing.
        /// </summary>
        public void DeleteAnalyticsInfo(long id)
        {
            lock (AnalyticsImplementation)
            {
                AnalyticsImplementation.DeleteAnalyticsInfo(id);
                CommitTransaction();
            }
        }

        /// <summary>
        /// The transaction overrides forward to the impl under the same lock as the data calls, so
        /// a commit or rollback cannot interleave with an update in progress.
        /// </summary>
        public override void BeginTransaction()
        {
            lock (AnalyticsImplementation)
            {
                AnalyticsImplementation.BeginTransaction();
            }
        }

        public override void CommitTransaction()
        {
            lock (AnalyticsImplementation)
            {
                AnalyticsImplementation.CommitTransaction();
            }
        }

        public override void RollbackTransaction()
        {
            lock (AnalyticsImplementation)
            {
                AnalyticsImplementation.RollbackTransaction();
            }
        }

        /// <summary>
        /// The base manifest is disposed first, then the impl; the null check covers a constructor
        /// that threw before the field was assigned.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (AnalyticsImplementation != null)
            {
                AnalyticsImplementation.Dispose();
            }
        }

        /// <summary>
        /// Owns the prepared commands and the count caches. Each command is created with the
        /// connection's current Transaction and registered through this.Add. Column names in the
        /// FileBuckets and BytesTransfer SQL come straight from the HostTypes member names, so
        /// adding or renaming a host member needs a matching column.
        /// </summary>
        internal class AnalyticsManifestImpl : ManifestImpl
        {
            /// <summary>
            /// A null or empty name is replaced with the default name before it reaches the base
            /// constructor.
            /// </summary>
            public AnalyticsManifestImpl(string db, string name = null) 
                : base(db, string.IsNullOrEmpty(name) ? "WDManifest.analyticsManifest.txt" : name)
            {
                //file buckets counter table setup
                FileBucketsInsertCommand = PrepareFileBucketsInsertCommand();
                // The order matters: the insert command must exist before CreateFileBucketsTable
                // seeds rows, and the rows must exist before InitFileBucketsCounts reads them into
                // the cache.
                FileBucketsGetCommand = PrepareFileBucketsGetCommand();
                CreateFileBucketsTable();
                InitFileBucketsCounts();

                //bytes transfer counter table setup
                BytesTransferInsertCommand = PrepareBytesTransferInsertCommand();
                BytesTransferUpdateCommand = PrepareBytesTransferUpdateCommand();
                BytesTransferGetCommand = PrepareBytesTransferGetCommand();
                CreateBytesTransferTable();
                // Runs after the zeroed hour rows are inserted, so each cache entry starts from
                // the stored value, or 0 for a row just created.
                InitBytesTransferCounts();

                //analytics info counter table setup                
                AnalyticsInfoInsertCommand = PrepareAnalyticsInfoInsertCommand();
                AnalyticsInfoGetCommand = PrepareAnalyticsInfoGetCommand();
                AnalyticsInfoDeleteCommand = PrepareAnalyticsInfoDeleteCommand();
            }

            public override void Dispose()
            {
                base.Dispose();
            }

            private SQLiteCommand PrepareFileBucketsInsertCommand()
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;
                //get host info
                string[] sHostArray = Enum.GetNames(typeof(HostTypes));
                
                //INSERT OR IGNORE INTO [FileBuckets] ([Bucket], [RapidShare], [HotFile]) VALUES (@Bucket, @RapidShare, @HotFile);
                string sSQL = "INSERT OR IGNORE INTO [FileBuckets] ([Bucket]";
                foreach (var host in sHostArray)
                {
                    sSQL += string.Format(", [{0}]", host);
                }
                sSQL += ") VALUES (@Bucket";
                foreach (var host in sHostArray)
                {
                    sSQL += string.Format(", @{0}", host);
                }
                sSQL += ");";
                command.CommandText = sSQL;

                //params
                command.AddStringParam("@Bucket", 255);
                // Each host parameter is named "@" plus the enum member name, which is how
                // CreateFileBucketsTable finds it again by name.
                foreach (var host in sHostArray)
                {
                    command.AddInt64Param(string.Format("@{0}", host));
                }
                command.Prepare();

                this.Add(command);
                return command;
            }

            /// <summary>
            /// One update command per host, because the column being set is part of the SQL text
            /// and cannot be a parameter.
            /// </summary>
            private SQLiteCommand PrepareFileBucketsUpdateCountCommand(string host)
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;

                command.CommandText = string.Format("UPDATE [FileBuckets] SET [{0}] = @{0} WHERE [Bucket] = @Bucket;", host);

                command.AddInt64Param(string.Format("@{0}", host));
                command.AddStringParam("@Bucket", 255);
                command.Prepare();

                this.Add(command);
                return command;
            }
            
            /// <summary>
            /// Columns are Bucket first, then hosts in Enum.GetNames order; GetFileBuckets depends
            /// on this order when it reads by index.
            /// </summary>
            private SQLiteCommand PrepareFileBucketsGetCommand()
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;

                //get host info
                string[] sHostArray = Enum.GetNames(typeof(HostTypes));                

                //sample query
                //SELECT [Bucket], [RapidShare], [HotFile] FROM [FileBuckets];
                string sSQL = "SELECT [Bucket] ";
                foreach (var host in sHostArray)
                {
                    sSQL += string.Format(", [{0}]", host);
                }
                sSQL += " FROM [FileBuckets];";
                command.CommandText = sSQL;

                command.Prepare();
                this.Add(command);
                return command;
            }

            /// <summary>
            /// Reads one host's count for one bucket; the host column is fixed in the text and the
            /// bucket is bound at each call.
            /// </summary>
            private SQLiteCommand PrepareFileBucketsGetCountCommand(string host)
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;

                command.CommandText = string.Format("SELECT [{0}] FROM [FileBuckets] WHERE [Bucket] = @Bucket;", host);

                command.AddStringParam("@Bucket", 255);
                command.Prepare();

                this.Add(command);
                return command;
            }

            /// <summary>
            /// For each host, the get-count and update commands are registered before that host's
            /// buckets are loaded, because GetFileBucketCount returns 0 for a host with no command.
            /// Keys take the form "Bucket-Host", the same form UpdateFileBucket and
            /// ClearFileBuckets build.
            /// </summary>
            private void InitFileBucketsCounts()
            {
                BucketTypes[] bucketArray = (BucketTypes[])Enum.GetValues(typeof(BucketTypes));
                HostTypes[] hostArray = (HostTypes[])Enum.GetValues(typeof(HostTypes));
                string sHost, sBucket, sKey;
                foreach (var host in hostArray)
                {
                    sHost = Enum.GetName(typeof(HostTypes), host);
                    //add file buckets get count commands
                    this.FileBucketsGetCountCommands.Add(sHost, this.PrepareFileBucketsGetCountCommand(sHost));

                    //add file buckets update count commands
                    this.FileBucketsUpdateCountCommands.Add(sHost, this.PrepareFileBucketsUpdateCountCommand(sHost));

                    foreach (var bucket in bucketArray)
                    {
                        sBucket = Enum.GetName(typeof(BucketTypes), bucket);
                        sKey = sBucket + "-" + sHost;
                        // Dictionary.Add throws on a duplicate key, so each bucket/host pair is
                        // loaded once per impl instance.
                        this.FileBucketsCounts.Add(sKey, this.GetFileBucketCount(sBucket, sHost));
                    }
                }
            }
            
            /// <summary>
            /// Seeds one row per bucket with every host count at 0; a row that conflicts with one
            /// already stored is ignored, so existing counts survive a restart.
            /// </summary>
            private void CreateFileBucketsTable()
            {
                //for each file bucket type insert a record init to 0
                string[] sBucketArray = Enum.GetNames(typeof(BucketTypes));
                string[] sHostArray = Enum.GetNames(typeof(HostTypes));
                foreach (var bucket in sBucketArray)
                {
                    //insert bucket
                    FileBucketsInsertCommand.Parameters["@Bucket"].Value = bucket;
                    foreach (var host in sHostArray)
                    {
                        FileBucketsInsertCommand.Parameters["@" + host].Value = 0;
                    }
                    // The same prepared command is reused for each bucket, with only the parameter
                    // values changed between runs.
                    FileBucketsInsertCommand.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// The table rows are zeroed first, through the update path, and the cache second.
            /// </summary>
            public void ClearFileBuckets()
            {
                //for each file bucket type reset every host count to 0
                string[] sBucketArray = Enum.GetNames(typeof(BucketTypes));
                string[] sHostArray = Enum.GetNames(typeof(HostTypes));
                foreach (var bucket in sBucketArray)
                {
                    foreach (var host in sHostArray)
                    {
                        // A count of 0 makes the private UpdateFileBucket write 0 instead of
                        // adding, which is what makes it a reset here.
                        UpdateFileBucket(bucket, host, 0);                        
                    }
                }

                string sKey;
                foreach (var bucket in sBucketArray)
                {
                    foreach (var host in sHostArray)
                    {
                        sKey = bucket + "-" + host;
                        // UpdateFileBucket has already cached 0 for each key it updated; this pass
                        // also sets 0 on any cached key it skipped.
                        FileBucketsCounts[sKey] = 0;
                    }
                }
            }

            private void UpdateFileBucket(string bucket, string host, ulong count = 1)
            {
                string sKey = bucket + "-" + host;

                // An unknown bucket or host name changes
                // nothing and raises no error. The SQL is only run when both the command and the
                // cached key exist.
                if (FileBucketsUpdateCountCommands.ContainsKey(host) && FileBucketsCounts.ContainsKey(sKey))
                {
                    var command = FileBucketsUpdateCountCommands[host];
                    // Zero means reset, anything else adds to the cache: a cached 5 with count 3
                    // writes 8, and a count of 0 writes 0 whatever was cached.
                    var val = count == 0 ? 0 : FileBucketsCounts[sKey] + count;
                    command.Parameters["@Bucket"].Value = bucket;
                    command.Parameters["@" + host].Value = val;
                    command.ExecuteNonQuery();
                    //cache local copy
                    FileBucketsCounts[sKey] = val;
                }
            }
            
            /// <summary>
            /// Turns the enum values into their member names, which are both the cache key parts
            /// and the column and parameter names.
            /// </summary>
            public void UpdateFileBucket(BucketTypes bucketType, HostTypes hostType, ulong count = 1)
            {
                string bucket = Enum.GetName(typeof(BucketTypes), bucketType);
                string host = Enum.GetName(typeof(HostTypes), hostType);
                UpdateFileBucket(bucket, host, count);
            }
            
            /// <summary>
            /// Returns 0 for a host with no prepared command.
            /// </summary>
            private ulong GetFileBucketCount(string bucket, string host)
            {
                ulong val = 0;

                if (FileBucketsGetCountCommands.ContainsKey(host))
                {
                    var command = FileBucketsGetCountCommands[host];
                    command.Parameters["@Bucket"].Value = bucket;
                    // ExecuteScalar gives null when no row matches the bucket, and
                    // Convert.ToUInt64 turns null into 0.
                    val = Convert.ToUInt64(command.ExecuteScalar());
                }

                return val;
            }      
            
            /// <summary>
            /// Builds one FileBucket per table row; Enum.Parse throws if a stored bucket name is
            /// not a BucketTypes member.
            /// </summary>
            public IEnumerable<IFileBucket> GetFileBuckets()
            {
                var bucketsList = new List<FileBucket>();

                using (var reader = FileBucketsGetCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        //read bucket
                        var bucket = new FileBucket((BucketTypes)Enum.Parse(typeof(BucketTypes), reader.GetString(0)));
                        var attrIndex = 1; //skip bucket attr
                        var hostArray = (HostTypes[])Enum.GetValues(typeof(HostTypes));
                        foreach (var host in hostArray)
                        {
                            // Index 0 is the bucket, so host values start at 1 and follow
                            // Enum.GetValues order, which matches the Enum.GetNames order used to
                            // build the SELECT.
                            bucket.SetCount(host, Convert.ToUInt64(reader.GetInt64(attrIndex++)));
                        }
                        bucketsList.Add(bucket);
                    }
                }

                // The result is returned as an array, not a lazy sequence, so it stays valid after
                // the reader is disposed.
                return bucketsList.ToArray<FileBucket>();
            }
            
            /// <summary>
            /// Same shape as the file-bucket insert, keyed by the hour string instead of the bucket
            /// name.
            /// </summary>
            private SQLiteCommand PrepareBytesTransferInsertCommand()
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;

                //get host info
                string[] sHostArray = Enum.GetNames(typeof(HostTypes));

                //INSERT OR IGNORE INTO [BytesTransfer] ([Hour], [RapidShare], [HotFile]) VALUES (@Hour, @RapidShare, @HotFile);
                string sSQL = "INSERT OR IGNORE INTO [BytesTransfer] ([Hour]";
                foreach (var host in sHostArray)
                {
                    sSQL += string.Format(", [{0}]", host);
                }
                sSQL += ") VALUES (@Hour";
                foreach (var host in sHostArray)
                {
                    sSQL += string.Format(", @{0}", host);
                }
                sSQL += ");";
                command.CommandText = sSQL;

                //params
                command.AddStringParam("@Hour", 255);
                foreach (var host in sHostArray)
                {
                    command.AddInt64Param(string.Format("@{0}", host));
                }
                command.Prepare();

                this.Add(command);
                return command;
            }

            /// <summary>
            /// One per host, so an update of one hour and host writes that single column only.
            /// </summary>
            private SQLiteCommand PrepareBytesTransferUpdateCountCommand(string host)
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;

                command.CommandText = string.Format("UPDATE [BytesTransfer] SET [{0}] = @{0} WHERE [Hour] = @Hour;", host);

                command.AddInt64Param(string.Format("@{0}", host));
                command.AddStringParam("@Hour", 255);
                command.Prepare();

                this.Add(command);
                return command;
            }

            /// <summary>
            /// Sets every host column for one hour at once; ClearBytesTransfers uses it with all
            /// values 0.
            /// </summary>
            private SQLiteCommand PrepareBytesTransferUpdateCommand()
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;

                //get host info
                string[] sHostArray = Enum.GetNames(typeof(HostTypes));                

                //sample query
                //UPDATE [BytesTransfer] SET [RapidShare] = @RapidShare, [HotFile] = @HotFile WHERE [Hour] = @Hour;
                string sSQL = "UPDATE [BytesTransfer] SET ";
                foreach (var host in sHostArray)
                {
                    sSQL += string.Format("[{0}] = @{0}, ", host);
                }
                // Removes the trailing ", " left by the loop: "SET [A] = @A, [B] = @B, " becomes
                // "SET [A] = @A, [B] = @B" before the WHERE clause is added.
                sSQL = sSQL.Substring(0, sSQL.Length - 2);
                sSQL += " WHERE [Hour] = @Hour;";
                command.CommandText = sSQL;
                //params
                command.AddStringParam("@Hour", 255);
                foreach (var host in sHostArray)
                {
                    command.AddInt64Param(string.Format("@{0}", host));
                }
                command.Prepare();

                this.Add(command);
                return command;
            }

            /// <summary>
            /// Hour first, then hosts in Enum.GetNames order, which GetBytesTransfers relies on
            /// when reading by index.
            /// </summary>
            private SQLiteCommand PrepareBytesTransferGetCommand()
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;

                //get host info
                string[] sHostArray = Enum.GetNames(typeof(HostTypes));                

                //sample query
                //SELECT [Hour], [RapidShare], [HotFile] FROM [BytesTransfer];
                string sSQL = "SELECT [Hour] ";
                foreach (var host in sHostArray)
                {
                    sSQL += string.Format(", [{0}]", host);
                }
                sSQL += " FROM [BytesTransfer];";
                command.CommandText = sSQL;

                command.Prepare();
                this.Add(command);
                return command;
            }

            /// <summary>
            /// Reads one host's total for one hour, used only while filling the cache.
            /// </summary>
            private SQLiteCommand PrepareBytesTransferGetCountCommand(string host)
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;

                //SELECT [RapidShare] FROM [BytesTransfer] WHERE [Hour] = @Hour;
                command.CommandText = string.Format("SELECT [{0}] FROM [BytesTransfer] WHERE [Hour] = @Hour;", host);

                command.AddStringParam("@Hour", 255);
                command.Prepare();
                this.Add(command);
                return command;
            }

            /// <summary>
            /// Maps each two-digit hour string from DateTimeUtils to a zero count.
            /// </summary>
            private Dictionary<string, ulong> GetHourTable()
            {
                var hours = new Dictionary<string, ulong>();
                var list = DateTimeUtils.GetTwoDigitHourList();
                foreach (var hour in list)
                {
                    hours.Add(hour, 0);
                }
                return hours;
            }

            /// <summary>
            /// As with the buckets, the host's get command is registered before that host's hours
            /// are read, and keys take the form "Hour-Host".
            /// </summary>
            private void InitBytesTransferCounts()
            {
                string[] hostArray = Enum.GetNames(typeof(HostTypes));
                string[] hourArray = DateTimeUtils.GetTwoDigitHourList();
                string sKey;
                foreach (var host in hostArray)
                {
                    //add update commands
                    this.BytesTransferUpdateCountCommands.Add(host, this.PrepareBytesTransferUpdateCountCommand(host));

                    //add get commands
                    this.BytesTransferGetCountCommands.Add(host, this.PrepareBytesTransferGetCountCommand(host));

                    foreach (var hour in hourArray)
                    {
                        sKey = hour + "-" + host;
                        // Uses GetBytesTransferCount, so an hour with no row is cached as 0.
                        this.BytesTransferCounts.Add(sKey, this.GetBytesTransferCount(hour, host));
                    }
                }
            }

            private void SetUpBytesTransferTable(SQLiteCommand command)
            {
                // A null command does nothing.
                if (command == null)
                    return;

                //for each hour insert a record init to 0
                string[] sHourArray = DateTimeUtils.GetTwoDigitHourList();
                string[] sHostArray = Enum.GetNames(typeof(HostTypes));
                foreach (var hour in sHourArray)
                {
                    command.Parameters["@Hour"].Value = hour;
                    foreach (var host in sHostArray)
                    {
                        command.Parameters[string.Format("@{0}", host)].Value = 0;
                    }
                    // One execution per hour string, each with every host value set to 0.
                    command.ExecuteNonQuery();
                }
            }
            
            /// <summary>
            /// Seeds a zeroed row for each hour; existing hour rows are left as they are, because
            /// the insert ignores conflicts.
            /// </summary>
            private void CreateBytesTransferTable()
            {
                SetUpBytesTransferTable(BytesTransferInsertCommand);
            }

            /// <summary>
            /// Zeroes every hour row in the table, then every cached total.
            /// </summary>
            public void ClearBytesTransfers()
            {
                SetUpBytesTransferTable(BytesTransferUpdateCommand);
                // The keys are copied to a list first, so the loop does not enumerate the same
                // dictionary it writes to.
                foreach (var key in BytesTransferCounts.Keys.ToList())
                {
                    BytesTransferCounts[key] = 0;
                }
            }

            /// <summary>
            /// Unlike UpdateFileBucket, zero is not a reset: a zero byte count returns at once, and
            /// clearing is done only through ClearBytesTransfers.
            /// </summary>
            public void UpdateBytesTransfer(string hour, HostTypes hostType, ulong bytes = 0)
            {
                if (bytes == 0)
                {
                    return;
                }

                string host = Enum.GetName(typeof(HostTypes), hostType);
                string sKey = hour + "-" + host;

                // The hour must be one of the cached two-digit strings; any other value is
                // silently ignored. The single & evaluates both lookups, and the result is the
                // same as with &&.
                if ((BytesTransferUpdateCountCommands.ContainsKey(host)) & (BytesTransferCounts.ContainsKey(sKey)))
                {
                    var command = BytesTransferUpdateCountCommands[host];
                    // The new total comes from the cache, not the table: a cached 1000 plus 500
                    // bytes writes 1500 for that hour and host.
                    var val = BytesTransferCounts[sKey] + bytes;
                    command.Parameters["@" + host].Value = val;
                    command.Parameters["@Hour"].Value = hour;
                    command.ExecuteNonQuery();
                    //cache local copy
                    BytesTransferCounts[sKey] = val;
                }
            }

            /// <summary>
            /// Builds one BytesTransfer per hour row, setting each host's bytes from its column.
            /// </summary>
            public IEnumerable<IBytesTransfer> GetBytesTransfers()
            {
                var bytesList = new List<BytesTransfer>();

                using (var reader = BytesTransferGetCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        //read bytes
                        var bytesTransfer = new BytesTransfer(reader.GetString(0));
                        var attrIndex = 1; //skip hour attr
                        var hostArray = (HostTypes[])Enum.GetValues(typeof(HostTypes));
                        foreach (var host in hostArray)
                        {
                            // Host columns start at index 1, after the hour, in the same enum
                            // order as the SELECT.
                            bytesTransfer.SetBytes(host, Convert.ToUInt64(reader.GetInt64(attrIndex++)));
                        }
                        bytesList.Add(bytesTransfer);
                    }
                }

                return bytesList.ToArray<BytesTransfer>();
            }

            /// <summary>
            /// Returns 0 when the host has no command or when no row matches the hour, since
            /// Convert.ToUInt64 turns a null scalar into 0.
            /// </summary>
            public ulong GetBytesTransferCount(string hour, string host)
            {
                ulong val = 0;

                if (BytesTransferGetCountCommands.ContainsKey(host))
                {
                    var command = BytesTransferGetCountCommands[host];
                    command.Parameters["@Hour"].Value = hour;
                    val = Convert.ToUInt64(command.ExecuteScalar());
                }

                return val;
            }

            /// <summary>
            /// Inserts one info row; a conflicting row is skipped rather than raising an error.
            /// </summary>
            private SQLiteCommand PrepareAnalyticsInfoInsertCommand()
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;
                // Only Info and LogInfo are supplied; the ID column read back by GetAnalyticsInfo
                // is filled in by the database.
                command.CommandText = "INSERT OR IGNORE INTO [AnalyticsInfo] ([Info], [LogInfo]) VALUES (@Info, @LogInfo);";
                command.AddStringParam("@Info", 255);
                command.AddBoolParam("@LogInfo");
                command.Prepare();
                this.Add(command);
                return command;
            }

            /// <summary>
            /// No ORDER BY, so which row counts as first is left to SQLite.
            /// </summary>
            private SQLiteCommand PrepareAnalyticsInfoGetCommand()
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;
                command.CommandText = "SELECT [ID], [Info], [LogInfo] from [AnalyticsInfo]";
                command.Prepare();
                this.Add(command);
                return command;
            }

            /// <summary>
            /// Deletes by ID only; the caller gets that ID from GetAnalyticsInfo.
            /// </summary>
            private SQLiteCommand PrepareAnalyticsInfoDeleteCommand()
            {
                SQLiteCommand command = Connection.CreateCommand();
                command.Transaction = Transaction;
                command.CommandText = "DELETE FROM [AnalyticsInfo] WHERE [ID] = @ID";
                command.AddInt64Param("@ID");
                command.Prepare();
                this.Add(command);
                return command;
            }

            /// <summary>
            /// Binds the two properties of the supplied record to the prepared insert and runs it;
            /// the row is not committed here.
            /// </summary>
            public void InsertAnalyticsInfo(IAnalyticsInfo info)
            {
                AnalyticsInfoInsertCommand.Parameters["@Info"].Value = info.Info;
                AnalyticsInfoInsertCommand.Parameters["@LogInfo"].Value = info.LogInfo;
                AnalyticsInfoInsertCommand.ExecuteNonQuery();
            }

            /// <summary>
            /// Reads only the first row and returns null when the table is empty; the reader is
            /// disposed before returning.
            /// </summary>
            public IAnalyticsInfo GetAnalyticsInfo()
            {
                IAnalyticsInfo info = null;
                using (SQLiteDataReader reader = AnalyticsInfoGetCommand.ExecuteReader())
                {
                    // Columns are read by position as ID, Info and LogInfo, matching the SELECT
                    // list.
                    info = (from row in reader.Cast<IDataRecord>()
                            select new AnalyticsInfo
                            (
                                row.GetInt64(0),
                                row.GetString(1),
                                row.GetBoolean(2)
                            )).FirstOrDefault();
                }
                return info;
            }

            /// <summary>
            /// Binds the id to the prepared delete and runs it.
            /// </summary>
            public void DeleteAnalyticsInfo(long id)
            {
                AnalyticsInfoDeleteCommand.Parameters["@ID"].Value = id;
                AnalyticsInfoDeleteCommand.ExecuteNonQuery();
            }

            /// <summary>
            /// Prepared once in the constructor and reused with new parameter values on each call.
            /// </summary>
            private readonly SQLiteCommand FileBucketsInsertCommand;
            private readonly SQLiteCommand FileBucketsGetCommand;
            /// <summary>
            /// Keyed by host member name; filled in InitFileBucketsCounts.
            /// </summary>
            private readonly Dictionary<string, SQLiteCommand> FileBucketsUpdateCountCommands = new Dictionary<string, SQLiteCommand>();
            private readonly Dictionary<string, SQLiteCommand> FileBucketsGetCountCommands = new Dictionary<string, SQLiteCommand>();
            /// <summary>
            /// Cache of bucket counts, keyed "Bucket-Host"; after construction it is the base for
            /// each increment, so changes made to the table by other code are not seen here.
            /// </summary>
            private readonly Dictionary<string, ulong> FileBucketsCounts = new Dictionary<string, ulong>();
            private readonly SQLiteCommand BytesTransferInsertCommand;
            private readonly SQLiteCommand BytesTransferUpdateCommand;
            private readonly SQLiteCommand BytesTransferGetCommand;
            private readonly Dictionary<string, SQLiteCommand> BytesTransferUpdateCountCommands = new Dictionary<string, SQLiteCommand>();
            private readonly Dictionary<string, SQLiteCommand> BytesTransferGetCountCommands = new Dictionary<string, SQLiteCommand>();
            /// <summary>
            /// Cache of byte totals, keyed "Hour-Host" and used in the same way as
            /// FileBucketsCounts.
            /// </summary>
            private readonly Dictionary<string, ulong> BytesTransferCounts = new Dictionary<string, ulong>();
            private readonly SQLiteCommand AnalyticsInfoInsertCommand;
            private readonly SQLiteCommand AnalyticsInfoGetCommand;
            private readonly SQLiteCommand AnalyticsInfoDeleteCommand;
        }

        /// <summary>
        /// Both the delegate for all work and the lock object for every public method.
        /// </summary>
        private readonly AnalyticsManifestImpl AnalyticsImplementation;
    }
}
