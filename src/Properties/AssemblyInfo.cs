using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

[assembly: AssemblyTitle("Sound Insulation Reporter")]
[assembly: AssemblyDescription("Sound insulation measurements, calculation and reports")]
[assembly: AssemblyCompany("TordeZo")]
[assembly: AssemblyProduct("Sound Insulation Reporter")]
[assembly: AssemblyCopyright("© 2020 - Example Instruments")]
[assembly: AssemblyVersion("1.23.0.0")]
[assembly: AssemblyFileVersion("1.23.0.0")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: InternalsVisibleTo("TordeZo.BuildingAcoustics.Tests")]
