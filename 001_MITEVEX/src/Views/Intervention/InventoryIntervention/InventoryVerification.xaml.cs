/*
 * Lists inventory items, bound through a caller-supplied binding path, and opens an instrument's
 * page when a card is tapped. A shared locker gates navigation: a tap opens a page only if it
 * takes the lock, and the lock is released when this page reappears or when opening fails, so
 * quick repeated taps open a single page.
 */
using Autofac;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.Inventory;
using MITEVEX.Views.Components;
using MITEVEX.Services;
using System;
using Newtonsoft.Json;
using Acr.UserDialogs;
using MITEVEX.Exceptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.Models;

namespace MITEVEX.Views.Intervention.InventoryIntervention
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryVerification : ScannablePage
    {
        protected Helpers.Locker locker;
        private Helpers.OpenInstrumentHelper openInstru;


        public InventoryVerification(InventoryViewModel viewModel, string title, string icon, string itemsList)
        {
			InitializeComponent();
            // The helper gets this page's Navigation, so the pages it opens go onto this page's
            // stack.
            openInstru = AppContainer.Container.Resolve<Helpers.OpenInstrumentHelper>(new NamedParameter("navigation", this.Navigation));
            locker = new Helpers.Locker();

            this.ViewModel = viewModel;
            this.Title = title;
            this.Icon = icon;

            //bind the ItemsSource declaratively 
            ItemListView.SetBinding(ListView.ItemsSourceProperty, itemsList);
            // Clearing the selection lets a tap on the same row select it again.
            ItemListView.ItemSelected += (object sender, SelectedItemChangedEventArgs e) => {
                //unselect the item
                ((ListView)sender).SelectedItem = null;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AppSetup.SetTheme(AppColorService.Get("greenThemeColor"), AppColorService.Get("greenDarkColor"));

            // Unlocking here lets taps open instruments again after returning from a page opened
            // under the lock.
            locker.unlock();
        }

        /// <summary>
        /// On ouvre la fiche de l'instrument cliqué
        /// </summary>
        protected async void OnInstrumentClicked(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = (CardItem)e.SelectedItem;

                //unselect the item
                ((ListView)sender).SelectedItem = null;
                
                //do nothing if null
                if (item == null) return;


                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {
                    var instrumentService = scope.Resolve<IInstrumentService>();

                    // The card's TertiaryField is looked up as a marking value, before the lock is
                    // tried.
                    Instrument instru = await instrumentService.GetInstrumentByMarquage(item.TertiaryField, ScanService.BarcodeTypeToSearch.Marquage, true);

                    if (locker.doLock())
                    {
                        await openInstru.OpenInstrumentPage(instru);
                    }
                }
            }
            catch (Exception exc)
            {
                // Releasing the lock on failure keeps a failed lookup or open from blocking later
                // taps.
                locker.unlock();
                ExceptionHandler.HandleException(exc);
            }            
        }
    }
}
