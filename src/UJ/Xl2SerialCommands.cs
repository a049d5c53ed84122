/*
 * Extension methods on SerialPort that talk to a measuring device through a line-based text
 * protocol. Most of them write a fixed command line, read one reply line, trim its trailing
 * whitespace and trace it with the port name. PrepareDevice opens the port, so it has to run
 * before the rest; it checks the identification reply and the attached microphone and throws on a
 * mismatch. The async status queries parse comma-separated replies and pass the state on to the
 * Xl2Device through Settling, Running, Stopping or Stopped. The synchronous reads rely on the
 * port's ReadTimeout, which Xl2ClearStorage raises for its own reads.
 */
using System;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Diagnostics;
using TordeZo.BuildingAcoustics;

namespace UJ
{
    internal static class Xl2SerialCommands
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteToPort(this SerialPort port, string command)
        {
            // The trace is written before the port write, so the command still shows in the log if
            // the write throws.
            Trace.WriteLine(port.PortName + mY.Qd.QZf(6666) + command);
            port.WriteLine(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadFromPort(this SerialPort port)
        {
            // ReadLine blocks until the NewLine sequence arrives or ReadTimeout expires, and
            // throws TimeoutException on expiry. TrimEnd removes trailing carriage returns and
            // spaces so that exact string comparisons with expected replies can match.
            string response = port.ReadLine().TrimEnd();
            Trace.WriteLine(port.PortName + mY.Qd.QZf(6672) + response);
            return response;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static async Task<string> ReadResponseAsync(this SerialPort port)
        {
            string response = (await port.ReadLineAsync()).TrimEnd();
            Trace.WriteLine(port.PortName + mY.Qd.QZf(24672) + response);
            return response;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PrepareDevice(this SerialPort port, string deviceSerial, string micType, string micSerial)
        {
            port.Open();
            port.WriteToPort(mY.Qd.QZf(6678));
            // A valid reply has exactly four comma-separated fields: field 1 must equal a fixed
            // value and field 2 the requested device serial. Any other reply throws with a message
            // asking for a new scan.
            string[] identification = port.ReadFromPort().Split(',');
            if (identification.Length != 4 || identification[1] != mY.Qd.QZf(6692) || identification[2] != deviceSerial)
            {
                throw new Exception(string.Format(TordeZo.BuildingAcoustics.Properties.Resources.ErrorRemote_Xl2NotFoundScanRequired, deviceSerial));
            }
            port.WriteToPort(mY.Qd.QZf(6702));
            string connectedType = port.ReadFromPort();
            string connectedSerial = string.Empty;
            // This fixed reply means no microphone is attached, so both the type and the serial
            // stay empty. Empty micType and micSerial arguments then pass the check below.
            if (connectedType == mY.Qd.QZf(6744))
            {
                connectedType = string.Empty;
            }
            else
            {
                port.WriteToPort(mY.Qd.QZf(6758));
                // The second field of the reply is hexadecimal and is turned into a decimal
                // string, for example "1A2B" becomes "6699". A reply without a second field throws
                // IndexOutOfRangeException.
                connectedSerial = Convert.ToInt64(port.ReadFromPort().Split(',')[1], 16).ToString();
            }
            // expectedMic is only used in the error message. It is the type alone when no serial
            // is given, or the type plus a separator and the serial; if both are empty, the
            // resource text for no microphone is used instead.
            string expectedMic = micType + (string.IsNullOrEmpty(micSerial) ? string.Empty : mY.Qd.QZf(6794) + micSerial);
            if (expectedMic == string.Empty)
            {
                expectedMic = TordeZo.BuildingAcoustics.Properties.Resources.Text_NoAsd;
            }
            // The raw micType and micSerial are compared, so micSerial has to be given in the
            // decimal form produced above.
            if (connectedType != micType || connectedSerial != micSerial)
            {
                throw new Exception(string.Format(TordeZo.BuildingAcoustics.Properties.Resources.ErrorRemote_MicNotFoundScanRequired, expectedMic, deviceSerial));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static async Task<double> GetMeasurementTimeLeft(this SerialPort port, TordeZo.BuildingAcoustics.Xl2Device xl2)
        {
            port.WriteLine(mY.Qd.QZf(24678));
            string response = (await port.ReadLineAsync()).TrimEnd();
            Trace.WriteLine(port.PortName + mY.Qd.QZf(24738) + response + mY.Qd.QZf(24806));
            string[] parts = response.Split(',');
            // When the second field equals a fixed marker the result is 9 seconds; otherwise the
            // number before the first space in field 0 is parsed with invariant culture. For
            // example "12.5 s" gives 12.5, and Settling receives (int)12.5 + 1 = 13.
            double seconds = parts[1].Trim() == mY.Qd.QZf(24816) ? 9 : double.Parse(parts[0].Split(' ')[0], CultureInfo.InvariantCulture);
            xl2.Settling((int)seconds + 1);
            return seconds;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static async Task<double> QueryElapsedTimeAsync(this SerialPort port)
        {
            port.WriteLine(mY.Qd.QZf(24830));
            port.WriteLine(mY.Qd.QZf(24866));
            string response = (await port.ReadLineAsync()).TrimEnd();
            Trace.Write(port.PortName + mY.Qd.QZf(24898) + response + mY.Qd.QZf(24976));
            string[] parts = response.Split(',');
            // Returns 0 when the second field matches the fixed marker; otherwise returns the
            // number before the first space in field 0.
            return parts[1].Trim() == mY.Qd.QZf(24986) ? 0 : double.Parse(parts[0].Split(' ')[0], CultureInfo.InvariantCulture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static async Task<string> GetMeasurementActive(this SerialPort port, TordeZo.BuildingAcoustics.Xl2Device xl2, bool getTimer, bool showStopped)
        {
            port.WriteLine(mY.Qd.QZf(25000));
            string response = (await port.ReadLineAsync()).TrimEnd();
            Trace.Write(port.PortName + mY.Qd.QZf(25036) + response + mY.Qd.QZf(25080));
            // The second reply field is parsed as hexadecimal and only its low byte is kept. For
            // example "10A" is 266, and 266 & 255 = 10, which selects the running branch.
            int state = Convert.ToInt32(response.Split(',')[1], 16) & 255;
            switch (state)
            {
                // These are the stopped states; the device is only told about them when
                // showStopped is set, but the same text is returned either way.
                case 0:
                case 17:
                case 21:
                    if (showStopped)
                    {
                        xl2.Stopped();
                    }
                    Trace.WriteLine(mY.Qd.QZf(25090));
                    return mY.Qd.QZf(25108);
                case 10:
                case 13:
                case 20:
                    // Elapsed time is only queried when getTimer is set, otherwise it stays 0; the
                    // cast to int truncates fractional seconds.
                    int elapsed = 0;
                    if (getTimer)
                    {
                        elapsed = (int)await port.QueryElapsedTimeAsync();
                    }
                    xl2.Running(elapsed);
                    Trace.WriteLine(mY.Qd.QZf(25126) + elapsed);
                    return mY.Qd.QZf(25146) + elapsed;
                case 11:
                    Trace.WriteLine(mY.Qd.QZf(25166));
                    return mY.Qd.QZf(25182);
                case 12:
                    Trace.WriteLine(mY.Qd.QZf(25198));
                    return mY.Qd.QZf(25214);
                // These states tell the device it is stopping.
                case 15:
                case 18:
                case 19:
                    xl2.Stopping();
                    Trace.WriteLine(mY.Qd.QZf(25230));
                    return mY.Qd.QZf(25250);
                case 16:
                    Trace.WriteLine(mY.Qd.QZf(25270));
                    return mY.Qd.QZf(25290);
                default:
                    // Unlisted states below 10 count down, for example state 3 gives Settling(7).
                    // Other unlisted states, such as 14 or anything above 21, are returned as
                    // their decimal text with no device update.
                    if (state < 10)
                    {
                        xl2.Settling(10 - state);
                        Trace.WriteLine(mY.Qd.QZf(25310) + (10 - state));
                        return mY.Qd.QZf(25332) + (10 - state);
                    }
                    Trace.WriteLine(state.ToString());
                    return state.ToString();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static async Task<string> Xl2GetData(this SerialPort port, TordeZo.BuildingAcoustics.Core.ImportLevel level)
        {
            // LowerLimit and UpperLimit each map to their own name; every other level uses the
            // third name.
            string levelName = level == TordeZo.BuildingAcoustics.Core.ImportLevel.LowerLimit ? mY.Qd.QZf(25368) : level == TordeZo.BuildingAcoustics.Core.ImportLevel.UpperLimit ? mY.Qd.QZf(25362) : mY.Qd.QZf(25354);
            port.WriteLine(mY.Qd.QZf(25378));
            port.WriteLine(mY.Qd.QZf(25414) + levelName);
            string response = (await port.ReadLineAsync()).TrimEnd();
            Trace.WriteLine(port.PortName + mY.Qd.QZf(25452) + levelName + mY.Qd.QZf(25530) + response);
            return response;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static async Task<string> Xl2GetDataDefault(this SerialPort port)
        {
            port.WriteLine(mY.Qd.QZf(25540));
            string response = (await port.ReadLineAsync()).TrimEnd();
            Trace.WriteLine(port.PortName + mY.Qd.QZf(25578) + response);
            return response;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static async Task<string> ReadLineAfterLineHasStopped(this SerialPort port)
        {
            port.WriteLine(mY.Qd.QZf(25624));
            string response = (await port.ReadLineAsync()).TrimEnd();
            Trace.WriteLine(port.PortName + mY.Qd.QZf(25654) + response);
            // An empty string means the expected reply came back; any other reply is wrapped in
            // the system-error message.
            return response == mY.Qd.QZf(25692) ? string.Empty : string.Format(TordeZo.BuildingAcoustics.Properties.Resources.ErrorRemote_SystemError, response);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string Xl2ClearStorage(this SerialPort port, string function)
        {
            try
            {
                // Reads here may wait up to 10 seconds. The finally block sets 1000 ms again after
                // success, after a timeout and after any other exception.
                port.ReadTimeout = 10000;
                port.WriteToPort(mY.Qd.QZf(6802) + function);
                port.WriteLine(mY.Qd.QZf(6840));
                string response = port.ReadLine().TrimEnd();
                Trace.WriteLine(port.PortName + mY.Qd.QZf(6870) + response);
                port.WriteLine(mY.Qd.QZf(6908));
                response = port.ReadLine().TrimEnd();
                Trace.WriteLine(port.PortName + mY.Qd.QZf(6932) + response);
                return string.Empty;
            }
            catch (TimeoutException ex)
            {
                // Leftover input is dropped so that a late reply is not read as the answer to the
                // next command. A timeout returns a message instead of throwing.
                port.DiscardInBuffer();
                Trace.WriteLine(ex.Message);
                return string.Format(TordeZo.BuildingAcoustics.Properties.Resources.ErrorRemote_UnableToChangeMeasureFunction, function);
            }
            finally
            {
                port.ReadTimeout = 1000;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteSetting(this SerialPort port, string setting, int value)
        {
            port.WriteLine(mY.Qd.QZf(6964) + setting);
            string response = port.ReadLine().TrimEnd();
            // The second field of the reply is hexadecimal and is compared with value; when they
            // are equal nothing is written. The write below reads no acknowledgement.
            if (Convert.ToInt64(response.Split(',')[1], 16) == value)
            {
                Trace.WriteLine(port.PortName + mY.Qd.QZf(6992) + setting + mY.Qd.QZf(7022) + response + mY.Qd.QZf(7032));
                return;
            }
            port.WriteLine(mY.Qd.QZf(7042) + setting + mY.Qd.QZf(7068) + value);
            Trace.WriteLine(port.PortName + mY.Qd.QZf(7074) + setting + mY.Qd.QZf(7104) + response + mY.Qd.QZf(7114) + setting + mY.Qd.QZf(7146) + value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadAvailable(this SerialPort port)
        {
            // ReadExisting returns whatever is already buffered without waiting, and an empty
            // string when nothing has arrived.
            string text = port.ReadExisting();
            Trace.WriteLine(text);
            return text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static async Task<bool> SendAndExpect(this SerialPort port, string cmd, string expectedAnswer, TordeZo.BuildingAcoustics.Core.ParsedMeasurement pm)
        {
            port.WriteToPort(cmd);
            string answer = await port.ReadResponseAsync();
            // On a mismatch the command and the actual answer are stored in pm.Error and false is
            // returned; on a match pm.Error is left as it was.
            if (answer != expectedAnswer)
            {
                pm.Error = string.Format(TordeZo.BuildingAcoustics.Properties.Resources.ErrorRemote_Rt60WriteRead, cmd, answer);
            }
            return answer == expectedAnswer;
        }
    }
}
