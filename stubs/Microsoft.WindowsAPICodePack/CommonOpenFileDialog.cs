// Small working replacement of the Windows API Code Pack folder picker (not served by any registry
// here): CommonOpenFileDialog, CommonFileDialogResult and ShellObject as the program calls them,
// doing the work with the WinForms folder dialog.
using System;
using System.Windows;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Shell;
using Forms = System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>An open dialog that picks one folder.</summary>
    public class CommonOpenFileDialog : IDisposable
    {
        private string _selectedPath;

        public bool IsFolderPicker { get; set; }

        /// <summary>The chosen folder; throws when nothing was chosen.</summary>
        public ShellObject FileAsShellObject
        {
            get
            {
                if (string.IsNullOrEmpty(_selectedPath))
                    throw new InvalidOperationException("No folder was selected.");
                return new ShellObject(_selectedPath);
            }
        }

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            if (!IsFolderPicker)
                throw new NotSupportedException("Only the folder picker is available.");
            using (var dialog = new Forms.FolderBrowserDialog())
            {
                var owner = ownerWindow == null ? null : new OwnerWindow(new WindowInteropHelper(ownerWindow).Handle);
                if (dialog.ShowDialog(owner) != Forms.DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                _selectedPath = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose()
        {
        }

        private sealed class OwnerWindow : Forms.IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>A file system item given by its path.</summary>
    public class ShellObject : IDisposable
    {
        public ShellObject(string parsingName)
        {
            ParsingName = parsingName;
        }

        public string ParsingName { get; }

        public void Dispose()
        {
        }
    }
}
