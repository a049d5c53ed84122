/*
 * Exposes the StartXpsPrintJob export of XpsPrint.dll to managed code through platform invoke.
 */
using System;
using System.Runtime.InteropServices;

namespace XpsPrinting
{
    static class XpsPrintNativeMethods
    {
        /// <summary>
        /// Returns an HRESULT instead of throwing; strings go as UTF-16, and the out streams carry
        /// document and print-ticket data.
        /// </summary>
        [DllImport("XpsPrint.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "StartXpsPrintJob")]
        public static extern int StartXpsPrintJob(string printerName, string jobName, string outputFileName, IntPtr progressEvent, global::Microsoft.Win32.SafeHandles.SafeWaitHandle completionEvent, [MarshalAs(UnmanagedType.LPArray)] byte[] printablePagesOn, int printablePagesOnCount, out global::TordeZo.BuildingAcoustics.IXpsPrintJob xpsPrintJob, out global::TordeZo.BuildingAcoustics.IXpsPrintJobStream documentStream, out global::TordeZo.BuildingAcoustics.IXpsPrintJobStream printTicketStream);
    }
}
