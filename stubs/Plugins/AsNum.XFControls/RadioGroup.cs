// Stand-in for AsNum.XFControls: only the members this app calls.
using System;
using System.Collections;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    /// <summary>
    /// One radio button per item of ItemsSource; checking one sets SelectedItem.
    /// </summary>
    public class RadioGroup : ContentView
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(RadioGroup), StackOrientation.Horizontal,
                propertyChanged: (b, o, n) => ((RadioGroup)b)._layout.Orientation = (StackOrientation)n);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadioGroup),
                propertyChanged: (b, o, n) => ((RadioGroup)b).CreateButtons());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadioGroup), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadioGroup)b).CheckSelected());

        private readonly StackLayout _layout = new StackLayout { Orientation = StackOrientation.Horizontal };
        private readonly string _groupName = Guid.NewGuid().ToString();

        public RadioGroup()
        {
            Content = _layout;
        }

        public StackOrientation Orientation
        {
            get { return (StackOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private void CreateButtons()
        {
            _layout.Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            foreach (object item in ItemsSource)
            {
                var button = new RadioButton { Content = item?.ToString(), Value = item, GroupName = _groupName };
                button.CheckedChanged += (sender, e) =>
                {
                    if (e.Value)
                    {
                        SelectedItem = ((RadioButton)sender).Value;
                    }
                };
                _layout.Children.Add(button);
            }
            CheckSelected();
        }

        private void CheckSelected()
        {
            foreach (RadioButton button in _layout.Children)
            {
                button.IsChecked = Equals(button.Value, SelectedItem);
            }
        }
    }
}
