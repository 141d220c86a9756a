// Stand-in for Plugin.Iconize: only the members this app calls. Glyph names ("md-…") are shown
// as plain text.
using Xamarin.Forms;

namespace Plugin.Iconize
{
    /// <summary>
    /// A label whose text is an icon name.
    /// </summary>
    public class IconLabel : Label
    {
    }

    /// <summary>
    /// A button whose text is an icon name.
    /// </summary>
    public class IconButton : Button
    {
    }

    /// <summary>
    /// A toolbar item whose Icon is an icon name, drawn in IconColor and shown only while IsVisible.
    /// </summary>
    public class IconToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconToolbarItem), Color.Default);

        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(IconToolbarItem), true);

        public Color IconColor
        {
            get { return (Color)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
    }

    /// <summary>
    /// A navigation page whose toolbar shows IconToolbarItems.
    /// </summary>
    public class IconNavigationPage : NavigationPage
    {
        public IconNavigationPage(Page root) : base(root)
        {
        }
    }

    /// <summary>
    /// A tabbed page whose tabs show icon names.
    /// </summary>
    public class IconTabbedPage : TabbedPage
    {
    }
}
