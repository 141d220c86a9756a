/*
 * Adds a fourth, search button to ScannablePage's expandable button. Pressing it calls the
 * subclass's GoToSearchPage, and any exception goes to ExceptionHandler.
 */
using MITEVEX.Extentions.FloatingActionButton;
using static MITEVEX.Models.Scan;
using MITEVEX.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MITEVEX.Views.Components
{
    public abstract class ScannablePage_4_buttons : ScannablePage
    {
        public static ICommand SearchPageCommand { get; set; }

        protected abstract void GoToSearchPage();

        public ScannablePage_4_buttons() : base()
        {
            var _searchActionButtonItem = new ActionButton
            {
                Size = ActionButtonSize.Small,
                Command = new Command(_searchActionButton),
                ButtonColor = AppColorService.Get("lightGreyColor"),
                ButtonIcon = "md-search",
                ButtonIconColor = AppColorService.Get("darkGreyColor"),
                AutomationId = "ScannablePage_4_buttons_SearchButton"
            };

            // The height is raised from the base page's 280 to make room for the fourth button.
            _height = 400;
            _expandableActionButton.Buttons.Add(_searchActionButtonItem);
            // The search button is added to Buttons first, then AddButtons is called on the
            // expandable button.
            _expandableActionButton.AddButtons();

            // A 50-unit bottom margin lifts the button column.
            _expandableActionButton.Margin = new Thickness(0, 0, 0, 50);
        }

        private void _searchActionButton()
        {
            try
            {
                GoToSearchPage();
            }
            catch (Exception e)
            {
                Exceptions.ExceptionHandler.HandleException(e);
            }
        }
    }
}
