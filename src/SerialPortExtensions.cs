/*
 * Extension methods that read and write text lines over a SerialPort's BaseStream asynchronously,
 * and close a port while ignoring I/O errors. Reading pulls one byte at a time, decodes each byte
 * on its own with the port's Encoding, and appends it to a string until the string ends with the
 * port's NewLine. The line is then returned without that terminator. Both readers cap the wait at
 * a fixed 20000 ms unless ReadTimeout is -1, and the newer one also enforces that limit through a
 * cancellation token that closes the port.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace TordeZo.BuildingAcoustics
{
    public static class SerialPortExtensions
    {
        public static async Task<string> ReadLineAsyncOld(this SerialPort serialPort)
        {
            byte[] buffer = new byte[1];
            string line = string.Empty;
            int startTime = Environment.TickCount;
            while (true)
            {
                // The elapsed-time check further down runs only after this read returns a byte.
                await serialPort.BaseStream.ReadAsync(buffer, 0, 1);
                line += serialPort.Encoding.GetString(buffer);
                if (line.EndsWith(serialPort.NewLine))
                {
                    return line.Substring(0, line.Length - serialPort.NewLine.Length);
                }
                // A ReadTimeout of -1 turns the time check off. Any other value, whatever its
                // size, applies the fixed 20000 ms limit instead of itself.
                if (serialPort.ReadTimeout == -1)
                {
                    continue;
                }
                int elapsed = Environment.TickCount - startTime;
                // Example: with startTime 1000 and TickCount 21001, elapsed is 20001, so 20000 -
                // 20001 is -1 and the loop stops.
                if (20000 - elapsed >= 0)
                {
                    continue;
                }
                throw new TimeoutException();
            }
        }

        public static async Task<string> ReadLineAsync(this SerialPort serialPort)
        {
            byte[] buffer = new byte[1];
            string line = string.Empty;
            int startTime = Environment.TickCount;
            // This source cancels itself after 20000 ms, even when ReadTimeout is -1 and the loop
            // below never breaks.
            using (CancellationTokenSource cancellation = new CancellationTokenSource(20000))
            {
                CancellationToken token = cancellation.Token;
                // When the token fires, the port is closed. A read still waiting for data then
                // ends that way, and the port stays closed for later callers.
                using (token.Register(new Action(serialPort.Close)))
                {
                    while (true)
                    {
                        await serialPort.BaseStream.ReadAsync(buffer, 0, 1, cancellation.Token);
                        line += serialPort.Encoding.GetString(buffer);
                        if (line.EndsWith(serialPort.NewLine))
                        {
                            return line.Substring(0, line.Length - serialPort.NewLine.Length);
                        }
                        if (serialPort.ReadTimeout == -1)
                        {
                            continue;
                        }
                        int elapsed = Environment.TickCount - startTime;
                        if (20000 - elapsed >= 0)
                        {
                            continue;
                        }
                        // Leaving the loop disposes the registration and the source before the
                        // TimeoutException is thrown.
                        break;
                    }
                }
            }
            throw new TimeoutException();
        }

        public static async Task WriteLineAsync(this SerialPort serialPort, string str)
        {
            // NewLine is appended before encoding, so the receiver's ReadLineAsync sees the
            // terminator.
            byte[] array = serialPort.Encoding.GetBytes(str + serialPort.NewLine);
            await serialPort.BaseStream.WriteAsync(array, 0, array.Length);
            await serialPort.BaseStream.FlushAsync();
        }

        public static void SafeClose(this SerialPort e)
        {
            // Calling this on a port that is already closed does nothing.
            if (!e.IsOpen)
            {
                return;
            }
            // An IOException raised while closing is swallowed, so the caller always returns
            // normally from that case.
            try
            {
                e.Close();
            }
            catch (System.IO.IOException)
            {
            }
        }
    }
}
