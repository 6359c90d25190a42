using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("WDSyncService")]
[assembly: AssemblyDescription("DALMEVIA Sync service")]
[assembly: AssemblyProduct("DALMEVIA Sync")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
