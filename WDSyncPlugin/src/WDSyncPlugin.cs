/*
 * Launches an external sync service process from the plug-in's "App" folder and keeps restarting
 * it whenever it exits, until a stop is requested. Start runs HostSyncServices on a long-running
 * task, and that loop coordinates with stop requests through per-user named events for started,
 * stop and stopped. After each run it sends a reset message to the app manager over a named pipe.
 * StreamString frames those pipe messages as a two-byte big-endian length followed by UTF-16
 * bytes, and Log appends timestamped lines to a per-user file, swallowing any failure so logging
 * never throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using WDAppPlugin;

namespace WDSyncPlugin
{
    public static class Log
    {
        public static void LogMessage(string message, string location = "")
        {
            WriteLog(message, location, EventLogEntryType.Information);
        }

        public static void LogError(string message, string location = "", Exception ex = null)
        {
            WriteLog(message, location, EventLogEntryType.Error, ex);
        }

        /// <summary>
        /// Builds "time type location, message" and appends the exception text when one is given.
        /// It creates the per-user folder under common application data on first use, and it opens,
        /// writes and closes the file in append mode on every call.
        /// </summary>
        public static void WriteLog(string message, string location, EventLogEntryType type, Exception ex = null)
        {
            try
            {
                // The "g" pattern is the current culture's short date plus short time.
                string formatted_message = DateTime.Now.ToString("g") + " " + type.ToString() + " " + location + ", " + message;
                if (ex != null)
                {
                    formatted_message += ( ", " + ex.ToString());
                }
                string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                      "ObsaVio", "Logs", "DALMEVIA Sync", Environment.UserName);
                if ( !(Directory.Exists(logPath)))
                {
                    Directory.CreateDirectory(logPath);
                }
                string logFile = Path.Combine(logPath, "WDSyncPlugin.log");

                using (var outputFile = new StreamWriter(logFile, true))
                {
                    outputFile.WriteLine(formatted_message);
                }
            }
            catch
            {
                // just eat it. failed to log for some reason.
            }
        }
    }

    public class StreamString
    {
        private Stream ioStream;
        private System.Text.UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new System.Text.UnicodeEncoding();
        }

        /// <summary>
        /// The length is the first byte times 256 plus the second byte, so bytes 0x01 0x04 mean 260
        /// bytes. The loop keeps reading until that many bytes arrive or Read returns 0; in the
        /// second case the unfilled tail of the buffer stays zero.
        /// </summary>
        public string ReadString()
        {
            int len = 0;

            len = ioStream.ReadByte() * 256;
            len += ioStream.ReadByte();
            var inBuffer = new byte[len];
            for (int read = 0, n = 1; read < len && n > 0; read += n)
            {
                n = ioStream.Read(inBuffer, read, len - read);
            }

            return streamEncoding.GetString(inBuffer);
        }

        /// <summary>
        /// The prefix holds the encoded byte count, capped at 65535, and only that many bytes are
        /// written. For "ab", UTF-16 gives 4 bytes, so the prefix is 0x00 0x04 and the method
        /// returns 6.
        /// </summary>
        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            if (len > UInt16.MaxValue)
            {
                len = UInt16.MaxValue;
            }
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();

            return outBuffer.Length + 2;
        }
    }


    [Export("AppPlugin", typeof(IAppPlugin))]
    public class SyncPlugin : IAppPlugin, IPropertyBag, IDisposable
    {
        /// <summary>
        /// The session id in the name gives each logon session its own app manager pipe.
        /// </summary>
        private static string pipeName0 = "WDAppManagerMessagePipe-" + Process.GetCurrentProcess().SessionId + "-0";
        private static string pipeName1 = "WDAppManagerMessagePipe-" + Process.GetCurrentProcess().SessionId + "-1";
        //
        // Named Pipe information.
        //
        private string serverIdString = "WDAppManagerPipeServer";

        /// <summary>
        /// Sent after every service run as a count message ("3") followed by these three strings.
        /// </summary>
        private string[] ResetBusy = new string[] { "DALMEVIA App Manager", "ResetBusy", "DALMEVIA Sync" };

        /// <summary>
        /// Besides being created here, the domain serves only as the lock object in Start and is
        /// unloaded in Dispose.
        /// </summary>
        private readonly AppDomain SyncDomain;
        /// <summary>
        /// Unnamed, so this flag is local to this plug-in instance, unlike the three named events.
        /// </summary>
        private readonly ManualResetEvent SyncServicesStarting;
        private readonly EventWaitHandle SyncServicesStarted;
        private readonly EventWaitHandle SyncServicesStop;
        private readonly EventWaitHandle SyncServicesStopped;

        /// <summary>
        /// Failures are logged rather than thrown, so any field not yet assigned when the exception
        /// hit stays null.
        /// </summary>
        public SyncPlugin()
        {
            try
            {
                var SyncPluginAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                var directory = Path.GetDirectoryName(SyncPluginAssembly.Location);
                var sds = new AppDomainSetup
                {
                    ApplicationBase = directory,
                    ConfigurationFile = Path.Combine(directory, "WDSyncService.exe.config")
                };
                var es = AppDomain.CurrentDomain.Evidence;
                SyncDomain = AppDomain.CreateDomain("SyncDomain", es, sds);
                SyncServicesStarting = new ManualResetEvent(false);
                // Named with the user's id (the SID on Windows), so these events are shared by every process of the
                // same user, not just this plugin instance.
                SyncServicesStarted = new EventWaitHandle(false, EventResetMode.ManualReset, String.Format("SyncPlugin-{0}-Started", VelroTorDataContracts.ServiceEndpoint.UserId));
                SyncServicesStop = new EventWaitHandle(false, EventResetMode.ManualReset, String.Format("SyncPlugin-{0}-Stop", VelroTorDataContracts.ServiceEndpoint.UserId));
                // Created signaled, so when this process creates the event, waits on it return at
                // once until a host loop resets it.
                SyncServicesStopped = new EventWaitHandle(true, EventResetMode.ManualReset, String.Format("SyncPlugin-{0}-Stopped", VelroTorDataContracts.ServiceEndpoint.UserId));
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "WDSyncPlugin.SyncPlugin", ex);
            }
        }

        public Dictionary<string, string> PropertyBag { get; protected set; }

        /// <summary>
        /// The protocol is: connect within one second, read the server's greeting and compare it
        /// with serverIdString, then write the parameter count as a string followed by each
        /// parameter. The method returns true only when all of those writes complete without an
        /// exception.
        /// </summary>
        private bool SendAppManagerNotification(string[] parameters)
        {
            bool success = false;
            NamedPipeClientStream pipeStream = new NamedPipeClientStream(pipeName0);
            if (pipeStream == null)
            {
                pipeStream = new NamedPipeClientStream(pipeName1);
                if (pipeStream == null)
                {
                    Log.LogError("Cannot open named pipe in App Manager");
                    return false;
                }
            }


            try
            {
                // Block for 1 second until App Manager is up and named pipe is available
                pipeStream.Connect(1000);
                var ss = new StreamString(pipeStream);
                if (ss.ReadString() == serverIdString)
                {
                    ss.WriteString(parameters.Length.ToString());
                    foreach (String parameter in parameters)
                    {
                        ss.WriteString(parameter);
                    }
                    success = true;
                    Log.LogMessage("Successfully sent message to named pipe in App Manager.");
                }
                else
                {
                    Log.LogError("App Manager named pipe could not be verified.");
                }
            }
            catch (TimeoutException)
            {
                Log.LogError("Timed out trying to connect to named pipe in App Manager.");
            }
            catch (Exception ex)
            {
                Log.LogError("Threw exception while trying to connect to named pipe in App Manager. " + ex.ToString());
            }
            finally
            {

                // Runs on every path, so the pipe is released after success, a timeout or any
                // other exception.
                pipeStream.Close();
            }
            return (success);
        }
        /// <summary>
        /// Each pass clears Stop and Stopped, runs the service until it exits, then notifies the
        /// app manager, clears Started and signals Stopped. After a 200 ms pause the loop launches
        /// the service again unless Stop is set, so a service that exits on its own is restarted.
        /// </summary>
        private void HostSyncServices()
        {
            // Let's be extra sure that the old sync process is terminated
            if (SyncServicesStarted.WaitOne(0))
            {
                Log.LogMessage("WDSyncPlugin.SyncPlugin.HostSyncService - Stopping Sync service");
                SyncServicesStop.Set();
                // Waits at most 30 seconds for the earlier loop to signal Stopped, then carries on
                // either way.
                SyncServicesStopped.WaitOne(30000);
            }
            do
            {
                // Because Stop is cleared at the top of each pass, only a Stop raised while this
                // pass runs ends the loop.
                SyncServicesStopped.Reset();
                SyncServicesStop.Reset();
                try
                {
                    var SyncPluginAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                    var cwd = Path.Combine(Path.GetDirectoryName(SyncPluginAssembly.Location), "App");
                    var psi = new ProcessStartInfo(Path.Combine(cwd, "WDSyncService.exe"));
                    // Launching goes through the shell, so the executable path is resolved that
                    // way rather than by a direct process creation.
                    psi.UseShellExecute = true;
                    psi.WorkingDirectory = cwd;
                    psi.CreateNoWindow = true;
                    Log.LogMessage("WDSyncPlugin.SyncPlugin.HostSyncService - Starting Sync service");
                    var process = new Process();
                    process.StartInfo = psi;
                    process.Start();
                    // Named events are shared between processes on Windows only: elsewhere the
                    // service cannot see them, so the plug-in marks it started and ends it on Stop.
                    if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    {
                        SyncServicesStarted.Set();
                        // Polls every 200 ms and ends as soon as the process exits or Stop is
                        // signaled.
                        while (!process.WaitForExit(200) && !SyncServicesStop.WaitOne(0))
                        {
                        }
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                    }
                    // On Windows the process is not killed here, so this wait returns only once
                    // the service ends.
                    process.WaitForExit();
                    process.Dispose();
                }
                catch (Exception ex)
                {
                    Log.LogError(ex.Message, "WDSyncPlugin.SyncPlugin.HostSyncServices", ex);
                }
                finally
                {
                    // Runs even when launching fails. The app manager therefore gets ResetBusy
                    // after each attempt, and waiters in StopAsync and HostSyncServices see
                    // Stopped.
                    SendAppManagerNotification(ResetBusy);
                    SyncServicesStarted.Reset();
                    SyncServicesStopped.Set();
                }
                Thread.Sleep(200);
            }
            while (!SyncServicesStop.WaitOne(0));
            // With Starting cleared, a later Start can launch a new host loop.
            SyncServicesStarting.Reset();
        }

        public void Start()
        {
            // The lock makes concurrent Start calls take turns, so only one of them can see
            // Starting clear and set it.
            lock (SyncDomain)
            {
                // The Starting flag keeps a second Start from launching another host loop;
                // HostSyncServices clears it when its loop ends.
                if (!SyncServicesStarting.WaitOne(0))
                {
                    // Stopped is reset before the task starts, so a StopAsync running meanwhile
                    // blocks until the new loop signals it.
                    SyncServicesStopped.Reset();
                    SyncServicesStarting.Set();
                    Task.Factory.StartNew(() =>
                    {
                        HostSyncServices();

                    }, TaskCreationOptions.LongRunning);
                    // Waits at most five seconds and returns whether or not Started was signaled.
                    SyncServicesStarted.WaitOne(5000);
                }
            }
        }

        /// <summary>
        /// Acts only when Started is signaled, and then waits with no timeout until the host loop
        /// signals Stopped after the current run ends.
        /// </summary>
        protected void StopAsync(Object state)
        {
            if (SyncServicesStarted.WaitOne(0))
            {
                SyncServicesStop.Set();
                SyncServicesStopped.WaitOne();
            }
        }

        public void Stop()
        {
            // Returns at once, because the blocking wait in StopAsync runs on a thread-pool
            // thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(StopAsync));
        }

        /// <summary>
        /// Setting Stop directly ends the host loop even when Started is not signaled. The domain
        /// is then unloaded without waiting for the queued stop to finish.
        /// </summary>
        public void Dispose()
        {
            SyncServicesStop.Set();
            this.Stop();
            AppDomain.Unload(SyncDomain);
        }
    }

}
