using System.Runtime.InteropServices;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// Lets "new XpsOMObjectFactory()" create the XPS object model's factory COM class and hand it
    /// out as IXpsOMObjectFactory, whose IID this interface carries.
    /// </summary>
    [ComImport]
    [Guid("F9B2A685-A50D-4FC2-B764-B56E093EA0CA"), CoClass(typeof(XpsOMObjectFactoryClass))]
    interface XpsOMObjectFactory : IXpsOMObjectFactory
    {
    }

    [ComImport]
    [Guid("E974D26D-3D9B-4D47-88CC-3872F2DC3585")]
    class XpsOMObjectFactoryClass
    {
    }
}
