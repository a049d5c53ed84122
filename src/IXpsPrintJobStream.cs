/*
 * Declares a COM byte stream with Read, Write and Close, which StartXpsPrintJob hands out for
 * document and print-ticket data.
 */
using System;
using System.Runtime.InteropServices;

namespace TordeZo.BuildingAcoustics
{
    [ComImport]
    [Guid("0C733A30-2A1C-11CE-ADE5-00AA0044773D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IXpsPrintJobStream
    {
        /// <summary>
        /// The buffer is passed as a native array; bufferSize limits how many bytes the callee
        /// uses.
        /// </summary>
        void Read(
            [param: MarshalAs(UnmanagedType.LPArray)] Byte[] buffer,
            UInt32 bufferSize,
            out UInt32 bytesRead);

        void Write(
            [param: MarshalAs(UnmanagedType.LPArray)] Byte[] buffer,
            UInt32 bufferSize,
            out UInt32 bytesWritten);

        void Close();
    }
}
