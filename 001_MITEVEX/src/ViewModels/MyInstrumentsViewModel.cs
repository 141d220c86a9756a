/*
 * Backs the user's instrument list: it loads cards from the instrument service ten at a time,
 * gives each a favourite icon and a status dot, and opens detail, status and image popups.
 * LoadInstruments clears the list and reloads counts only when FirstAppearing is set. The
 * constructor leaves that flag false, and a reset or HandleNewFilteringCriterias raises it.
 * _refreshInstrumentList appends the next page, using the current card count as the offset, and
 * the RefreshInstruments command calls it again for further pages. Favourite changes made on a
 * detail page return through MessagingCenter and update the card that was opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.ViewModels.Filtering;
using MITEVEX.ViewModels.InstrumentCard;
using MITEVEX.Views;
using MITEVEX.Views.Components;
using MITEVEX.Views.Components.Popups;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;


namespace MITEVEX.ViewModels
{
    public class MyInstrumentsViewModel : FavoritableListViewModel
    {
        IInstrumentService _instrumentService;
        IAppColorService _appColorService;
        INavigation _navigation;
        private OpenInstrumentHelper _openInstrumentHelper;
        bool _isSearchFilterVisible;
        bool _isMyInstrumentsOrderedByVerificationDate;
        bool _isRefreshing;
        /// <summary>
        /// Gate for a full reload in LoadInstruments; it is cleared after every call.
        /// </summary>
        bool firstAppearing;
        /// <summary>
        /// Count of instruments matching FilterCriterias; InstrumentsTotalCount below counts with
        /// no criteria.
        /// </summary>
        int instrumentsCount;
        int instrumentsTotalCount;
        ObservableCollection<CardItemWithTwoActions> _instruments;
        string _notificationIcon;


        /// <summary>
        /// Initialize fields and commands
        /// </summary>  
        public MyInstrumentsViewModel(IInstrumentService instrumentService, INavigation navigation, IAppColorService appColorService) : base(instrumentService, appColorService, navigation)
        {
            _instrumentService = instrumentService;
            _appColorService = appColorService;
            _navigation = navigation;
            _openInstrumentHelper = new OpenInstrumentHelper(navigation, instrumentService);
            _instruments = new ObservableCollection<CardItemWithTwoActions>();

            IsSearchFilterVisible = false;
            FirstAppearing = false;
            IsMyInstrumentsOrderedByVerificationDate = false;
            _isRefreshing = false;

            // Each run appends the next page without clearing, so repeated refreshes grow the list
            // page by page.
            RefreshInstruments = new Command(async () =>
            {
                await _refreshInstrumentList();
            });

        }

        // Getter/Setter

        public ObservableCollection<CardItemWithTwoActions> Instruments
        {
            get => _instruments;
            set => SetValue(ref _instruments, value);
        }

        public string NotificationIcon
        {
            get => _notificationIcon;
            set => SetValue(ref _notificationIcon, value);
        }

        public bool IsSearchFilterVisible
        {
            get => _isSearchFilterVisible; set => SetValue(ref _isSearchFilterVisible, value);
        }

        public bool IsMyInstrumentsOrderedByVerificationDate
        {
            get => _isMyInstrumentsOrderedByVerificationDate;
            set => SetValue(ref _isMyInstrumentsOrderedByVerificationDate, value);
        }

        public int InstrumentsCount
        {
            get => instrumentsCount; set => SetValue(ref instrumentsCount, value);
        }

        public int InstrumentsTotalCount
        {
            get => instrumentsTotalCount; set => SetValue(ref instrumentsTotalCount, value);
        }

        public bool FirstAppearing
        {
            get => firstAppearing; set => SetValue(ref firstAppearing, value);
        }

        public bool IsRefreshing { get => _isRefreshing; set => SetValue(ref _isRefreshing, value); }


        // Commands 

        public ICommand RefreshInstruments { get; set; }


        // Functions/Methods

        /// <summary>
        /// Load instruments 
        /// </summary>  
        public async Task LoadInstruments(bool reset = false)
        {
            // A reset forces the reload even when FirstAppearing is false.
            if (reset)
            {
                FirstAppearing = true;
            }

            if (FirstAppearing)
            {
                // The list is cleared before counting so the refresh below starts at offset zero.
                Instruments.Clear();
                InstrumentsCount = await _instrumentService.GetInstrumentsCountAsync(LoggedUser.user, FilterCriterias, true);
                // An empty criteria list gives the count of all the user's instruments, whatever
                // filter is active.
                InstrumentsTotalCount = await _instrumentService.GetInstrumentsCountAsync(LoggedUser.user, new List<IFilteringCriteria>());
                await _refreshInstrumentList();
            }
            // Cleared unconditionally, so later calls do nothing until a reset or new filter
            // criteria raise the flag again.
            FirstAppearing = false;
        }

        /// <summary>
        /// Call when user click on instrument card
        /// </summary>  
        public async Task OpenInstrumentDetail(CardItem cartItem)
        {
            // The card keeps only the marquage in TertiaryField, so the full instrument is fetched
            // again by marquage before the page opens.
            var instrumentDetail = await _instrumentService.GetInstrumentByMarquage(cartItem.TertiaryField, ScanService.BarcodeTypeToSearch.Marquage, true);
            await _openInstrumentHelper.OpenInstrumentPage(instrumentDetail);
            // Subscribes after the detail page is pushed; the handler unsubscribes itself after
            // the first favourite change, and a subscription left by a page closed without a
            // change is dropped first, so only the last opened card's row takes the change.
            MessagingCenter.Unsubscribe<InstrumentCardViewModel, bool>(this, "ChangedFavoriteStatus");
            MessagingCenter.Subscribe<InstrumentCardViewModel, bool>(this, "ChangedFavoriteStatus",  async (obj, args) => {
                try
                {
                    UpdateFavoriteStatusViewElement(cartItem, args);
                    MessagingCenter.Unsubscribe<InstrumentCardViewModel, bool>(this, "ChangedFavoriteStatus");
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e);
                }
            });
        }

        /// <summary>
        /// handle refresh
        /// </summary>  
        private async Task _refreshInstrumentList()
        {
            try
            {
                IsRefreshing = true;
                // The number of cards already shown is the offset and 10 is the page size; for
                // example, with 20 cards shown, the service is asked for up to 10 instruments
                // starting at 20.
                var instruments = await _instrumentService.GetInstrumentsAsync(Instruments.Count, 10,
                    LoggedUser.user, FilterCriterias,
                    IsMyInstrumentsOrderedByVerificationDate);
                foreach (var instrument in instruments)
                {
                    var litmuColor = getColorStatusInstrument(instrument.InstrumentColor);

                    CardItemWithTwoActions cardItem = new CardItemWithTwoActions
                    {
                        PrimaryField = instrument.Designation,
                        TertiaryField = instrument.Marquage,
                        SecondaryField = instrument.ReferenceConstructeur,
                        QuaternaryField = instrument.Constructeur,
                        ImageUrl = instrument.ImageUrl,
                        RightIconSource = GetFavoriteIcon(instrument.Favorite),
                        RightIconColor = GetFavoriteIconColor(instrument.Favorite),
                        LeftIconSource = litmuColor == Color.Default ? null : "md-fiber-manual-record",
                        LeftIconColor = litmuColor,
                        LeftIconCommand = new Command(() =>
                        {
                            OpenPopUpStatus(instrument);
                        }),
                        Navigation = _navigation
                    };
                    // Set after construction because the favourite command needs the card it
                    // belongs to.
                    cardItem.RightIconCommand = GetFavoriteIconCommand(cardItem);

                    Instruments.Add(cardItem);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Cleared in finally so the refresh indicator stops even when loading fails.
                IsRefreshing = false;
            }
        }
        
        public async void OpenPopUpStatus(Instrument instrument)
        {
            // Only the first colour entry decides; DEFAULT opens no popup.
            if (!instrument.InstrumentColor[0].Equals(InstrumentColorEnum.DEFAULT))
            {
                InformativePopup informative = new InformativePopup(AppResources.INSTRUMENT_STATE, instrument);
                await _navigation.PushPopupAsync(informative);
            }
        }

        /// <summary>
        /// Static, so callers pass their own navigation; the image path is built from the maker and
        /// the maker's reference.
        /// </summary>
        public static async void OpenPopUpImage(string constructeur, string referenceConstructeur, INavigation navigation)
        {
            var imageUrl = ImageService.GetInstrumentImagePath(constructeur, referenceConstructeur);
            ImagePopup imagePopup = new ImagePopup(imageUrl);
            await navigation.PushPopupAsync(imagePopup);
        }

        /// <summary>
        /// handle litmu(printemps) color status
        /// </summary>
        /// <param>instrumentColors instrument.InstrumentColor</param>
        public Color getColorStatusInstrument(List<InstrumentColorEnum> instrumentColors)
        {
            // Several statuses collapse to black; for example, DORMANT plus INTROUVABLE gives
            // Color.Black rather than either colour.
            if (instrumentColors.Count > 1)
            {
                return Color.Black;
            }

            // With one entry, a known status maps to its theme colour; for example,
            // HORS_DATE_VERIF gives "out_verification_date".
            foreach (var instrumentColor in instrumentColors)
            {
                if (instrumentColor.Equals(InstrumentColorEnum.DORMANT))
                {
                    return _appColorService.GetColor("asleep");
                }

                if (instrumentColor.Equals(InstrumentColorEnum.INTROUVABLE))
                {
                    return _appColorService.GetColor("lost");
                }

                if (instrumentColor.Equals(InstrumentColorEnum.HORS_DATE_VERIF))
                {
                    return _appColorService.GetColor("out_verification_date");
                }

                if (instrumentColor.Equals(InstrumentColorEnum.FIN_LOCATION_PREVISIONNELLE))
                {
                    return _appColorService.GetColor("purpleThemeColor");
                }
            }
            // An empty list or an unmapped status gives Color.Default, which hides the dot.
            return Color.Default;
        }

        public override void HandleNewFilteringCriterias(List<IFilteringCriteria> filterCriterias)
        {
            // Raising FirstAppearing makes the next LoadInstruments call clear the list and reload
            // it with the new criteria.
            ValidatedFilterCriterias = filterCriterias;
            FirstAppearing = true;
        }
    }
}
