/*
 * Builds a two-tab inventory page from a card list. A single InventoryViewModel, initialized with
 * those instruments, backs both InventoryVerification tabs. The tabs differ only in title, icon
 * and the name of the list they show.
 */
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.ViewModels.Inventory;
using Autofac;
using Plugin.Iconize;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Intervention.InventoryIntervention
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class InventoryTab : IconTabbedPage
    {
        public InventoryTab(List<CardItem> instruments)
        {
            var ViewModel = AppContainer.Container.Resolve<InventoryViewModel>(new NamedParameter("navigation", Navigation));

            ViewModel.Initialize(instruments);


            Children.Add(new InventoryVerification(ViewModel, AppResources.TAB_NAME_TO_CHECK,
                "md-radio-button-unchecked",
                "InitialListInstruments"));
            Children.Add(new InventoryVerification(ViewModel, AppResources.TAB_NAME_CHECKED,
                "md-check-circle",
                "ScannedInstruments"));
            Title = AppResources.PAGE_NAME_INVENTORY_INTERVENTION;
            BarBackgroundColor = AppColorService.Get("greenThemeColor");
            // ToCheck flips on every tab change, so with two tabs it alternates in step with the
            // visible tab.
            CurrentPageChanged += (sender, e) => { 
                ViewModel.ToCheck = !ViewModel.ToCheck;
            };
        }
    }
}
