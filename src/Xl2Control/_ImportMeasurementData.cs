/*
 * Imports measurement files whose names end in m.txt or d.txt, with each file gated by a license
 * check. ImportMeasurementFiles filters the list into a shared queue, and ImportOrAskIfError
 * drains it one file at a time. For each file it finds a companion file (l.txt or L.txt for m.txt,
 * s.txt for d.txt) and reads license data from the measurement file. It then either loads the
 * companion directly, reuses a verdict cached for that serial number, or sends the data to
 * VerifyLicense on a background task and passes the resulting code to ProcessCheckLicenseResult.
 * LoadLicenseFile parses the companion, compares it with licenseResult and adds its measurements
 * to the view model. Every path calls ImportOrAskIfError again, except the Cancel on a missing
 * companion, and an empty queue ends in Calculate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using TordeZo.BuildingAcoustics.Core.Mvvm;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Properties;
using TordeZo.BuildingAcoustics.Xl2Control;

namespace TordeZo.BuildingAcoustics.Xl2Control
{
    partial class MainControl
    {
        /// <summary>
        /// License data for the file or device being checked; VerifyLicense replaces it with the
        /// server response, and the import resets it to null between files.
        /// </summary>
        private static LicenseResult licenseResult;
        /// <summary>
        /// Verdict per serial number for one import run, so each device is checked with the server
        /// at most once per run unless the result is a connection failure; recreated by
        /// ImportMeasurementFiles.
        /// </summary>
        private static Dictionary<string, bool> deviceValidityDictionary;

        /// <summary>
        /// Supplies the "key" value of each request, so two requests with the same license data
        /// still differ.
        /// </summary>
        private static readonly Random RandomNumberGen = new Random();

        /// <summary>
        /// Queue of files still to import; ProcessCheckLicenseResult and LoadLicenseFile clear it
        /// to stop the run or insert at its head to retry a file.
        /// </summary>
        private static List<FileInfo> fileInfoListClosure;

        /// <summary>
        /// The view is kept in a field because the continuation and the helper methods reach it
        /// without parameters.
        /// </summary>
        private static MainView mainViewClosure;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ImportMeasurementFiles(List<FileInfo> fileList, MainView e)
        {
            // Clearing the previous run's result matters because the text-format fallback below
            // only runs while licenseResult is null.
            licenseResult = null;
            deviceValidityDictionary = new Dictionary<string, bool>();
            // The suffix test ignores case, but the branch tests in ImportOrAskIfError are
            // case-sensitive. "RoomM.TXT", for example, passes here and then reaches the branch
            // that reports the required name endings.
            fileInfoListClosure = fileList.Where(x => x.Name.EndsWith("m.txt", StringComparison.InvariantCultureIgnoreCase) || x.Name.EndsWith("d.txt", StringComparison.InvariantCultureIgnoreCase)).ToList();
            if (fileInfoListClosure.Count == 0)
            {
                string fileNames = string.Format(Resources.Text_SupportedFileNames, 'm', 'd');
                TaskDialog.Show(Resources.Text_ErrorNoFilesToImport, fileNames, string.Empty, MessageBoxButton.OK,
                                MessageBoxResult.OK, CustomDialogIcons.Warning);
                return;
            }
            // The view is only stored once there is something to import, so the early return above
            // leaves the previous value in place.
            mainViewClosure = e;
            ImportOrAskIfError();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ImportOrAskIfError()
        {
            // A non-empty queue processes the next file; an empty one finishes the run in the else
            // branch.
            if (fileInfoListClosure.Count > 0)
            {
                FileInfo fileInfo = fileInfoListClosure.First();
                fileInfoListClosure.Remove(fileInfo);

                // Only the last extension is cut off, so "Room_m.txt" gives "Room_m", and the
                // companion searched for is "Room_ml.txt".
                string mainFilePathWithoutExtension = fileInfo.FullName.Remove(fileInfo.FullName.LastIndexOf('.'));
                string mainFileNameWithoutExtension = fileInfo.Name.Remove(fileInfo.Name.LastIndexOf('.'));
                string licenseFilePath = string.Empty;
                string licenseMissingError = string.Empty;
                if (fileInfo.Name.Contains("m.txt"))
                {
                    string licenseFile = mainFilePathWithoutExtension + "l.txt";
                    if (File.Exists(licenseFile))
                    {
                        licenseFilePath = licenseFile;
                    }
                    else
                    {
                        // The missing-file message is prepared in both outcomes, but it is only
                        // shown when licenseFilePath is still empty at the check below.
                        licenseFile = mainFilePathWithoutExtension + "L.txt";
                        if (File.Exists(licenseFile))
                        {
                            licenseFilePath = licenseFile;
                        }
                        licenseMissingError = string.Format(Resources.License_FileNotFound, mainFileNameWithoutExtension + "l.txt");
                    }
                }
                else if (fileInfo.Name.Contains("d.txt"))
                {
                    string licenseFile = mainFilePathWithoutExtension + "s.txt";
                    if (File.Exists(licenseFile))
                    {
                        licenseFilePath = licenseFile;
                    }
                    licenseMissingError = string.Format(Resources.License_FileNotFound, mainFileNameWithoutExtension + "s.txt");
                }
                else
                {
                    licenseMissingError = string.Format(Resources.License_FileNameShouldContain, "m.txt", "d.txt");
                }

                // With no companion, OK skips this file and continues. Cancel empties the queue
                // and returns without recursing, so Calculate does not run for this import.
                if (licenseFilePath == string.Empty)
                {
                    if (TaskDialog.Show(Resources.Text_TxtFileNotFound, string.Format(Resources.License_FileWillNotBeImported, fileInfo.Name) + "\r\n" + licenseMissingError,
                                        string.Empty, MessageBoxButton.OKCancel, MessageBoxResult.OK, CustomDialogIcons.Warning) == MessageBoxResult.Cancel)
                    {
                        fileInfoListClosure.Clear();
                        return;
                    }
                    ImportOrAskIfError();
                    return;
                }
                FileInfo licenseFileInfo = new FileInfo(licenseFilePath);

                // LicenseRequiredWhilePresent also stores the binary license it reads in
                // licenseResult. When the data grants an unlimited count together with "RTVCAV",
                // the companion loads without contacting the server, and licenseResult is reset so
                // the next file is read afresh.
                if (LicenseRequiredWhilePresent(fileInfo.FullName))
                {
                    LoadLicenseFile(licenseFileInfo);

                    licenseResult = null;
                    ImportOrAskIfError();
                    return;
                }
                // Still null only when the binary reader produced no result, so the text-format
                // reader is a fallback for the same measurement file.
                if (licenseResult == null)
                {
                    try
                    {
                        using (BinaryReader licenseFileReader = new BinaryReader(File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read)))
                        {
                            licenseResult = LicenseHelper.ReadLicenseFileTextFile(licenseFileReader);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A read failure skips this file only; the run continues with the next
                        // one.
                        TaskDialog.Show(Resources.Text_ErrorImportingFile, licenseFileInfo.FullName + '\n' + ex.Message, string.Empty,
                                        MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                        licenseResult = null;
                        ImportOrAskIfError();
                        return;
                    }
                }

                // A cached true loads the companion without a new request, and a cached false
                // skips the file silently; in both cases no server call is made.
                if (deviceValidityDictionary.ContainsKey(licenseResult.SerialNumber))
                {
                    if (deviceValidityDictionary[licenseResult.SerialNumber])
                    {
                        LoadLicenseFile(licenseFileInfo);
                    }
                    licenseResult = null;
                    ImportOrAskIfError();
                    return;
                }

                // The view stays disabled while the request runs and is re-enabled first thing in
                // the continuation, before any dialog.
                mainViewClosure.txtStatus.Text = Resources.Text_CheckingLicense;
                mainViewClosure.IsEnabled = false;

                // As with the device check, the continuation runs on the UI context, so this
                // method must run on the UI thread.
                Task.Factory.StartNew(VerifyLicense).ContinueWith(task =>
                                                                      {
                                                                          mainViewClosure.IsEnabled = true;
                                                                          mainViewClosure.txtStatus.Text = string.Empty;
                                                                          if (task.Exception != null)
                                                                          {
                                                                              // Unwraps the AggregateException. Failures inside
                                                                              // VerifyLicense's network block never reach this
                                                                              // point, so this mainly covers errors before it,
                                                                              // such as a malformed firmware version.
                                                                              Exception exception = task.Exception.InnerException ?? task.Exception;
                                                                              TaskDialog.Show(Resources.Text_ErrorImportingFile, licenseFileInfo.FullName, exception.Message,
                                                                                              MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                                                                          }
                                                                          else
                                                                          {
                                                                              ProcessCheckLicenseResult(task.Result, licenseFileInfo);
                                                                          }
                                                                          // The run continues after both outcomes, so one
                                                                          // failing file does not stop the rest.
                                                                          ImportOrAskIfError();
                                                                      }, CancellationToken.None, TaskContinuationOptions.HideScheduler,
                                                                  TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                // Runs once, after the last file, so totals are recalculated a single time for the
                // whole batch.
                mainViewClosure.MainViewModel.Calculate();
                mainViewClosure.MeasurementListBox.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Returns true only when the binary license read from the file has MaxMeasurementsPerDay
        /// equal to uint.MaxValue and a Licenses entry "RTVCAV". As a side effect it leaves the
        /// read result, possibly null, in licenseResult.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool LicenseRequiredWhilePresent(string filePath)
        {
            using (BinaryReader reader =
                new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read)))
            {
                licenseResult = LicenseHelper.ReadLicenseFileBinary(reader);
                return (licenseResult != null && licenseResult.MaxMeasurementsPerDay == uint.MaxValue) &&
                       (licenseResult.Licenses != null && licenseResult.Licenses.Contains("RTVCAV"));
            }
        }

        /// <summary>
        /// Builds a request from licenseResult, encrypts it and posts it, then checks that the
        /// response repeats the request data. Results 1 to 370 are counts cast into the enum; the
        /// named codes cover every other outcome.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LicenseResultCode VerifyLicense()
        {
            // Substring(1) drops the leading "v". For "v2.31", Version 2.31 is below 2.32, so
            // OldVersion is returned without any network call. A malformed string throws here,
            // outside the try block, and faults the task.
            if (new Version(licenseResult.FwVersion.Substring(1)) < new Version(2, 32))
            {
                return LicenseResultCode.OldVersion;
            }

            string licenseRequest = "{\"2.0\": {" +
                                    "\"key\": " + RandomNumberGen.Next() + ", " +
                                    "\"serial_no\": \"" + licenseResult.SerialNumber + "\", " +
                                    "\"valid_from\": \"" + licenseResult.ValidFrom + "\", " +
                                    "\"valid_until\": \"" + licenseResult.ValidUntil + "\", " +
                                    "\"fw_version\": \"" + licenseResult.FwVersion;

            String encryptedRequest;
            UTF8Encoding encoding;

            // Set up for a 256-bit key size, a 128-bit block, CBC mode and zero padding. The key
            // and IV are the UTF-8 bytes of the two literals.
            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                encoding = new UTF8Encoding();
                byte[] key = encoding.GetBytes("0102030405060708090A0B0C0D0E0F101112131415161718191A1B1C1D1E1F20");
                byte[] iv = encoding.GetBytes("1415161718191A1B1C1D1E1F101112130102030405060708090A0B0C0D0E0F10");

                rijndael.Padding = PaddingMode.Zeros;
                rijndael.Mode = CipherMode.CBC;
                rijndael.KeySize = 256;
                rijndael.BlockSize = 128;
                rijndael.Key = key;
                rijndael.IV = iv;

                // Disposing the StreamWriter flushes and closes the CryptoStream, which writes the
                // final block. ToArray must therefore come after the writer's using block so the
                // ciphertext is complete.
                using (MemoryStream mStream = new MemoryStream(licenseRequest.Length))
                using (
                    CryptoStream cStream = new CryptoStream(mStream,
                                                            rijndael.CreateEncryptor(key, iv),
                                                            CryptoStreamMode.Write))
                {
                    using (
                        StreamWriter stWriter = new StreamWriter(cStream)
                        )
                    {
                        stWriter.Write(licenseRequest);
                    }
                    encryptedRequest = Convert.ToBase64String(mStream.ToArray());
                }
            }
            // The Base64 ciphertext is sent as the single form field "r".
            String request = "r=" + encryptedRequest;
            byte[] byteArray = encoding.GetBytes(request);

            HttpWebRequest webRequest =
                (HttpWebRequest)
                // ReSharper disable once AssignNullToNotNullAttribute, WebRequest.Create does not return null if URI has the scheme http
                WebRequest.Create("http://web.licensehandler.welvivel.com/api/licences.php");

            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.ContentLength = byteArray.Length;
            // Lets the request answer an authentication challenge with the current user's
            // credentials.
            webRequest.UseDefaultCredentials = true;

            try
            {
                // The body must be fully written and the stream closed before GetResponse sends
                // the request.
                var tempRequestStream = webRequest.GetRequestStream();
                tempRequestStream.Write(byteArray, 0, byteArray.Length);
                tempRequestStream.Close();

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse())
                using (StreamReader httpResponseStream = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    // The response body is Base64 text of a binary license; a FormatException here
                    // ends up as UnableToConnect.
                    byte[] licenseFileBinaryContent = Convert.FromBase64String(httpResponseStream.ReadToEnd());

                    using (BinaryReader reader = new BinaryReader(new MemoryStream(licenseFileBinaryContent)))
                    {
                        LicenseResult responseLicense = LicenseHelper.ReadLicenseResponse(reader, licenseFileBinaryContent.Length);

                        // The response must repeat the serial number, dates and firmware version
                        // sent; a null result or any mismatch gives Error.
                        if (responseLicense == null ||
                            licenseResult.SerialNumber != responseLicense.SerialNumber ||
                            licenseResult.ValidFrom != responseLicense.ValidFrom ||
                            licenseResult.ValidUntil != responseLicense.ValidUntil ||
                            licenseResult.FwVersion != responseLicense.FwVersion)
                        {
                            return LicenseResultCode.Error;
                        }

                        // From here on licenseResult holds the server data, which LoadLicenseFile
                        // later compares with the parsed companion file.
                        licenseResult = responseLicense;
                        // With "RTVCAV" present, only an unlimited count counts as valid; any
                        // other count gives Error.
                        if (licenseResult.Licenses != null && licenseResult.Licenses.Contains("RTVCAV"))
                        {
                            return licenseResult.MaxMeasurementsPerDay == uint.MaxValue
                                       ? LicenseResultCode.ValidLicense
                                       : LicenseResultCode.Error;
                        }


                        // Examples: 0 gives Expired, uint.MaxValue gives
                        // ValidLicenseXl2Nrt05MissingOrExpired, 30 is returned as code 30, and 371
                        // gives Error.
                        switch (licenseResult.MaxMeasurementsPerDay)
                        {
                            case 0:
                                return LicenseResultCode.Expired;
                            case uint.MaxValue:
                                return LicenseResultCode.ValidLicenseXl2Nrt05MissingOrExpired;
                            default:
                                return licenseResult.MaxMeasurementsPerDay <= 370
                                           ? (LicenseResultCode)licenseResult.MaxMeasurementsPerDay
                                           : LicenseResultCode.Error;
                        }
                    }
                }
            }
            catch (NotImplementedException)
            {
                // Only a NotImplementedException inside the try maps to UnsupportedVersion; every
                // other exception, network failures included, maps to UnableToConnect.
                return LicenseResultCode.UnsupportedVersion;
            }
            catch (Exception)
            {
                return LicenseResultCode.UnableToConnect;
            }
        }

        /// <summary>
        /// Runs on the UI thread after VerifyLicense. It shows the dialog for the code, records the
        /// verdict per serial number, and loads the companion when the license is valid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ProcessCheckLicenseResult(LicenseResultCode licenseResultCode, FileInfo file)
        {
            string sn = licenseResult.SerialNumber;
            switch (licenseResultCode)
            {
                case LicenseResultCode.ValidLicense:
                    deviceValidityDictionary[licenseResult.SerialNumber] = true;
                    LoadLicenseFile(file);
                    break;
                // The GetLicenseDataContext passed to the dialog supplies LinkClick, which opens
                // the page for getting a license.
                case LicenseResultCode.ValidLicenseXl2Nrt05MissingOrExpired:
                    TaskDialog.Show(Resources.License_DataImportNotSupported,
                                    string.Format(Resources.License_NoOptionInstalled, sn), string.Empty, string.Empty,
                                    new GetLicenseDataContext(), MessageBoxButton.OK, MessageBoxResult.OK,
                                    CustomDialogIcons.Stop, CustomDialogIcons.None);
                    deviceValidityDictionary[licenseResult.SerialNumber] = false;
                    break;
                case LicenseResultCode.Error:
                    TaskDialog.Show(Resources.License_Error, string.Format(Resources.License_UnableToValidate, sn), string.Empty, string.Empty, null,
                                    MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop, CustomDialogIcons.None);
                    deviceValidityDictionary[licenseResult.SerialNumber] = false;
                    break;
                case LicenseResultCode.Expired:
                    TaskDialog.Show(Resources.License_MeasurementDataImport, string.Format(Resources.License_TrialPeriodExpiredSn, sn),
                                    string.Empty,
                                    string.Empty, new GetLicenseDataContext(), MessageBoxButton.OK, MessageBoxResult.OK,
                                    CustomDialogIcons.Stop,
                                    CustomDialogIcons.None);
                    deviceValidityDictionary[licenseResult.SerialNumber] = false;
                    break;
                // Yes puts the file back at the head of the queue, so it is retried next. No drops
                // only this file. Cancel or a closed dialog empties the queue. No verdict is
                // cached, so a retry contacts the server again.
                case LicenseResultCode.UnableToConnect:
                    MessageBoxResult result = TaskDialog.Show(Resources.License_UnableToConnect,
                                                              string.Format(
                                                                  Resources.License_UnableToConnectSn,
                                                                  sn), string.Empty, string.Empty, null,
                                                              MessageBoxButton.YesNoCancel,
                                                              MessageBoxResult.Yes, CustomDialogIcons.Question,
                                                              CustomDialogIcons.None);
                    switch (result)
                    {
                        case MessageBoxResult.Cancel:
                        case MessageBoxResult.None:
                            fileInfoListClosure.Clear();
                            break;
                        case MessageBoxResult.Yes:
                            fileInfoListClosure.Insert(0, file);
                            break;
                    }
                    break;
                // No verdict is cached here, so each further file from the same device is read and
                // checked again.
                case LicenseResultCode.OldVersion:
                    TaskDialog.Show(Resources.License_UnableToImport, Resources.License_UnableToImportOldVersion, string.Empty, string.Empty, null,
                                    MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop, CustomDialogIcons.None);
                    break;
                case LicenseResultCode.UnsupportedVersion:
                    TaskDialog.Show(Resources.License_UnsupportedLicensing, Resources.License_CheckForUpdate, string.Empty, string.Empty, null,
                                    MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop, CustomDialogIcons.None);
                    deviceValidityDictionary[licenseResult.SerialNumber] = false;
                    break;
                default:
                    // Counts from 1 to 370 are valid. Below 31 a trial dialog shows the count
                    // first; the unnamed enum value formats as its number, so 12 displays as "12",
                    // while 200 loads without a dialog.
                    if (((int)licenseResultCode > 0) && ((int)licenseResultCode <= 370))
                    {
                        if ((int)licenseResultCode < 31)
                        {
                            TaskDialog.Show(Resources.License_MeasurementDataImport, string.Format(Resources.License_TrialPeriodSn, sn, licenseResultCode), string.Empty,
                                            string.Empty, new GetLicenseDataContext(), MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Information, CustomDialogIcons.None);
                        }
                        deviceValidityDictionary[licenseResult.SerialNumber] = true;
                        LoadLicenseFile(file);
                    }
                    break;
            }
        }

        /// <summary>
        /// Parses the companion file with the view model's mapping and import level and checks it
        /// against licenseResult. Each measurement that has data is added to the view model.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadLicenseFile(FileSystemInfo licenseFileInfo)
        {
            using (StreamReader reader = new StreamReader(licenseFileInfo.FullName))
            {
                try
                {
                    Core.Parser parser = new Core.Parser(licenseFileInfo.Name, mainViewClosure.MainViewModel.Settings.Mapping, mainViewClosure.MainViewModel.ImportLevel);
                    parser.Parse(reader);

                    // The "v" is removed before parsing. The major versions must be equal and the
                    // minor versions may differ by one: against 2.32, a file with 2.33 passes and
                    // one with 2.34 fails. Start and end must match unless the license says
                    // "not_specified".
                    Version licenseFw = new Version(licenseResult.FwVersion.Replace("v", string.Empty));
                    if (parser.DeviceSN != licenseResult.SerialNumber ||
                        parser.FwVersion.Major != licenseFw.Major ||
                        Math.Abs(parser.FwVersion.Minor - licenseFw.Minor) > 1 ||
                        (parser.Start != licenseResult.ValidFrom && licenseResult.ValidFrom != "not_specified") ||
                        (parser.End != licenseResult.ValidUntil && licenseResult.ValidUntil != "not_specified"))
                    {
                        // Thrown into the catch below, so a mismatch shows the same OK or Cancel
                        // error dialog as a parse failure.
                        throw new ArgumentException(Resources.Text_LicenseError);
                    }

                    foreach (ParsedMeasurement parsedMeasurement in parser.ParsedMeasurementList)
                    {
                        // A measurement whose values are all NaN is reported and skipped, while
                        // the others in the same file are still added.
                        if (parsedMeasurement.Data.All(double.IsNaN))
                        {
                            TaskDialog.Show(Resources.Text_ErrorImportingFile, licenseFileInfo.FullName + parsedMeasurement.Location + '\n' + Core.Properties.Resources.Error_Parser_NoData, string.Empty, MessageBoxButton.OK,
                                        MessageBoxResult.OK, CustomDialogIcons.Stop);
                            continue;
                        }
                        // The entry name joins the file name with the measurement's location, so
                        // that different locations in one file get different names.
                        mainViewClosure.MainViewModel.AddMeasurement(licenseFileInfo.Name + parsedMeasurement.Location, parsedMeasurement);
                    }
                }
                catch (Exception ex)
                {
                    // OK keeps the rest of the queue; Cancel empties it. In both cases the caller
                    // still recurses, so an emptied queue goes straight on to Calculate.
                    if (TaskDialog.Show(Resources.Text_ErrorImportingFile, licenseFileInfo.FullName + '\n' + ex.Message, string.Empty,
                                        MessageBoxButton.OKCancel, MessageBoxResult.OK, CustomDialogIcons.Stop) == MessageBoxResult.Cancel)
                    {
                        fileInfoListClosure.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// The named codes start at 512, clear of the counts 0 to 370 that VerifyLicense casts into
        /// this type.
        /// </summary>
        private enum LicenseResultCode
        {
            UnableToConnect = 512,
            OldVersion = 513,
            ValidLicense = 514,
            Expired = 515,
            ValidLicenseXl2Nrt05MissingOrExpired = 516,
            UnsupportedVersion = 517,
            Error = 518
        }
    }
}

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// Data context for license dialogs; it exposes the link action that opens the licensing page.
    /// </summary>
    public class GetLicenseDataContext : BindableBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LinkClick()
        {
            // Opens the address held in the resources with the system's default handler.
            Process.Start(Resources.Url_GetLicense);
        }
    }
}
