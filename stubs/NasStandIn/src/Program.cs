// Part of the stand-in for the NAS device and the remote-access portal (see NasServer.cs).
using System;
using System.Threading;

namespace NasStandIn
{
    /// <summary>
    /// Starts the NAS and portal stand-in: `mono NasStandIn.exe [Key=Value ...]`, the keys being
    /// those of App.config. Runs until standard input closes or the process is stopped.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                using (var server = new NasServer(NasSettings.Load(args)))
                {
                    server.Start();
                    Console.WriteLine("NAS stand-in listening on {0} (data in {1})", server.Settings.BaseUrl, server.Settings.DataFolder);
                    var stop = new ManualResetEvent(false);
                    Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                    new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
                    stop.WaitOne();
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("NAS stand-in: " + ex.Message);
                return 1;
            }
        }
    }
}
