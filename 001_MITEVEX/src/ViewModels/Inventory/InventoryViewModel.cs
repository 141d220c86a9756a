/*
 * Runs an inventory session with two card lists: instruments still to check and instruments
 * already scanned, both stored per user login through the inventory service. Initialize either
 * takes the cards it is given, marks them "none" and saves them, or, given null, rebuilds both
 * lists from stored entries. An entry with an empty QuaternaryField is treated as still to check.
 * Scans arrive through the base ScannableViewModel at CheckInstrument and HandleInstrument. These
 * move a matching card to the scanned list, or build a card for an instrument that was not
 * expected, and then save it or update its stored status. ValidateInventory hands the scanned
 * entries to a confirmation popup, whose callback clears the scanned list and deletes validated
 * entries.
 */
using System;
using MITEVEX.Constants;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.Views.Components;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MITEVEX.Exceptions;
using MITEVEX.ViewModels.Components;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Inventory
{
    public class InventoryViewModel : ScannableViewModel
    {
        INavigation _navigation;
        IInventoryService _inventoryService;
        IPageService _pageService;

        private int _instrumentsTotalCount;
        public int InstrumentsTotalCount
        {
            get => _instrumentsTotalCount;
            set => SetValue(ref _instrumentsTotalCount, value);
        }
        
        private ObservableCollection<CardItem> _initialListInstruments;
        public ObservableCollection<CardItem> InitialListInstruments
        {
            get => _initialListInstruments;
            set
            {
                SetValue(ref _initialListInstruments, value);
                // Each collection assigned here gets its own handler, so InstrumentsTotalCount
                // keeps tracking after Initialize replaces the list.
                InitialListInstruments.CollectionChanged += (s, e) =>
                {
                    CountTotalInstruments();
                };
            }
        }

        // Modification popup data.
        public string User { get; set; }

        public string Localisation { get; set; }

        /// <summary>
        /// Chooses which list GetSelectedInstrumentIndex and RemoveInstrumentFromSelected work on:
        /// true for the to-check list, false for the scanned list.
        /// </summary>
        public bool ToCheck { get; set; }

        public ICommand EditDataCommand { get; set; }
        public ICommand ValidateInventoryCommand { get; set; }


        /// <summary>
        /// Scan statuses that make HandleInstrument return without moving or creating any card.
        /// </summary>
        private ScanResultStatus HasErrorForInventory =
            ScanResultStatus.Empty |
            ScanResultStatus.Duplicate |
            ScanResultStatus.Unknown |
            ScanResultStatus.Archived |
            ScanResultStatus.InterventionUnauthorized;

        public InventoryViewModel(IInventoryService inventoryService, IInstrumentService instrumentService, IScanService scanService, IScanResultsService scanResultsService, INavigation navigation, IPageService pageService) : 
            base(instrumentService, scanService, scanResultsService)
        {
            
            _navigation = navigation;
            _inventoryService = inventoryService;
            _pageService = pageService;
            
            InstrumentsTotalCount = 0;
            ScannedInstrumentsCount = 0;
            ToCheck = true;
            InitialListInstruments = new ObservableCollection<CardItem>();

            EditDataCommand = new Command(async () => { await EditData(); });
            
            ValidateInventoryCommand = new Command(async () => { await ValidateInventory(); });

            // Compared in CheckInstrument with the access level the user has on the scanned
            // instrument.
            AccessLevelRequired = BusinessConstants.InstrumentAccess.C_LEVEL;

            scanService.CallerName = GetType().Name;
            
            // Subscribes to the collection present at construction; Initialize subscribes again
            // when it replaces ScannedInstruments.
            ScannedInstruments.CollectionChanged += (s, e) => { CountTotalInstruments(); };
        }
        
        

        public async Task EditData()
        {
            // The popup starts from the current values and writes the edited ones back on
            // validation; ValidateInventory passes them to the confirmation popup.
            ModificationDataPopup modificationDataPopup = new ModificationDataPopup(User, Localisation);

            modificationDataPopup.OnValidate += (user, localisation) =>
            {
                User = user;
                Localisation = localisation;
            };

            await _navigation.PushPopupAsync(modificationDataPopup, false);
        }

        public async Task ValidateInventory()
        {
            PopupPage page;
            // With nothing scanned, an error popup is shown instead of the confirmation.
            if (ScannedInstrumentsCount == 0)
            {
                page = new InformativePopup(AppResources.ERROR_MESSAGE_TITLE, AppResources.INTERVENTION_REQUEST_NO_INSTRUMENT_SELECTED); 
            }
            else
            {
                List<InstrumentsInventory> CopiesInstrumentInventories = new List<InstrumentsInventory>();
                foreach (CardItem instrumentInventory in ScannedInstruments)
                {
                    // Cards marked out of bound are left out of the entries sent for confirmation.
                    if (instrumentInventory.QuaternaryField != AppResources.INVENTORY_STATE_OUT_OF_BOUND)
                        CopiesInstrumentInventories.Add(InstrumentsInventory.FromCardItem(instrumentInventory,LoggedUser.user.Login));
                }
                page = _pageService.CreateConfirmInventoryPopup(CopiesInstrumentInventories, Localisation, User,
                    async () =>
                {
                    // Runs only after confirmation: it empties the in-memory scanned list, then
                    // deletes the validated stored entries for this login.
                    ScannedInstruments.Clear();
                    await _inventoryService.DeleteValidated(LoggedUser.user.Login); 
                }
                    );
            }

            await _navigation.PushPopupAsync(page);
        }

        public override async Task HandleInstrument(string marquage)
        {
            Instrument instrument = await _instrumentService.GetInstrumentByMarquage(marquage, ScanService.BarcodeTypeToSearch.All,true);
            // The status checked here is the scan service's last status, which CheckInstrument
            // sets to Success or InterventionUnauthorized.
            if (HasErrorForInventory.HasFlag(_scanService.LastScanStatus))
                return;
            // The marking match ignores case; the card's own marking is then used to remove and
            // store it.
            var cardToMove =
                InitialListInstruments.FirstOrDefault(i => i.TertiaryField.ToLower().Equals(instrument.Marquage.ToLower()));
                    
            // A card found in the to-check list is "expected". Otherwise a new card is built from
            // the first instrument of the last scan, keeping its Etat in ExtraData. Its status
            // depends on whether the scan was out of bound.
            if (cardToMove != null)
            {
                InventoryStatus = "expected";
            }
            else
            {
                Instrument scannedInstrument = _scanService.LastScanInstruments[0];
                cardToMove = new CardItem
                {
                    TertiaryField = scannedInstrument.Marquage,
                    PrimaryField = scannedInstrument.Designation,
                    SecondaryField = scannedInstrument.ReferenceConstructeur,
            };
                cardToMove.ExtraData.Add("Etat", scannedInstrument.Etat);
                if (_scanService.LastScanStatus.Equals(ScanResultStatus.OutOfBound))
                {
                    InventoryStatus = "unexpected_and_out_of_bound";
                }
                else
                {
                    InventoryStatus = "unexpected_and_in_bound";
                }
            }
            // The card's marking is used, not the marking that was passed in: the card found in the
            // to-check list, or the new one holding the last scan's marking.
            await _moveInstrumentToVerified(cardToMove, InventoryStatus, cardToMove.TertiaryField);
            
        }

        /// <summary>
        /// Returns the unauthorized log and records that status when the user's access level is
        /// below AccessLevelRequired. Otherwise the status is set to Success and a success log is
        /// returned.
        /// </summary>
        public override async Task<LogMessage> CheckInstrument(Instrument instrument, Scan.ScanMethod scanMethod)
        {
            if (await _instrumentService.CanUserAccessInstrument(instrument,LoggedUser.user) < AccessLevelRequired)
            {
                _scanService.SetLastScan(_scanResultsService.handleResultInterventionActionUnauthorized(instrument.Marquage, scanMethod),ScanResultStatus.InterventionUnauthorized);
                return _scanService.LastScanLogMessage;
            }
            
            _scanService.LastScanStatus = ScanResultStatus.Success;
            return _scanResultsService.handleResultSuccess(instrument.Marquage, scanMethod);
        }

        public async void Initialize(List<CardItem> instruments)
        {
            if(instruments==null)
            {

                List<CardItem> allInventories =
                    await _inventoryService.GetAllInventories(LoggedUser.user.Login,-1,-1);
                List<CardItem> listInstrumentsInventory = new List<CardItem>();
                List<CardItem> listInstrumentsScanned = new List<CardItem>();

                foreach (CardItem item in allInventories)
                {
                    item.RightIconCommand = new Command<string>(async (barcode) =>
                    {
                        await StartPopupToRemoveInstrument(barcode);
                    });
                    // An empty QuaternaryField marks an entry not yet scanned. It gets a check
                    // command and goes to the to-check list. Scanned entries get no main command.
                    if (item.QuaternaryField == string.Empty)
                    {
                        item.MainIconCommand = new Command(async (barcode) => { await HandleCheckInstrument(barcode.ToString()); });
                        listInstrumentsInventory.Add(item);
                    }
                    else
                    {
                        listInstrumentsScanned.Add(item);
                        item.MainIconCommand = null;
                    }
                }

                // Assigning through the property subscribes the total count to the new collection.
                InitialListInstruments = new ObservableCollection<CardItem>(listInstrumentsInventory);
                ScannedInstruments = new ObservableCollection<CardItem>(listInstrumentsScanned);

                CountScannedInstrument();
                CountTotalInstruments();
                // The fresh ScannedInstruments collection needs its own handler; the one added in
                // the constructor was on the replaced collection.
                ScannedInstruments.CollectionChanged += (s, e) => { CountTotalInstruments(); };
            }
            else
            {
                foreach (CardItem instrument in instruments)
                {
                    // Given cards are marked "none", wired with remove and check commands, added,
                    // and then all saved together.
                    InstrumentsInventory.SetStatusElement("none", instrument);
                    instrument.RightIconCommand = new Command<string>(async (barcode) =>
                    {
                        await StartPopupToRemoveInstrument(barcode);
                    });
                    instrument.MainIconCommand = new Command(async (barcode) => { await HandleCheckInstrument(barcode.ToString()); });
                    InitialListInstruments.Add(instrument);
                }
                
                await _inventoryService.SaveInstrumentsInventory(InitialListInstruments.ToList(),
                    LoggedUser.user.Login);
            }

        }

        /// <summary>
        /// The manual check asks for confirmation, then goes through CheckAndHandleBarcode as a
        /// quick scan searched by marking, the same path as a real scan.
        /// </summary>
        private async Task HandleCheckInstrument(string marquage)
        {
             ConfirmationPopup confirmationPopup = 
                new ConfirmationPopup(AppResources.CONFIRMATION, 
                AppResources.POPUP_MESSAGE_CONFIRM_CHECK_INVENTORY, "", "");

            confirmationPopup.OnValidate += async () =>
            {
                await CheckAndHandleBarcode(marquage, Scan.ScanMethod.QUICKSCAN, ScanService.BarcodeTypeToSearch.Marquage);
            };
            
            await _navigation.PushPopupAsync(confirmationPopup); 
        }
        protected void CountTotalInstruments()
        {
                InstrumentsTotalCount = InitialListInstruments.Count + ScannedInstruments.Count;
        }

        /// <summary>
        /// Searches the list chosen by ToCheck with an exact, case-sensitive marking match. It
        /// returns the first index found, or -1.
        /// </summary>
        protected int GetSelectedInstrumentIndex(string marquage)
        {
                ObservableCollection<CardItem> toSearch = ToCheck ? InitialListInstruments : ScannedInstruments;

                for (int i = 0; i < toSearch.Count; i++)
                {
                    if (toSearch.ElementAt(i).TertiaryField == marquage)
                    {
                        return i;
                    }
                }

                return -1;
        }

        public async Task StartPopupToRemoveInstrument(string barcode)
        {
            // An empty barcode is ignored without showing the popup.
            if (String.Empty == barcode)
                return;

            ConfirmationPopup confirmationPopup =
                new ConfirmationPopup(AppResources.WARNING,
                    AppResources.POPUP_MESSAGE_DELETE_INSTRUMENT_INVENTORY, "", "");

            confirmationPopup.OnValidate += async () =>
            {
                await RemoveInstrumentFromSelected(barcode);
            };

            await _navigation.PushPopupAsync(confirmationPopup);
        }

        public async Task RemoveInstrumentFromSelected(string barcode)
        {
            try
            {
                int index = GetSelectedInstrumentIndex(barcode);

                // When the marking is not found, no card is removed and no stored entry is
                // deleted.
                if (index >= 0)
                {
                    if (ToCheck)
                    {
                        InitialListInstruments.RemoveAt(index);
                    }
                    else
                    {
                        ScannedInstruments.RemoveAt(index);
                    }

                    await _inventoryService.DeleteInventory(barcode, LoggedUser.user.Login);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }

        public async Task ResetDatabase()
        {
            await _inventoryService.ResetDatabase();
        }

        /// <summary>
        /// The card gets a remove command, its status is set, and the check command is removed. It
        /// is added to the scanned list before any card with the same marking leaves the to-check
        /// list. Removal does nothing when no card matches.
        /// </summary>
        private async Task _moveInstrumentToVerified(CardItem instrumentCard, string verifiedStatus, string marquage)
        {
            instrumentCard.RightIconCommand = new Command<string>(async (barcode) =>
            {
                await StartPopupToRemoveInstrument(barcode);
            });
            InstrumentsInventory.SetStatusElement(verifiedStatus, instrumentCard);
            instrumentCard.MainIconCommand = null;
            ScannedInstruments.Add(instrumentCard);
            InitialListInstruments.Remove(InitialListInstruments.FirstOrDefault(i => i.TertiaryField == marquage));
            // Cards that were not expected are new and so are saved whole. Expected cards already
            // have a stored entry, so only its status is updated.
            if (verifiedStatus != "expected")
            {
                await _inventoryService.SaveInstrumentsInventory(
                    new List<CardItem>()
                    {
                        instrumentCard
                    }, LoggedUser.user.Login);
            }
            else
            {
                await _inventoryService.UpdateInstrumentInventoryStatus(marquage, verifiedStatus, LoggedUser.user.Login);
            }
        }


    } 
}
