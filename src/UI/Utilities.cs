/*
 * Static helpers for WPF windows and images. GetImage lets the user pick a file, reads it into
 * bytes and keeps them only if ToImageSource can decode them, while GetDefaultLogo reads a fixed
 * logo file. Both return raw bytes, which ToImageSource and ToBitmapImage decode through
 * LoadBitmapImage. ClearFocus drops logical and keyboard focus, and HideMinimizeAndMaximizeButtons
 * edits the native window style through user32.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using TordeZo.BuildingAcoustics.Properties;

namespace TordeZo.BuildingAcoustics.UI
{
    public static class Utilities
    {
        #region flags
        /// <summary>
        /// These read and write a 32-bit window attribute; here they are used only on the style
        /// index.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int nValue);
        #endregion

        #region clear focus
        // clear focus
        public static void ClearFocus(DependencyObject el)
        {
            // Clearing the scope's logical focus as well as keyboard focus keeps focus from
            // returning to the element when the scope is reactivated.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(el), null);
            Keyboard.ClearFocus();
        }
        #endregion

        #region datagreed load image

        // select file and read
        public static byte[] GetImage()
        {
            // select file open window
            OpenFileDialog dialog = new OpenFileDialog { Filter = Resources.Filter_AllImageTypes + "|*.bmp;*.gif;*.jpeg;*.jpg;*.ico;*.png;*.tif;*.tiff;*.wdp|" + Resources.Filter_AllFiles + @"|*.*", FilterIndex = 1 };

            // show select window
            bool? result = dialog.ShowDialog();
            // A cancelled or closed dialog gives false or null, and both return null.
            if (result.GetValueOrDefault() != true)
                return null;

            // get stream and read all
            using(FileStream stream = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read))
            {
                // read all
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                stream.Flush();

                // image ok?
                if (data.ToImageSource() == null)
                {
                    // Bytes that do not decode as an image show an error dialog naming the file
                    // and return null instead of the data.
                    TaskDialog.Show(Resources.Text_ErrorLoadingProject, Resources.Error_UnableToReadImage, dialog.FileName, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                    return null;
                }
                return data;
            }
        }
        // get default logo
        public static byte[] GetDefaultLogo()
        {
            // file info
            FileInfo fi = new FileInfo(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"),"DefaultLogo.png"));

            // not found
            if (!fi.Exists)
                return null;

            // open file
            using (FileStream stream = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read))
            {
                // read all
                byte[] data = new byte[stream.Length];
                // The logo is read from a Resources folder under the application base directory; a
                // missing file yields null rather than an exception.
                stream.Read(data, 0, data.Length);
                stream.Flush();
                return data;
            }
        }
        #endregion

        #region bytearray extensions
        // convert byte to imagesource
        public static ImageSource ToImageSource(this byte[] e)
        {
            // empty?
            if (e == null)
                return null;

            // create memory stream
            using (new MemoryStream(e))
            {
                // try to load
                try { return LoadBitmapImage(e, 1200.0); }
                catch (NotSupportedException) { return null; }
            }
        }

        // convert bytearray to bitmapimage
        public static BitmapImage ToBitmapImage(this byte[] e, double max)
        {
            // Same decode as ToImageSource, but with a caller-chosen width cap and without
            // catching decode errors.
            return LoadBitmapImage(e, max);
        }

        // load bitmapimage from bytearray
        private static BitmapImage LoadBitmapImage(this byte[] e, double max = 1200.0)
        {
            // create memory stream
            using (MemoryStream stream = new MemoryStream(e))
            {
                // load bitmapsource for use in presentation
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                // OnLoad decodes the whole image during EndInit, so the bitmap stays usable after
                // the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // Only data over 1,000,000 bytes is downscaled: the decode width is set to max and
                // height follows the aspect ratio, e.g. a 4000x3000 image decodes at 1200x900 with
                // the default cap.
                if (e.Length > 1000000)
                    image.DecodePixelWidth = (int)Math.Round(max);
                image.EndInit();
                return image;
            }
        }
        #endregion

        #region disable MinMax buttons
        // hide minimze and maximize button
        public static void HideMinimizeAndMaximizeButtons(this Window e)
        {
            // Handle is zero until the window's native handle exists, so this needs to run from
            // SourceInitialized or later.
            var hwnd = new WindowInteropHelper(e).Handle;
            int value = GetWindowLong(hwnd, -16);
            // Index -16 is the window style; clearing 0x00010000 and 0x00020000 removes the
            // maximize and minimize boxes.
            SetWindowLong(hwnd, -16, value & ~0x00010000 & ~0x00020000);
        }
        #endregion

    }
}
