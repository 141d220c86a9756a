using System;

namespace MITEVEX.Events
{
    /// <summary>
    /// Event data carrying one boolean value.
    /// </summary>
    public class BooleanEventArgs : EventArgs
    {
        public bool Value { get; }

        public BooleanEventArgs(bool value)
        {
            Value = value;
        }
    }
}
