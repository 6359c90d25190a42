using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using WDTransport.Extensions;
using WDTransport.Factories;
using WDTransport.Functions;
using Xunit;

namespace VelroTor.Tests.Transport
{
    /// <summary>
    /// The local-disk transport (WDTransportWin32Functions) as SessionFactory.GetSession finds it
    /// beside the program.
    /// </summary>
    public class LocalTransportTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own temp folder. The trailing separator lets paths such as _root
        /// + "c.txt" be built by concatenation.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "vt-transport-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly ISession _session;
        private readonly IFolder _folder;

        public LocalTransportTests()
        {
            Directory.CreateDirectory(_root);
            _session = SessionFactory.GetSession(_root);
            _folder = _session.Folder;
        }

        public void Dispose()
        {
            // The session is disposed first, so nothing it holds is still open when the folder is
            // deleted.
            _session.Dispose();
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        private static void Write(IFile file, string text, bool overwrite = false)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            // Without overwrite, writing an existing file throws, as
            // Copy_RefusesAnExistingTarget_UnlessOverwrite checks.
            using (IStream stream = file.OpenWrite(overwrite))
            {
                stream.Write(data, data.Length);
            }
        }

        private static string Read(IFile file)
        {
            byte[] buffer = new byte[4096];
            using (IStream stream = file.OpenRead())
            {
                // Only what one read returns is decoded, at most 4096 bytes. The texts written
                // here are far smaller.
                return Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, buffer.Length));
            }
        }

        private string[] Names(FilterBy by, string find = "*")
        {
            using (IItems<IItem> items = _folder.Items(by, find))
            {
                // The names are sorted because the transport's order is not part of the check.
                return items.Select(item => item.Name).OrderBy(name => name).ToArray();
            }
        }

        [Fact]
        public void LocalFolder_ListCreateWriteReadCopyMoveDelete()
        {
            IFolder sub = _folder.Folder("sub");
            sub.Create();
            IFile file = _folder.File("a.txt");
            Write(file, "hello");
            Assert.Equal("hello", Read(file));

            Assert.Equal(new[] { "a.txt" }, Names(FilterBy.Files));
            Assert.Equal(new[] { "sub" }, Names(FilterBy.Folders));
            Assert.Equal(new[] { "a.txt", "sub" }, Names(FilterBy.FilesAndFolders));
            Assert.Empty(Names(FilterBy.FilesAndFolders, "*.doc"));

            IFile copy = sub.File("b.txt");
            // Copy is called on the target with the source as argument.
            copy.Copy(file, CancellationToken.None);
            Assert.Equal("hello", Read(copy));
            Assert.Equal(sub.TransportPath, copy.Parent.TransportPath);

            // Move takes a plain path string, not an IFile.
            copy.Move(_root + "c.txt", false);
            Assert.Equal("hello", File.ReadAllText(_root + "c.txt"));
            Assert.False(copy.Exists);

            sub.File("d.txt").Copy(file, CancellationToken.None);
            // The folder still holds d.txt, so Delete must remove a folder that is not empty.
            sub.Delete();
            Assert.False(Directory.Exists(_root + "sub"));
        }

        [Fact]
        public void Move_RefusesAnExistingTarget_UnlessOverwrite()
        {
            Write(_folder.File("a.txt"), "new");
            Write(_folder.File("b.txt"), "old");

            COMException refused = Assert.Throws<COMException>(() => _folder.File("a.txt").Move(_root + "b.txt", false));
            // The exact error code is pinned. unchecked is needed because the hex value exceeds
            // int's range.
            Assert.Equal(unchecked((int)0x800700B7), refused.ErrorCode);
            Assert.Equal("old", File.ReadAllText(_root + "b.txt"));

            _folder.File("a.txt").Move(_root + "b.txt", true);
            Assert.Equal("new", File.ReadAllText(_root + "b.txt"));
            Assert.False(File.Exists(_root + "a.txt"));
        }

        [Fact]
        public void Copy_RefusesAnExistingTarget_UnlessOverwrite()
        {
            Write(_folder.File("a.txt"), "new");
            Write(_folder.File("b.txt"), "older text");

            Assert.Throws<COMException>(() => _folder.File("b.txt").Copy(_folder.File("a.txt"), CancellationToken.None));
            // Opening an existing file for writing without overwrite is refused too. The file
            // keeps its old text.
            Assert.ThrowsAny<Exception>(() => Write(_folder.File("b.txt"), "new"));
            Assert.Equal("older text", File.ReadAllText(_root + "b.txt"));

            // The third argument allows the copy to replace the target.
            _folder.File("b.txt").Copy(_folder.File("a.txt"), CancellationToken.None, true);
            Assert.Equal("new", File.ReadAllText(_root + "b.txt"));
        }

        [Fact]
        public void MissingPath_GivesTheTransportNotFoundError()
        {
            IFolder missing = _folder.Folder("missing");
            // Listing a folder that does not exist gives no items rather than an exception.
            Assert.Empty(missing.Items());

            Exception read = Record.Exception(() => missing.File("x.txt").OpenRead());
            // The raw exception becomes NotFoundException only after ToTransportException maps it.
            Assert.IsType<NotFoundException>(read.ToTransportException());

            Exception delete = Record.Exception(() => missing.Delete());
            Assert.IsType<NotFoundException>(delete.ToTransportException());
        }
    }
}
