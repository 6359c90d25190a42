namespace WDTransportWin32.Functions
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Microsoft.Win32.SafeHandles;
    using WDTransport.Functions;
    using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

    /// <summary>
    /// The kernel32 file functions the transport calls, done in managed code over System.IO so that
    /// they run on any platform. Each keeps the kernel32 contract: it returns false (or an invalid
    /// handle) on failure and sets the calling thread's last error, which the callers read through
    /// <see cref="GetHRForLastWin32Error"/>. A handle from <see cref="CreateFile"/> is the
    /// handle of a <see cref="FileStream"/>, with that stream's access: a handle opened for reading
    /// cannot be truncated or written.
    /// </summary>
    public static class WinApi
    {
        #region Constants and types

        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_INVALID_HANDLE = 6;
        internal const int ERROR_NO_MORE_FILES = 18;

        [Flags]
        public enum FileAttributes : uint
        {
            Directory = 0x10,
            Normal = 0x80,
            NotContentIndexed = 0x2000,
            BackupSemantics = 0x02000000,
            SequentialScan = 0x08000000
        }

        [Flags]
        public enum FileAccess : uint
        {
            Read = 0x80000000,
            ReadWrite = 0xC0000000
        }

        [Flags]
        public enum MoveFileFlags : uint
        {
            MOVEFILE_REPLACE_EXISTING = 0x1,
            MOVEFILE_COPY_ALLOWED = 0x2,
            MOVEFILE_WRITE_THROUGH = 0x8
        }

        /// <summary>
        /// An entry of a folder listing.
        /// </summary>
        public struct WIN32_FIND_DATA
        {
            public ItemAttributes dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public string cFileName;
        }

        #endregion

        #region Private members

        [ThreadStatic]
        private static int lastError;
        private static readonly ConditionalWeakTable<SafeFileHandle, FileStream> Files = new ConditionalWeakTable<SafeFileHandle, FileStream>();
        private static readonly ConcurrentDictionary<IntPtr, IEnumerator<FileSystemInfo>> Finds = new ConcurrentDictionary<IntPtr, IEnumerator<FileSystemInfo>>();
        private static long lastFind = 0;

        /// <summary>
        /// Sets the last error of the calling thread, as kernel32 does.
        /// </summary>
        private static void SetLastError(int error)
        {
            lastError = error;
        }

        /// <summary>
        /// Sets the last error from <paramref name="ex"/> (its Win32 code, or else its HRESULT) and
        /// returns false.
        /// </summary>
        private static bool Fail(Exception ex)
        {
            int hr = ex.HResult;
            SetLastError((hr & unchecked((int)0xFFFF0000)) == unchecked((int)0x80070000) ? hr & 0xFFFF : hr);
            return false;
        }

        private static FileStream GetStream(SafeFileHandle hFile)
        {
            FileStream stream;
            if (hFile == null || hFile.IsClosed || !Files.TryGetValue(hFile, out stream))
            {
                throw new IOException("The handle is invalid.", unchecked((int)0x80070000) | ERROR_INVALID_HANDLE);
            }
            return stream;
        }

        private static FILETIME ToFileTime(DateTime time)
        {
            long value = time.ToFileTimeUtc();
            return new FILETIME() { dwHighDateTime = (int)(value >> 32), dwLowDateTime = (int)(value & 0xFFFFFFFF) };
        }

        private static void SetFindData(FileSystemInfo info, out WIN32_FIND_DATA findFileData)
        {
            ulong size = info is FileInfo ? (ulong)((FileInfo)info).Length : 0UL;
            findFileData = new WIN32_FIND_DATA()
            {
                dwFileAttributes = (ItemAttributes)info.Attributes,
                ftCreationTime = ToFileTime(info.CreationTimeUtc),
                ftLastAccessTime = ToFileTime(info.LastAccessTimeUtc),
                ftLastWriteTime = ToFileTime(info.LastWriteTimeUtc),
                nFileSizeHigh = (uint)(size >> 32),
                nFileSizeLow = (uint)(size & 0xFFFFFFFF),
                cFileName = info.Name
            };
        }

        #endregion

        #region Errors

        /// <summary>
        /// The HRESULT of the calling thread's last error (what Marshal.GetHRForLastWin32Error
        /// gives after a kernel32 call; Mono does not implement that one).
        /// </summary>
        public static int GetHRForLastWin32Error()
        {
            return (lastError & unchecked((int)0x80000000)) != 0 ? lastError : (lastError & 0xFFFF) | unchecked((int)0x80070000);
        }

        #endregion

        #region Files

        /// <summary>
        /// Opens or creates a file (the attributes' SequentialScan is kept; the others have no
        /// managed equivalent).
        /// </summary>
        public static SafeFileHandle CreateFile(string fileName, FileAccess access, FileShare share, IntPtr securityAttributes, FileMode creationDisposition, FileAttributes flagsAndAttributes, IntPtr templateFile)
        {
            try
            {
                FileOptions options = (flagsAndAttributes & FileAttributes.SequentialScan) != 0 ? FileOptions.SequentialScan : FileOptions.None;
                System.IO.FileAccess fileAccess = access == FileAccess.Read ? System.IO.FileAccess.Read : System.IO.FileAccess.ReadWrite;
                FileStream stream = new FileStream(fileName, creationDisposition, fileAccess, share, 4096, options);
                // The returned handle owns the file from here on and closes it once, when the
                // caller closes it; neither the stream nor its own handle object is finalized.
                SafeFileHandle inner = stream.SafeFileHandle;
                SafeFileHandle handle = new SafeFileHandle(inner.DangerousGetHandle(), true);
                GC.SuppressFinalize(inner);
                GC.SuppressFinalize(stream);
                Files.Add(handle, stream);
                return handle;
            }
            catch (Exception ex)
            {
                Fail(ex);
                return new SafeFileHandle(INVALID_HANDLE_VALUE, false);
            }
        }

        public static bool ReadFile(SafeFileHandle hFile, byte[] buffer, int numberOfBytesToRead, out int numberOfBytesRead, IntPtr overlapped)
        {
            numberOfBytesRead = 0;
            try
            {
                numberOfBytesRead = GetStream(hFile).Read(buffer, 0, numberOfBytesToRead);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex);
            }
        }

        /// <summary>
        /// Writes through to the file, so nothing waits in a buffer when the handle is closed.
        /// </summary>
        public static bool WriteFile(SafeFileHandle hFile, byte[] buffer, int numberOfBytesToWrite, out int numberOfBytesWritten, IntPtr overlapped)
        {
            numberOfBytesWritten = 0;
            try
            {
                FileStream stream = GetStream(hFile);
                stream.Write(buffer, 0, numberOfBytesToWrite);
                stream.Flush();
                numberOfBytesWritten = numberOfBytesToWrite;
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex);
            }
        }

        public static bool SetFilePointerEx(SafeFileHandle hFile, ulong distanceToMove, IntPtr newFilePointer, uint moveMethod)
        {
            ulong position;
            return SetFilePointerEx(hFile, distanceToMove, out position, moveMethod);
        }

        /// <summary>
        /// Moves the file pointer; <paramref name="moveMethod"/> is 0 (begin), 1 (current) or 2 (end).
        /// </summary>
        public static bool SetFilePointerEx(SafeFileHandle hFile, ulong distanceToMove, out ulong newFilePointer, uint moveMethod)
        {
            newFilePointer = 0;
            try
            {
                newFilePointer = (ulong)GetStream(hFile).Seek((long)distanceToMove, (SeekOrigin)moveMethod);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex);
            }
        }

        /// <summary>
        /// Ends the file at the file pointer; fails on a handle without write access.
        /// </summary>
        public static bool SetEndOfFile(SafeFileHandle hFile)
        {
            try
            {
                FileStream stream = GetStream(hFile);
                stream.SetLength(stream.Position);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex);
            }
        }

        /// <summary>
        /// Deletes a file; a missing file is an error.
        /// </summary>
        public static bool DeleteFile(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    SetLastError(ERROR_FILE_NOT_FOUND);
                    return false;
                }
                File.Delete(fileName);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex);
            }
        }

        /// <summary>
        /// Moves a file or a folder. With MOVEFILE_REPLACE_EXISTING an existing file at the
        /// destination is replaced; a folder never replaces anything.
        /// </summary>
        public static bool MoveFileEx(string existingFileName, string newFileName, MoveFileFlags flags)
        {
            try
            {
                if (Directory.Exists(existingFileName))
                {
                    Directory.Move(existingFileName, newFileName);
                }
                else
                {
                    if ((flags & MoveFileFlags.MOVEFILE_REPLACE_EXISTING) != 0 && File.Exists(newFileName) && File.Exists(existingFileName))
                    {
                        File.Delete(newFileName);
                    }
                    File.Move(existingFileName, newFileName);
                }
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex);
            }
        }

        public static DateTime DateFromFileTime(FILETIME fileTime)
        {
            return DateTime.FromFileTimeUtc(((long)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime);
        }

        #endregion

        #region Folders

        public static bool CreateDirectory(string pathName, IntPtr securityAttributes)
        {
            try
            {
                Directory.CreateDirectory(pathName);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex);
            }
        }

        /// <summary>
        /// Removes an empty folder; a folder that is not empty is an error.
        /// </summary>
        public static bool RemoveDirectory(string pathName)
        {
            try
            {
                Directory.Delete(pathName, false);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex);
            }
        }

        /// <summary>
        /// Starts a listing of <paramref name="fileName"/> ("folder\pattern"). A missing or empty
        /// folder gives the invalid handle.
        /// </summary>
        public static IntPtr FindFirstFile(string fileName, out WIN32_FIND_DATA findFileData)
        {
            findFileData = new WIN32_FIND_DATA();
            try
            {
                DirectoryInfo folder = new DirectoryInfo(Path.GetDirectoryName(fileName));
                IEnumerator<FileSystemInfo> entries = folder.EnumerateFileSystemInfos(Path.GetFileName(fileName)).GetEnumerator();
                if (!entries.MoveNext())
                {
                    entries.Dispose();
                    SetLastError(ERROR_FILE_NOT_FOUND);
                    return INVALID_HANDLE_VALUE;
                }
                SetFindData(entries.Current, out findFileData);
                IntPtr handle = new IntPtr(Interlocked.Increment(ref lastFind));
                Finds[handle] = entries;
                return handle;
            }
            catch (Exception ex)
            {
                Fail(ex);
                return INVALID_HANDLE_VALUE;
            }
        }

        public static bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA findFileData)
        {
            findFileData = new WIN32_FIND_DATA();
            try
            {
                IEnumerator<FileSystemInfo> entries;
                if (!Finds.TryGetValue(hFindFile, out entries))
                {
                    SetLastError(ERROR_INVALID_HANDLE);
                    return false;
                }
                if (!entries.MoveNext())
                {
                    SetLastError(ERROR_NO_MORE_FILES);
                    return false;
                }
                SetFindData(entries.Current, out findFileData);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex);
            }
        }

        public static bool FindClose(IntPtr hFindFile)
        {
            IEnumerator<FileSystemInfo> entries;
            if (!Finds.TryRemove(hFindFile, out entries))
            {
                SetLastError(ERROR_INVALID_HANDLE);
                return false;
            }
            entries.Dispose();
            return true;
        }

        #endregion
    }
}
