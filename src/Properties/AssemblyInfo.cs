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
// Mono, which runs the tests on Linux, has no PresentationFramework to read this attribute with when
// it checks InternalsVisibleTo; WPF itself only runs on Windows, so only that build carries it.
#if !NO_WPF_RUNTIME
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
#endif
[assembly: InternalsVisibleTo("TordeZo.BuildingAcoustics.Tests")]
