/*
 * Declares the XPS object-model factory as a COM interface so a native factory object can be
 * called from managed code. Only CreatePackageFromFile has a real signature; it returns an
 * IXpsOMPackage. The other methods are declared without parameters and hold their places in the
 * vtable. Declaration order fixes each method's slot, so reordering or removing any member shifts
 * every later call.
 */
using System.Runtime.InteropServices;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// InterfaceIsIUnknown means slots start right after IUnknown's three methods, and ComImport
    /// with this GUID lets a COM object be cast to this interface.
    /// </summary>
    [ComImport]
    [Guid("F9B2A685-A50D-4FC2-B764-B56E093EA0CA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IXpsOMObjectFactory
    {
        void CreatePackage();

        /// <summary>
        /// The uri is marshaled as a null-terminated UTF-16 string, and the result comes back as a
        /// COM interface pointer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IXpsOMPackage CreatePackageFromFile(
            [param: MarshalAs(UnmanagedType.LPWStr)] string uri,
            bool unknown);

        void CreatePackageFromStream();

        void CreateStoryFragmentsResource();

        void CreateDocumentStructureResource();

        void CreateSignatureBlockResource();

        void CreateRemoteDictionaryResource();

        void CreateRemoteDictionaryResourceFromStream();

        void CreatePartResources();

        void CreateDocumentSequence();

        void CreateDocument();

        void CreatePageReference();

        void CreatePage();

        void CreatePageFromStream();

        void CreateCanvas();

        void CreateGlyphs();

        void CreatePath();

        void CreateGeometry();

        void CreateGeometryFigure();

        void CreateMatrixTransform();

        void CreateSolidColorBrush();

        void CreateColorProfileResource();

        void CreateImageBrush();

        void CreateVisualBrush();

        void CreateImageResource();

        void CreatePrintTicketResource();

        void CreateFontResource();

        void CreateGradientStop();

        void CreateLinearGradientBrush();

        void CreateRadialGradientBrush();

        void CreateCoreProperties();

        void CreateDictionary();

        void CreatePartUriCollection();

        void CreatePackageWriterOnFile();

        void CreatePackageWriterOnStream();

        void CreatePartUri();

        void CreateReadOnlyStreamOnFile();
    }
}
