/*
 * Keeps the basket of instruments for an intervention request: each scanned or typed marquage is
 * checked for the user's access level and for eligibility, and only a successful scan becomes a
 * card in SelectedInstruments. CheckInstrument records the outcome on the scan service, and
 * HandleInstrument reads that recorded status to decide whether to add a card. Cards are unique by
 * marquage, which sits in TertiaryField and is the key for lookup, removal and fetching the
 * instruments again with their comments. Comment editing and removal each go through a popup
 * guarded by its own locker.
 */
using MITEVEX.Constants;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;
using static MITEVEX.Models.Scan;
using MITEVEX.Services;
using MITEVEX.ViewModels.Components;
using MITEVEX.Views.Components;
using MITEVEX.Views.InterventionRequest;
using Plugin.Iconize;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.InterventionRequest
{
    public class BasketViewModel : ScannableViewModel
    {
        private readonly IInterventionRequestService _interventionRequestService;

        private INavigation _navigation;
        public INavigation Navigation
        {
            get
            {
                return _navigation;
            }
            set
            {
                SetValue(ref _navigation, value);
            }
        }

        /// <summary>
        /// Guards the comment popup in OpenCommentPopup; it is released by the popup's OnClose, or
        /// when pushing the popup throws.
        /// </summary>
        public Locker CommentPopupLocker { get; set; }
        /// <summary>
        /// Marquages the service reports as ineligible, passed to the eligibility test in
        /// CheckInstrument; until InitializeIneligiblesInstruments fills it, that test receives an
        /// empty list.
        /// </summary>
        public List<string> IneligiblesInstrumentsMarquages { get;set; }
        public ObservableCollection<CardItemWithTwoActions> selectedInstruments;
        public ObservableCollection<CardItemWithTwoActions> SelectedInstruments
        {
            get
            {
                return this.selectedInstruments;
            }
            set
            {
               SetValue(ref selectedInstruments, value);
            }
        }
        private bool _hideOfflineMessage;
        public bool HideOfflineMessage
        {
            get
            {
                return this._hideOfflineMessage;
            }
            set
            {
                SetValue(ref _hideOfflineMessage, value);
            }
        }
        /// <summary>
        /// Guards the remove-confirmation popup in HandleRemoveActionButton; it is a separate
        /// instance from CommentPopupLocker, so the two popups do not hold each other's lock.
        /// </summary>
        private Locker locker;

        /// <summary>
        /// Statuses for which HandleInstrument adds nothing. HasFlag is true when every bit of the
        /// last status is contained in this mask, so any one of these statuses matches.
        /// </summary>
        private readonly ScanResultStatus _hasErrorForInterventionRequest = ScanResultStatus.Empty | ScanResultStatus.Duplicate | ScanResultStatus.Unknown | ScanResultStatus.Archived | ScanResultStatus.InterventionUnauthorized;

        /// <summary>
        /// Each new card copies the command held here at creation time as its right-icon command,
        /// so assigning a new command later does not reach cards already built.
        /// </summary>
        public ICommand RemoveInstrumentCommand { get; set; }

        /// <summary>
        /// Both lockers and both collections are created here, so the popup and lookup methods work
        /// as soon as the view model exists; the ineligible list starts empty until loaded.
        /// </summary>
        public BasketViewModel(INavigation navigation, IInterventionRequestService interventionRequestService, IInstrumentService instrumentService, IScanService scanService, IScanResultsService scanResultsService) : base (instrumentService, scanService, scanResultsService)
        {
            this._interventionRequestService = interventionRequestService;
            this.Navigation = navigation;
            locker = new Locker();
            CommentPopupLocker = new Locker();
            SelectedInstruments = new ObservableCollection<CardItemWithTwoActions>();
            IneligiblesInstrumentsMarquages = new List<string>();

            // CheckInstrument compares the user's access to each instrument against this level.
            AccessLevelRequired = BusinessConstants.InstrumentAccess.C_LEVEL;
        }

        public async Task InitializeIneligiblesInstruments()
        {
            // Loads only while the list is empty; if the service returns an empty list, every
            // later call queries it again.
            if (IneligiblesInstrumentsMarquages.Count == 0)
            {
                await _loadIneligiblesInstrumentsMarquages();
            }

        }
        private async Task _loadIneligiblesInstrumentsMarquages()
        {
            // Replaces the list instance rather than filling the existing one.
            this.IneligiblesInstrumentsMarquages = await this._interventionRequestService.GetIneligiblesInstrumentsMarquages();
        }
        /// <summary>
        /// Core logic for everything that happen when the user scan or type an instrument reference
        /// </summary>
        /// <param name="marquage">barcode</param>
        public override async Task HandleInstrument(string marquage)
        {
            try
            {
                // Reads the status recorded by CheckInstrument through SetLastScan or
                // LastScanStatus; the error, out-of-bound and not-eligible branches leave the
                // basket untouched.
                if (_hasErrorForInterventionRequest.HasFlag(_scanService.LastScanStatus))
                {
                    //nothing to do: errors are ok for add an instrument to basket
                }
                else if (_scanService.LastScanStatus.Equals(ScanResultStatus.OutOfBound))
                {
                    // nothing to do: Don't affect status
                }
                else if (_scanService.LastScanStatus.Equals(ScanResultStatus.Unknown))
                {
                    // nothing to do: Don't affect status
                }
                else if (_scanService.LastScanStatus.Equals(ScanResultStatus.NotEligible))
                {
                }
                else
                {
                    //Success
                    Instrument instrument = _scanService.LastScanInstruments[0];
                    // Only the first entry of LastScanInstruments is used, and it is added only if
                    // its marquage is not already in the basket.
                    AddInstrumentToSelectedInstruments(instrument);
                }

            }
            catch (Exception e)
            {
                // The exception is reported and then rethrown, so the caller still sees the
                // failure.
                ExceptionHandler.HandleException(e);
                throw e;
            }
        }

        public virtual void AddInstrumentToSelectedInstruments(Instrument instrument)
        {
            // Cards are unique by marquage: scanning the same marquage twice still leaves one
            // card.
            if (GetSelectedInstrumentIndex(instrument.Marquage) < 0)
            {
                CardItemWithTwoActions card = CreateNewCardInstrument(instrument);
                this.SelectedInstruments.Add(card);
            }

        }

        /// <summary>
        /// Maps instrument fields onto a card: the marquage goes into TertiaryField, the key used
        /// by GetSelectedInstrumentIndex and GetInstrumentSelectedFromCardList, and an existing
        /// comment into Comment, with a left icon colour that differs depending on whether a
        /// comment is present.
        /// </summary>
        public CardItemWithTwoActions CreateNewCardInstrument(Instrument instrument)
        {
            // Only a missing instrument or marquage yields an empty card with no commands.
            if (instrument == null || instrument.Marquage == null)
            {
                return new CardItemWithTwoActions();
            }

            var instrumentCard = new CardItemWithTwoActions()
            {
                TertiaryField = instrument.Marquage,
                PrimaryField = instrument.Designation,
                SecondaryField = instrument.ReferenceConstructeur,
                QuaternaryField = instrument.Constructeur,
                ImageUrl = instrument.ImageUrl,
                RightIconSource = "md-clear",
                RightIconCommand = this.RemoveInstrumentCommand,
                LeftIconSource = "md-comment",
                LeftIconColor = instrument.Comment == null ? Color.FromHex("#757575") : Color.FromHex("#EF9538"),
                Comment = instrument.Comment
            };
            // Set after the initializer because the lambda captures instrumentCard, which is not
            // assigned until the initializer finishes; the captured card is the one the comment
            // popup edits.
            instrumentCard.LeftIconCommand = new Command(async () => await OpenCommentPopup(instrumentCard));
            return instrumentCard;
        }

        /// <summary>
        /// Checks the user's access level and the instrument's eligibility, and returns the scan's log message
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="scanMethod"></param>
        /// <returns></returns>
        public override async Task<LogMessage> CheckInstrument(Instrument instrument, ScanMethod scanMethod)
        {
            // An access level below AccessLevelRequired is reported as unauthorized and the
            // eligibility check is skipped.
            var instrumentAccessLevel = await _instrumentService.CanUserAccessInstrument(instrument, LoggedUser.user);
            if (instrumentAccessLevel < AccessLevelRequired)
            {
                _scanService.SetLastScan(_scanResultsService.handleResultInterventionActionUnauthorized(instrument.Marquage, scanMethod), ScanResultStatus.InterventionUnauthorized);
                return _scanService.LastScanLogMessage;
            }

            if (!_instrumentService.IsInstrumentEligibleForInterventionRequest(instrument, this.IneligiblesInstrumentsMarquages))
            {
                _scanService.SetLastScan(_scanResultsService.handleResultIneligibleForInterventionRequest(instrument.Marquage, scanMethod), ScanResultStatus.NotEligible);
                return _scanService.LastScanLogMessage;
            }

            // Success only sets the status; the success log message is built and returned without
            // SetLastScan, unlike the two failure paths.
            _scanService.LastScanStatus = ScanResultStatus.Success;
            return _scanResultsService.handleResultSuccess(instrument.Marquage, scanMethod);
        }

        public void RemoveInstrumentFromSelected(string barcode)
        {
            // An unknown barcode gives -1 and nothing is removed.
            var index = GetSelectedInstrumentIndex(barcode);
            if (index >= 0)
            {
                SelectedInstruments.RemoveAt(index);
            }
        }

        public async Task OpenCommentPopup(CardItemWithTwoActions instrumentCard)
        {
            try
            {
                // The popup opens only when doLock returns true; unlock then runs on the popup's
                // OnClose, or in the catch if building or pushing it throws, after which the
                // exception is rethrown.
                if (CommentPopupLocker.doLock())
                {
                    var requestEditCommentPopUp = new InterventionRequest_EditComment(instrumentCard);
                    requestEditCommentPopUp.OnClose += () => { CommentPopupLocker.unlock(); };
                    await Navigation.PushPopupAsync(requestEditCommentPopUp, false);
                }
            }
            catch (Exception)
            {
                CommentPopupLocker.unlock();
                throw;
            }
        }

        public int GetSelectedInstrumentIndex(string marquage)
        {
            // Linear scan returning the first card whose TertiaryField equals the marquage, or -1
            // when none does.
            for (var j = 0; j < this.SelectedInstruments.Count; j++)
            {
                if (SelectedInstruments.ElementAt(j).TertiaryField == marquage)
                {
                    return j;
                }
            }

            return -1;
        }

        /// <summary>
        /// Fetches the instruments again from the service by the cards' marquages and copies each
        /// card's comment onto its instrument. With cards A and B and comment "x" only on B, the
        /// result holds A with a null comment and B with "x", in the order the service returns
        /// them.
        /// </summary>
        public async Task<List<Instrument>> GetInstrumentSelectedFromCardList()
        {
            List<string> marquages = SelectedInstruments.Select(i => i.TertiaryField).ToList();
            List<Instrument> instruments = await _instrumentService.GetInstrumentsByMarquages(marquages);
            List<Instrument> instrumentsToSend = new List<Instrument>();
            foreach (Instrument instrument in instruments)
            {
                // FirstOrDefault with ?. leaves the comment null when no card has this marquage.
                string comment = SelectedInstruments.FirstOrDefault(i => i.TertiaryField == instrument.Marquage)?.Comment;
                instrument.Comment = comment;

                instrumentsToSend.Add(instrument);
            }
            return instrumentsToSend;
        }

        public async Task HandleRemoveActionButton(string barcode)
        {
            try
            {
                // Nothing happens when doLock returns false. Every path that takes the lock
                // releases it: the early return, OnValidate after the removal, OnCancel, and the
                // catch.
                if (locker.doLock())
                {
                    // An empty barcode releases the locker and returns.
                    if (string.Empty == barcode)
                    {
                        locker.unlock();
                        return;
                    }
                    // Only the empty string returns early; a null barcode still reaches the popup.
                    var requestRemoveInstrumentPopUp = new ConfirmationPopup(AppResources.WARNING, AppResources.POPUP_MESSAGE_DELETE_INSTRUMENT_INVENTORY, "", "");
                    requestRemoveInstrumentPopUp.OnValidate += () =>
                    {
                        this.RemoveInstrumentFromSelected(barcode);
                        locker.unlock();
                    };
                    requestRemoveInstrumentPopUp.OnCancel += () => { locker.unlock(); };
                    await Navigation.PushPopupAsync(requestRemoveInstrumentPopUp);
                }
            }
            catch (Exception e)
            {
                // Unlike HandleInstrument, the error is handled here and not rethrown.
                locker.unlock();
                ExceptionHandler.HandleException(e);
            }
        }
    }
}
