/*
 * Base for view models whose data can be filtered: it keeps a working list and a validated list of
 * criteria and opens a FilteringPage on both. The subclass's HandleNewFilteringCriterias runs when
 * that page raises OnValidate.
 */
using MITEVEX.Views.Filtering;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Filtering
{
    public abstract class FilterableViewModel : BaseViewModel
    {
        protected readonly INavigation navigation;

        private List<IFilteringCriteria> _filterCriterias;
        private List<IFilteringCriteria> _validatedFilterCriterias;
        /// <summary>
        /// Subclasses implement this; it is called with the list the filtering page passes to its
        /// OnValidate event.
        /// </summary>
        public abstract void HandleNewFilteringCriterias(List<IFilteringCriteria> filterCriterias);
        private bool _isFilterActive;

        public List<IFilteringCriteria> FilterCriterias
        {
            get { return _filterCriterias; }
            set { _filterCriterias = value; }
        }

        public List<IFilteringCriteria> ValidatedFilterCriterias
        {
            get { return _validatedFilterCriterias; }
            set { _validatedFilterCriterias = value; }
        }

        public bool IsFilterActive
        {
            get { return _isFilterActive; }
            set { _isFilterActive = value; }
        }

        protected FilterableViewModel(INavigation navigation)
        {
            this.navigation = navigation;
            FilterCriterias = new List<IFilteringCriteria>();
            ValidatedFilterCriterias = new List<IFilteringCriteria>();
        }

        public async Task OpenFilteringPage()
        {
            var filteringPage = new FilteringPage(FilterCriterias, ValidatedFilterCriterias);
            // Each call builds a new page, so the handler is subscribed once per page opened; both
            // lists are handed over as references.
            filteringPage.OnValidate += HandleNewFilteringCriterias;
            await navigation.PushAsync(filteringPage);
        }
    }
}
