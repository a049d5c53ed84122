/*
 * Defines the application's routed UI commands as static properties. Each is created once in the
 * static constructor, takes its display text from localized resources and has ApplicationCommands
 * as its owner type. WPF matches command bindings by instance, so handlers must use these property
 * values. Because each name is built from resource text, the names change with the UI culture.
 */
using System.Windows.Input;
using TordeZo.BuildingAcoustics.Properties;

namespace TordeZo.BuildingAcoustics {
    public static class ApplicationCommands {
        /// <summary>
        /// The private setters leave the static constructor as the only place that assigns these
        /// commands.
        /// </summary>
        public static RoutedUICommand ChangeView { get; private set; }
        public static RoutedUICommand Import { get; private set; }
        public static RoutedUICommand Preferences { get; private set; }
        public static RoutedUICommand Ok { get; private set; }
        public static RoutedUICommand Settings { get; private set; }
        public static RoutedUICommand ExportToExcel { get; private set; }
        public static RoutedUICommand About { get; private set; }
        public static RoutedUICommand CheckForUpdates { get; private set; }
        public static RoutedUICommand ClearSelection { get; private set; }
        public static RoutedUICommand ZoomAllOut { get; private set; }
        public static RoutedUICommand CopyValues { get; private set; }
        public static RoutedUICommand Connect { get; private set; }
        public static RoutedUICommand Exit { get; private set; }

        static ApplicationCommands() {
            // Each name is the resource text plus "Command", so the text "Import" gives the name
            // "ImportCommand".
            ChangeView = new RoutedUICommand(Resources.Text_ChangeView, Resources.Text_ChangeView + "Command", typeof(ApplicationCommands));
            Import = new RoutedUICommand(Resources.Text_Import, Resources.Text_Import + "Command", typeof(ApplicationCommands));
            Preferences = new RoutedUICommand(Resources.Text_Preferences, Resources.Text_Preferences + "Command", typeof(ApplicationCommands));
            // This name uses the suffix "Ok" instead, so the text "OK" gives the name "OKOk".
            Ok = new RoutedUICommand(Resources.Text_Ok, Resources.Text_Ok +"Ok", typeof(ApplicationCommands));
            Settings = new RoutedUICommand(Resources.Text_Settings, Resources.Text_Settings + "Command", typeof(ApplicationCommands));
            ExportToExcel = new RoutedUICommand(Resources.Text_ExportToExcel, Resources.Text_ExportToExcel + "Command", typeof(ApplicationCommands));
            About = new RoutedUICommand(Resources.Text_About, Resources.Text_About + "Command", typeof(ApplicationCommands));
            CheckForUpdates = new RoutedUICommand(Resources.Text_CheckForUpdates, Resources.Text_CheckForUpdates + "Command", typeof(ApplicationCommands));
            ClearSelection = new RoutedUICommand(Resources.Text_ClearSelection, Resources.Text_ClearSelection + "Command", typeof(ApplicationCommands));
            ZoomAllOut = new RoutedUICommand(Resources.Text_ZoomAllOut, Resources.Text_ZoomAllOut + "Command", typeof(ApplicationCommands));
            CopyValues = new RoutedUICommand(Resources.Text_CopyValues, Resources.Text_CopyValues + "Command", typeof(ApplicationCommands));
            Connect = new RoutedUICommand(Resources.Text_Connecttoassociateddevice, Resources.Text_Connecttoassociateddevice + "Command", typeof(ApplicationCommands));
            // Exit takes its text from the Command_Exit resource, not from a Text_ entry like the
            // other commands.
            Exit = new RoutedUICommand(Resources.Command_Exit, Resources.Command_Exit + "Command", typeof(ApplicationCommands));
        }
    }
}
