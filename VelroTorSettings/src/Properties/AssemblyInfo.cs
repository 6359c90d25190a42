using System.Reflection;

// The About page lists the parts by their title (file description) and version and shows this
// assembly's copyright.
[assembly: AssemblyTitle("DALMEVIA Sync Settings")]
[assembly: AssemblyProduct("DALMEVIA Sync")]
[assembly: AssemblyCopyright("Copyright © DALMEVIA")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
