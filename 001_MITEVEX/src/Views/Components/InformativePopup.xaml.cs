/*
 * Builds an information popup in one of two modes: a plain title and message, or a list of status
 * rows built from an instrument's colour flags. In both modes the view model comes from the
 * application container and is filled before InitializeComponent runs. The number of rows sets the
 * list height. The close button removes the page from the popup stack without an animation.
 */
using System;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using Autofac;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformativePopup : PopupPage
    {
        /// <summary>
        /// Height of one status row; the list area is this value times the number of rows.
        /// </summary>
        private const int _rowHeight = 45;

        public InformativePopupViewModel ViewModel
        {
            get { return BindingContext as InformativePopupViewModel; }
            set { BindingContext = value; }
        }

        /// <summary>
        /// Shows a title and a message.
        /// </summary>
        public InformativePopup(string title, string message)
        {
            ViewModel = AppContainer.Container.Resolve<InformativePopupViewModel>();
            ViewModel.Title = title;
            ViewModel.Message = message;
            // The message mode has no rows, so the message is shown and the status list gets a
            // height of zero.
            ViewModel.MessageToShow = true;
            ViewModel.Height = 0;
            InitializeComponent();
        }

        /// <summary>
        /// Shows one row for each status flag of the instrument (overdue verification, lost,
        /// dormant, rental ending), in the colour its card uses.
        /// </summary>
        public InformativePopup(string title, Instrument instrument)
        {
            ViewModel = AppContainer.Container.Resolve<InformativePopupViewModel>();
            ViewModel.Title = title;
            ViewModel.MessageToShow = false;

            // Flags outside the four handled cases add no row, and a flag listed twice adds two
            // rows.
            foreach (var instrumentColor in instrument.InstrumentColor)
            {
                switch (instrumentColor)
                {
                    case InstrumentColorEnum.HORS_DATE_VERIF:
                        // The null-conditional gives null when no next operation date is set, so
                        // that row then carries no value text.
                        ViewModel.StatusContent.Add(new PopupStatusContentModel("md-fiber-manual-record", AppColorService.Get("out_verification_date"),
                            AppResources.LABEL_INSTRUMENT_PERIODICITY_NEXT_OPERATION, instrument.PeriodiciteProchaineOperationDateTime?.ToString("dd/MM/yyyy")));
                        break;
                    case InstrumentColorEnum.INTROUVABLE:
                        ViewModel.StatusContent.Add(new PopupStatusContentModel("md-fiber-manual-record", AppColorService.Get("lost"),
                            AppResources.LABEL_INSTRUMENT_STATUS, instrument.Etat));
                        break;
                    case InstrumentColorEnum.DORMANT:
                        ViewModel.StatusContent.Add(new PopupStatusContentModel("md-fiber-manual-record", AppColorService.Get("asleep"),
                            AppResources.LABEL_INSTRUMENT_STATUS, instrument.Etat));
                        break;
                    case InstrumentColorEnum.FIN_LOCATION_PREVISIONNELLE:
                        ViewModel.StatusContent.Add(new PopupStatusContentModel("md-fiber-manual-record", AppColorService.Get("purpleThemeColor"),
                            AppResources.LABEL_INSTRUMENT_END_RENT, instrument.FinPrevisionnelleLocationFormated));
                        break;
                }
            }
            // For example, an instrument that is both lost and past its verification date gives
            // two rows, so the height is 2 × 45 = 90.
            ViewModel.Height = ViewModel.StatusContent.Count * _rowHeight;
            InitializeComponent();
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.RemovePageAsync(this, false);
        }
    }
}
