using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Linq;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// Interaction logic for the updater popup window.
    /// </summary>
    public partial class UpdaterWindow : Window
    {
        CancellationTokenSource _tokenSource;

        public UpdaterWindow()
        {
            _tokenSource = new CancellationTokenSource();
            InitializeComponent();
        }


        /// <summary>
        /// Called when the window shows and hides. Only handles the case of showing.
        /// Upon showing it triggers the checking of the version file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                UpdaterDataContext dataContext = DataContext as UpdaterDataContext;

                if (dataContext == null)
                {
                    return;
                }
                // Preloaded data needs no check, so State is left unchanged.
                if (dataContext.StaticLoadData)
                {
                    return;
                }

                dataContext.State = State.Checking;
                // A fresh source each time the window is shown; Cancel always targets the latest
                // check.
                _tokenSource = new CancellationTokenSource();
                // The token is passed both to Task.Run and to DoWork: cancelling before the
                // delegate starts marks the task canceled without running it, and after that only
                // DoWork can observe it.
                Task.Run(async () =>
                {
                    await dataContext.DoWork(_tokenSource);
                }, _tokenSource.Token).ContinueWith(resultTask =>
                {
                    // A canceled task carries no exception, so a user cancel shows no error
                    // dialog.
                    if (resultTask.Exception != null)
                    {
                        // Only the first inner exception is reported; the fallback uses the
                        // AggregateException's own message.
                        var exc = resultTask.Exception.InnerExceptions != null ?
                                    resultTask.Exception.InnerExceptions.First() : resultTask.Exception;
                        TaskDialog.Show(this, Properties.Resources.Text_Error, Properties.Resources.Error_Updater_Checking, exc.Message, string.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                    }

                    // Only show menus if we didn't cancel
                    if (!resultTask.IsCanceled)
                    {
                        dataContext.State = State.Checked;
                    }
                }, CancellationToken.None, TaskContinuationOptions.AttachedToParent, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }


        /// <summary>
        /// Cancels the async check.
        /// </summary>
        private void Cancel()
        {
            _tokenSource?.Cancel();
        }


        /// <summary>
        /// Called when the user cancels the check.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Pres_X(object sender, RoutedEventArgs e)
        {
            Cancel();
        }


        /// <summary>
        /// Click on the update button. Attempts to open the available web file (as marked on the file) and closes the window.
        /// If no webfile is found just closes the window silenty.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnUpdate(object sender, RoutedEventArgs e)
        {
            UpdaterDataContext dataContext = DataContext as UpdaterDataContext;

            if (dataContext == null)
            {
                return;
            }

            Uri webUri;
            // Only absolute http or https addresses are opened, so Process.Start never launches a
            // local file or other scheme from the version file.
            if (dataContext.WebFile.Url != null
                && Uri.TryCreate(dataContext.WebFile.Url, UriKind.Absolute, out webUri)
                && (webUri.Scheme == Uri.UriSchemeHttp || webUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(webUri.AbsoluteUri);
            }

            // The window closes whether or not a page was opened.
            Close();
        }
    }
}
