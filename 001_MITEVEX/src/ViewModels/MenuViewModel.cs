/*
 * Holds one date value for a menu view and raises a property-change notification whenever it is
 * set to a different value, so bound views can refresh.
 */
using System;
using System.ComponentModel;

namespace MITEVEX.ViewModels
{
    public class MenuViewModel : INotifyPropertyChanged
    {
        private DateTime lastPullDate;
        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime LastPullDate
        {
            get
            {
                return lastPullDate;
            }
            set
            {
                // Assigning the same date raises no event.
                if (lastPullDate != value)
                {
                    lastPullDate = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LastPullDate)));
                }
            }
        }

        public MenuViewModel()
        {
        }
    }
}
