/*
 * Base for filter cards that show their values as chips placed by hand in a RelativeLayout, with a
 * "+" chip first that calls the subclass's HandleAddButton. Each new chip goes right after the
 * last added one; if it runs past the layout width it is moved to the start of a new row and the
 * layout grows by one chip height. Tapping a chip asks for confirmation, then the layout is
 * rebuilt without it and HandleRemoveChip lets the subclass update its criteria. The chips list
 * and lastAddedChip must stay in step with the layout's children for positions to come out right.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MITEVEX.Extentions.Chip;
using MITEVEX.Views.Filtering;

using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace MITEVEX.Views.Components.Cards
{
    public abstract class TagsCard : FilteringCriteriaViewComponent
    {


        protected RelativeLayout layout;
        private List<Chip> chips;
        protected Command addFilterCommand;
        /// <summary>
        /// Gap in layout units between chips and between rows, also used as the left margin of each
        /// row.
        /// </summary>
        private int space = 5;
        private Chip lastAddedChip;
        private Chip addChipsButton;
        /// <summary>
        /// Starting layout height, restored whenever the chips are rebuilt from scratch.
        /// </summary>
        protected int _layoutBaseHeight = 35;

        public TagsCard() : base()
        {
            chips = new List<Chip>();

            layout = new RelativeLayout()
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                HeightRequest = _layoutBaseHeight
            };

            AddContent(layout);
            InitializeAddButton();
           
        }

        public void AddChip(Chip newChip, bool userInput = false)
        {

            // Duplicate text is rejected only for user input; adds made while rebuilding skip this
            // check.
            if(userInput && chips.FindAll(c => c.MainText == newChip.MainText).Count > 0)
            {
                App.UserMessages.ShowErrorMessage(AppResources.FILTER_ALREADY_ADDED);
                return;
            }

            if(lastAddedChip == null)
            {
                InitializeAddButton();
            }

            // The position comes from the previous chip's current X, Y and Width, so it depends on
            // that chip already being laid out; e.g. a chip at X=5 with Width=40 puts the next one
            // at X=50.
            double newY = lastAddedChip.Y;
            double newX = lastAddedChip.X + lastAddedChip.Width + space;

            layout.Children.Add(newChip,Constraint.Constant(newX),Constraint.Constant(newY),null,null);
            newChip.ChipCommand = new Command(() => _deleteChipPopup(newChip));

            chips.Add(newChip);
            

            lastAddedChip = newChip;

             _replaceLastChip();

        }

        public void InitializeAddButton()
        {
            chips.Clear();
            addChipsButton = new Chip("    +    ", "grayThemeColor", "blackColor");
            addFilterCommand = new Command(() => HandleAddButton());
            addChipsButton.ChipCommand = addFilterCommand;

            chips.Add(addChipsButton);
            layout.Children.Add(addChipsButton, Constraint.Constant(space), Constraint.Constant(0));

            lastAddedChip = addChipsButton;
        }

        private void _replaceLastChip()
        {

            // When the new chip's right edge plus the gap exceeds the layout width, it is removed
            // and a copy is placed at X=space on the next row; lastAddedChip still refers to the
            // removed chip while its Y and Height give the new row's offset.
            if((lastAddedChip.X + lastAddedChip.Width + space) > layout.Width)
            {
                _removeChip(lastAddedChip);
                Chip newChipLine = _copyChip(lastAddedChip);
                chips.Add(newChipLine);
                layout.Children.Add(newChipLine, Constraint.Constant(space), Constraint.Constant(lastAddedChip.Y + lastAddedChip.Height + space));
                layout.HeightRequest = layout.HeightRequest + (lastAddedChip.Height + space);
                lastAddedChip = newChipLine;
            }

        }

        private Chip _copyChip(Chip c)
        {
            // The copy reuses the command, which still captures the original chip for the delete
            // popup.
            return new Chip(c.MainText, c.ChipColor, c.ChipTextColor) { ChipCommand = c.ChipCommand };
        }

        private async void _deleteChipPopup(Chip c)
        {
            ConfirmationPopup confirmationPopup = new ConfirmationPopup(
                AppResources.DELETE_TAG,
                string.Format(AppResources.DELETE_TAG_MESSAGE, c.MainText));
            confirmationPopup.OnValidate += () => _removeChipFromUserInput(c);
            await Navigation.PushPopupAsync(confirmationPopup);
        }

        public void _removeChipFromUserInput(Chip c)
        {
            // Matching is by text, so when several chips share a text the last one in the list is
            // removed.
            Chip clickedChip = chips.FindLast(chip => chip.MainText == c.MainText);
            if (clickedChip != null)
            {
                chips.Remove(clickedChip);
            }

            // Copies start at index 1 to skip the "+" chip; the layout is then cleared and each
            // remaining chip re-added in order so positions and row wrapping are recomputed.
            Chip[] regeneratedChips = new Chip[chips.Count];

            if (chips.Count > 1)
            {

                for (int i = 1; i < chips.Count; ++i)
                {
                    regeneratedChips[i] = _copyChip(chips[i]);
                }


            }

            layout.Children.Clear();
            this.layout.HeightRequest = this._layoutBaseHeight;
            chips.Clear();
            InitializeAddButton();



            if (regeneratedChips.Count() > 1)
            {

                for (int i = 1; i < regeneratedChips.Count(); ++i)
                {

                    AddChip(regeneratedChips[i]);

                }

            }

            // The subclass is told about the removal only after the view has been rebuilt.
            HandleRemoveChip(c);
        }

        private void _removeChip(Chip c)
        {
            layout.Children.Remove(c);
            chips.Remove(chips.Find(chip => chip.MainText == c.MainText));
        }

        public abstract void HandleAddButton();
        public abstract void HandleRemoveChip(Chip chip);
    }
}
