namespace WDTransport.Functions
{
    using System;

    /// <summary>
    /// Selects the kinds of items a folder listing returns. A listing passes an entry when the
    /// flag of its kind is set, so the combined value passes files and folders alike.
    /// </summary>
    [Flags]
    public enum FilterBy
    {
        /// <summary>Files</summary>
        Files = 0x1,

        /// <summary>Folders</summary>
        Folders = 0x2,

        /// <summary>Files and folders</summary>
        FilesAndFolders = Files | Folders,

        /// <summary>Files (same as <see cref="Files"/>)</summary>
        File = Files,

        /// <summary>Folders (same as <see cref="Folders"/>)</summary>
        Folder = Folders,

        /// <summary>Files only (same as <see cref="Files"/>)</summary>
        FilesOnly = Files,

        /// <summary>Folders only (same as <see cref="Folders"/>)</summary>
        FoldersOnly = Folders
    }
}
