/*
 * Editor subclass that asks for a new measurement on each text change, so its size can follow the
 * content; the finalizer unhooks that handler.
 */
using Xamarin.Forms;

namespace MITEVEX.Renderers
{
    public class ExpandableEditor : Editor
    {
        public ExpandableEditor()
        {
            TextChanged += OnTextChanged;
        }
        ~ExpandableEditor()
        {
            TextChanged -= OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }
    }
}
