/*
 * Represents one XL2 analyzer as a bindable view-model whose properties raise change notifications
 * through SetProperty. The hardware constructor turns the raw values it is given into display
 * text: it strips a signature from the firmware string, builds a microphone summary, and sets
 * Status, ValidLicense and Checking from the firmware version and comma-separated license codes.
 * The second constructor builds a disconnected device bound to a room. Stopped, Stopping, Running
 * and Settling each set Timer, IsSettling and Color together, so the three always describe the
 * same measurement state.
 */
using System;
using System.Linq;
using System.Windows.Media;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Mvvm;
using TordeZo.BuildingAcoustics.Properties;

namespace TordeZo.BuildingAcoustics
{
    public class Xl2Device : BindableBase
    {
        private readonly string _deviceSerialNumber;
        private readonly string _firmwareVersion;
        private readonly string _micCalibrationDate;
        private readonly string _analyzerCalibrationDate;
        private readonly bool _micCorrection;
        private readonly string _licenses;

        private string _status;
        private bool _validLicense;
        private bool _eapLicense;
        private readonly string _portName;
        private Room _room;
        private Room _actualRoom;
        private bool _isConnected;
        private bool _isChecking;
        private int _timer;
        private System.Windows.Media.Brush _color;
        private bool _isSettling;
        private bool _newFw;

        public string DeviceSN { get { return _deviceSerialNumber; } }
        public string FwVer { get { return _firmwareVersion; } }
        /// <summary>
        /// Returns the value passed as anCal to the hardware constructor; the constructor builds
        /// MicInfo from this and GetMicSN.
        /// </summary>
        internal string GetMicType() { return _analyzerCalibrationDate; }
        /// <summary>
        /// Returns the value passed as mcCal to the hardware constructor.
        /// </summary>
        internal string GetMicSN() { return _micCalibrationDate; }
        public bool MicCorrection { get { return _micCorrection; } }
        public string MicInfo { get { return _micInfo; } }
        private readonly string _micInfo;
        internal string Licenses { get { return _licenses; } }


        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        public bool ValidLicense
        {
            get { return _validLicense; }
            set { SetProperty(ref _validLicense, value); }
        }

        public bool EapLicense
        {
            get { return _eapLicense; }
            set { SetProperty(ref _eapLicense, value); }
        }

        internal string PortName { get { return _portName; } }

        /// <summary>
        /// This is the LAST room which was set to this XL2 device
        /// </summary>
        public Room Room
        {
            get { return _room; }
            set { SetProperty(ref _room, value); }
        }

        public Room ActualRoom
        {
            get { return _actualRoom; }
            set { SetProperty(ref _actualRoom, value); }
        }

        public bool Connected
        {
            get { return _isConnected; }
            set { SetProperty(ref _isConnected, value); }
        }

        public bool Checking
        {
            get { return _isChecking; }
            set { SetProperty(ref _isChecking, value); }
        }

        public int Timer
        {
            get { return _timer; }
            private set { SetProperty(ref _timer, value); }
        }

        public System.Windows.Media.Brush Color
        {
            get { return _color; }
            private set { SetProperty(ref _color, value); }
        }

        /// <summary>
        /// Stopped and Stopping differ only in color; both reset the timer and clear settling.
        /// </summary>
        public void Stopped()
        {
            IsSettling = false;
            Timer = 0;
            Color = Brushes.Gray;
        }

        public void Stopping()
        {
            IsSettling = false;
            Timer = 0;
            Color = Brushes.DarkRed;
        }

        public void Running(int e)
        {
            IsSettling = false;
            Timer = e;
            Color = Brushes.Green;
        }

        /// <summary>
        /// The only state method that sets IsSettling to true; the other three clear it.
        /// </summary>
        public void Settling(int e)
        {
            Timer = e;
            IsSettling = true;
            Color = Brushes.RoyalBlue;
        }

        public bool IsSettling
        {
            get { return _isSettling; }
            private set { SetProperty(ref _isSettling, value); }
        }

        /// <summary>
        /// Unlike the other state properties, this one raises no change notification and is
        /// assigned only in the constructors.
        /// </summary>
        public bool NewFw
        { get { return _newFw; } private set { _newFw = value; } }

        internal Xl2Device(string deviceSN, string fwVer, string anCal, string mcCal, string licenses, string portName, bool micCorrection)
        {
            _deviceSerialNumber = deviceSN;
            // After the signature is removed, the rest must parse as a System.Version further
            // down, or the Version constructor throws and no device is created.
            _firmwareVersion = fwVer.Replace(Resources.fwSignature, String.Empty);
            _analyzerCalibrationDate = anCal;
            _micCalibrationDate = mcCal;
            // With anCal "A" and mcCal "B" this gives "A; B"; with mcCal empty it gives "A"; with
            // anCal empty it gives Text_NoAsd whatever mcCal holds.
            _micInfo = String.IsNullOrEmpty(GetMicType())
                ? Resources.Text_NoAsd
                : GetMicType() + (String.IsNullOrEmpty(GetMicSN()) ? String.Empty : "; " + GetMicSN());
            _micCorrection = micCorrection;
            _licenses = licenses;
            _portName = portName;

            Connected = true;

            // Codes are matched as whole entries, so Contains("110") finds "110" but not a longer
            // code that contains those digits.
            var licensesAr = Licenses.Split(',');
            EapLicense = licensesAr.Contains("112");

            // Version compares component by component, so "3.3" has minor 3 and counts as older
            // than 3.25 (NewFw false) while still passing the 3.2 minimum below.
            var firmwareVersionNumber = new Version(FwVer);
            NewFw = (firmwareVersionNumber >= new Version(3, 25));
            // Firmware < V3.2 is not supported
            if (firmwareVersionNumber < new Version(3, 2))
            {
                // The checks run in order: the firmware minimum wins over every license test, then
                // a missing "110" code, then a present "103" code.
                ValidLicense = false;
                Status = Resources.Text_UpgradeRequired;
                Checking = false;
            }
            else if (!licensesAr.Contains("110"))
            {
                ValidLicense = false;
                Status = Resources.License_Missing;
                Checking = false; ;
            }
            else if (licensesAr.Contains("103"))
            {
                ValidLicense = true;
                // EapLicense is already set above from code "112", so it only selects which
                // valid-license text is shown here.
                Status = EapLicense ? Resources.License_ValidRtaRt60: Resources.License_ValidOnlyRta;
                Checking = false;
            }
            else
            {
                // The only branch that leaves Checking true; the license stays invalid until
                // something else updates these properties.
                ValidLicense = false;
                Status = Resources.License_Checking;
                Checking = true;
            }
        }

        /// <summary>
        /// Creates a virtual XL2 for simulation purpose
        /// </summary>
        internal Xl2Device(string deviceSN, Room room)
        {
            _deviceSerialNumber = deviceSN;
            _firmwareVersion = String.Empty;
            _analyzerCalibrationDate = String.Empty;
            _micCalibrationDate = String.Empty;
            _micInfo = String.Empty;
            _micCorrection = false;
            _licenses = String.Empty;
            EapLicense = false;
            NewFw = false;
            // Marked valid with no license codes and Connected false, so the placeholder is never
            // reported as unlicensed.
            ValidLicense = true;
            Status = Resources.Text_NotConnected;
            _portName = String.Empty;
            // Only Room is set; ActualRoom stays null.
            Room = room;
            Connected = false;
            Checking = false;
        }
    }
}
