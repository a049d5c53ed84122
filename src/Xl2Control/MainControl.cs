/*
 * Checks the license of each connected device in a list, one device at a time.
 * ProcessXl2CheckLicenseResult stores the list in a static field. CheckLicenseResultForDevice
 * takes the first device, builds the shared licenseResult from its firmware version and serial
 * number, and runs VerifyLicense on a background task. On the UI context it then writes
 * ValidLicense, Status and Checking back onto the device and calls itself for the next one.
 * Because licenseResult is also used by the file import code, a device check and an import running
 * together would overwrite each other's request data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Properties;
using TordeZo.BuildingAcoustics.Xl2Control;

namespace TordeZo.BuildingAcoustics.Xl2Control
{
    partial class MainControl
    {
        /// <summary>
        /// Holds the caller's own list, not a copy; a device is removed from it as its check
        /// starts, so the list ends empty.
        /// </summary>
        private static List<Xl2Device> xl2DeviceListClosure;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ProcessXl2CheckLicenseResult(List<Xl2Device> xl2DeviceList)
        {
            // The continuation recurses without arguments, so the list must be stored here before
            // the first call.
            xl2DeviceListClosure = xl2DeviceList;
            CheckLicenseResultForDevice();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CheckLicenseResultForDevice()
        {
            // An empty list ends the recursion, including when the caller passes an empty list.
            if (xl2DeviceListClosure.Count <= 0)
            {
                return;
            }

            // Taking and removing the head before the asynchronous check means each recursion
            // picks up the next device.
            Xl2Device xl2Device = xl2DeviceListClosure.First();
            xl2DeviceListClosure.Remove(xl2Device);

            // The request window runs from today's date to ten seconds from now in "ddMMyyyy
            // HH:mm" form; at 23:59:55, for example, ValidUntil already carries the next day's
            // date. FwVersion gets a "v" prefix because VerifyLicense drops the first character
            // before parsing it as a Version.
            licenseResult = new LicenseResult
            {
                Licenses = new string[0],
                FwVersion = "v" + xl2Device.FwVer,
                SerialNumber = xl2Device.DeviceSN,
                ValidFrom = DateTime.Now.ToString("ddMMyyyy"),
                ValidUntil = DateTime.Now.AddSeconds(10d).ToString("ddMMyyyy HH:mm")
            };

            // The continuation runs on the synchronization context of the calling thread, so this
            // must start on the UI thread. HideScheduler makes tasks started inside the
            // continuation use the default scheduler instead of the UI one.
            Task.Factory.StartNew(VerifyLicense).ContinueWith(task =>
                {
                    // VerifyLicense catches its own exceptions only inside its network block, so a
                    // fault here comes from earlier steps such as parsing the firmware version.
                    if (task.Exception != null)
                    {
                        xl2Device.ValidLicense = false;
                        xl2Device.Status = Resources.License_Missing;
                        xl2Device.Checking = false;
                    }
                    else
                    {
                        switch (task.Result)
                        {
                            case LicenseResultCode.ValidLicense:
                                xl2Device.ValidLicense = true;
                                xl2Device.Status = xl2Device.EapLicense ? Resources.License_ValidRtaRt60 : Resources.License_ValidOnlyRta;
                                xl2Device.Checking = false;
                                break;
                            default:
                                // Numeric codes are day or measurement counts cast from
                                // MaxMeasurementsPerDay; 1 to 369 count as valid here, so 30 gives
                                // a valid device, while 0 and the named codes of 512 and above
                                // give missing.
                                if (((int)task.Result > 0) && ((int)task.Result < 370))
                                {
                                    xl2Device.ValidLicense = true;
                                    xl2Device.Status = xl2Device.EapLicense ? Resources.License_ValidRtaRt60 : Resources.License_ValidOnlyRta;
                                    xl2Device.Checking = false;
                                }
                                else
                                {
                                    xl2Device.ValidLicense = false;
                                    xl2Device.Status = Resources.License_Missing;
                                    xl2Device.Checking = false;
                                }
                                break;
                        }
                    }
                    // Makes WPF re-evaluate CanExecute on bound commands, so controls that depend
                    // on device validity refresh.
                    CommandManager.InvalidateRequerySuggested();
                    // Recursing only after this device's result is written keeps checks strictly
                    // sequential, so only one request uses licenseResult at a time.
                    CheckLicenseResultForDevice();
                },
                                  CancellationToken.None, TaskContinuationOptions.HideScheduler,
                                  TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
