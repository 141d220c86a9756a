/*
 * Backs the popup where the user picks which filtering criteria are active. It builds one
 * checkable row per configured build parameter, and each row carries its parameter as Model.
 * RestoreActiveCriteria ticks the rows for criteria that are already active, and
 * GetCheckedFilteringCriteriaBuildParameters reads the ticked rows back as parameters.
 */
using MITEVEX.Views.Components;
using System.Collections.Generic;
using System.Linq;

namespace MITEVEX.ViewModels.Filtering
{
    public class FilteringCriteriasPopupViewModel : BaseViewModel
    {
        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                SetValue(ref _title, value);
            }
        }

        private string _validateLabel;
        public string ValidateLabel
        {
            get { return _validateLabel; }
            set
            {
                SetValue(ref _validateLabel, value);
            }
        }

        private string _cancelLabel;
        public string CancelLabel
        {
            get { return _cancelLabel; }
            set
            {
                SetValue(ref _cancelLabel, value);
            }
        }

        private List<CheckableRow> _filteringCriteriaOptions;
        public List<CheckableRow> FilteringCriteriaOptions
        {
            get { return _filteringCriteriaOptions; }
            set
            {
                SetValue(ref _filteringCriteriaOptions, value);
            }
        }

        public FilteringCriteriasPopupViewModel() : base()
        {
            FilteringCriteriaOptions = new List<CheckableRow>();

            var criterias = FilteringCriteriaBuildParameterConfig.GetAllBuildParameters();

            foreach (var criteria in criterias)
            {
                FilteringCriteriaOptions.Add(new CheckableRow()
                {
                    Title = criteria.Title,
                    Model = criteria
                });
            }
        }

        public void RestoreActiveCriteria(IEnumerable<FilteringCriteriaBuildParameter> activeCriterias)
        {
            foreach (var activeCriteria in activeCriterias)
            {
                // Matching uses the parameter's Equals, and First throws InvalidOperationException
                // if an active criterion has no row. Rows not listed keep their current check
                // state, so this call only ever adds ticks.
                FilteringCriteriaOptions.First(o => ((FilteringCriteriaBuildParameter)o.Model).Equals(activeCriteria)).IsChecked = true;
            }
        }

        public List<FilteringCriteriaBuildParameter> GetCheckedFilteringCriteriaBuildParameters()
        {
            // Results follow the order of the rows, not the order in which the user ticked them;
            // an empty list means nothing is checked.
            return FilteringCriteriaOptions.Where(c => c.IsChecked)
                .Select(c => c.Model as FilteringCriteriaBuildParameter)
                .ToList();
        }
    }
}
