/*
 * Builds a paginated report from a MainViewModel, shows it in a document viewer, and prints or
 * exports it. One print dialog supplies the page size for the layout and the printer queue and
 * settings for printing. The last generated document is kept, and Print and ExportXps both use it.
 * A go-back button raises an event whose handlers are added and removed without locks.
 */
using System;
using System.Collections.Generic;
using TordeZo.BuildingAcoustics.Core;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Serialization;
using TordeZo.BuildingAcoustics.Reporting;
using System.Windows.Xps.Packaging;
using System.Threading;

namespace TordeZo.BuildingAcoustics
{
    public partial class PrintPreview : UserControl
    {
        /// <summary>
        /// Created once in the constructor, so the chosen printer and settings carry over from
        /// preview to print.
        /// </summary>
        private readonly PrintDialog printDlg;
        private FixedDocument doc;
        /// <summary>
        /// Page margins in device-independent units (1/96 inch): 55 left and right, 48 top, 72
        /// bottom.
        /// </summary>
        public static readonly Thickness MarginPage = new Thickness(55, 48, 55, 72);
        private EventHandler goBack;
        /// <summary>
        /// Windows versions below 6.2.9200 print through the external XPS path instead of the
        /// dialog.
        /// </summary>
        private static readonly Version MinSupportedVersion = new Version(6, 2, 9200, 0);

        public PrintPreview()
        {
            printDlg = new PrintDialog();
            InitializeComponent();
        }

        public void GeneratePreview(MainViewModel result)
        {
            doc = GenerateDocument(result);
            Viewer.Document = doc;
            // Passes the page count so every page fits across the viewer; for example, a 3-page
            // report shows 3 pages side by side.
            DocumentViewer.FitToMaxPagesAcrossCommand.Execute(Viewer.Document.DocumentPaginator.PageCount, Viewer);
        }

        public FixedDocument GenerateDocument(MainViewModel data)
        {
            // The page size is the dialog's current printable area, so the layout follows
            // whichever printer was selected when this runs.
            return new Report().GenerateDocument(new Size(printDlg.PrintableAreaWidth, printDlg.PrintableAreaHeight), MarginPage, data);
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            if (printDlg.ShowDialog() != true)
                return;
            
            Print();
        }

        public void PrintWithoutPreview(MainViewModel data)
        {
            if (printDlg.ShowDialog() != true)
                return;

            // Generated after the dialog closes, so the layout uses the printable area of the
            // printer just chosen.
            doc = GenerateDocument(data);
            Print();
        }

        private void Print()
        {
            if (Properties.Settings.Default.PrintExtern || Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version < MinSupportedVersion) {
                try {
                    // GetTempFileName creates an empty file, which ExportXps then overwrites
                    // because it opens it with FileMode.Create.
                    string file = Path.GetTempFileName();
                    ExportXps(file);
                    DirectPrintXps.PrintExtern(file, printDlg.PrintQueue.FullName, printDlg.PrintTicket, "TordeZo SoundInsulModel db");
                } catch (Exception error) {
                    // A failure in either the export or the external print is shown to the user
                    // and does not propagate.
                    TaskDialog.Show(error.Message, string.Empty, string.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                }
            } else {
                printDlg.PrintDocument(doc.DocumentPaginator, "TordeZo SoundInsulModel db");
            }

        }

        public void ExportXps(string path)
        {
            using (Stream stream = new FileStream(path, FileMode.Create))
            {
                XpsSerializerFactory xpsSerialiserFactory = new XpsSerializerFactory();
                SerializerWriter rsm = xpsSerialiserFactory.CreateSerializerWriter(stream);
                // Serializes the stored document, so GeneratePreview or PrintWithoutPreview must
                // have run first.
                rsm.Write(doc);
            }
        }

        public event EventHandler GoBack
        {
            add
            {
                EventHandler handler = goBack;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler next = (EventHandler)Delegate.Combine(assumed, value);
                    // Stores the combined delegate only if goBack still equals the snapshot;
                    // otherwise the loop retries with the value another thread stored.
                    handler = Interlocked.CompareExchange(ref goBack, next, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                EventHandler handler = goBack;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler next = (EventHandler)Delegate.Remove(assumed, value);
                    handler = Interlocked.CompareExchange(ref goBack, next, assumed);
                }
                while (handler != assumed);
            }
        }

        protected void NotifyGoBack()
        {
            // When no handlers are attached, goBack is null and nothing is invoked.
            goBack?.Invoke(this, new EventArgs());
        }

        private void buttonGoBack_Click(object sender, RoutedEventArgs e)
        {
            NotifyGoBack();
        }
    }
}
