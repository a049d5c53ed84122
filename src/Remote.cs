/*
 * Drives XL2 devices over USB serial ports: it finds them through the Windows registry and runs
 * room-level, noise-run and rapid RT60 measurements. Each measurement method opens its own port,
 * sends setup commands, and polls the device's status text every 100 ms until an
 * end-of-measurement reply arrives. The port is closed in a finally block, and failures are mostly
 * reported through ParsedMeasurement.Error. All polling loops and the amplifier muting loop share
 * one CancellationTokenSource, so NewCancellationTokenSource must run before they start and Stop
 * ends them together. During noise runs, partial results are pushed out through the NoiseRun
 * event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Data;
using TordeZo.BuildingAcoustics.Properties;
using UJ;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// Holds no state except the shared cancellation source and the NoiseRun handler. Discovery and
    /// the setup helpers are static, while the measurement methods are instance methods because
    /// they read tokenSource and raise NoiseRun.
    /// </summary>
    public class Remote
    {
        #region Public Consts

        /// <summary>
        /// Accepted range names for the rapid RT60 methods. RangeToInt compares them without regard
        /// to case and maps them to the settings 0, 4 and 7.
        /// </summary>
        public const string LOW_RANGE = "LOW";
        public const string MID_RANGE = "MID";
        public const string HIGH_RANGE = "HIGH";

        #endregion

        #region Private Instance Members

        /// <summary>
        /// Shared by MutingMode and every measurement polling loop. It is null until
        /// NewCancellationTokenSource runs. Once Stop cancels it, it stays cancelled, so a new
        /// source is needed before the next measurement or its delays throw at once.
        /// </summary>
        private CancellationTokenSource tokenSource;

        #endregion

        #region Constructors

        /// <summary>
        /// Does nothing, so tokenSource is still null after construction.
        /// </summary>
        public Remote()
        {
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// List the available Xl2 devices
        /// </summary>
        /// <returns>List of Xl2Devices</returns>
        internal static List<Xl2Device> Xl2GetDevices(List<DataMicrophoneCorrection> microphoneCorrectionList)
        {
            // List of Xl2 devices
            var list = new List<Xl2Device>();

            // Access local environment
            using (var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
            {
                // Returns null, not an empty list, when the serial-port registry key is missing,
                // so callers must tell "no registry data" apart from "no devices found".
                if(key == null)
                    return null;

                // Get number of serial ports
                var numPorts = (int)key.GetValue("MaximumPortNumber", 0);

                // Iterate though them
                for (var i = 0; i < numPorts; i++)
                {
                    // Get port name
                    var portName = (string)key.GetValue(i.ToString());

                    // Has FTDI
                    if (portName != null && portName.ToUpperInvariant().Contains("FTDI"))
                    {
                        // Get device key
                        using (var deviceKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\" + portName + @"\0000"))
                        {
                            // Ports without a "0000" instance key under the USB enumeration branch
                            // are skipped without being opened.
                            if (deviceKey == null)
                                continue;

                            // Get friendly port name
                            var friendlyPortName = (string)deviceKey.GetValue("FriendlyName");

                            // Access port
                            var port = CreatePort(friendlyPortName);

                            // Any failure while probing one port, such as a read timeout, a short
                            // reply or a bad hex serial, is traced and skips only that port. The
                            // scan then goes on to the next index.
                            try
                            {
                                port.Open();

                                // Check if device is back validation XL2
                                port.WriteToPort("BV_READ_GLOBAL\r");

                                // Get back validation
                                var deviceInfoString = port.ReadFromPort();
                                // The reply is split on commas. Field 1 must equal "BV_GLOBAL",
                                // and fields 2 and 3 are handed to the Xl2Device constructor. A
                                // reply with too few fields throws IndexOutOfRangeException, which
                                // the catch below absorbs.
                                var deviceInfoStringParts = deviceInfoString.Split(',');

                                // Back validation XL2 device detected
                                if (deviceInfoStringParts[1] == "BV_GLOBAL")
                                {
                                    // Check if microphone is connected
                                    port.WriteToPort("IS_MIC\r");
                                    // The raw IS_MIC reply is kept and passed to Xl2Device as-is,
                                    // beside the parsed type and serial.
                                    var isMicString = port.ReadFromPort();

                                    // Microphone type and serial number
                                    var micSN = string.Empty;
                                    // Both stay empty unless the microphone queries below succeed,
                                    // and the correction lookup then matches against the empty
                                    // strings.
                                    var micType = string.Empty;

                                    // Access microphone information
                                    if (isMicString.Contains("MIC_NOT_PRESENT"))
                                    {
                                        // Get model id
                                        port.WriteToPort("MIC_GET_MOD_ID\r");
                                        // Model id and serial are queried only when the IS_MIC
                                        // reply contains the text MIC_NOT_PRESENT.
                                        micType = port.ReadFromPort();

                                        // Broken microphone
                                        if (micType == "MIC_NOT_PRESENT!!")
                                        {
                                            // A model-id reply of exactly "MIC_NOT_PRESENT!!"
                                            // clears both values, so no serial query is sent.
                                            micType = string.Empty;
                                            micSN = string.Empty;
                                        }
                                        // Working microphone
                                        else
                                        {
                                            // Get serial number
                                            port.WriteToPort("MIC_GET_SER_NUM\r");
                                            var micSnString = port.ReadFromPort();
                                            // The second comma field is read as hexadecimal and
                                            // stored as a decimal string. For example, a reply
                                            // "X,1A2B" gives 6699.
                                            micSN = Convert.ToInt64(micSnString.Split(',')[1], 16).ToString();
                                        }
                                    }

                                    // Lookup correction filter
                                    var hasCorrection = microphoneCorrectionList.Any(x => x.Type == micType && x.SerialNumber == micSN);

                                    // Add device
                                    var xl2 = new Xl2Device(deviceInfoStringParts[2], deviceInfoStringParts[3], micType, micSN, isMicString, friendlyPortName, hasCorrection);

                                    // The device is added to the list before the power-off
                                    // commands are sent, so a failure in those writes is still
                                    // traced but the entry stays in the list.
                                    list.Add(xl2);

                                    // Power off device
                                    port.WriteToPort("PA_SET_POWER!\r");
                                    // Each detected device is sent these two commands right after
                                    // probing.
                                    port.WriteToPort("SYS_SHUTDOWN!\r");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only the message is traced; the exception is not rethrown.
                                Trace.WriteLine($"Exception occurred for {friendlyPortName}. {ex.Message}.");
                            }
                            finally
                            {
                                // Runs whether the probe succeeded or not, so every opened port is
                                // released before the next one is tried.
                                port.SafeClose();
                            }
                        }
                    }
                }
            }

            // Sorting by DeviceSN makes the returned order independent of the order of registry
            // port indices.
            return list.OrderBy(x => x.DeviceSN).ToList();
        }

        /// <summary>
        /// Create port
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        private static SerialPort CreatePort(string portName)
        {
            // Builds an unopened port with fixed settings: 9600 baud, no parity, one stop bit, no
            // handshake, DTR on and RTS off. Reads time out after 1000 ms.
            return new SerialPort
            {
                PortName = portName,
                RtsEnable = false,
                BaudRate = 9600,
                Parity = Parity.None,
                StopBits = StopBits.One,
                Handshake = Handshake.None,
                ReadTimeout = 1000,
                DtrEnable = true
            };
        }

        /// <summary>
        /// Setup a new cancellation token
        /// </summary>
        internal void NewCancellationTokenSource()
        {
            // Replaces any earlier source. A cancelled source cannot be reset, so this must run
            // before each new measurement or muting run.
            tokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Toggle PA3 amplifier muting
        /// </summary>
        /// <param name="secondsDelay"></param>
        internal void MutingMode(int secondsDelay)
        {
            // Starts a background loop and returns at once, so the caller gets no task to await.
            // With secondsDelay 3, the amplifier is unmuted for 3000 ms and then muted for 3000
            // ms, which repeats every 6 s until cancelled.
            Task.Run(async () =>
            {
                try
                {
                    // Cancellation is checked once per cycle. Mid-cycle, it surfaces as
                    // TaskCanceledException from a delay and is caught below.
                    while (tokenSource != null && !tokenSource.Token.IsCancellationRequested)
                    {
                        // Set to unmute
                        await PA3Amplifier.Pa3Amplifier.ConnectAndUnmute();
                        // Passing the token makes the delay end early with TaskCanceledException
                        // when Stop is called.
                        await Task.Delay(secondsDelay * 1000, tokenSource.Token);

                        // Set to mute
                        await PA3Amplifier.Pa3Amplifier.ConnectAndMute();
                        await Task.Delay(secondsDelay * 1000, tokenSource.Token);
                    }
                }
                catch (TaskCanceledException) { }

                // After the loop ends, one last mute is sent and any failure is ignored, so a
                // stopped run tries to leave the amplifier muted.
                try
                {
                    await PA3Amplifier.Pa3Amplifier.ConnectAndMute();
                }
                catch { }
            }, tokenSource.Token);
        }

        /// <summary>
        /// Cancel the running measurement
        /// </summary>
        internal void Stop()
        {
            // Null-conditional, so calling Stop before any source exists does nothing. A single
            // call cancels muting and any measurement loop that shares the source.
            tokenSource?.Cancel();
        }

        /// <summary>
        /// Raised during noise-run polling with a header clone that carries the 21 newly parsed
        /// values. Handlers run on whatever thread continues the measurement's await.
        /// </summary>
        internal EventHandler<ParsedMeasurement> NoiseRun;

        /// <summary>
        /// GetLocation runs before the try block, so an unsupported Room setting throws to the
        /// caller instead of landing in pm.Error. On success, the returned measurement has a header
        /// but no Data.
        /// </summary>
        internal async Task<ParsedMeasurement> Xl2RoomLevelAsync(Xl2Device xl2, int timer)
        {
            // Determine location
            var location = GetLocation(xl2);

            // Create a room level measurement
            var pm = new ParsedMeasurement(false, xl2.DeviceSN, xl2.GetMicType(), xl2.GetMicSN(), true, location, ImportLevel.Unknown, DateTime.Now, DateTime.MaxValue, string.Empty, string.Empty);

            // Create port
            var port = CreatePort(xl2.PortName);

            try
            {
                // Prepare device
                port.PrepareDevice(xl2.DeviceSN, xl2.GetMicType(), xl2.GetMicSN());

                // The W4/W5 location code from GetLocation is passed as the range argument.
                var validationMessage = await InitializeRoomLevel(port, location, timer);

                // The helpers return an empty string for success and the device's text otherwise,
                // and that text becomes the error.
                if (validationMessage != string.Empty)
                {
                    pm.Error = validationMessage;

                    return pm;
                }

                // Measure
                var timeLeft = await port.GetMeasurementTimeLeft(xl2);

                try
                {
                    // Polls the remaining time every 100 ms until the device reports zero or less.
                    while (timeLeft > 0)
                    {
                        await Task.Delay(100, tokenSource.Token);

                        timeLeft = await port.GetMeasurementTimeLeft(xl2);
                    }
                }
                catch (TaskCanceledException)
                {
                    // A Stop during the wait marks the device stopped but leaves Error empty, so
                    // cancellation is not treated as a failure.
                    xl2.Stopped();
                }

                return pm;
            }
            catch (Exception ex)
            {
                xl2.Stopped();
                // Any other exception, such as a serial timeout, becomes a formatted error on the
                // returned measurement.
                pm.Error = string.Format(Resources.ErrorRemote_RtaException, ex.Message);

                return pm;
            }
            finally
            {
                // Runs on every exit path, including the early validation return.
                port.SafeClose();
            }
        }

        /// <summary>
        /// The location parameter is stored as the measurement's last constructor argument, while
        /// locationEntry holds the W4/W5 code. When newFwMeasurement is true, the room-level setup
        /// is skipped and the device is started with its current settings.
        /// </summary>
        internal async Task<ParsedMeasurement> Xl2NoiseRunAsync(Xl2Device xl2, string location, int timer, bool newFwMeasurement, ImportLevel level)
        {
            var noiseRunReceived = false;

            // Determine location
            var locationEntry = GetLocation(xl2);

            // Create a room level measurement
            var pm = new ParsedMeasurement(false, xl2.DeviceSN, xl2.GetMicType(), xl2.GetMicSN(), true, locationEntry, level, DateTime.Now, DateTime.MaxValue, string.Empty, location);

            // Create port
            var port = CreatePort(xl2.PortName);
            // Declared outside the try block because its final value, the fetched data text, is
            // parsed after the port is closed.
            string measurementActive = null;

            try
            {
                // Prepare device
                port.PrepareDevice(xl2.DeviceSN, xl2.GetMicType(), xl2.GetMicSN());

                if (!newFwMeasurement)
                {
                    var validationMessage = await InitializeRoomLevel(port, locationEntry, timer);

                    if (validationMessage != string.Empty)
                    {
                        pm.Error = validationMessage;

                        return pm;
                    }
                }

                // Start measurement
                port.WriteToPort(string.Empty);
                // The empty write starts the measurement. The two flags select RTA status polling,
                // and the second flag is false only for this first query and the retries.
                measurementActive = await port.GetMeasurementActive(xl2, true, false);

                var cancelled = false;

                // Delays inside this block use the token, so a Stop leaves it through the
                // TaskCanceledException handler.
                try
                {
                    // Retry logic for first measurement
                    for (var i = 0; i < 3 && measurementActive.ToUpperInvariant() == "MAX_BACKUPS_ALLOWED2"; i++)
                    {
                        // If the first status reply is "MAX_BACKUPS_ALLOWED2", it is polled again
                        // up to three more times, 100 ms apart, before normal polling starts.
                        Trace.WriteLine("XL2");
                        await Task.Delay(100, tokenSource.Token);

                        measurementActive = await port.GetMeasurementActive(xl2, true, false);
                    }

                    // Polling ends only on the exact end-of-RTA reply, compared in upper case.
                    while (measurementActive.ToUpperInvariant() != "NO RTA MEASUREMENT IN PROGRESS!!")
                    {
                        await Task.Delay(100, tokenSource.Token);

                        // Noise run data available
                        if (measurementActive.StartsWith("DATA ACQUIRED FROM NOISE RUN!!"))
                        {
                            // Recorded so that a run which ends without any intermediate data is
                            // reported as having no data.
                            noiseRunReceived = true;
                            // Fetches the current data at the requested level. The status variable
                            // is reused, and the next status query below overwrites it.
                            measurementActive = await port.Xl2GetData(level);

                            // DataParse returns null for empty or unrecognised replies, and in
                            // that case no event is raised.
                            var data = DataParse(measurementActive);
                            if (data != null)
                            {
                                // Each event gets its own header copy, so handlers never see or
                                // change the pm that is returned later.
                                var update = pm.CloneHeader();
                                update.Data = data;
                                OnNoiseRun(update);
                            }
                        }

                        // Follow-up queries pass true as the last flag, unlike the first query and
                        // its retries.
                        measurementActive = await port.GetMeasurementActive(xl2, true, true);
                    }
                }
                catch (TaskCanceledException)
                {
                    // The stop handling happens after the try block so that its waits are outside
                    // the cancellation handler.
                    cancelled = true;
                }

                if (cancelled)
                {
                    // Stop measurement
                    port.WriteToPort("STP_RTA\r");
                    // After STP_RTA, the loop waits for the end reply with plain delays. The
                    // cancelled token would make any token-aware delay throw at once.
                    measurementActive = await port.GetMeasurementActive(xl2, true, true);

                    while (measurementActive.ToUpperInvariant() != "NO RTA MEASUREMENT IN PROGRESS!!")
                    {
                        await Task.Delay(100);

                        measurementActive = await port.GetMeasurementActive(xl2, true, true);
                    }
                }

                // Calculate start/stop
                var now = DateTime.Now;
                // The timer is in seconds. For example, timer 30 with a queried value of 5 gives
                // an elapsed time of 25 s, so the start is set 25 s before now.
                double duration = timer;
                var timeLeft = await port.QueryElapsedTimeAsync();
                var elapsedTime = duration - timeLeft;

                // Writes an empty trace line; the result does not depend on it.
                Trace.WriteLine(string.Empty);

                pm.StartDateTime = now.AddSeconds(-elapsedTime);
                pm.EndDateTime = now;

                // Any text still arriving after the line stops is treated as an error message and
                // returned.
                measurementActive = await port.ReadLineAfterLineHasStopped();

                if (measurementActive != string.Empty)
                {
                    pm.Error = measurementActive;

                    return pm;
                }

                // Even a run that finished normally counts as failed if no intermediate data reply
                // was ever seen.
                if (!noiseRunReceived)
                {
                    xl2.Stopped();
                    pm.Error = Core.Properties.Resources.Error_Parser_NoData;

                    return pm;
                }

                // Get data
                measurementActive = await port.Xl2GetData(level);
            }
            catch (Exception ex)
            {
                // Marks the device stopped for all unexpected failures, including timeouts during
                // polling.
                xl2.Stopped();
                pm.Error = string.Format(Resources.ErrorRemote_RtaException, ex.Message);

                return pm;
            }
            finally
            {
                // The port is closed before parsing, so DataParse works only on the last fetched
                // string.
                port.SafeClose();
            }

            // The final fetch is parsed into 21 values, or null.
            pm.Data = DataParse(measurementActive);

            // All values are NaN
            if (pm.Data == null || pm.Data.All(double.IsNaN))
            {
                // A null or all-NaN result is cleared and replaced by the no-data error, so
                // callers never get data in which every value is NaN.
                pm.Data = null;
                pm.Error = Core.Properties.Resources.Error_Parser_NoData;
            }

            return pm;
        }

        /// <summary>
        /// Chooses the flow by the device's NewFw flag. The legacy path has no newFwMeasurement
        /// parameter and always performs its own setup.
        /// </summary>
        internal async Task<ParsedMeasurement> Xl2RapidMeasurementAsync(Xl2Device xl2, string location, bool newFwMeasurement, string rangeString, Rt60Method rt60Method)
        {
            if (xl2.NewFw)
            {
                return await Xl2NewRapidMeasurementAsync(xl2, location, newFwMeasurement, rangeString, rt60Method);
            }
            else
            {
                return await Xl2LegacyRapidMeasurementAsync(xl2, location, rangeString, rt60Method);
            }
        }

        /// <summary>
        /// The upper-cased range string is stored in the location slot of the constructor, and the
        /// location parameter goes in the last slot. On success, the parser's measurement is
        /// returned instead of pm.
        /// </summary>
        internal async Task<ParsedMeasurement> Xl2LegacyRapidMeasurementAsync(Xl2Device xl2, string location, string rangeString, Rt60Method rt60Method)
        {
            // Create a rapid Rt60 measurement 
            var pm = new ParsedMeasurement(true, xl2.DeviceSN, xl2.GetMicType(), xl2.GetMicSN(), true, rangeString.ToUpperInvariant(), ImportLevel.Unknown, DateTime.Now, DateTime.MaxValue, rt60Method.ToString(), location);

            // Create port
            var port = CreatePort(xl2.PortName);
            string measurementActive = null;

            try
            {
                // Prepare device
                port.PrepareDevice(xl2.DeviceSN, xl2.GetMicType(), xl2.GetMicSN());

                // Clear old stored data
                measurementActive = port.Xl2ClearStorage(string.Empty);

                // Xl2ClearStorage reports problems as a non-empty string, which becomes the error.
                if (measurementActive != string.Empty)
                {
                    pm.Error = measurementActive;

                    return pm;
                }

                // The same three settings that InitializeRapidMeasurementAsync writes: T4 is 0 for
                // RtGraph_T20 and 1 for any other method, T8 is the 0/4/7 range value, and T7 is
                // 0.
                port.WriteSetting("T4,", rt60Method == Rt60Method.RtGraph_T20 ? 0 : 1);
                port.WriteSetting("T8,", RangeToInt(rangeString));
                port.WriteSetting("T7,", 0);
                // Four empty writes follow the settings before the first checked exchange.
                port.WriteToPort(string.Empty);
                port.WriteToPort(string.Empty);
                port.WriteToPort(string.Empty);
                port.WriteToPort(string.Empty);

                // On every failed SendAndExpect in this method, pm is returned at once with no
                // further commands sent.
                if (!await port.SendAndExpect(string.Empty, string.Empty, pm))
                    return pm;

                // Measurement
                pm.StartDateTime = DateTime.Now;

                if (!await port.SendAndExpect(string.Empty, string.Empty, pm))
                    return pm;

                // The false mode flag selects T60 status polling, matching the end reply checked
                // below.
                measurementActive = await port.GetMeasurementActive(xl2, false, false);

                var cancelled = false;

                try
                {
                    // Retry logic for first measurement
                    for (var j = 0; j < 3 && measurementActive.ToUpperInvariant() == "MAX_BACKUPS_ALLOWED2"; j++)
                    {
                        Trace.WriteLine("XL2");
                        await Task.Delay(100, tokenSource.Token);

                        measurementActive = await port.GetMeasurementActive(xl2, false, false);
                    }

                    // Normal end: polling stops on the exact end-of-T60 reply.
                    while (measurementActive.ToUpperInvariant() != "NO T60 MEASUREMENT IN PROGRESS!!")
                    {
                        await Task.Delay(100, tokenSource.Token);

                        measurementActive = await port.GetMeasurementActive(xl2, false, true);
                    }
                }
                catch (TaskCanceledException)
                {
                    cancelled = true;
                }

                if (cancelled)
                {
                    // After cancellation, the code first waits while replies begin with "<STOP>",
                    // and only then sends STP_RTA.
                    measurementActive = await port.GetMeasurementActive(xl2, false, true);

                    while (measurementActive.ToUpperInvariant().StartsWith("<STOP>"))
                    {
                        await Task.Delay(100);

                        measurementActive = await port.GetMeasurementActive(xl2, false, true);
                    }

                    // Stop measurement
                    if (!await port.SendAndExpect("STP_RTA\r", string.Empty, pm))
                        return pm;

                    // This loop checks the status read before the stop command and re-polls every
                    // 100 ms until the end-of-rapid reply arrives.
                    while (measurementActive.ToUpperInvariant() != "NO RAPID MEASUREMENT IN PROGRESS!!")
                    {
                        await Task.Delay(100);

                        measurementActive = await port.GetMeasurementActive(xl2, false, true);
                    }
                }

                // The device is marked stopped on every path that reaches this point, whether it
                // finished normally or was cancelled.
                xl2.Stopped();
                pm.EndDateTime = DateTime.Now;

                // Stop microphone
                port.WriteToPort("MIC_LED_ON!\r");
                port.WriteToPort("MIC_OPER_STDBY!\r");

                // Request snapshot data
                int i;
                // Opening the snapshot is retried up to 50 times, 100 ms apart plus the time each
                // exchange takes. If no attempt succeeds, i ends at 50.
                for (i = 0; i < 50; i++)
                {
                    if (await port.SendAndExpect("SS_OPEN_SNAPSHOT\r", string.Empty, pm))
                        break;

                    await Task.Delay(100);
                }

                // All attempts failed, so the result is reported as a file-not-found error.
                if (i >= 50)
                {
                    pm.Error = Resources.ErrorRemote_FileNotFound;
                    return pm;
                }

                // This value is overwritten before it is used, so the read only drains pending
                // input before the read-line commands.
                measurementActive = port.ReadAvailable();

                if (!await port.SendAndExpect("SS_SNAP_READ_LINE_E1\r", string.Empty, pm))
                    return pm;

                if (!await port.SendAndExpect("SS_SNAP_READ_LINE\r", string.Empty, pm))
                    return pm;

                port.WriteToPort(string.Empty);

                // Up to ten reads, 100 ms apart, are joined together. Reading stops early once the
                // third character from the end is \x03. That character and the two after it are
                // cut off, so the text ending "...\x03\r\n" keeps only "...".
                var data = new StringBuilder();
                for (i = 0; i < 10; i++)
                {
                    Trace.WriteLine(string.Empty);

                    measurementActive = port.ReadAvailable();
                    data.Append(measurementActive);
                    if (data.Length >= 3 && data[data.Length - 3] == '\x03')
                    {
                        data.Length -= 3;
                        break;
                    }

                    await Task.Delay(100);
                }
                // If the marker never arrives, everything read in the ten attempts is used as-is.
                measurementActive = data.ToString();

                if (!await port.SendAndExpect(string.Empty, string.Empty, pm))
                    return pm;

                if (!await port.SendAndExpect(string.Empty, string.Empty, pm))
                    return pm;

                // The snapshot is closed only after the two empty exchanges succeed.
                if (!await port.SendAndExpect("SS_CLOSE_SNAPSHOT\r", string.Empty, pm))
                    return pm;
            }
            catch (Exception ex)
            {
                xl2.Stopped();
                // Uses the RT60 error text, unlike the RTA text used by the room-level and
                // noise-run methods.
                pm.Error = string.Format(Resources.ErrorRemote_Rt60Exception, ex.Message);

                return pm;
            }
            finally
            {
                port.SafeClose();
            }

            // Fail
            if (string.IsNullOrEmpty(measurementActive) || !measurementActive.StartsWith("XL2RT60  FILENAME:"))
            {
                // The reply must start with "XL2RT60  FILENAME:", with two spaces. Otherwise the
                // error includes the received text.
                pm.Error = string.Format(Resources.ErrorRemote_Rt60FileException, measurementActive);
                return pm;
            }

            // The snapshot text is turned into ASCII bytes so the file Parser can read it as a
            // stream.
            using (var reader = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(measurementActive))))
            {
                // A parse failure returns pm with the parser's message instead of throwing.
                var parser = new Parser(string.Empty, Mapping.CreateDefault());
                try
                {
                    parser.Parse(reader);
                }
                catch (Exception ex)
                {
                    pm.Error = ex.Message;
                    return pm;
                }

                // Data
                var measurement = parser.ParsedMeasurementList[0];
                // Only the first parsed measurement is used. It takes the start and end times
                // measured here and the caller's location.
                measurement.StartDateTime = pm.StartDateTime;
                measurement.EndDateTime = pm.EndDateTime;
                measurement.Location = location;

                // All values are NaN
                if (measurement.Data.All(double.IsNaN))
                {
                    // In this failure case pm is returned, not the parsed measurement, so the
                    // error and header stay those of the request.
                    pm.Error = Core.Properties.Resources.Error_Parser_NoData;
                    return pm;
                }

                return measurement;
            }
        }

        /// <summary>
        /// A setup-and-wait variant with an empty location. Like the room-level method, it waits
        /// for the device's time left to reach zero and returns pm without Data.
        /// </summary>
        internal async Task<ParsedMeasurement> Xl2RapidMeasurementAsync(Xl2Device xl2, string rangeString, Rt60Method rt60Method)
        {
            // Create a rapid Rt60 measurement 
            var pm = new ParsedMeasurement(true, xl2.DeviceSN, xl2.GetMicType(), xl2.GetMicSN(), true, rangeString.ToUpperInvariant(), ImportLevel.Unknown, DateTime.Now, DateTime.MaxValue, rt60Method.ToString(), string.Empty);

            // Create port
            var port = CreatePort(xl2.PortName);

            try
            {
                // Prepare device
                port.PrepareDevice(xl2.DeviceSN, xl2.GetMicType(), xl2.GetMicSN());

                // Setup errors stop the method before any polling.
                var validationMessage = await InitializeRapidMeasurementAsync(port, rangeString, rt60Method);

                if (validationMessage != string.Empty)
                {
                    pm.Error = validationMessage;

                    return pm;
                }

                // Measure
                var timeLeft = await port.GetMeasurementTimeLeft(xl2);

                try
                {
                    // Polls every 100 ms. A Stop ends the wait and marks the device stopped, and
                    // the result has no error.
                    while (timeLeft > 0)
                    {
                        await Task.Delay(100, tokenSource.Token);

                        timeLeft = await port.GetMeasurementTimeLeft(xl2);
                    }
                }
                catch (TaskCanceledException)
                {
                    xl2.Stopped();
                }

                return pm;
            }
            catch (Exception ex)
            {
                xl2.Stopped();
                pm.Error = string.Format(Resources.ErrorRemote_RtaException, ex.Message);

                return pm;
            }
            finally
            {
                port.SafeClose();
            }
        }

        /// <summary>
        /// The new-firmware RT60 flow mirrors the noise run but uses T60 status polling and the
        /// default data fetch. When newFwMeasurement is true, the range and method settings are not
        /// written.
        /// </summary>
        internal async Task<ParsedMeasurement> Xl2NewRapidMeasurementAsync(Xl2Device xl2, string location, bool newFwMeasurement, string rangeString, Rt60Method rt60Method)
        {
            var noiseRunReceived = false;

            // Create a rapid Rt60 measurement 
            var pm = new ParsedMeasurement(true, xl2.DeviceSN, xl2.GetMicType(), xl2.GetMicSN(), true, rangeString.ToUpperInvariant(), ImportLevel.Unknown, DateTime.Now, DateTime.MaxValue, rt60Method.ToString(), location);

            // Create port
            var port = CreatePort(xl2.PortName);
            string measActive = null;

            try
            {
                // Prepare device
                port.PrepareDevice(xl2.DeviceSN, xl2.GetMicType(), xl2.GetMicSN());

                // Settings are written only when the device is not already set up for this
                // measurement.
                if (!newFwMeasurement)
                {
                    var validationMessage = await InitializeRapidMeasurementAsync(port, rangeString, rt60Method);

                    if (validationMessage != string.Empty)
                    {
                        pm.Error = validationMessage;

                        return pm;
                    }
                }

                // Measurement
                pm.StartDateTime = DateTime.Now;

                // The start time is taken just before BEGIN_RT60! is sent, and no elapsed-time
                // correction is applied afterwards.
                port.WriteToPort("BEGIN_RT60!\r");
                measActive = await port.GetMeasurementActive(xl2, false, false);

                var cancelled = false;

                try
                {
                    // Retry logic for first new measurement
                    for (var i = 0; i < 3 && measActive.ToUpperInvariant() == "MAX_BACKUPS_ALLOWED2"; i++)
                    {
                        Trace.WriteLine("XL2");
                        await Task.Delay(100, tokenSource.Token);

                        measActive = await port.GetMeasurementActive(xl2, false, false);
                    }

                    // Each intermediate data reply is parsed and sent through NoiseRun, as in the
                    // noise run.
                    while (measActive.ToUpperInvariant() != "NO T60 MEASUREMENT IN PROGRESS!!")
                    {
                        await Task.Delay(100, tokenSource.Token);

                        // Noise run data available
                        if (measActive.StartsWith("DATA ACQUIRED FROM NOISE RUN!!"))
                        {
                            noiseRunReceived = true;
                            // The intermediate fetch is sent without an import level, because this
                            // flow uses Xl2GetDataDefault.
                            measActive = await port.Xl2GetDataDefault();

                            var data = DataParse(measActive);
                            if (data != null)
                            {
                                var update = pm.CloneHeader();
                                update.Data = data;
                                OnNoiseRun(update);
                            }
                        }

                        // Get measurement active
                        measActive = await port.GetMeasurementActive(xl2, false, true);
                    }
                }
                catch (TaskCanceledException)
                {
                    // Cancellation is handled after the try block, using delays that do not take
                    // the token.
                    cancelled = true;
                }

                if (cancelled)
                {
                    // Stop command
                    port.WriteToPort("STP_RTA!\r");
                    // The stop command here is STP_RTA! with an exclamation mark. The method then
                    // waits for the end-of-rapid reply.
                    measActive = await port.GetMeasurementActive(xl2, false, true);

                    while (measActive.ToUpperInvariant() != "NO RAPID MEASUREMENT IN PROGRESS!!")
                    {
                        await Task.Delay(100);

                        measActive = await port.GetMeasurementActive(xl2, false, true);
                    }
                }

                // Measurement end time
                pm.EndDateTime = DateTime.Now;

                // Leftover text after the line stops is returned as the error.
                measActive = await port.ReadLineAfterLineHasStopped();

                if (measActive != string.Empty)
                {
                    pm.Error = measActive;

                    return pm;
                }

                // A run that never produced intermediate data is reported as having no data.
                if (!noiseRunReceived)
                {
                    xl2.Stopped();
                    pm.Error = Core.Properties.Resources.Error_Parser_NoData;

                    return pm;
                }

                // Read
                measActive = await port.Xl2GetDataDefault();
            }
            catch (Exception ex)
            {
                xl2.Stopped();
                pm.Error = string.Format(Resources.ErrorRemote_Rt60Exception, ex.Message);

                return pm;
            }
            finally
            {
                port.SafeClose();
            }

            // The final default fetch is parsed. A null or all-NaN result clears Data and sets the
            // no-data error.
            pm.Data = DataParse(measActive);

            // All values are NaN
            if (pm.Data == null || pm.Data.All(double.IsNaN))
            {
                pm.Data = null;
                pm.Error = Core.Properties.Resources.Error_Parser_NoData;
            }

            return pm;
        }

        /// <summary>
        /// Setup for room-level and noise-run measurements. Storage is cleared, two empty writes
        /// are sent, then the range text with a "W" prefix, then W2!, and then C4 with the timer
        /// times ten, so timer 30 sends "C4,300". The method returns an empty string for success
        /// and the device's text otherwise.
        /// </summary>
        private static async Task<string> InitializeRoomLevel(SerialPort port, string range, int timer)
        {
            // Clear old stored data
            var ret = port.Xl2ClearStorage(string.Empty);
            if (ret != string.Empty)
                return ret;

            port.WriteToPort(string.Empty);
            port.WriteToPort(string.Empty);

            // Filter 1
            port.WriteToPort("W" + range);

            // Weighing curve C
            port.WriteToPort("W2!\r");

            port.WriteToPort("C4," + timer * 10);

            // Whatever the device sends after the commands stop counts as an error.
            ret = await port.ReadLineAfterLineHasStopped();
            if (ret != string.Empty)
                return ret;

            return string.Empty;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Source gives "W4" and Receiving gives "W5". For Both, ActualRoom decides the code. Any
        /// other combination, such as Both with ActualRoom also Both, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetLocation(Xl2Device xl2)
        {
            if (xl2.Room == Room.Source)
                return "W4";
            if (xl2.Room == Room.Receiving)
                return "W5";
            if (xl2.Room == Room.Both && xl2.ActualRoom == Room.Source)
                return "W4";
            if (xl2.Room == Room.Both && xl2.ActualRoom == Room.Receiving)
                return "W5";
            throw new ArgumentOutOfRangeException(nameof(xl2.Room), xl2.Room, null);
        }

        /// <summary>
        /// Prepare the device for a rapid measurement
        /// </summary>
        /// <param name="port"></param>
        /// <param name="rangeString"></param>
        /// <param name="rt60Method"></param>
        /// <returns>Error message</returns>
        private static async Task<string> InitializeRapidMeasurementAsync(SerialPort port, string rangeString, Rt60Method rt60Method)
        {
            // Clear old stored data
            var ret = port.Xl2ClearStorage(string.Empty);
            // Clears storage and then writes the T4, T8 and T7 settings in the same order as the
            // legacy flow. An error from either step stops the setup.
            if (ret != string.Empty)
                return ret;

            port.WriteSetting("T4,", (rt60Method == Rt60Method.RtGraph_T20) ? 0 : 1);
            port.WriteSetting("T8,", RangeToInt(rangeString));
            port.WriteSetting("T7,", 0);

            // Leftover output after the settings counts as an error message.
            ret = await port.ReadLineAfterLineHasStopped();
            if (ret != string.Empty)
                return ret;

            return string.Empty;
        }

        /// <summary>
        /// Case-insensitive, so "mid" gives 4. Any other text, including an empty string, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static int RangeToInt(string rangeString)
        {
            if (string.Equals(rangeString, LOW_RANGE, StringComparison.InvariantCultureIgnoreCase))
                return 0;
            if (string.Equals(rangeString, MID_RANGE, StringComparison.InvariantCultureIgnoreCase))
                return 4;
            if (string.Equals(rangeString, HIGH_RANGE, StringComparison.InvariantCultureIgnoreCase))
                return 7;
            throw new ArgumentOutOfRangeException(nameof(rangeString),rangeString,null);
        }

        #endregion

        /// <summary>
        /// Converts one data reply into 21 values. An empty string returns null. The reply is split
        /// on spaces, and the third token must be "XL2NRUN" or null is returned. The first token is
        /// split on commas.
        /// </summary>
        private static double[] DataParse(string s)
        {
            if (s == string.Empty)
                return null;

            var temp = s.Split(' ');
            if (temp[2] != "XL2NRUN")
            {
                Trace.WriteLine("Unknown type" + temp[2]);

                return null;
            }

            var maybe = temp[0].Split(',');

            var list = new double[21];

            // A first token with 36 fields skips its first nine, so values come from fields 9
            // through 29. Any other field count starts at field 0.
            var offset = maybe.Length == 36 ? 9 : 0;

            for (var i = 0; i < 21; i++)
            {
                // Parsing uses the invariant culture, so a decimal point is expected whatever the
                // system locale.
                var value = Parser.ParseValue(maybe[i + offset], CultureInfo.InvariantCulture);

                // Convert -999 (stopped) to NaN
                list[i] = value == -999d ? double.NaN : value;
            }

            return list;
        }

        /// <summary>
        /// Raises NoiseRun only when a handler is attached, and passes this instance as the sender.
        /// </summary>
        void OnNoiseRun(ParsedMeasurement pm)
        {
            NoiseRun?.Invoke(this, pm);
        }
    }
}
