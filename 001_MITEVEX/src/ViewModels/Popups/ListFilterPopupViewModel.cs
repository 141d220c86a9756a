/*
 * Backs a popup for filtering instruments on one field. Each time the text changes,
 * HandleTextChanged loads up to 20 distinct values of that field that match TextFilter and shows
 * them as check rows. A row starts ticked when its value is already among the criteria passed in.
 * AddRemoveFilter records the user's ticks and unticks in SelectedFilters and DeselectedFilters,
 * for the caller to apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.Views.Components;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Popups
{
    public class ListFilterPopupViewModel : BaseViewModel
    {
        private readonly IInstrumentService _instrumentService;
        /// <summary>
        /// Name of the instrument field whose distinct values are searched.
        /// </summary>
        private readonly string _affectedField;
        /// <summary>
        /// Criteria already active when the popup opens; they only set each row's initial tick.
        /// </summary>
        private readonly ObservableCollection<string> _criterias;
        private string _textFilter;
        public ICommand HandleTextChanged; 

        private ObservableCollection<CheckableRow> _searchedInstrumentsViewElements;

        public List<string> SelectedFilters;

        public List<string> DeselectedFilters;

        /// <summary>
        /// Set without change notification; the command reads it each time it loads values.
        /// </summary>
        public string TextFilter
        {
            get { return _textFilter; }
            set { _textFilter = value; }
        } 

        public ObservableCollection<CheckableRow> SearchedInstrumentsViewElements
        {
            get { return _searchedInstrumentsViewElements; }
            set { _searchedInstrumentsViewElements = value; }
        }
        
        public ListFilterPopupViewModel(IInstrumentService instrumentService, string affectedField, ObservableCollection<string> criterias)
        {
            _instrumentService = instrumentService;
            _affectedField = affectedField;
            _criterias = criterias;
            SearchedInstrumentsViewElements = new ObservableCollection<CheckableRow>();
            SelectedFilters = new List<string>();
            DeselectedFilters = new List<string>();
            HandleTextChanged = new Command(async () =>
            {
                await _loadListElements();
            });  
        }

        /// <summary>
        /// Moves a value into one list and out of the other. The add does not check for duplicates,
        /// so adding the same value twice stores it twice, while Remove takes out only one copy.
        /// </summary>
        public void AddRemoveFilter(string filter, bool toAdd=true)
        {
            if (toAdd)
            {
                SelectedFilters.Add(filter);
                if (DeselectedFilters.Contains(filter))
                {
                    DeselectedFilters.Remove(filter);
                }
            }
            else
            {
                DeselectedFilters.Add(filter);
                if(SelectedFilters.Contains(filter))
                {
                    SelectedFilters.Remove(filter);
                }
            }

        }

        private async Task _loadListElements()
        {
            
            try
            {
                // If this call throws, the catch runs before the rows are cleared, so the previous
                // results stay on screen.
                List<string> distinctValues = await _instrumentService.GetDistinctValuesForField(_affectedField, TextFilter, 20);

                // Clear the list of proposed elements once the request answers, so a search that
                // overlaps another replaces its rows instead of adding to them.
                SearchedInstrumentsViewElements.Clear();

                // Design of 1 card.
                foreach (var value in distinctValues)
                {
                    SearchedInstrumentsViewElements.Add(new CheckableRow
                    {
                        Title = value,
                        IsChecked = _criterias.Contains(value)
                    });
                }


            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

    }
}
