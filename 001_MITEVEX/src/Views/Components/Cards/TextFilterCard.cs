/*
 * Text filter card that keeps its chips and the MultipleTextCriteriaViewModel's Criterias list in
 * step: a popup adds a typed value as both chip and criterion, removing a chip removes the
 * matching criterion, Restore rebuilds chips from stored criteria, and HandleReset clears both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MITEVEX.Extentions.Chip;
using MITEVEX.ViewModels.Filtering;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace MITEVEX.Views.Components.Cards
{
    class TextFilterCard : ListFilterCard
    {
        public new MultipleTextCriteriaViewModel ViewModel
        {
            get
            {
                return (MultipleTextCriteriaViewModel)base.ViewModel;
            }

            set
            {
                base.ViewModel = value;
            }
        }

        public TextFilterCard() : base()
        {
            
        }

        public override async void HandleAddButton()
        {
            TextFilterPopup page = new TextFilterPopup();
            page.OnValidate += () => {
                try
                {
                    // AddChip shows an error and returns on duplicate text, and the Any check
                    // keeps Criterias free of duplicates too.
                    AddChip(new Chip(page.FilterValue, "blueThemeColor", "whiteColor"), true);
                    if (!ViewModel.Criterias.Any(f => f == page.FilterValue))
                    {
                        ViewModel.Criterias.Add(page.FilterValue);
                    }
                }catch (Exception ex)
                {
                    Exceptions.ExceptionHandler.SetUserMessage(ex, AppResources.ADD_CHIP_FAILURE);
                    throw ex;
                }
            };

            await Navigation.PushPopupAsync(page, false);

        }

        public override void HandleRemoveChip(Chip chip)
        {
            // Single expects exactly one criterion equal to the chip text, which holds while
            // additions go through the duplicate checks above.
            string valueToRemove = ViewModel.Criterias.Single(r => r.Equals(chip.MainText));
            ViewModel.Criterias.Remove(valueToRemove);
        }



        public override void Restore()
        {
            if (ViewModel.Criterias.Any())
            {
                foreach(string s in ViewModel.Criterias)
                {
                    // userInput is true here, so a value repeated in Criterias yields one chip
                    // plus an error message for each repeat.
                    AddChip(new Chip(s, "blueThemeColor", "whiteColor"),true);

                }
            }
        }

        /// <summary>
        /// The view model is reset first, then the layout is emptied, shrunk to its base height and
        /// given a fresh "+" chip.
        /// </summary>
        public override void HandleReset()
        {
            ViewModel.ResetCriteria();
            this.layout.Children.Clear();
            this.layout.HeightRequest = this._layoutBaseHeight;
            InitializeAddButton();
        }
    }
}
