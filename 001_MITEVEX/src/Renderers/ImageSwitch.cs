/*
 * Image that acts as a two-state switch: each tap flips IsToggled, and the property-changed
 * callbacks keep Source pointing at SourceOn or SourceOff to match. A tap then raises OnTapGesture
 * with the new state. SourceOn and SourceOff only replace Source while their own state is current,
 * so either can be set before or after IsToggled. Element is a free-form bindable slot with no
 * effect on what is displayed.
 */
using Xamarin.Forms;

namespace MITEVEX.Renderers
{
    public class ImageSwitch : Image
    {

        public event TapGesture OnTapGesture;
        public delegate void TapGesture(bool isActive, object sender);

        public ImageSwitch()
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Flipping the state first means OnTapGesture handlers receive the new value,
                // which the IsToggled callback has already applied to Source.
                IsToggled = !IsToggled;
                OnTapGesture?.Invoke(IsToggled, s);
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Defaults to false, so until the first tap the image shows SourceOff. The callback runs
        /// only when the value actually changes.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", typeof(bool), typeof(ImageSwitch), false, propertyChanged: (b, o, n) =>
        {
            var btn = (ImageSwitch)b;
            if ((bool)n)
                btn.Source = btn.SourceOn;
            else
                btn.Source = btn.SourceOff;
        });

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }

        public static readonly BindableProperty SourceOnProperty = BindableProperty.Create("SourceOn", typeof(ImageSource), typeof(ImageSwitch), null, propertyChanged: (b, o, n) =>
        {
            var btn = (ImageSwitch)b;
            // A new SourceOn is shown at once only while the switch is on; otherwise it waits
            // until the switch next turns on.
            if (btn.IsToggled)
            {
                btn.Source = (ImageSource)n;
            }
        });

        public ImageSource SourceOn
        {
            get { return (ImageSource)GetValue(SourceOnProperty); }
            set { SetValue(SourceOnProperty, value); }
        }

        public static readonly BindableProperty SourceOffProperty = BindableProperty.Create("SourceOff", typeof(ImageSource), typeof(ImageSwitch), null, propertyChanged: (b, o, n) =>
        {
            var btn = (ImageSwitch)b;
            if (!btn.IsToggled)
            {
                btn.Source = (ImageSource)n;
            }
        });

        public ImageSource SourceOff
        {
            get { return (ImageSource)GetValue(SourceOffProperty); }
            set { SetValue(SourceOffProperty, value); }
        }

        public static readonly BindableProperty ElementProperty = BindableProperty.Create(
            propertyName: "Element",
            returnType: typeof(object),
            declaringType: typeof(ImageSwitch),
            defaultValue: "",
            defaultBindingMode: BindingMode.Default);

        public object Element
        {
            get { return GetValue(ElementProperty); }
            set
            {
                if (Element != value)
                {
                    SetValue(ElementProperty, value);
                }
            }
        }
    }
}
