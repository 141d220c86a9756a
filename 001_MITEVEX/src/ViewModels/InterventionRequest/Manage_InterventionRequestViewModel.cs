/*
 * Lists the signed-in user's intervention requests as cards, newest first, in pages of ten, with
 * an optional filter on creation day and per-card cancel and dispatch-now actions. Initialize
 * loads the full list from the service and sorts it. RefreshViewElements then builds
 * FilteredListRequests from that list and appends the next page of cards to RequestsViewElements.
 * SetFilteringDate and ResetDateFilterCommand clear both the filtered list and the cards before
 * refreshing, so paging restarts from the first item. Delete and update actions open a
 * confirmation popup first, and the server call runs only when the user validates it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Services;
using MITEVEX.Views.Components;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.InterventionRequest
{
    public class Manage_InterventionRequestViewModel : BaseViewModel
    {
        private IInterventionRequestService _interventionRequestService;
        private IInstrumentService _instrumentService;
        private INavigation _navigation;
        private IUserDialogs _userDialogs;
        private IFileService _fileService;

        /// <summary>
        /// Sorted newest first by Initialize; the filtered list and every card are drawn from this
        /// list.
        /// </summary>
        private List<HistoryInterventionRequest> _completeListRequests;

        public List<HistoryInterventionRequest> CompleteListRequests
        {
            get { return _completeListRequests; }
            set { SetValue(ref _completeListRequests, value); }
        }

        /// <summary>
        /// Empty means "not built yet": RefreshViewElements rebuilds it from the full list only
        /// when it has no items, so callers must clear it whenever the filter changes.
        /// </summary>
        private List<HistoryInterventionRequest> _filteredListRequests;

        public List<HistoryInterventionRequest> FilteredListRequests
        {
            get { return _filteredListRequests; }
            set { SetValue(ref _filteredListRequests, value); }
        }

        /// <summary>
        /// Cards currently shown; its Count doubles as the paging offset into FilteredListRequests.
        /// </summary>
        private ObservableCollection<FourLinesWithActionsCardItemModel> _requestsViewElements;

        public ObservableCollection<FourLinesWithActionsCardItemModel> RequestsViewElements
        {
            get { return _requestsViewElements; }
            set { SetValue(ref _requestsViewElements, value); }
        }

        /// <summary>
        /// Set while a refresh runs, so a second call made in the meantime returns without adding
        /// cards.
        /// </summary>
        private bool _isRefreshing;

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetValue(ref _isRefreshing, value); }
        }

        private bool _displayDate;

        public bool DisplayDate
        {
            get => _displayDate;
            set => SetValue(ref  _displayDate, value);
        }

        /// <summary>
        /// DateTime.MinValue means no date filter is applied.
        /// </summary>
        private DateTime _dateFilter = DateTime.MinValue;

        public DateTime DateFilter
        {
            get => _dateFilter;
            set
            {
                // DisplayDate is set true first and then turned off for MinValue, so it ends up
                // true exactly when a real date is chosen.
                DisplayDate = true;
                if (value == DateTime.MinValue)
                {
                    this.DisplayDate = false;
                }

                SetValue(ref  _dateFilter, value);
            }
        }

        private bool _isDateSelected;

        public bool IsDateSelected
        {
            get => _isDateSelected;
            set { SetValue(ref _isDateSelected, value); }
        }

        public ICommand ResetDateFilterCommand { get; set; }

        public Manage_InterventionRequestViewModel(INavigation navigation, IUserDialogs userDialogs,
            IInterventionRequestService interventionRequestService, IInstrumentService instrumentService,
            IFileService fileService)
        {
            _interventionRequestService = interventionRequestService;
            _instrumentService = instrumentService;
            _navigation = navigation;
            _userDialogs = userDialogs;
            _fileService = fileService;

            // Every list starts empty and non-null, because RefreshViewElements and the commands
            // call Count, Clear and AddRange on them without null checks.
            CompleteListRequests = new List<HistoryInterventionRequest>();
            FilteredListRequests = new List<HistoryInterventionRequest>();
            RequestsViewElements = new ObservableCollection<FourLinesWithActionsCardItemModel>();
            DateFilter = DateTime.MinValue;
            // Clearing both lists before refreshing makes RefreshViewElements rebuild the
            // unfiltered list and restart paging at the first item.
            ResetDateFilterCommand = new Command(() =>
            {
                DateFilter = DateTime.MinValue;
                IsDateSelected = false;
                FilteredListRequests.Clear();
                RequestsViewElements.Clear();
                RefreshViewElements();
            });
        }

        /// <summary>
        /// Refresh the intervention requests custard cards shown to the user
        /// </summary>
        public void RefreshViewElements()
        {
            // Stops once every request in the full list has a card. With a date filter the card
            // count stays lower, so the call goes on, but Skip then yields nothing after the last
            // match.
            if (RequestsViewElements.Count().Equals(CompleteListRequests.Count()))
            {
                return;
            }

            if (IsRefreshing)
            {
                return;
            }

            IsRefreshing = true;

            if (FilteredListRequests.Count() == 0)
            {
                // FilteredListRequests is empty but a date filter has been applied
                if (!DateFilter.Equals(DateTime.MinValue))
                {
                    // Only the calendar day is compared, so a request created at any time on the
                    // chosen day matches.
                    FilteredListRequests.AddRange(CompleteListRequests.Where(r =>
                        r.CreationDate.Date == DateFilter.Date).ToList());
                }

                //FilteredListRequests is empty (this means that no filter have been applied)
                if (DateFilter.Equals(DateTime.MinValue))
                {
                    FilteredListRequests.AddRange(CompleteListRequests);
                }
            }

            // Adds at most ten cards per call, starting after the cards already shown. With 25
            // matches, successive calls show 10, then 20, then 25 cards.
            foreach (HistoryInterventionRequest request in FilteredListRequests.Skip(RequestsViewElements.Count())
                .Take(10))
            {
                FourLinesWithActionsCardItemModel viewElement = _constructViewItem(request);
                RequestsViewElements.Add(viewElement);
            }

            IsRefreshing = false;
        }

        /// <summary>
        /// load Intervention Requests From API
        /// </summary>
        public async Task Initialize()
        {
            IsDateSelected = false;
            DateFilter = DateTime.MinValue;
            RequestsViewElements.Clear();
            FilteredListRequests.Clear();
            List<HistoryInterventionRequest> requests = await this._interventionRequestService.GetAllInterventionRequests();
            // Replaces the list instead of adding to it, so a reload never duplicates requests.
            CompleteListRequests = requests.OrderByDescending(r => r.CreationDate).ToList();
            // The lists were cleared above, so this shows the first ten requests of the newly
            // loaded list.
            RefreshViewElements();
        }
        
        /// <summary>
        /// Construct a view model for the RequestsViewElements inside a Present Collection of 4 lines with left and right action buttons
        /// </summary>
        /// <param name="requestModel"></param>
        /// <returns></returns>
        private FourLinesWithActionsCardItemModel _constructViewItem(HistoryInterventionRequest requestModel)
        {
            FourLinesWithActionsCardItemModel viewElement = new FourLinesWithActionsCardItemModel
            {
                PrimaryText = requestModel.RequestNumber,
                SecondaryText = requestModel.InterventionType,
                TertiaryText = string.Format(AppResources.INSTRUMENTS_COUNT, requestModel.Instruments.Count()),
                QuaternaryTextLeft = string.Format(AppResources.INTERVENTION_REQUEST_EXPEDITION_DATE,requestModel.ExpectedDate),
                QuaternaryTextRightUp = $"{requestModel.CreationDate:dd/MM/yyyy}",
                QuaternaryTextRightDown = $"{requestModel.CreationDate:HH:mm}",
                Model = requestModel
            };

            // Only requests awaiting dispatch get action icons; every other status shows a card
            // with no actions.
            if (requestModel.Status == "awaiting_dispatch")
            {
                // The cancel icon needs both the first name and the last name of the logged user
                // to appear in the applicant text, and the expected date must still be in the
                // future.
                if (requestModel.Applicant.Contains(LoggedUser.user.FirstName) && requestModel.Applicant.Contains(LoggedUser.user.LastName))
                {
                    if (requestModel.ExpectedDate.CompareTo(DateTime.Now) > 0)
                    {
                        viewElement.RightIconSource = "md-close";
                        viewElement.RightIconColor = Color.FromHex("#9E9E9E");
                        viewElement.RightIconCommand = new Command<FourLinesWithActionsCardItemModel>(async (model) =>
                        {
                            await _handleRemoveActionButton(model);
                        });
                    }
                }

                // The dispatch icon depends only on the expected date being in the future, whoever
                // the applicant is.
                if (requestModel.ExpectedDate.CompareTo(DateTime.Now) > 0)
                {
                    viewElement.LeftIconSource = "md-local-shipping";
                    viewElement.LeftIconColor = Color.FromHex("#9E9E9E");
                    viewElement.LeftIconCommand = new Command<FourLinesWithActionsCardItemModel>(async (model) =>
                    {
                        await _handleEditActionButton(model);
                    });
                }
            }

            return viewElement;

        }

        /// <summary>
        /// Display confirmation popup for removing intervention request
        /// </summary>
        /// <param name="viewElement"></param>
        /// <returns></returns>
        private async Task _handleRemoveActionButton(FourLinesWithActionsCardItemModel viewElement)
        {
            HistoryInterventionRequest model = viewElement.Model as HistoryInterventionRequest;

            ConfirmationPopup popup = new ConfirmationPopup(AppResources.PAGE_NAME_INTERVENTION_REQUEST,
                string.Format(AppResources.MANAGE_INTERVENTION_REQUEST_CONFIRM_DELETE, model.RequestNumber), "", "");
            // Deleting waits for the user to validate the popup; closing it some other way removes
            // nothing.
            popup.OnValidate += async () => { await DeleteInterventionRequest(viewElement); };

            await _navigation.PushPopupAsync(popup);
        }

        /// <summary>
        /// The request is removed from the full list, the filtered list and the cards only after
        /// the server delete succeeds. The instruments are then updated locally.
        /// </summary>
        public async Task DeleteInterventionRequest(FourLinesWithActionsCardItemModel viewElement)
        {
            try
            {
                HistoryInterventionRequest model = viewElement.Model as HistoryInterventionRequest;
                _userDialogs.ShowLoading(AppResources.LOADING_MESSAGE_LOADING);
                // If this call throws, the catch runs before any list is changed, so the card
                // stays visible.
                await _interventionRequestService.DeleteInterventionRequest(model.Id);
                CompleteListRequests.Remove(model);
                FilteredListRequests.Remove(model);
                RequestsViewElements.Remove(viewElement);
                // This runs after the card has already been removed, so a failure here still
                // leaves the request gone from the screen.
                await _instrumentService.UpdateInstrumentsToPelratoVersion(model.Instruments);
                
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Display confirmation popup for editing date of intervention request
        /// </summary>
        /// <param name="viewElement"></param>
        /// <returns></returns>
        private async Task _handleEditActionButton(FourLinesWithActionsCardItemModel viewElement)
        {
            try
            {
                ConfirmationPopup popup = new ConfirmationPopup(AppResources.PAGE_NAME_INTERVENTION_REQUEST,
                    AppResources.INTERVENTION_REQUEST_CONFIRM_UPDATE, "", "");
                // The update runs only when the popup is validated.
                popup.OnValidate += async () => { await _startUpdate(viewElement); };
                await _navigation.PushPopupAsync(popup);

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                _userDialogs.Loading().Hide();
            }
        }
        
        /// <summary>
        /// Asks the server to set the expedition date to today and return PDF data. The list is
        /// then reloaded, and a success popup offers to save the PDF.
        /// </summary>
        private async Task _startUpdate(FourLinesWithActionsCardItemModel viewElement)
        {
            try
            {
                _userDialogs.ShowLoading(AppResources.LOADING_MESSAGE_LOADING);

                HistoryInterventionRequest model = viewElement.Model as HistoryInterventionRequest;
                string pdfData = await _interventionRequestService.UpdateExpeditionDateToTodayAndGetPDF(model.Id);
                // Initialize also clears any date filter, so after an update the list shows all
                // requests again from the first page.
                await Initialize();
                ConfirmationPopup popup = new ConfirmationPopup(AppResources.UPDATE_SUCCEED,
                    AppResources.INTERVENTION_REQUEST_UPDATE_EXPEDITION_SUCCEED_MESSAGE, "", "");
                // The PDF data captured here stays with the popup, so the file is created only if
                // the user validates it.
                popup.OnValidate += async () => { await DownloadPdf(pdfData); };
                await _navigation.PushPopupAsync(popup);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Passes the PDF data returned by the update call to the file service, which creates the
        /// file.
        /// </summary>
        public async Task DownloadPdf(string pdfData)
        {
            await _fileService.CreateInterventionRequestPdfFile(pdfData);
        }

        /// <summary>
        /// Clearing both lists makes RefreshViewElements rebuild the filtered list for the new day
        /// and show its first ten matches.
        /// </summary>
        public void SetFilteringDate(DateTime newDate)
        {
            DateFilter = newDate;
            IsDateSelected = true;
            FilteredListRequests.Clear();
            RequestsViewElements.Clear();
            RefreshViewElements();
        }
    }
}
