/*
 * Fills the About dialog's texts from the executing assembly's metadata and string resources, and
 * handles three clicks. Two of them open links held in resources through the shell, and a
 * Ctrl+click on an image opens the per-user configuration file in Notepad. Any exception from
 * starting a process is caught and shown in a TaskDialog with its message, rather than
 * propagating.
 */
namespace TordeZo.BuildingAcoustics {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Diagnostics;
    using System.Reflection;
    using System.Configuration;
    using TordeZo.BuildingAcoustics.Properties;

    public partial class AboutWindow : Window {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AboutWindow() {
            InitializeComponent();

            var assembly = Assembly.GetExecutingAssembly();
            var assemblyInfo = assembly.GetName();
            var info = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            // The title falls back to the assembly's simple name when there is no
            // AssemblyTitleAttribute or when its Title is an empty string.
            string title = assemblyInfo.Name;
            if (info.Length > 0) {
                AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)info[0];
                if (titleAttribute.Title.Length > 0) {
                    title = titleAttribute.Title;
                }
            }
            // Appends to the title already set in markup, separated by one space.
            this.Title += " " + title;
            this._txtCopyright.Text = "\u00A9 2020 - Example Instruments";
            this.TxtTitle.Text = title;
            this._txtVersion.Text += assemblyInfo.Version;
            this._txtFramework.Text = Properties.Resources.Text_Frameworkversion + assembly.ImageRuntimeVersion;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandleBrowserClick(object sender, RoutedEventArgs e) {
            try {
                // Process.Start hands the URL to the shell's default handler, and a missing
                // handler surfaces as an exception caught below.
                Process.Start(Properties.Resources.Url_Http_Help);
            }
            catch (Exception ex) {
                TaskDialog.Show(Properties.Resources.Text_Error, ex.Message, String.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
            }
            // Marks the routed event handled whether or not the launch succeeded, so it stops
            // routing to parent elements.
            e.Handled = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandleBrowserClickWebsite(object sender, RoutedEventArgs e) {
            try {
                Process.Start(Properties.Resources.Url_Http_Ntitool);
            }
            catch (Exception ex) {
                TaskDialog.Show(Properties.Resources.Text_Error, ex.Message, String.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
            }
            e.Handled = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Image_MouseUp(object sender, MouseButtonEventArgs e) {
            // The click does nothing unless a Ctrl key is held when the button is released.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                try {
                    // The path is the per-user local user.config location, and the quotes keep a
                    // path that contains spaces as a single Notepad argument.
                    Process.Start("notepad", string.Format("\"{0}\"", ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath));
                } catch (Exception ex) {
                    TaskDialog.Show(Properties.Resources.Text_Error, ex.Message, String.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                }
            }
        }
    }
}
