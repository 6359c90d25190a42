/*
 * Enumerates one directory level with FindFirstFile and FindNextFile, and turns each accepted
 * entry into a Win32Folder or Win32File built from its find data. The search always asks for every
 * entry, and MatchFilter then applies Pattern and the FilterBy flags in managed code. The find
 * handle opens lazily on the first MoveNext and is closed by Reset or Dispose. Item holds the
 * current match, or null.
 */
namespace WDTransportWin32.Functions
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using WDTransport.Functions;

    /// <summary>
    /// Contains a collection of IItem's at this level.
    /// </summary>
    public class Win32Items : BaseItems, IItems<IItem>
    {
        /// <summary>
        /// INVALID_HANDLE_VALUE means not started or reset. MoveNext uses this to choose between
        /// FindFirstFile and FindNextFile.
        /// </summary>
        protected IntPtr hFind { get; set; }
        protected String Enumerate { get; set; }

        public Win32Items(IFolder folder, FilterBy by = FilterBy.FilesAndFolders, string find = "*")
        {
            this.Init(folder, by, find);

            hFind = WinApi.INVALID_HANDLE_VALUE;
            // A separator is added only when it is missing, so both "C:\Data" and "C:\Data\" give
            // "C:\Data\*".
            Enumerate = string.Format(@"{0}{1}*", folder.FullName, folder.FullName.EndsWith(Path.DirectorySeparatorChar.ToString()) ? string.Empty : Path.DirectorySeparatorChar.ToString());
        }

        ~Win32Items()
        {
            Dispose(false);
        }

        /// <summary>
        /// The find handle is closed on both paths, but Item is cleared only when disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                    this.Item = null;
                }

                if (WinApi.INVALID_HANDLE_VALUE != hFind)
                {
                    WinApi.FindClose(this.hFind);
                    this.hFind = WinApi.INVALID_HANDLE_VALUE;
                }
            }
            this.Disposed = true;
        }

        /// <summary>
        /// The name-only factories from the base class refuse to work. MatchFilter calls the
        /// overloads below, which take find data.
        /// </summary>
        protected override IItem CreateFolderItem(string name)
        {
            throw new NotSupportedException("Folder items are created from find data.");
        }

        protected override IItem CreateFileItem(string name, ulong size)
        {
            throw new NotSupportedException("File items are created from find data.");
        }

        protected IItem CreateFolderItem(string name, WinApi.WIN32_FIND_DATA data)
        {
            return new Win32Folder(this.Folder, data);
        }

        protected IItem CreateFileItem(string name, WinApi.WIN32_FIND_DATA data)
        {
            return new Win32File(this.Folder, data);
        }

        /// <summary>
        /// Item is cleared first, so a rejected entry leaves it null. An entry is kept only when
        /// every bit of FoldersOnly or FilesOnly is set in FilterBy. For example, with FilesOnly a
        /// directory is rejected even when its name matches Pattern.
        /// </summary>
        private bool MatchFilter(ref WinApi.WIN32_FIND_DATA findData)
        {
            this.Item = null;

            // ignore current folder and parent entries
            if (findData.cFileName.Equals(".") || findData.cFileName.Equals(".."))
            {
                return false;
            }

            bool isFolder = 0 != ((int)findData.dwFileAttributes & (int)WinApi.FileAttributes.Directory);


            if (Pattern.IsMatch(findData.cFileName))
            {
                if (isFolder)
                {
                    if ((this.FilterBy & FilterBy.FoldersOnly) == FilterBy.FoldersOnly)
                    {
                        this.Item = CreateFolderItem(findData.cFileName, findData);
                        return (true);
                    }
                }
                else
                {
                    if ((this.FilterBy & FilterBy.FilesOnly) == FilterBy.FilesOnly)
                    {
                        this.Item = CreateFileItem(findData.cFileName, findData);
                        return (true);
                    }
                }
            }

            return (false);
        }

        /// <summary>
        /// Each call takes the next entry and keeps calling FindNextFile until MatchFilter accepts
        /// one, returning false once a find call fails. For example, with FilesOnly and the entries
        /// ".", "..", "a.txt", "sub", the first call yields a.txt and the second rejects "sub" and
        /// then returns false. When FindFirstFile fails, hFind stays invalid, so the next call
        /// tries again from the start.
        /// </summary>
        public override bool MoveNext()
        {
            bool validMatch = false;
            int last_error = 0;

            // get first instance
            WinApi.WIN32_FIND_DATA findData;
            
            if (WinApi.INVALID_HANDLE_VALUE == hFind)
            {
                hFind = WinApi.FindFirstFile(Enumerate, out findData);
                if (WinApi.INVALID_HANDLE_VALUE == hFind)
                {
                    last_error = Marshal.GetLastWin32Error();

                    return (false);
                }
            }
            else
            {
                if (!WinApi.FindNextFile(hFind, out findData))
                {
                    last_error = Marshal.GetLastWin32Error();
                    return (false);
                }
            }

            // anything other than no more files
            if (WinApi.ERROR_NO_MORE_FILES != last_error)
            {
                // find a match
                while (!(validMatch = MatchFilter(ref findData)))
                {
                    if (!WinApi.FindNextFile(hFind, out findData))
                    {
                        last_error = Marshal.GetLastWin32Error();
                        return (false);
                    }
                }
            }

            return validMatch && (null != this.Item);
        }

        /// <summary>
        /// Closing the handle makes the next MoveNext start again with FindFirstFile.
        /// </summary>
        public override void Reset()
        {
            if (WinApi.INVALID_HANDLE_VALUE != hFind)
            {
                WinApi.FindClose(this.hFind);
                this.hFind = WinApi.INVALID_HANDLE_VALUE;
            }
            this.Item = null;
        }
    }
}
