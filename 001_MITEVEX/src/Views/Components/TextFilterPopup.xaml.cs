/*
 * Collects filter text in a popup: a non-empty entry is stored in FilterValue, OnValidate is
 * raised so subscribers can read it, then every open popup is closed.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Autofac;
using PCLStorage;

using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextFilterPopup : PopupPage
    {
        public string FilterValue;

        public TextFilterPopup()
        {
            InitializeComponent();
        }

        public delegate void ValidateHandler();
        public event ValidateHandler OnValidate;

        public void Validate_Clicked(object sender = null, EventArgs e = null)
        {
            // Null or empty text returns early, so nothing is stored or raised and the popup stays
            // open.
            if (string.IsNullOrEmpty(FilterValueEntry.Entry.Text))
            {
                return;
            }

            FilterValue = FilterValueEntry.Entry.Text;

            // FilterValue is assigned first so handlers see the new text.
            this.OnValidate?.Invoke();

            this.Cancel_Clicked();
        }

        public void Cancel_Clicked(object sender = null, EventArgs e = null)
        {
            // Closes every open popup, not only this one, and does not await the task.
            Navigation.PopAllPopupAsync(true);
        }
    }
}
