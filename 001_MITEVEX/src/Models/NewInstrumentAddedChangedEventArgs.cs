/*
 * A generic handler delegate and an event-args class that carries no data.
 */
namespace MITEVEX.Models
{
    public delegate void NewInstrumentAddedChangedEventHandler<T>(object sender, NewInstrumentAddedChangedEventArgs<T> e);

    public class NewInstrumentAddedChangedEventArgs<T> : System.EventArgs { }
}
