/*
 * Code-behind for a window that only loads its markup and, once its native handle exists, hides
 * the minimize and maximize buttons.
 */
using TordeZo.BuildingAcoustics.UI;
using System;
using System.Windows;

namespace TordeZo.BuildingAcoustics
{
    public partial class MicrophoneCorrectionWindow : Window
    {
        public MicrophoneCorrectionWindow()
        {
            InitializeComponent();
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            Utilities.HideMinimizeAndMaximizeButtons(this);
        }
    }
}
