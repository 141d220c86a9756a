/*
 * Lists instruments eligible for an intervention request, page by page under the current filters,
 * with per-card selection plus select-all and deselect-all. The selection lives in
 * SelectedInstruments, a copy of the basket list passed in. Either bulk flag stays active once
 * set, so pages loaded later follow the same choice, and
 * AddSelectedSearchedInstrumentsToSelectedInstruments applies it to instruments not yet loaded
 * before returning the selection. New filter criteria only mark the list for reload, which
 * InitializeSearch carries out.
 */
using MITEVEX.Constants;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;
using static MITEVEX.Models.Scan;
using MITEVEX.Services;
using MITEVEX.ViewModels.Filtering;
using MITEVEX.Views.InterventionRequest;
using Autofac;
using Plugin.Iconize;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.InterventionRequest
{
    public class SearchPageViewModel : FilterableViewModel
    {
        /// <summary>
        /// Page size for each RefreshInstrumentsList call.
        /// </summary>
        private const int LimitToDisplay = 10;
        /// <summary>
        /// Both bulk flags start false; SelectAllSearchedInstrumentsFunc and
        /// DeselectAllSearchedInstrumentsFunc each set one and clear the other, so they are never
        /// both true after either call.
        /// </summary>
        public bool _allSelectedEnable = false;
        private bool _allDeselectedEnable = false;

        private readonly IInstrumentService _instrumentService;
        private readonly IInterventionRequestService _interventionRequestService;
        private IConnectivityChecker _connectivityChecker;
        private IScanResultsService _scanResultsService;

        private bool _isRefreshing = false;

        public bool IsRefreshing
        {
            get
            {
                return this._isRefreshing;
            }
            set
            {
                SetValue(ref _isRefreshing, value);
            }
        }

        /// <summary>
        /// Starts true so the first InitializeSearch loads; HandleNewFilteringCriterias sets it
        /// again.
        /// </summary>
        public bool ReloadSearchedInstruments { get; set; }

        public ICommand SelectAllSearchedInstruments { get; set; }
        public ICommand DeselectAllSearchedInstruments { get; set; }
        public ICommand RefreshInstrumentsCommand { get; set; }

        private ObservableCollection<CheckableCardItem> _searchedInstrumentsViewElements;
        public ObservableCollection<CheckableCardItem> SearchedInstrumentsViewElements
        {
            get
            {
                return _searchedInstrumentsViewElements;
            }
            set
            {
                SetValue(ref _searchedInstrumentsViewElements, value);
            }
        }

        private List<Instrument> _selectedInstruments;
        public List<Instrument> SelectedInstruments
        {
            get
            {
                return _selectedInstruments;
            }
            set
            {
                SetValue(ref _selectedInstruments, value);
            }
        }

        /// <summary>
        /// Same list instance the caller passed in, kept by reference.
        /// </summary>
        private List<Instrument> _selectedInstrumentsBasketList;

        /// <summary>
        /// Total of eligible instruments under the filters; it stops paging and sizes the final
        /// fetch.
        /// </summary>
        private int _searchedInstrumentsCount;
        public int SearchedInstrumentsCount
        {
            get
            {
                return _searchedInstrumentsCount;
            }
            set
            {
                SetValue(ref _searchedInstrumentsCount, value);
            }
        }

        public SearchPageViewModel(List<Instrument> selectedInstrumentsBasketList, IInstrumentService instrumentService, IInterventionRequestService interventionRequest, IScanResultsService scanResultsService, IConnectivityChecker connectivityChecker, INavigation navigation) : base(navigation)
        {
            this._interventionRequestService = interventionRequest;
            this._instrumentService = instrumentService;
            this._scanResultsService = scanResultsService;
            this._connectivityChecker = connectivityChecker;
            SearchedInstrumentsViewElements = new ObservableCollection<CheckableCardItem>();
            // A new list is filled from the basket list, so selection changes here do not alter
            // the caller's list; a null basket list makes AddRange throw.
            _selectedInstruments = new List<Instrument>();
            _selectedInstruments.AddRange(selectedInstrumentsBasketList);
            _selectedInstrumentsBasketList = selectedInstrumentsBasketList;

            SelectAllSearchedInstruments = new Command(SelectAllSearchedInstrumentsFunc);
            DeselectAllSearchedInstruments = new Command(DeselectAllSearchedInstrumentsFunc);
            RefreshInstrumentsCommand = new Command(async () => await RefreshInstrumentsList());

            ReloadSearchedInstruments = true;


            // Added at construction, so it is part of FilterCriterias for both the count and every
            // page query.
            FilterCriterias.Add(new InterventionRequestMandatoryFilterCriterias());
        }

        /// <summary>
        /// Appends one card per non-null instrument; a null list is ignored. Selection state comes
        /// from the current selection or from a matching marquage already listed, and an active
        /// select/deselect-all overrides both and updates the selection.
        /// </summary>
        public void AddSearchedInstruments(List<Instrument> newInstruments)
        {
            if (newInstruments == null)
            {
                return;
            }

            foreach (var instrument in newInstruments)
            {
                if (instrument == null)
                {
                    continue;
                }
                // A card already listed under the same marquage, or an instrument equal to one in
                // the selection, starts selected.
                var isSelected = IsInstrumentSelectedSearched(instrument.Marquage);
                if (!isSelected)
                    isSelected = SelectedInstruments.Contains(instrument);

                var card = new CheckableCardItem(instrument.Designation, instrument.Marquage, instrument.Constructeur, instrument.ReferenceConstructeur, isSelected, instrument);
                // The bulk flags are applied after the computed state, so they override it and
                // also bring the selection list in line.
                if (_allSelectedEnable)
                {
                    card.IsSelected = true;
                    if (!SelectedInstruments.Contains(instrument))
                        SelectedInstruments.Add(instrument);
                }

                if (_allDeselectedEnable)
                {
                    card.IsSelected = false;
                    SelectedInstruments.Remove(instrument);
                }

                SearchedInstrumentsViewElements.Add(card);
            }
        }
        public async Task InitializeSearch()
        {
            if (ReloadSearchedInstruments)
            {
                // Clearing first matters because RefreshInstrumentsList uses the card count as its
                // offset, so the reload starts from zero.
                SearchedInstrumentsViewElements.Clear();
                SearchedInstrumentsCount = await _interventionRequestService.GetElligibleInstrumentsCount(FilterCriterias);
                await RefreshInstrumentsList();
            }
            // Reset on every call, so returning without new filters keeps the cards already
            // loaded.
            ReloadSearchedInstruments = false;
        }
        private async Task RefreshInstrumentsList()
        {
            try
            {
                // All pages are loaded; the finally block still resets IsRefreshing.
                if (SearchedInstrumentsViewElements.Count == SearchedInstrumentsCount)
                    return;

                IsRefreshing = true; //start the loading
                // With 23 eligible and 20 cards shown, the request starts at offset 20 with limit
                // 10, covering the remaining 3.
                int offset = SearchedInstrumentsViewElements.Count;
                int limit = LimitToDisplay;

                AddSearchedInstruments(await _instrumentService.GetInstrumentForInterventionRequest(offset, limit, FilterCriterias));
            }
            catch (Exception e)
            {
                // Errors are reported and not rethrown; a failed fetch adds no cards.
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                IsRefreshing = false;   //stop the loading
            }

        }

        public async Task<List<Instrument>> AddSelectedSearchedInstrumentsToSelectedInstruments()
        {
            // Without a bulk flag, the selection is returned unchanged.
            if (this._allSelectedEnable || this._allDeselectedEnable)
            {
                int offset, limit;
                if (SearchedInstrumentsViewElements.Count < SearchedInstrumentsCount)
                {
                    offset = SearchedInstrumentsViewElements.Count;
                    // The limit is the full total rather than the remaining count, which is always
                    // enough to cover the rest: with 35 eligible and 10 loaded, the request starts
                    // at 10 with limit 35.
                    limit = SearchedInstrumentsCount;
                    List<Instrument> allInstruments = await _instrumentService.GetInstrumentForInterventionRequest(offset, limit, FilterCriterias);


                    // These instruments get no cards; only the selection list changes.
                    if (this._allSelectedEnable)
                        SelectedInstruments.AddRange(allInstruments.Where(x => !SelectedInstruments.Contains(x)).ToList());
                    else if (this._allDeselectedEnable)
                        SelectedInstruments.RemoveAll(x => allInstruments.Contains(x));

                }

            }

            // The list instance held by the view model is returned, not a copy.
            return this.SelectedInstruments;
        }

        public async Task<bool> GetAccessLevelRight(Instrument instrument)
        {
            var instrumentAccessLevel = await _instrumentService.CanUserAccessInstrument(instrument, LoggedUser.user);
            // Uses the fixed C_LEVEL threshold; on failure the unauthorized result is produced
            // with ScanMethod.NONE, its return value is dropped, and false is returned.
            if (instrumentAccessLevel < BusinessConstants.InstrumentAccess.C_LEVEL)
            {
                this._scanResultsService.handleResultInterventionActionUnauthorized(instrument.Marquage, ScanMethod.NONE);
                return false;
            }
            return true;
        }

        public async Task<Instrument> GetInstrumentByMarquage(string marquage)
        {
            return await _instrumentService.GetInstrumentByMarquage(marquage, ScanService.BarcodeTypeToSearch.Marquage, true);
        }

        /// <summary>
        /// make some checks to know whether or not the instrument's reference is to be add to the selected instruments
        /// </summary>
        /// <param name="marquage">instrument's references</param>
        /// <returns>true if is selected, false else</returns>
        private bool IsInstrumentSelectedSearched(string marquage)
        {
            return SearchedInstrumentsViewElements.Any(i => i.SecondaryText == marquage);
        }

        public void SelectAllSearchedInstrumentsFunc()
        {
            // Select-all stays on, so AddSearchedInstruments and the final fetch extend it to
            // instruments loaded later.
            this._allSelectedEnable = true;
            this._allDeselectedEnable = false;
            foreach (CheckableCardItem itemViewModel in SearchedInstrumentsViewElements)
            {
                itemViewModel.IsSelected = true;
                // An instrument already selected is not added twice.
                if (!SelectedInstruments.Contains((Instrument)(itemViewModel.Model)))
                    SelectedInstruments.Add((Instrument)(itemViewModel.Model));
            }
        }

        public void DeselectAllSearchedInstrumentsFunc()
        {
            this._allSelectedEnable = false;
            // Deselect-all stays on, so later pages and the final fetch also drop their
            // instruments from the selection.
            this._allDeselectedEnable = true;
            foreach (CheckableCardItem itemViewModel in SearchedInstrumentsViewElements)
            {
                itemViewModel.IsSelected = false;
                if (SelectedInstruments.Contains((Instrument)(itemViewModel.Model)))
                    SelectedInstruments.Remove((Instrument)(itemViewModel.Model));
            }
        }

        public override void HandleNewFilteringCriterias(List<IFilteringCriteria> filterCriterias)
        {
            // Only stores the criteria and marks a reload; the list is rebuilt on the next
            // InitializeSearch.
            ValidatedFilterCriterias = filterCriterias;
            this.ReloadSearchedInstruments = true;
        }
    }
}
