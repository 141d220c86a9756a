// Stand-in for Rg.Plugins.Popup: only the members this app calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The one stack of popups shown over the application, the last pushed on top.
    /// </summary>
    public static class PopupNavigation
    {
        private static readonly List<PopupPage> _stack = new List<PopupPage>();
        // VisualElement.IsPlatformEnabled has an internal setter.
        private static readonly PropertyInfo _isPlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public);

        /// <summary>
        /// The popups shown, bottom first.
        /// </summary>
        public static IReadOnlyList<PopupPage> PopupStack { get; } = new ReadOnlyCollection<PopupPage>(_stack);

        internal static Task PushAsync(PopupPage page, bool animate = true)
        {
            // A popup belongs to the application, so it finds the App resources, and it is
            // platform-enabled, so its DisplayAlert calls reach the screen.
            if (page.Parent == null)
            {
                page.Parent = Application.Current;
            }
            _isPlatformEnabled.SetValue(page, true);
            _stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            if (_stack.Count > 0)
            {
                Close(_stack[_stack.Count - 1]);
            }
            return Task.CompletedTask;
        }

        internal static Task PopAllAsync(bool animate = true)
        {
            // Only the popups shown now close, top first; one pushed while they close stays.
            var shown = new List<PopupPage>(_stack);
            shown.Reverse();
            foreach (var page in shown)
            {
                Close(page);
            }
            return Task.CompletedTask;
        }

        public static Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            Close(page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The phone's back button while a popup is shown: the top popup closes unless its
        /// OnBackButtonPressed returns true. Returns false when no popup is shown.
        /// </summary>
        public static bool SendBackButtonPressed()
        {
            if (_stack.Count == 0)
            {
                return false;
            }
            var page = _stack[_stack.Count - 1];
            if (!page.SendBackButtonPressed())
            {
                Close(page);
            }
            return true;
        }

        private static void Close(PopupPage page)
        {
            if (_stack.Remove(page))
            {
                page.SendDisappearing();
            }
        }
    }
}
