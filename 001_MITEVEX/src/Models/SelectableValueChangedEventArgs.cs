/*
 * A generic selection-change handler delegate whose event-args class carries no data.
 */
namespace MITEVEX.Models
{
    public delegate void SelectableValueChangedEventHandler<T>(object sender, SelectableValueChangedEventArgs<T> e);

    public class SelectableValueChangedEventArgs<T> : System.EventArgs { }
}
