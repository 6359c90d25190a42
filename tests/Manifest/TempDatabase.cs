using System;
using System.IO;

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
