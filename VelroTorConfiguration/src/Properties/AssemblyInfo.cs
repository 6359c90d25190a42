using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using VelroTorConfiguration;

// Burn's managed host creates the bootstrapper application this attribute names.
[assembly: BootstrapperApplication(typeof(VelroTorBA))]

[assembly: AssemblyTitle("WDSyncConfiguration")]
[assembly: AssemblyProduct("DALMEVIA Sync")]
// InstallModel.Version reads the file version; it names the setup's single-instance mutex.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
