/*
 * Prints an XPS file by loading it with the XPS Document API object factory and streaming it into
 * a job started by the native StartXpsPrintJob function. The print ticket is written first and the
 * package after it. It returns true only after the job's completion event is signalled, and COM
 * failures or a missing native library give false.
 */
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading;

namespace TordeZo.BuildingAcoustics {
    public static class DirectPrintXps {
        public static bool PrintExtern(string fileName, string jobName, PrintTicket printTicket, string printDocumentName) {
            IXpsOMObjectFactory factory = null;
            try {
                factory = new XpsOMObjectFactory();
            }
            catch (COMException) {
                return false;
            }
            bool success = false;
            IXpsOMPackage package = null;
            try {
                package = factory.CreatePackageFromFile(fileName, false);

                using (var jobDoneEvent = new ManualResetEvent(false)) {
                    IXpsPrintJob job;
                    IXpsPrintJobStream stream;
                    IXpsPrintJobStream internalStream;
                    // A non-negative HRESULT means the job started; a failing one leaves success
                    // false without throwing.
                    if (XpsPrinting.XpsPrintNativeMethods.StartXpsPrintJob(jobName, printDocumentName, null, System.IntPtr.Zero, jobDoneEvent.SafeWaitHandle, null, 0, out job, out stream, out internalStream) >= 0) {
                        // Write the PrintTicket out
                        byte[] data = printTicket.GetXmlStream().ToArray();
                        // The count of bytes written is discarded.
                        internalStream.Write(data, (uint)data.Length, out uint _);
                        internalStream.Close();
                        // Write the document out and end the XpsPrintJob
                        package.WriteToStream(stream, false);
                        stream.Close();
                        // Blocks the calling thread, with no timeout, until the print system
                        // signals the event passed to StartXpsPrintJob.
                        jobDoneEvent.WaitOne();

                        success = true;
                    }
                }
            }
            catch (COMException) { } // This happens when there is no installed printer
            catch (System.DllNotFoundException) { } // using the XPS-Support from .Net 3.0
            catch (System.EntryPointNotFoundException) { } // using the XPS-Support from .Net 3.0

            if (package != null) {
                Marshal.FinalReleaseComObject(package);
            }
            return success;
        }
    }
}
