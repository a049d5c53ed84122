using System.Runtime.InteropServices;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// The print job StartXpsPrintJob hands out. None of its methods (Cancel, GetJobStatus) is
    /// called, so none is declared.
    /// </summary>
    [ComImport]
    [Guid("5AB89B06-8194-425F-AB3B-D7A96E350161"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IXpsPrintJob
    {
    }
}
