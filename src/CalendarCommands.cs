/*
 * Provides one shared command that sets a Calendar, passed as the command parameter, to today's
 * date and closes the Popup that directly hosts it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TordeZo.BuildingAcoustics {
    public static class CalendarCommands {
        private static readonly SelectTodayCommand _selectToday = new SelectTodayCommand();
        public static ICommand SelectToday {
            get { return _selectToday; }
        }
        private sealed class SelectTodayCommand : ICommand {
            public event EventHandler CanExecuteChanged {
                // The command keeps no state of its own, and its enablement is re-queried whenever
                // WPF's CommandManager suggests it.
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool CanExecute(object parameter) {
                // Enabled only for a Calendar parameter; null or any other object disables it.
                return parameter is Calendar;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void Execute(object parameter) {
                var calendar = parameter as Calendar;
                if (calendar != null) {
                    var today = DateTime.Today;
                    calendar.SelectedDate = today;
                    // A Popup is closed only when it is the Calendar's logical parent; otherwise
                    // only the date changes.
                    var popup = calendar.Parent as Popup;
                    if (popup != null) {
                        popup.IsOpen = false;
                    }
                }
            }
        }
    }
}
