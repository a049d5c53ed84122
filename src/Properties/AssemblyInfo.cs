using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Sound Insulation Reporter")]
[assembly: AssemblyDescription("Sound insulation measurements, calculation and reports")]
[assembly: AssemblyCompany("TordeZo")]
[assembly: AssemblyProduct("Sound Insulation Reporter")]
[assembly: AssemblyCopyright("© 2020 - Example Instruments")]
[assembly: AssemblyVersion("1.23.0.0")]
[assembly: AssemblyFileVersion("1.23.0.0")]
[assembly: InternalsVisibleTo("TordeZo.BuildingAcoustics.Tests")]
