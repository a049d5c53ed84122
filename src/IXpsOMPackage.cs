using System.Runtime.InteropServices;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// COM calls go through slots in declaration order, so the unused methods before
    /// WriteToStream stay as placeholders in the native interface's order.
    /// </summary>
    [ComImport]
    [Guid("18C3DF65-81E1-4674-91DC-FC452F5A416F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IXpsOMPackage
    {
        void GetDocumentSequence();

        void SetDocumentSequence();

        void GetCoreProperties();

        void SetCoreProperties();

        void GetDiscardControlPartName();

        void SetDiscardControlPartName();

        void GetThumbnailResource();

        void SetThumbnailResource();

        void WriteToFile();

        void WriteToStream(
            [param: MarshalAs(UnmanagedType.Interface)] IXpsPrintJobStream stream,
            [param: MarshalAs(UnmanagedType.Bool)] bool optimizeMarkupSize);
    }
}
