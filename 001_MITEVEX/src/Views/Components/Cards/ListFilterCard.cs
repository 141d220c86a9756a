/*
 * Manages a multi-select list criterion as chips. The add button opens a popup seeded with the
 * affected column and the current criteria. On validation, deselected values are removed from both
 * the chips and the criteria, then selected values become chips and are appended to the criteria
 * without duplicates. Restore rebuilds the chips from the stored criteria in view-only mode.
 * HandleReset clears the criteria and chips, then re-creates the add button.
 */
using System.Collections.Generic;
using System.Linq;
using MITEVEX.Exceptions;
using MITEVEX.Extentions.Chip;
using MITEVEX.Views.Components.Popups;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace MITEVEX.Views.Components.Cards
{
    class ListFilterCard : TagsCard
    {
        public new ViewModels.Filtering.MultipleListCriteriaViewModel ViewModel { get => (ViewModels.Filtering.MultipleListCriteriaViewModel)base.ViewModel; set => base.ViewModel = value; }

        public ListFilterCard() : base() { }

        public async override void HandleAddButton()
        {
            ListFilterPopup popup = new ListFilterPopup(ViewModel.AffectedColumn, ViewModel.Criterias);
            popup.OnValidate += delegate (List<string> selectedFilters, List<string> deselectedFilters)
            {
                try
                {
                    _addFilters(selectedFilters, deselectedFilters);
                }
                catch (System.Exception e)
                {
                    // The user message is attached to the exception before it is rethrown from the
                    // popup callback.
                    ExceptionHandler.SetUserMessage(e, AppResources.INSTRUMENT_UPDATE_FAILURE);
                    throw e;
                }
            };

            await Navigation.PushPopupAsync(popup, false);
        }

        private void _addFilters(List<string> filters, List<string> filtersToRemove, bool viewOnly = false)
        {
            _clearFiltersList(filtersToRemove);
            foreach(string filter in filters)
            {
                AddChip(new Chip(filter, "blueThemeColor", "whiteColor"), !viewOnly);
                // In view-only mode the chip is added with false as its second argument and the
                // criteria list is left untouched, so Restore can replay stored criteria without
                // adding them again.
                if(!viewOnly && !ViewModel.Criterias.Any(f => f == filter))
                {
                    ViewModel.Criterias.Add(filter);
                }
            }
        }

        private void _clearFiltersList(List<string> filtersToRemove)
        {
            if (filtersToRemove == null || filtersToRemove.Count == 0) return; // Si pas de filtres à supprimer, on skip

            foreach(string filter in filtersToRemove)
            {
                // Only values currently in the criteria get their chip removed, so deselecting
                // something never chosen does nothing.
                if(ViewModel.Criterias.Any(f => f == filter))
                {
                    _removeChipFromUserInput(new Chip(filter, "blueThemeColor", "whiteColor"));
                    ViewModel.Criterias.Remove(filter);
                }
            }
        }

        public override void HandleRemoveChip(Chip chip)
        {
            if (ViewModel.Criterias != null && ViewModel.Criterias.Count() > 0)
            {
                // Single needs exactly one matching entry; for example, criteria ["A","B"] with
                // chip text "B" removes "B".
                string criteria = ViewModel.Criterias.Single(e => e.Equals(chip.MainText));

                if (criteria != null)
                    ViewModel.Criterias.Remove(criteria);
            }
        }

        public override void Restore()
        {
            if (ViewModel.Criterias.Any())
            {
                _addFilters(ViewModel.Criterias.ToList(), null, true);
            }
        }

        public override void HandleReset()
        {
            ViewModel.ResetCriteria();
            layout.Children.Clear();
            // Clearing also removed the add button, so the layout goes back to its inherited base
            // height and the button is re-added.
            layout.HeightRequest = _layoutBaseHeight;
            InitializeAddButton();
        }
    }
}
