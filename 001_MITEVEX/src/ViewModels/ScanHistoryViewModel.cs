/*
 * Shows scan history as cards, loaded in pages of ten and optionally filtered by one date.
 * FetchScans uses the current card count as the offset, so each refresh path clears Scans first
 * and the next page starts at zero. RefreshScansCommand is never assigned here. ResetDateFilter
 * and the date picker handler both need it set from outside before they run. DownloadScans makes
 * its own request, separate from the loaded cards, writes the result to a semicolon-separated
 * file, and then shows a confirmation popup.
 */
using Acr.UserDialogs;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.Views.Components;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MITEVEX.ViewModels
{
    public class ScanHistoryViewModel : BaseViewModel
    {
        private INavigation Navigation;
        private readonly IAppColorService _appColorService;
        private readonly IUserDialogs _userDialogs;
        private ObservableCollection<ThreeLinesWithLeftIconCardItemModel> _scans;
        private IScanService _scanService;
        private ICommand downloadScansCommand;
        private ICommand refreshScansCommand;
        private ICommand resetDateFilterCommand;
        /// <summary>
        /// MinValue means "no date filter", and the DateFilter setter hides the date display for
        /// it.
        /// </summary>
        private DateTime _dateFilter = DateTime.MinValue;
        private bool _areMyScansRefreshing;
        private bool _isOoB;
        private bool _displayDate;

        public ObservableCollection<ThreeLinesWithLeftIconCardItemModel> Scans
        {
            get { return _scans; }
            set { SetValue(ref _scans, value); }
        }

        public DateTime DateFilter
        {
            get { return _dateFilter; }
            set
            {
                // DisplayDate is settled before the value is stored: any real date leaves it true
                // and MinValue turns it back to false.
                DisplayDate = true;
                if(value == DateTime.MinValue)
                {
                    DisplayDate = false;
                }
                SetValue(ref _dateFilter, value);
            }
        }

        public ScanHistoryViewModel(IScanService scanService, bool isOoB, INavigation nav, IUserDialogs userDialogs, IAppColorService appColorService)
        {
            Navigation = nav;
            _scanService = scanService;
            _appColorService = appColorService;
            _userDialogs = userDialogs;
            Scans = new ObservableCollection<ThreeLinesWithLeftIconCardItemModel>();
            // Only the reset and download commands are created here; the refresh command is not.
            ResetDateFilterCommand = new Command(ResetDateFilter);
            DownloadScansCommand = new Command(DownloadScans);
            IsOoB = isOoB;
        }

        /// <summary>
        /// Request to download scans from web API.
        /// </summary>
        public ICommand DownloadScansCommand
        {
            get { return downloadScansCommand; }
            set
            {
                // The same command instance is ignored, so no change notification is raised for
                // it.
                if (downloadScansCommand != value)
                {
                    SetValue(ref downloadScansCommand, value);
                }
            }
        }

        /// <summary>
        /// Request to load data for the first time and after pull to refresh.
        /// </summary>
        public ICommand RefreshScansCommand
        {
            get { return refreshScansCommand; }
            set
            {
                if (refreshScansCommand != value)
                {
                    SetValue(ref refreshScansCommand, value);
                }
            }
        }

        /// <summary>
        /// Reset date filter, hide date picker, update list.
        /// </summary>
        public ICommand ResetDateFilterCommand
        {
            get { return resetDateFilterCommand; }
            set
            {
                if (resetDateFilterCommand != value)
                {
                    SetValue(ref resetDateFilterCommand, value);
                }
            }
        }

        public bool AreMyScansRefreshing
        {
            get { return _areMyScansRefreshing; }
            set { SetValue(ref _areMyScansRefreshing, value); }
        }

        public bool IsOoB
        {
            get { return _isOoB; }
            set { SetValue(ref _isOoB, value); }
        }

        public bool DisplayDate
        {
            get { return _displayDate; }
            set { SetValue(ref _displayDate, value); }
        }

        /// <summary>
        /// Each read creates a new Command, and AreMyScansRefreshing is set only around the
        /// synchronous Execute call.
        /// </summary>
        public ICommand RefreshMyScansList
        {
            get
            {
                return new Command(() =>
                {
                    AreMyScansRefreshing = true;

                    RefreshScansCommand?.Execute(null);

                    AreMyScansRefreshing = false;
                });
            }
        }

        /// <summary>
        /// Clear scans, reset date filter and reload scans.
        /// </summary>
        public void ResetDateFilter()
        {
            // Clearing first makes Scans.Count zero, so the refresh fetches from the start of the
            // unfiltered history.
            Scans.Clear();
            DateFilter = DateTime.MinValue;
            RefreshScansCommand.Execute(null);

        }

        /// <summary>
        /// Set date filter on selected date, update list of scans.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HistoryDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The new date is stored and the list emptied before the refresh, so the first page is
            // requested at offset zero for that date.
            DateFilter = e.NewDate;
            Scans.Clear();
            RefreshScansCommand.Execute(null);
        }

        public async Task FetchScans(bool notInPerimeter)
        {
            // The offset is the number of cards already loaded. With 20 cards, the request starts
            // at position 20 and asks for up to 10 more. The perimeter flag comes from the caller,
            // not from IsOoB.
            Collection < Scan > oldScans = await _scanService.GetAllScansLimit( Scans.Count, 10, DateFilter, notInPerimeter);

            foreach (Scan scan in oldScans)
            {
                ThreeLinesWithLeftIconCardItemModel itemModel = new ThreeLinesWithLeftIconCardItemModel()
                {
                    PrimaryText = scan.Marquage ?? scan.ScannedBarcodeValue,
                    SecondaryText = scan.Constructeur,
                    TertiaryText = scan.ReferenceConstructeur + "\n" + scan.Instrument?.Destinataire,
                    QuaternaryTextRightUp = scan.Date.ToString("dd/MM/yyyy"),
                    QuaternaryTextRight = scan.Date.ToString("HH:mm"),
                    QuaternaryTextRightDown = scan.Page_formated,
                    RightIconSource = scan.MethodIcon,
                    Model = scan
                };
                // The icon is set before Add, so each card enters the list already complete.
                SetAnalysis(scan, itemModel);
                Scans.Add(itemModel);
            }
        }

        public void SetAnalysis(Scan scan, ThreeLinesWithLeftIconCardItemModel item)
        {
            item.UnderIconText = scan.Analysis_formated;
            // Each known analysis maps to a fixed icon and color key; any other value falls to the
            // grey default.
            switch (scan.Analysis)
            {
                case Scan.ScanAnalysis.ARCHIVED:
                    item.LeftIconSource = "md-archive";
                    item.LeftIconColor = _appColorService.GetColor("archived");
                    break;
                case Scan.ScanAnalysis.OK:
                    item.LeftIconSource = "md-check-circle";
                    item.LeftIconColor = _appColorService.GetColor("valid");
                    break;
                case Scan.ScanAnalysis.NOT_FOUND:
                    item.LeftIconSource = "md-cancel";
                    item.LeftIconColor = _appColorService.GetColor("not_found");
                    break;
                case Scan.ScanAnalysis.LOST:
                    item.LeftIconSource = "md-help";
                    item.LeftIconColor = _appColorService.GetColor("lost");
                    break;
                case Scan.ScanAnalysis.OUT_OF_BOUND:
                    item.LeftIconSource = "md-report-problem";
                    item.LeftIconColor = _appColorService.GetColor("out_of_bound");
                    break;
                default:
                    item.LeftIconSource = "md-not-interested";
                    item.LeftIconColor = _appColorService.GetColor("lightGreyColor");
                    break;
            } 
        }

        public async void DownloadScans()
        {
            try
            {
                _userDialogs.ShowLoading(AppResources.LOADING_MESSAGE_DOWNLOADING);
                // Requested independently of the cards in Scans, with the current date filter and
                // IsOoB.
                Collection<Scan> dateScans = await _scanService.GetAllScansLimit(-1, 250, DateFilter, IsOoB);
                // The seven header columns match, in order, the seven fields joined below.
                string data = "Marquage;Date;Page;Type de scan;Marque;Modele;Analyse\n";
                // scan.Date is written with its default ToString, unlike the "dd/MM/yyyy" and
                // "HH:mm" formats used on the cards.
                var lines = from scan in dateScans
                            select string.Join(";", scan.Marquage ?? scan.ScannedBarcodeValue,
                                scan.Date,
                                scan.Page_formated,
                                scan.ScannedBarcodeType,
                                scan.Constructeur,
                                scan.ReferenceConstructeur,
                                scan.Analysis_formated);
                data += string.Join(Environment.NewLine, lines);

                FileService fileservice = new FileService();
                // With no filter the current time names the file, otherwise the filter date.
                // Removing "/", ":" and "." turns a "dd/MM/yyyy HH:mm:ss" string into digits with
                // the space kept.
                string dateString = DateTime.MinValue == DateFilter ? DateTime.Now.ToString() : DateFilter.ToString();
                dateString = dateString.Replace("/", "").Replace(":", "").Replace(".", "");
                await fileservice.CreateFile(data, "scans_" + dateString + ".csv");
                // Reached only once the file is written; a failed export is reported instead.
                var informationPopup = new InformativePopup(AppResources.DOWNLOAD_FINISHED, AppResources.MESSAGE_SCANS_EXTRACTED);
                await Navigation.PushPopupAsync(informationPopup, true);
            }
            catch (Exception ex)
            {
                // Any failure in fetching, writing or showing the popup ends here instead of
                // propagating from this async void method.
                Exceptions.ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs on both paths, so the loading dialog never stays open.
                _userDialogs.HideLoading();
            }
        }
    }
}
