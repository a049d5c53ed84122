/*
 * Hosts the main window, which switches between the project editing view and a print preview and
 * passes window-level commands on to the editing view. The title joins the current project's file
 * name with the assembly title and its major.minor version, and is rebuilt whenever the project
 * changes. On load, an update check may run once per process. Both that check and the manual
 * update command save the user's start-up-check choice back to settings. Closing first leaves the
 * print preview, then asks the editing view whether unsaved work allows the window to close.
 */
using TordeZo.BuildingAcoustics.Properties;
using TordeZo.BuildingAcoustics.UI;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by every window instance in the process. It is set after a completed start-up
        /// check or a manual check, so later loads skip the automatic check.
        /// </summary>
        private static bool _updateRequestedOnStartup;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because MainView is a named element that it
            // creates.
            MainView.BindWindowCommands(this);
            SetWindowTitle();
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public static string ApplicationTitle
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                var name = assembly.GetName();
                var titleAttributes = assembly.GetCustomAttributes( typeof( AssemblyTitleAttribute ), false );
                var title = name.Name;

                if( titleAttributes.Length > 0 )
                {
                    var titleAttribute = (AssemblyTitleAttribute)titleAttributes[ 0 ];

                    if( titleAttribute.Title.Length > 0 )
                    {
                        title = titleAttribute.Title;
                    }
                }

                var version = name.Version;

                // Only the major and minor parts are shown; build and revision are dropped.
                return string.Concat( title, " ", version.Major, ".", version.Minor );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void SetWindowTitle()
        {
            if( MainView.CurrentProject == null )
            {
                Title = ApplicationTitle;
            }
            else
            {
                // For example, a project named "Hall.xyz" gives the title "Hall - Meter 2.3".
                Title = Path.GetFileNameWithoutExtension( MainView.CurrentProject.Name ) + " - " + ApplicationTitle;
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void MainView_CurrentProjectChanged( object sender, EventArgs e )
        {
            SetWindowTitle();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private async void MainWindow_OnLoaded( object sender, RoutedEventArgs e )
        {
            // Any exception from the check or the dialog is swallowed so that start-up continues.
            // The static flag then stays false, so a later load tries again.
            if( Settings.Default.StartUpCheck && !_updateRequestedOnStartup )
            {
                try
                {
                    var webFile = await WebContentFacade.CheckForUpdates();

                    // A null result counts as no update, but the flag below is still set.
                    if( webFile.NewVersionAvailable == true )
                    {
                        var updaterWindow = new UpdaterWindow();
                        updaterWindow.Owner = this;

                        // If the dialog's data context is not the expected type, this returns
                        // without setting the flag.
                        if( !( updaterWindow.DataContext is UpdaterDataContext dataContext ) )
                        {
                            return;
                        }

                        // Passes the already fetched result to the dialog and marks its state as
                        // checked.
                        dataContext.StaticLoadData = true;
                        dataContext.State = State.Checked;
                        dataContext.WebFile = webFile;
                        dataContext.CheckAtStartUp = Settings.Default.StartUpCheck;

                        updaterWindow.ShowDialog();

                        // Saves the start-up-check option as the user left it in the dialog.
                        Settings.Default.StartUpCheck = dataContext.CheckAtStartUp;
                        Settings.Default.Save();
                    }

                    _updateRequestedOnStartup = true;
                }
                catch( Exception )
                {
                }
            }
        }
        
        [MethodImpl( MethodImplOptions.NoInlining )]
        private void CommandBinding_CheckForUpdates( object sender, ExecutedRoutedEventArgs e )
        {
            // Unlike the start-up path, no result is passed in, so the dialog starts from its own
            // initial state.
            var updaterWindow = new UpdaterWindow();
            updaterWindow.Owner = this;

            if( updaterWindow.DataContext is UpdaterDataContext dataContext )
            {
                dataContext.CheckAtStartUp = Settings.Default.StartUpCheck;

                updaterWindow.ShowDialog();

                Settings.Default.StartUpCheck = dataContext.CheckAtStartUp;
                Settings.Default.Save();

                // Stops a window loaded later in this process from checking again automatically.
                _updateRequestedOnStartup = true;
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void CommandBinding_Exit( object sender, ExecutedRoutedEventArgs e )
        {
            Close();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void PrintPreview_OnGoBack( object sender, EventArgs e )
        {
            PrintPreview.Visibility = Visibility.Collapsed;
            MainView.Visibility = Visibility.Visible;

            // Deferred to Background priority so that clearing focus runs after the visibility
            // change has been processed.
            Dispatcher.BeginInvoke( DispatcherPriority.Background, new Action( () =>
            {
                Utilities.ClearFocus( PrintPreview );
                Focus();
            } ) );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void MainView_GoPrint( object sender, bool showPreview )
        {
            if( showPreview == true )
            {
                // The window is disabled and a status message shown. Generation is queued at
                // Background priority so the message can render before the UI thread is busy.
                IsEnabled = false;
                MainView.txtStatus.Text = Properties.Resources.Status_GeneratingPreview;

                Dispatcher.BeginInvoke( DispatcherPriority.Background, new Action( () =>
                {
                    PrintPreview.GeneratePreview( MainView.MainViewModel );

                    MainView.Visibility = Visibility.Collapsed;
                    MainView.txtStatus.Text = string.Empty;
                    IsEnabled = true;

                    PrintPreview.Visibility = Visibility.Visible;
                } ) );
            }
            else
            {
                // Prints directly without changing which view is visible.
                PrintPreview.PrintWithoutPreview( MainView.MainViewModel );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void MainWindow_OnClosing( object sender, CancelEventArgs e )
        {
            // Closing while the preview is visible only returns to the main view and cancels the
            // close. A second close then reaches the save prompt.
            if( PrintPreview.Visibility == Visibility.Visible )
            {
                PrintPreview_OnGoBack( sender, EventArgs.Empty );
                e.Cancel = true;
            }
            else if ( MainView.Visibility == Visibility.Visible )
            {
                // The close is cancelled when the main view reports that the user chose not to
                // continue.
                e.Cancel = !MainView.ContinueFromSave();
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void CommandBinding_Preferences( object sender, ExecutedRoutedEventArgs e )
        {
            // Opening preferences is refused entirely while a measurement is running.
            if( MainView.IsMeasuring == true )
            {
                // Do not change the preferences during measurement
                return;
            }

            var preferencesWindow = new PreferencesWindow
            {
                Owner = this
            };

            if( preferencesWindow.ShowDialog() == true )
            {
                // These run only when the dialog returns true, and reload the main view's data
                // that depends on settings.
                MainView.RefreshBlockNicknames();
                MainView.ReloadMicrophoneCorrectionList();
                MainView.InitRemoteViewModel();

                if( preferencesWindow.RestartRequired == true )
                {
                    var messageBoxResult = TaskDialog.Show( TordeZo.BuildingAcoustics.Properties.Resources.Text_ApplicationMustBeRestarted, TordeZo.BuildingAcoustics.Properties.Resources.Text_ExitNow, string.Empty, string.Empty, null, MessageBoxButton.YesNo, MessageBoxResult.Yes, CustomDialogIcons.Question, CustomDialogIcons.None );

                    if( messageBoxResult == MessageBoxResult.Yes )
                    {
                        // Starts a new process from the entry assembly's location before shutting
                        // this one down.
                        System.Diagnostics.Process.Start( Application.ResourceAssembly.Location );
                        Application.Current.Shutdown();
                    }
                }
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void CommandBinding_New( object sender, ExecutedRoutedEventArgs e )
        {
            // New, Save, Save As and Open are ignored while the print preview is showing.
            if( MainView.Visibility == Visibility.Visible )
            {
                MainView.New();
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void CommandBinding_Save( object sender, ExecutedRoutedEventArgs e )
        {
            if( MainView.Visibility == Visibility.Visible )
            {
                MainView.Save( false );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void CommandBinding_SaveAs( object sender, ExecutedRoutedEventArgs e )
        {
            if( MainView.Visibility == Visibility.Visible )
            {
                MainView.Save( true );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void CommandBinding_Open( object sender, ExecutedRoutedEventArgs e )
        {
            if( MainView.Visibility == Visibility.Visible )
            {
                // The command parameter is passed to Load unchanged.
                MainView.Load( e.Parameter );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void MainWindow_OnCommandBinding_About( object sender, ExecutedRoutedEventArgs e )
        {
            var aboutWindow = new AboutWindow
            {
                Owner = this
            };

            aboutWindow.ShowDialog();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void MainWindow_OnCommandBinding_Help( object sender, ExecutedRoutedEventArgs e )
        {
            // With no stored Culture setting, the installed UI culture decides; otherwise the
            // current thread culture does. A two-letter language code of "de" opens the German
            // manual, and any other code opens the English one.
            System.Diagnostics.Process.Start( (string.IsNullOrEmpty( Settings.Default.Culture ) == true ? CultureInfo.InstalledUICulture : Thread.CurrentThread.CurrentCulture).TwoLetterISOLanguageName == "de" ? "https://www.tordezo.com/docs/Schalldaemmung_Handbuch.pdf" : "https://www.tordezo.com/docs/Sound_Insulation_Process_Manual.pdf" );
        }
    }
}
