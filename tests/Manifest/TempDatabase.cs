using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace VelroTor.Tests.Manifest
{
    /// <summary>
    /// A database file in a temp folder of its own; the folder goes when disposed.
    /// </summary>
    public sealed class TempDatabase : IDisposable
    {
        public TempDatabase(string name)
        {
            Folder = Path.Combine(Path.GetTempPath(), "manifest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            FileName = Path.Combine(Folder, name);
        }

        public string Folder { get; private set; }

        public string FileName { get; private set; }

        /// <summary>
        /// How many times this process has the file open (Linux: /proc/self/fd).
        /// </summary>
        public int OpenCount(string file)
        {
            byte[] target = new byte[4096];
            return Directory.GetFileSystemEntries("/proc/self/fd").Count(fd =>
            {
                int length = readlink(fd, target, target.Length);
                return length > 0 && Encoding.UTF8.GetString(target, 0, length) == file;
            });
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        public void Dispose()
        {
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
