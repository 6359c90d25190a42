namespace VelroTorConfiguration.ViewModels
{
    using System;

    /// <summary>
    /// Bit values combine, so Documents plus Music is 9; zero means no folder moves.
    /// </summary>
    [Flags]
    public enum AutoMigrateFlags
    {
        AutoMigrateNone = 0,
        AutoMigrateDocuments = 1,
        AutoMigratePictures = 2,
        AutoMigrateMovies = 4,
        AutoMigrateMusic = 8
    }
}
