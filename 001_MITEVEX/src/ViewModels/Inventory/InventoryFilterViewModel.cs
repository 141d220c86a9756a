/*
 * Builds the paged list of instrument cards shown before an inventory starts, and gathers the full
 * filtered set for the inventory tab. LoadInstruments first asks the inventory service whether the
 * logged user has an inventory in progress. If so, cards come from the inventory service's stored
 * entries; otherwise they come from the instrument service under the current filter criteria, ten
 * at a time. Both sources use ViewElementsList.Count as the paging offset, so a reload clears the
 * list first. FirstAppearing is the reload flag: reset or HandleNewFilteringCriterias sets it, and
 * LoadInstruments acts on it and then clears it.
 */
using System;
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.ViewModels.Components;
using Acr.UserDialogs;
using Autofac;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MITEVEX.ViewModels.Filtering;
using MITEVEX.Views.Intervention.InventoryIntervention;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Inventory
{
    public class InventoryFilterViewModel : FavoritableListViewModel 
    {
        IInstrumentService _instrumentService;
        IInventoryService _inventoryService;
        IUserDialogs _userDialogs;
        INavigation _navigation;
        /// <summary>
        /// Refreshed at the start of every LoadInstruments call, and read by paging and by
        /// GoToVerificationInventoryPage to choose between stored entries and the filtered
        /// instrument query.
        /// </summary>
        public bool InventoryInProgress = false;
        private ObservableCollection<CardItem> _viewElementsList;
        public ObservableCollection<CardItem> ViewElementsList
        {
            get => _viewElementsList;
            set => SetValue(ref _viewElementsList, value);
        }
        private int _instrumentsTotalCount;

        public int InstrumentsTotalCount
        {
            get => _instrumentsTotalCount;
            set => SetValue(ref _instrumentsTotalCount, value);
        }

        /// <summary>
        /// When true, the next LoadInstruments clears the cards and loads from the start;
        /// LoadInstruments sets it back to false whether or not it reloaded.
        /// </summary>
        private bool firstAppearing;
        public bool FirstAppearing
        {
            get => firstAppearing;
            set => SetValue(ref firstAppearing, value);
        }
        /// <summary>
        /// Total for the current source, compared with ViewElementsList.Count in
        /// GoToVerificationInventoryPage to decide whether more instruments must be fetched.
        /// </summary>
        private int instrumentsCount;
        public int InstrumentsCount
        {
            get => instrumentsCount;
            set => SetValue(ref instrumentsCount, value);
        }

        public ICommand RefreshInstruments { get; set; }

        private bool _isRefreshing;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }

        private bool _isMyInstrumentsOrderedByVerificationDate;

        public bool IsMyInstrumentsOrderedByVerificationDate
        {
            get => _isMyInstrumentsOrderedByVerificationDate;
            set => SetValue(ref _isMyInstrumentsOrderedByVerificationDate, value);
        }

        public InventoryFilterViewModel(
            IInstrumentService instrumentService,
            INavigation navigation,
            IInventoryService inventoryService,
            IUserDialogs userDialogs,
            IAppColorService colorService
        ) : base(instrumentService, colorService, navigation)
        {
            _navigation = navigation;
            _instrumentService = instrumentService;
            _inventoryService = inventoryService;
            _userDialogs = userDialogs;
            ViewElementsList = new ObservableCollection<CardItem>();
            // Appends the next page after the cards already loaded and does not clear them, so
            // repeated calls keep extending the list.
            RefreshInstruments = new Command(async () => { await _refreshInstrumentList(); });
            IsMyInstrumentsOrderedByVerificationDate = false;
        }

        public async Task LoadInstruments(bool reset = false)
        {
            // Queried on every call, even when no reload follows, so the mode can change while the
            // shown cards stay as they were.
            InventoryInProgress = await _inventoryService.HasInventoryInProgress(LoggedUser.user.Login);
            if (reset)
            {
                FirstAppearing = true;
            }
                
            if (FirstAppearing)
            {
                IsRefreshing = true;
                // Clearing before loading matters because paging uses ViewElementsList.Count
                // as the offset. A stale list would skip the first instruments of the new
                // filter, or of the inventory in progress.
                ViewElementsList.Clear();
                // With an inventory in progress, the total is set by
                // _setItemsListFromLocalDatabase. Otherwise the filtered count is fetched before
                // the first page.
                if (InventoryInProgress)
                {
                    await _setItemsListFromLocalDatabase();
                }
                else
                {
                    InstrumentsCount = await _instrumentService.GetInstrumentsCountAsync(LoggedUser.user, FilterCriterias, true);
                    await _refreshInstrumentList();
                }
            }
            // Cleared whatever happened, so later calls only refresh the in-progress flag until a
            // reset or new criteria set it again.
            FirstAppearing = false;
            IsRefreshing = false;
        }

        /// <summary>
        /// Appends one page using the current card count as offset; for example, with 20 cards
        /// shown it asks for ten starting at 20. Errors go to ExceptionHandler, and IsRefreshing is
        /// reset in every case.
        /// </summary>
        private async Task _refreshInstrumentList()
        {
                    try
                    {
                        IsRefreshing = true;
                        if (InventoryInProgress)
                        {
                            await _setItemsListFromLocalDatabase();
                        }
                        else
                        {
                            IEnumerable<Instrument> instruments = await _instrumentService.GetInstrumentsAsync(
                                ViewElementsList.Count,
                                10,
                                LoggedUser.user,
                                FilterCriterias, IsMyInstrumentsOrderedByVerificationDate
                            );

                            foreach (Instrument instrument in instruments)
                            {
                                CardItem cardItem = new CardItem()
                                {
                                    PrimaryField = instrument.Designation,
                                    SecondaryField = instrument.ReferenceConstructeur,
                                    TertiaryField = instrument.Marquage,
                                    ImageUrl = instrument.ImageUrl,
                                    IconIsImage = true,
                                    QuaternaryField = instrument.Constructeur,
                                    RightIconSource = GetFavoriteIcon(instrument.Favorite),
                                    RightIconColor = GetFavoriteIconColor(instrument.Favorite)
                                };
                                // The favourite command is bound to the card itself, so it can
                                // only be assigned once the card exists.
                                cardItem.RightIconCommand = GetFavoriteIconCommand(cardItem);
                                ViewElementsList.Add(cardItem);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.HandleException(e);
                    }
                    finally
                    {
                        IsRefreshing = false;
                    }
        }

        /// <summary>
        /// Pages the stored inventory entries other than unexpected ones, ten from the current
        /// offset. Each card is completed with image, favourite icon and manufacturer from the
        /// instrument looked up by its marking in TertiaryField. The total is then re-read from the
        /// store.
        /// </summary>
        private async Task _setItemsListFromLocalDatabase()
        {
            List<CardItem> listCardItem =
                await _inventoryService.GetAllInventoriesExceptUnexpectedOnes(LoggedUser.user.Login, ViewElementsList.Count,
                    10);
            
            foreach (CardItem item in listCardItem)
            {
                Instrument instrument =
                    await _instrumentService.GetInstrumentByMarquage(item.TertiaryField,
                        ScanService.BarcodeTypeToSearch.Marquage, true);
                item.ImageUrl = instrument.ImageUrl;
                item.IconIsImage = true;
                item.RightIconSource = GetFavoriteIcon(instrument.Favorite);
                item.RightIconColor = GetFavoriteIconColor(instrument.Favorite);
                item.QuaternaryField = instrument.Constructeur;
                item.RightIconCommand = GetFavoriteIconCommand(item);
                ViewElementsList.Add(item);
            }

            InstrumentsCount = await _inventoryService.GetCountInventoryExceptUnexpectedOnes(LoggedUser.user.Login);
        }

        public async Task GoToVerificationInventoryPage()
        {
            try
            {
                _userDialogs.ShowLoading(AppResources.LOADING_MESSAGE_LOADING);
                InventoryTab inventoryTab;
                if (InventoryInProgress)
                {
                    // With an inventory already in progress, the tab is given no list and no cards
                    // are built here.
                    inventoryTab = new InventoryTab(null);
                }
                else
                {
                    List<CardItem> filtredItemList = new List<CardItem>();
                    foreach (CardItem item in ViewElementsList)
                    {
                        // Cards already loaded go in first through Copy(), keeping their display
                        // order; instruments not yet paged in are appended after them.
                        filtredItemList.Add(item.Copy());
                    }

                    if (ViewElementsList.Count < InstrumentsCount)
                    {
                        int limitInstrumentToFetch = 900;
                        int totalCountInstruments = InstrumentsCount;
                        // Batch size is the smaller of 900 and the total. For example, with a
                        // total of 2000 and 30 loaded, requests start at offsets 30, 930 and 1830,
                        // each for 900. With a total of 500 and 10 loaded, one request asks for
                        // 500 at offset 10.
                        int currentCountInstruments =
                            limitInstrumentToFetch >
                            totalCountInstruments
                                ? totalCountInstruments
                                : limitInstrumentToFetch;

                        for (int i = ViewElementsList.Count;
                            i < totalCountInstruments;
                            i += limitInstrumentToFetch)
                        {
                            IEnumerable<Instrument> instruments = await _instrumentService.GetInstrumentsAsync(i,
                                currentCountInstruments, 
                                LoggedUser.user,
                                FilterCriterias, IsMyInstrumentsOrderedByVerificationDate);

                            foreach (Instrument instrument in instruments)
                            {
                                // These extra cards carry only text fields: no image, favourite
                                // icon or command, unlike the paged cards.
                                filtredItemList.Add(new CardItem()
                                {
                                    PrimaryField = instrument.Designation,
                                    TertiaryField = instrument.Marquage,
                                    SecondaryField = instrument.ReferenceConstructeur,
                                    QuaternaryField = instrument.Constructeur,
                                });
                            }
                        }
                    }
                    inventoryTab = new InventoryTab(filtredItemList);
                }

                await _navigation.PushAsync(inventoryTab);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // The loading dialog is hidden even when fetching or navigation throws.
                _userDialogs.HideLoading();
            }
        }

        public async Task EmptyInventory()
        {
            await _inventoryService.ResetDatabase();
        }

        /// <summary>
        /// Only stores the criteria and raises the reload flag; the list is rebuilt on the next
        /// LoadInstruments call.
        /// </summary>
        public override void HandleNewFilteringCriterias(List<IFilteringCriteria> filterCriterias)
        {
            ValidatedFilterCriterias = filterCriterias;
            FirstAppearing = true;
        }
    }
}
