using System;
using Xamarin.Forms;

namespace MITEVEX.Custom
{
    /// <summary>
    /// Toolbar item that leaves CustomParent's toolbar while IsVisible is false and comes back at
    /// Position (1 for the first place) when it turns true again.
    /// </summary>
    public class HideableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(
            propertyName: "IsVisible",
            returnType: typeof(bool),
            declaringType: typeof(HideableToolbarItem),
            defaultValue: true,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // Deferred: the page may be going through its toolbar items when the value changes.
                Device.BeginInvokeOnMainThread((bindable as HideableToolbarItem).UpdateToolbar);
            });

        public int Position { get; set; }

        public Page CustomParent { get; set; }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        private void UpdateToolbar()
        {
            if (CustomParent == null)
            {
                return;
            }

            var items = CustomParent.ToolbarItems;
            if (IsVisible && !items.Contains(this))
            {
                items.Insert(Math.Min(Math.Max(Position - 1, 0), items.Count), this);
            }
            else if (!IsVisible && items.Contains(this))
            {
                items.Remove(this);
            }
        }
    }
}
