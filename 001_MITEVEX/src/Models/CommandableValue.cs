/*
 * Wraps a value of type T, notifying listeners on each assignment, and carries a list of commands
 * that starts empty.
 */
namespace MITEVEX.Models
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Input;

    public class CommandableValue<T> : INotifyPropertyChanged
    {
        private T value;

        public CommandableValue(T value)
        {
            this.Commands = new List<ICommand>();
            this.Value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<ICommand> Commands
        {
            get;
            private set;
        }

        public T Value
        {
            get => this.value;
            set
            {
                this.value = value;
                // Fires even when the value is unchanged; at construction no handler is attached
                // yet.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Value)));
            }
        }
    }
}
