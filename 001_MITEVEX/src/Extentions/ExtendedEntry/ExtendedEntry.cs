/*
 * Keeps a bindable text in step with an inner Entry. A new BindWith value is written into the
 * entry, and each edit in the entry is written back to BindWith, then raised again as TextChanged
 * with the wrapper as sender.
 */
using System;
using Xamarin.Forms;

namespace MITEVEX.Extentions.ExtendedEntry
{
    /// <summary>
    /// View wrapping an Entry: BindWith follows the entry's text both ways and TextChanged is the
    /// entry's own event.
    /// </summary>
    public class ExtendedEntry : ContentView
    {
        public static readonly BindableProperty BindWithProperty = BindableProperty.Create(
            propertyName: "BindWith",
            returnType: typeof(string),
            declaringType: typeof(ExtendedEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                (bindable as ExtendedEntry).Entry.Text = (string)newValue;
            });

        public Entry Entry { get; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public ExtendedEntry()
        {
            Entry = new Entry();
            Entry.TextChanged += (sender, e) =>
            {
                BindWith = e.NewTextValue;
                TextChanged?.Invoke(this, e);
            };
            Content = Entry;
        }

        public string BindWith
        {
            get { return (string)GetValue(BindWithProperty); }
            set { SetValue(BindWithProperty, value); }
        }

        public string Placeholder
        {
            get { return Entry.Placeholder; }
            set { Entry.Placeholder = value; }
        }
    }
}
