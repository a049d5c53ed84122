using System.Collections.Generic;
using System.IO;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Xl2Control;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// The view model's import of meter files, handed on to the program's licence-checked import.
    /// </summary>
    internal static class MainViewModelExtensions
    {
        internal static void Import(this MainViewModel mainViewModel, List<FileInfo> files, MainView view)
        {
            MainControl.ImportMeasurementFiles(files, view);
        }
    }
}
