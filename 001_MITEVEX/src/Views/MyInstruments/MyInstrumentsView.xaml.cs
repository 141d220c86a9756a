using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Renderers;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using MITEVEX.Views.Synchronizations;
using Acr.UserDialogs;
using Autofac;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.MyInstruments
{
    /// <summary>
    /// Represent a page that contain the list of all my instruments
    /// </summary>
    public partial class MyInstrumentsPage : ContentPage
    {
        /// <summary>
        /// A variable that contain a mecanism for limit number of actions passed
        /// </summary>
        public Locker Locker;

        /// <summary>
        /// View model of the page, stored in the binding context
        /// </summary>
        public MyInstrumentsViewModel ViewModel
        {
            get { return BindingContext as MyInstrumentsViewModel; }
            set { BindingContext = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MyInstrumentsPage()
        {
            InitializeComponent();
            // The page's Navigation is passed as a named parameter so the view model can push
            // pages such as the detail and filtering pages.
            ViewModel = AppContainer.Container.Resolve<MyInstrumentsViewModel>
                (
                    new NamedParameter("navigation", Navigation)
                );
            // Marks the view model for its first display before the page is shown.
            ViewModel.FirstAppearing = true;
            this.Locker = new Locker();
            MyInstrumentsListView.ItemAppearing += OnMyInstrumentsItemAppearing;
        }

        /// <summary>
        /// Event launched when a page appear
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Releases the lock taken when a detail page was opened, so returning to this page
            // allows the next selection.
            this.Locker.unlock();
            // A load still running from an earlier appearance makes this call return before
            // subscribing and loading again.
            if (IsBusy) return;
            // The subscription is made on every appearance and removed in OnDisappearing, so a
            // sync end reloads the list only while this page is shown.
            MessagingCenter.Subscribe<SynchronizationPopupPage>(
                this,
                "EndSync",
                async (obj) =>
                {
                    try
                    {
                        // Passes true to LoadInstruments, where the first load on appearing passes
                        // false.
                        await this.ReloadInstruments();
                    }
                    catch (Exception ex)
                    {
                        //Handle the exception
                        Exceptions.ExceptionHandler.HandleException(ex);
                    }
                });

            try
            {
                IsBusy = true;
                UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_LOADING);
                //Load all instruments
                await ViewModel.LoadInstruments(false);
            }
            catch (Exception ex)
            {
                //Handle the exception
                Exceptions.ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Clearing the busy flag and hiding the dialog in finally keeps the page usable
                // when loading throws.
                IsBusy = false;
                UserDialogs.Instance.Loading().Hide();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<SynchronizationPopupPage>(this, "EndSync");
        }

        /// <summary>
        /// Method used for reload my instruments
        /// </summary>
        public async Task ReloadInstruments()
        {
            await this.ViewModel.LoadInstruments(true);
        }

        /// <summary>
        /// Event launched when we select an item in the list of instruments
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void OnMyInstrumentsItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection fires this handler again with a null item, which the null
                // check then ignores.
                var item = (CardItem)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
                if (item == null)
                    return;

                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {
                    var instrService = scope.Resolve<IInstrumentService>();

                    // Only one detail page opens until the lock is released, which stops repeated
                    // taps from pushing several pages.
                    if (Locker.doLock())
                    {
                        await ViewModel.OpenInstrumentDetail(item);
                    }
                }
            }
            catch(Exception ex)
            {
                //Handle the exception
                Locker.unlock();
                Exceptions.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Event launched when an item of the list appears; starts a refresh when the last one is shown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMyInstrumentsItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skips while a refresh is running, so the last row appearing again does not start a
            // second overlapping load.
            if (ViewModel.IsRefreshing)
                return;

            // Compares against the last loaded instrument, so a refresh begins only when the final
            // row scrolls into view. This assumes the list is non-empty, since an item can only
            // appear once the list holds one.
            if (e.Item == ViewModel.Instruments[ViewModel.Instruments.Count - 1])
            {
                MyInstrumentsListView.BeginRefresh();
            }
        }

        /// <summary>
        /// Handle the click in the item from the toolbar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnClickedSearchEngine(Object sender, EventArgs e)
        {
            await ViewModel.OpenFilteringPage();
        }
    }
}

namespace MITEVEX.Views.Menu
{
    /// <summary>
    /// Represent an item of the left menu
    /// </summary>
    public class MasterMenuItem
    {
        /// <summary>
        /// Title of the item
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Source used for the logo of the item
        /// </summary>
        public string IconSource { get; set; }

        /// <summary>
        /// Type of the targeted page when use the item
        /// </summary>
        public Type TargetType { get; set; }
    }
}
