/*
 * A WPF window that shows a message-box style dialog with a heading, instruction text, expandable
 * details, a footer, optional icon brushes, optional custom content and up to four buttons. The
 * static Show overloads create the dialog, fill its properties, and show it modally with an owner.
 * They return the result recorded by whichever button was clicked. Text and icon setters collapse
 * their element when given null or empty input, so unused parts take no room. The plain
 * MessageBoxResult read from CustomDialogResult is the outcome, not the window's DialogResult,
 * which is true for every button.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// Interaction logic for TaskDialog.xaml
    /// </summary>
    public partial class TaskDialog : Window
    {
        /// <summary>
        /// Stays at its default, MessageBoxResult.None, unless a button handler sets it. Closing
        /// the window any other way therefore yields None.
        /// </summary>
        private MessageBoxResult _customDialogResult;

        public TaskDialog()
        {
            // Each property is then assigned through its setter so the visibility of every element
            // matches its empty starting content.
            InitializeComponent();
            Title = string.Empty;

            FooterText = string.Empty;
            FooterIcon = null;

            InstructionText = string.Empty;
            InstructionIcon = null;
            InstructionHeading = string.Empty;

            AdditionalDetailsText = null;
            cntPresenter.Content = null;
        }

        #region Properties

        public string FooterText
        {
            get { return tbFooterText.Text; }
            set
            {
                tbFooterText.Text = value;
                // Null and empty both collapse the text block. Collapsing, rather than hiding,
                // gives its space back to the layout.
                tbFooterText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string InstructionText
        {
            get { return tbInstructionText.Text; }
            set
            {
                tbInstructionText.Text = value;
                tbInstructionText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string AdditionalDetailsText
        {
            get { return tbAdditionalDetailsText.Text; }
            set
            {
                tbAdditionalDetailsText.Text = value;
                // The expander is collapsed together with its text, so no empty details section is
                // shown.
                expAdditionalDetails.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
                tbAdditionalDetailsText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string InstructionHeading
        {
            get { return tbInstructionHeading.Text; }
            // Unlike the other texts, the heading never changes visibility and stays visible even
            // when empty.
            set { tbInstructionHeading.Text = value; }
        }

        public Brush FooterIcon
        {
            get { return imgFooterIcon.Fill; }
            set
            {
                imgFooterIcon.Fill = value;
                // The brush fills the icon shape. Null collapses the shape so no blank icon area
                // remains.
                imgFooterIcon.Visibility = (value == null) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Brush InstructionIcon
        {
            get { return imgInstructionIcon.Fill; }
            set
            {
                imgInstructionIcon.Fill = value;
                imgInstructionIcon.Visibility = (value == null) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Set-only. Unused buttons are Hidden rather than Collapsed, so they still reserve their
        /// layout space. An unlisted enum value throws NotSupportedException.
        /// </summary>
        public MessageBoxButton Buttons
        {
            set
            {
                switch (value)
                {
                    case MessageBoxButton.OK:
                        btnOK.Visibility = Visibility.Visible;
                        btnCancel.Visibility = Visibility.Hidden;
                        btnNo.Visibility = Visibility.Hidden;
                        btnYes.Visibility = Visibility.Hidden;
                        break;
                    case MessageBoxButton.OKCancel:
                        btnOK.Visibility = Visibility.Visible;
                        btnCancel.Visibility = Visibility.Visible;
                        btnNo.Visibility = Visibility.Hidden;
                        btnYes.Visibility = Visibility.Hidden;
                        break;
                    case MessageBoxButton.YesNo:
                        btnYes.Visibility = Visibility.Visible;
                        btnNo.Visibility = Visibility.Visible;
                        btnOK.Visibility = Visibility.Hidden;
                        btnCancel.Visibility = Visibility.Hidden;
                        break;
                    case MessageBoxButton.YesNoCancel:
                        btnYes.Visibility = Visibility.Visible;
                        btnNo.Visibility = Visibility.Visible;
                        btnCancel.Visibility = Visibility.Visible;
                        btnOK.Visibility = Visibility.Hidden;
                        break;
                    default:
                        throw new NotSupportedException();
                }

                // Escape is mapped to Cancel when it is visible, otherwise to No. With OK alone,
                // no button is the cancel button.
                if (btnCancel.Visibility == Visibility.Visible)
                {
                    btnCancel.IsCancel = true;
                }
                else if (btnNo.Visibility == Visibility.Visible)
                {
                    btnNo.IsCancel = true;
                }
            }
        }

        /// <summary>
        /// Set-only. None leaves every button without IsDefault, so Enter presses nothing. Any
        /// value other than the five handled ones throws.
        /// </summary>
        public MessageBoxResult DefaultButton
        {
            set
            {
                switch (value)
                {
                    case MessageBoxResult.Cancel:
                        btnCancel.IsDefault = true;
                        break;
                    case MessageBoxResult.None:
                        break;
                    case MessageBoxResult.No:
                        btnNo.IsDefault = true;
                        break;
                    case MessageBoxResult.OK:
                        btnOK.IsDefault = true;
                        break;
                    case MessageBoxResult.Yes:
                        btnYes.IsDefault = true;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        public MessageBoxResult CustomDialogResult
        {
            get { return _customDialogResult; }
        }

        #endregion


        #region Methods

        #region Events

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _customDialogResult = MessageBoxResult.Cancel;
            // Setting DialogResult closes the modal window. True is used for every button, so
            // callers must read CustomDialogResult to tell Cancel from the rest.
            DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            _customDialogResult = MessageBoxResult.No;
            DialogResult = true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            _customDialogResult = MessageBoxResult.OK;
            DialogResult = true;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            _customDialogResult = MessageBoxResult.Yes;
            DialogResult = true;
        }

        /// <summary>
        /// Puts the heading and instruction text, separated by a newline, on the clipboard. The
        /// details text is not included.
        /// </summary>
        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                DataObject data = new DataObject();
                data.SetData(DataFormats.Text, tbInstructionHeading.Text + Environment.NewLine + tbInstructionText.Text);
                Clipboard.Clear();
                // The true argument keeps the data on the clipboard after the application exits.
                // Any clipboard failure is caught and ignored, so the copy silently does nothing.
                Clipboard.SetDataObject(data, true);
            }
            catch (Exception)
            {
            }
        }

        #endregion


        /// <summary>
        /// Shows a dialog with no footer text, no custom content and no footer icon.
        /// </summary>
        public static MessageBoxResult Show(Window parentWindow, string title, string instructionHeading, string instructionText, string additionalDetailsText, MessageBoxButton buttons, MessageBoxResult defaultButton, CustomDialogIcons instructionIcon)
        {
            return Show(parentWindow, title, instructionHeading, instructionText, additionalDetailsText, null, null, buttons, defaultButton, instructionIcon, CustomDialogIcons.None);
        }

        /// <summary>
        /// Converts both icon enums to resource keys. None becomes null, which the next overload
        /// treats as no icon.
        /// </summary>
        public static MessageBoxResult Show(Window parentWindow, string title, string instructionHeading, string instructionText, string additionalDetailsText, string footerText, object customControl, MessageBoxButton buttons, MessageBoxResult defaultButton, CustomDialogIcons instructionIcon, CustomDialogIcons footerIcon)
        {
            string customIconResourceName = GetCustomIconResourceName(instructionIcon);
            string footerIconResourceName = GetCustomIconResourceName(footerIcon);

            string instructionIconResourceName = customIconResourceName == null ? null : customIconResourceName;
            string iconResourceName1 = footerIconResourceName == null ? null : footerIconResourceName;

            return TaskDialog.Show(parentWindow, title, instructionHeading, instructionText, additionalDetailsText, footerText, customControl, buttons, defaultButton, instructionIconResourceName, iconResourceName1);
        }

        /// <summary>
        /// Main overload that the other Show methods end in. It blocks in ShowDialog until a button
        /// or the window closes the dialog.
        /// </summary>
        public static MessageBoxResult Show(Window parentWindow, string title, string instructionHeading, string instructionText, string additionalDetailsText, string footerText, object customControl, MessageBoxButton buttons, MessageBoxResult defaultButton, string instructionIconResourceName, string footerIconResourceName)
        {
            TaskDialog taskDialog = new TaskDialog();
            taskDialog.Title = title == null ? string.Empty : title;
            taskDialog.FooterText = footerText;
            // FindResource throws if the key is not found, so a non-empty name must match a Brush
            // resource visible to the dialog.
            taskDialog.FooterIcon = string.IsNullOrEmpty(footerIconResourceName) ? null : (Brush)taskDialog.FindResource(footerIconResourceName);
            taskDialog.InstructionText = instructionText;
            taskDialog.InstructionIcon = string.IsNullOrEmpty(instructionIconResourceName) ? null : (Brush)taskDialog.FindResource(instructionIconResourceName);
            taskDialog.InstructionHeading = instructionHeading;
            taskDialog.AdditionalDetailsText = additionalDetailsText;
            // Any object can be placed in the presenter between the texts. Null leaves it empty.
            taskDialog.cntPresenter.Content = customControl;
            // Buttons is set before DefaultButton, but the two setters act on separate flags, so
            // their order does not change the result.
            taskDialog.Buttons = buttons;
            taskDialog.DefaultButton = defaultButton;
            // Owner ties the modal dialog to the parent window, and the dialog gets no taskbar
            // entry of its own.
            taskDialog.ShowInTaskbar = false;
            taskDialog.Owner = parentWindow;
            taskDialog.ShowDialog();
            return taskDialog.CustomDialogResult;
        }

        /// <summary>
        /// Maps each icon enum value to the key of a brush resource. Values outside the six handled
        /// ones throw NotSupportedException.
        /// </summary>
        private static string GetCustomIconResourceName(CustomDialogIcons image)
        {
            string str;
            switch (image)
            {
                case CustomDialogIcons.None:
                    str = null;
                    break;
                case CustomDialogIcons.Information:
                    str = "Cid_Information";
                    break;
                case CustomDialogIcons.Question:
                    str = "Cid_Question";
                    break;
                case CustomDialogIcons.Shield:
                    str = "Cid_Shield";
                    break;
                case CustomDialogIcons.Stop:
                    str = "Cid_Stop";
                    break;
                case CustomDialogIcons.Warning:
                    str = "Cid_Warning";
                    break;
                default:
                    throw new NotSupportedException();
            }
            return str;
        }

        /// <summary>
        /// Uses the application's current main window as owner and MainWindow.ApplicationTitle as
        /// the title. text1 becomes the instruction text and text2 the details text.
        /// </summary>
        public static MessageBoxResult Show(string heading, string text1, string text2, MessageBoxButton buttons, MessageBoxResult defaultButton, CustomDialogIcons icon)
        {
            return TaskDialog.Show(Application.Current.MainWindow, MainWindow.ApplicationTitle, heading, text1, text2, buttons, defaultButton, icon);
        }

        /// <summary>
        /// Same owner and title as the shorter overload. It also takes footer text, custom content
        /// and a footer icon.
        /// </summary>
        public static MessageBoxResult Show(string heading, string text1, string text2, string footer, object customControl, MessageBoxButton buttons, MessageBoxResult defaultButton, CustomDialogIcons icon, CustomDialogIcons footerIcon)
        {
            return TaskDialog.Show(Application.Current.MainWindow, MainWindow.ApplicationTitle, heading, text1, text2, footer, customControl, buttons, defaultButton, icon, footerIcon);
        }

        #endregion
    }
}
