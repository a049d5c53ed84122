using System;
using System.Runtime.InteropServices;

namespace TordeZo.BuildingAcoustics.Behaviours
{
    /// <summary>
    /// The Win32 WINDOWPLACEMENT layout, passed to Get/SetWindowPlacement and stored by
    /// WindowPlacementSettings; the field names become the XML element names.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowPlacement
    {
        public int length;
        public int flags;
        public int showCmd;
        public Point minPosition;
        public Point maxPosition;
        public Rect normalPosition;
    }
}
