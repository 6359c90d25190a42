// Stand-in for the maker's app manager: its message pipe. Plug-ins connect to
// WDAppManagerMessagePipe-<session>-0 (or -1); the server sends its id, then reads the number of
// parameters and each parameter, every string framed as a 2-byte big-endian length and UTF-16 bytes.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace ExampleHost
{
    /// <summary>
    /// Answers the app manager's pipe and hands on each message.
    /// </summary>
    public class AppManagerPipe
    {
        #region Fields
        public const string ServerId = "WDAppManagerPipeServer";
        private static readonly Encoding encoding = new UnicodeEncoding();
        #endregion

        #region Events
        /// <summary>
        /// Raised with the parameters of each message.
        /// </summary>
        public event Action<string[]> MessageReceived;
        #endregion

        #region Methods
        /// <summary>
        /// Serves both pipe instances on background threads.
        /// </summary>
        public void Start()
        {
            for (int i = 0; i < 2; i++)
            {
                string name = "WDAppManagerMessagePipe-" + Process.GetCurrentProcess().SessionId + "-" + i;
                new Thread(() => Serve(name)) { IsBackground = true }.Start();
            }
        }

        private void Serve(string name)
        {
            while (true)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(name, PipeDirection.InOut, 1))
                    {
                        pipe.WaitForConnection();
                        WriteString(pipe, ServerId);
                        var parameters = new string[Int32.Parse(ReadString(pipe))];
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            parameters[i] = ReadString(pipe);
                        }
                        MessageReceived?.Invoke(parameters);
                    }
                }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    Console.WriteLine("App manager pipe {0}: {1}", name, ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }

        private static string ReadString(Stream stream)
        {
            int len = stream.ReadByte() * 256;
            len += stream.ReadByte();
            var buffer = new byte[len];
            for (int read = 0; read < len; )
            {
                int n = stream.Read(buffer, read, len - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return encoding.GetString(buffer);
        }

        private static void WriteString(Stream stream, string text)
        {
            byte[] buffer = encoding.GetBytes(text);
            stream.WriteByte((byte)(buffer.Length / 256));
            stream.WriteByte((byte)(buffer.Length & 255));
            stream.Write(buffer, 0, buffer.Length);
            stream.Flush();
        }
        #endregion
    }
}
