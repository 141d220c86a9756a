/*
 * Base for list view models whose cards carry a favorite toggle as their right-hand icon. A card's
 * command loads the matching InstrumentUser by the card's TertiaryField, flips its Favorite flag,
 * repaints the card's icon and color, then saves the record locally. The icon keys are icon names
 * and the color keys are resolved through the injected color service.
 */
using MITEVEX.Services;
using MITEVEX.ViewModels.Filtering;
using System.Threading.Tasks;
using Xamarin.Forms;
using MITEVEX.Models;

namespace MITEVEX.ViewModels
{
    public abstract class FavoritableListViewModel : FilterableViewModel
    {
        public const string FavoriteIconKey = "md-notifications";
        public const string NotFavoriteIconKey = "md-notifications-none";
        public const string FavoriteIconColorKey = "blueThemeColor";
        public const string NotFavoriteIconColorKey = "lightGreyColor";

        protected readonly IInstrumentService _instrumentService;
        protected readonly IAppColorService _colorService;

        protected FavoritableListViewModel(IInstrumentService instrumentService, IAppColorService colorService, INavigation navigation) : base(navigation)
        {
            _instrumentService = instrumentService;
            _colorService = colorService;
        }

        protected string GetFavoriteIcon(bool isFavorite)
        {
            if (!isFavorite)
            {
                return NotFavoriteIconKey;
            }

            return FavoriteIconKey;
        }

        protected Color GetFavoriteIconColor(bool isFavorite)
        {
            if (!isFavorite)
            {
                return _colorService.GetColor(NotFavoriteIconColorKey);
            }

            return _colorService.GetColor(FavoriteIconColorKey);
        }

        protected Command GetFavoriteIconCommand(CardItem card)
        {
            // The card is captured when the command is built and the command parameter is not
            // used, so each card needs its own command.
            return new Command(async barcode => {
                await UpdateFavoriteInstrument(card);
            });
        }

        protected async Task UpdateFavoriteInstrument(CardItem card)
        {

            InstrumentUser instrumentUser = await _instrumentService.GetInstrumentUserByMarquage(card.TertiaryField);
            // The card is repainted before the save is awaited, so the view shows the new state
            // while the local write is still running.
            instrumentUser.Favorite = !instrumentUser.Favorite;
            UpdateFavoriteStatusViewElement(card, instrumentUser.Favorite);
            await _instrumentService.UpdateLocalInstrumentUser(instrumentUser);

        }

        protected void UpdateFavoriteStatusViewElement(CardItem card, bool isFavorite)
        {
            card.RightIconSource = GetFavoriteIcon(isFavorite);
            card.RightIconColor = GetFavoriteIconColor(isFavorite);
        }
    }
}
