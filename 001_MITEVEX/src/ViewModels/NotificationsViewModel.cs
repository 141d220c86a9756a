/*
 * Builds the notifications screen: LoadModifiedInstrumentsList fetches the logged-in user's
 * instrument notifications and turns each into a CardItem showing designation, marking, image and
 * an old-to-new value line colored by which field changed. Every card gets a clear icon whose
 * command removes that card and deletes that notification through the instrument service. A
 * CollectionChanged handler keeps the count text in step with the list, and ClearAllNotifications
 * asks for confirmation before emptying both the list and the stored notifications.
 * OpenInstrumentDetail reloads the full instrument by the card's marking and hands it to
 * OpenInstrumentHelper.
 */
using MITEVEX.Helpers;
using MITEVEX.Services;
using Xamarin.Forms;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MITEVEX.Models;
using System.Collections.Generic;
using static MITEVEX.Models.Scan;
using MITEVEX.Views.Components;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;

namespace MITEVEX.ViewModels
{

    public class NotificationsViewModel : BaseViewModel
    {
        private readonly IInstrumentService _instrumentService;
        private INavigation _navigation;
        private IAppColorService _appColorService;
        private readonly OpenInstrumentHelper _openInstrumentHelper;

        private string _notificationsCountText;
        private ObservableCollection<CardItem> _notifications;
        private bool _isRefreshing;

        /// <summary>
        /// Becomes true once LoadModifiedInstrumentsList finishes and is not reset to false
        /// anywhere in this class.
        /// </summary>
        public bool IsInitialized { get; set; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }

        /// <summary>
        /// Reloads the cards from scratch, since LoadModifiedInstrumentsList only appends.
        /// </summary>
        public ICommand RefreshInstruments { get; set; }

        public string NotificationsCountText
        {
            get => _notificationsCountText;
            set => SetValue(ref _notificationsCountText, value);
        }

        public ObservableCollection<CardItem> Notifications
        {
            get => _notifications;
            set => SetValue(ref _notifications, value);
        }

        public NotificationsViewModel(IInstrumentService instrumentService, INavigation navigation, IAppColorService appColorService)
        {
            _instrumentService = instrumentService;
            _navigation = navigation;
            _appColorService = appColorService;
            IsInitialized = false;
            _openInstrumentHelper = new OpenInstrumentHelper(navigation, instrumentService);
            Notifications = new ObservableCollection<CardItem>();
            // Recomputes the count text after every add, remove or clear, so nothing sets
            // NotificationsCountText directly; it stays unset until the collection first changes.
            Notifications.CollectionChanged += (s, e) =>
            {
                NotificationsCountText = string.Format(AppResources.NOTIFICATION_NUMBER, Notifications.Count());
            };
            // IsRefreshing is raised before the clear and lowered after the reload, bracketing the
            // whole refresh for a bound refresh indicator.
            RefreshInstruments = new Command(async () =>
            {
                IsRefreshing = true;
                Notifications.Clear();
                await LoadModifiedInstrumentsList();
                IsRefreshing = false;
            });
        }

        public async void ClearAllNotifications()
        {
            ConfirmationPopup popup = new ConfirmationPopup(AppResources.WARNING, AppResources.POPUP_MESSAGE_CLEAR_ALL);
            // Both clears run only when the popup is validated; the local list is emptied before
            // the service delete is awaited.
            popup.OnValidate += async () =>
            {
                Notifications.Clear();
                await _instrumentService.DeleteAllInstrumentsNotifications(LoggedUser.user.Login);
            };
            await _navigation.PushPopupAsync(popup);
        }

        public async Task LoadModifiedInstrumentsList()
        {
            var instrumentNotifications = await _instrumentService.GetAllInstrumentNotifications(LoggedUser.user.Login);
            foreach (var instrumentNotification in instrumentNotifications)
            {
                // Changes to the "etat" field get the purple theme color and changes to any other
                // field get orange.
                CardItem card = new CardItem()
                {
                    PrimaryField = instrumentNotification.Instrument.Designation,
                    SecondaryField = instrumentNotification.Instrument.Marquage,
                    ImageUrl = instrumentNotification.Instrument.ImageUrl,
                    TertiaryField = GetInstrumentNotificationUpdate(instrumentNotification, instrumentNotification.Instrument),
                    RightIconSource = "md-clear",
                    TertiaryFieldTextColor = instrumentNotification.Field.Equals("etat") ? _appColorService.GetColor("purpleThemeColor") : _appColorService.GetColor("orangeThemeColor")
                };
                card.ExtraData.Add("Constructeur", instrumentNotification.Instrument.Constructeur);
                card.ExtraData.Add("ReferenceConstructeur", instrumentNotification.Instrument.ReferenceConstructeur);
                // The lambda captures this iteration's notification and card, so each clear icon
                // deletes only its own entry.
                card.RightIconCommand = new Command(async () =>
                    await DeleteNotification(instrumentNotification, card));
                Notifications.Add(card);
            }
            IsInitialized = true;
        }

        public string GetInstrumentNotificationUpdate(InstrumentNotifications instrumentNotification, Instrument instrument)
        {
            var updateStringBuilder = new StringBuilder();
            DateTime dateTryParse;

            // An old value that parses as a date is reformatted as day/month/year hour:minute;
            // anything else is shown exactly as stored.
            if (DateTime.TryParse(instrumentNotification.OldValue, out dateTryParse))
            {
                updateStringBuilder.Append(dateTryParse.ToString("dd/MM/yyyy HH:mm"));
            }
            else
            {
                updateStringBuilder.Append(instrumentNotification.OldValue);
            }

            updateStringBuilder.Append(" -> ");

            // The new value is read from the current instrument, not from the notification, and
            // only for "etat" and "datePrevisionnelleRetour"; for any other field, or a null
            // return date, the text ends with the arrow. E.g. old "A" with Etat "B" gives "A ->
            // B".
            switch (instrumentNotification.Field)
            {
                case "etat":
                    updateStringBuilder.Append(instrument.Etat);
                    break;
                case "datePrevisionnelleRetour":
                    if (instrument.DatePrevisionnelleRetour != null)
                    {
                        updateStringBuilder.Append(instrument.DatePrevisionnelleRetour);
                    }
                    break;
            }

            return updateStringBuilder.ToString();
        }

        /// <summary>
        /// Either argument may be null: a null card skips the list removal and a null notification
        /// skips the service call.
        /// </summary>
        public async Task DeleteNotification(InstrumentNotifications instrumentNotification, CardItem notificationCard)
        {
            if (notificationCard != null)
                Notifications.Remove(notificationCard);

            if (instrumentNotification != null)
                await _instrumentService.DeleteInstrumentsNotification(LoggedUser.user.Login, instrumentNotification);

        }
        public async Task OpenInstrumentDetail(CardItem cartItem)
        {
            // Looks the instrument up by the card's SecondaryField, which holds the marking set in
            // LoadModifiedInstrumentsList, searching all barcode types.
            Instrument instrument = await _instrumentService.GetInstrumentByMarquage(cartItem.SecondaryField, ScanService.BarcodeTypeToSearch.All, true);
            await _openInstrumentHelper.OpenInstrumentPage(instrument);
        }
    }
}
