/*
 * Gives screen models a setter that notifies bindings only on a real change, and a direct notifier
 * for properties that are derived or mutated in place.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MITEVEX.ViewModels
{
    /// <summary>
    /// Base of the screen models: raises PropertyChanged when a property takes a new value.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Default equality compares references for classes without their own Equals, so
            // assigning the same list instance again raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscriber nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
