/*
 * Derived view models store new property values through SetProperty, which skips equal values and
 * otherwise stores the value and raises PropertyChanged with the caller's property name. Its bool
 * result lets callers do further work only on a real change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TordeZo.BuildingAcoustics.Core.Mvvm
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged when a property gets a new value.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // For arrays and other types without their own Equals, this compares references, so a
            // new array with the same contents counts as a change.
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
