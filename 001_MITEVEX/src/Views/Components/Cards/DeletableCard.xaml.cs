/*
 * A stack layout card that other views fill through AddContent and that asks for confirmation
 * before raising OnRemoveCard. The card never removes itself, so the handler of that event must do
 * it.
 */
using System;
using MITEVEX.Views.Components.Popups;
using Plugin.Iconize;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components.Cards
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeletableCard : StackLayout
	{
        public string Title;

        public event EventHandler OnRemoveCard;

		public DeletableCard()
		{
			InitializeComponent();
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += DeleteFilterIcon_Clicked;
            DeleteFilterIcon.GestureRecognizers.Add(tap);
        }

        public void AddContent(View v)
        {
            CardContent.Children.Add(v);
        }

        private async void DeleteFilterIcon_Clicked(object sender, EventArgs e)
        {
            // Two 50 ms scale steps give brief press feedback before the popup opens.
            await DeleteFilterIcon.ScaleTo(0.95, 50, Easing.CubicOut);
            await DeleteFilterIcon.ScaleTo(1, 50, Easing.CubicIn);

            ConfirmationPopup confirmation = new ConfirmationPopup("Supprimer le filtre", "Voulez-vous vraiment supprimer le filtre ?", "", "");
            confirmation.OnValidate += delegate
            {
                // Raised only when the popup is validated, with this card as sender and the
                // original tap arguments.
                OnRemoveCard?.Invoke(this, e);
            };

            await Navigation.PushPopupAsync(confirmation);
        }

        public virtual void HandleReset()
        {
        }
    }
}
