/*
 * Records barcode scans and turns instrument lookups into a result status and log message for the
 * UI. VerifyInstrument trims the barcode, looks up matching instruments, and creates one Scan per
 * match, or a single Scan with no instrument when nothing matches. Along the way it fills
 * LastScanStatus, LastScanLogMessage, LastScanInstruments and LastBarcodeScanned.
 * DisplayScanMessage reads that shared state, so it has to follow VerifyInstrument or SetLastScan.
 * Each Scan is posted to the web service when the device is connected, to obtain the server's
 * analysis, and is stored locally in every case. Results are published through MessagingCenter:
 * "ScanResultStatus" for camera scans, "ScanToastMessage" for toasts and "ChooseInstruments" for
 * instrument lists.
 */
using MITEVEX.Models;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using MITEVEX.Views.Scan;
using MITEVEX.Helpers;

namespace MITEVEX.Services
{
    public class ScanService : BaseService, IScanService
    {
        private IScanResultsService _scanResultsService;
        private IInstrumentService _instrumentService;
        private IConnectivityChecker _connectivityChecker;
        private IUserMessages _userMessages;

        /// <summary>
        /// Set by the caller before scanning; _getPageNameFromViewModel maps it to the page stored
        /// on each Scan.
        /// </summary>
        public string CallerName { get; set; }
        public LogMessage LastScanLogMessage { get; set; }
        public Scan.ScanMethod lastScanMethod { get; set; }
        /// <summary>
        /// Stored in _scanResultsService, so the status is shared with that service rather than
        /// held here.
        /// </summary>
        public ScanResultStatus LastScanStatus { get => _scanResultsService.LastScanStatus; set => _scanResultsService.LastScanStatus = value; }

        public string LastBarcodeScanned { get; set; }
        public List<Instrument> LastScanInstruments { get; set; }

        public ScanService(
            Helpers.Interfaces.IDatabase database,
            Helpers.Interfaces.IWebServices webService,
            IScanResultsService scanResultsService,
            IInstrumentService instrumentService,
            IConnectivityChecker connectivityHelper,
            IUserMessages userMessages) : base(database, webService)
        {
            _scanResultsService = scanResultsService;
            _instrumentService = instrumentService;
            _connectivityChecker = connectivityHelper;
            _userMessages = userMessages;
        }

        /// <summary>
        /// The perimeter is checked only when an instrument is given. With a null instrument, the
        /// scan is out of perimeter, has no Marquage and has barcode type NONE.
        /// </summary>
        public async Task<Scan> MakeScan(string barcode, Scan.ScanMethod scanType, Instrument instrumentToScan)
        {
            bool isInPerimeter = false;
            if (instrumentToScan != null)
            {
                isInPerimeter = await _instrumentService.IsInUserPerimeter(LoggedUser.user, instrumentToScan.Marquage);

            }

            Scan scan = new Scan
            {
                Date = DateTime.Now,
                IsInPerimeter = isInPerimeter,
                Marquage = instrumentToScan?.Marquage,
                Method = scanType,
                Page = _getPageNameFromViewModel(CallerName),
                UserLogin = LoggedUser.user.Login,
                ScannedBarcodeType = instrumentToScan != null ? instrumentToScan.GetBarcodeType(barcode) : InstrumentBarcodeType.NONE,
                ScannedBarcodeValue = barcode
            };

            if (_connectivityChecker.IsConnected())
            {
                // Only the Analysis is taken from the server's copy, and offline scans are left
                // without it here.
                Scan scanAfterCreation = await _webService.CreateScan(scan);
                scan.Analysis = scanAfterCreation.Analysis;
            }
            // Stored locally whether or not the server call happened.
            await _database.InsertScanAsync(scan);
            return scan;
        }

        /// <summary>
        /// Resets every piece of last-scan state first. It returns null for a blank barcode, and
        /// otherwise the list of matches, which may be empty.
        /// </summary>
        public async Task<List<Instrument>> VerifyInstrument(string barcode, Scan.ScanMethod scanType, BarcodeTypeToSearch barcodeType)
        {
            string cleanBarcode = barcode.Trim();
            LastScanLogMessage = null;
            LastScanStatus = ScanResultStatus.None;
            LastScanInstruments = new List<Instrument>();
            lastScanMethod = scanType;
            bool hasInternetAccess = _connectivityChecker.IsConnected();

            // For a blank barcode, LastBarcodeScanned keeps its previous value.
            if (string.IsNullOrWhiteSpace(cleanBarcode))
            {
                LastScanStatus = ScanResultStatus.Empty;
                LastScanLogMessage =  _scanResultsService.handleResultEmpty(scanType);
                return null;
            }
            LastBarcodeScanned = cleanBarcode;
            if (hasInternetAccess)
            {
                LastScanInstruments = await _instrumentService.GetInstrumentsByMarquageIdCrisOld(cleanBarcode, false);
            }
            else
            {
                LastScanInstruments = await _instrumentService.GetInstrumentsByMarquageIdCrisOld(cleanBarcode, false);
            }

            // With no match, the status is Unknown when connected and OutOfBound when offline. One
            // scan with no instrument is recorded, and its analysis is copied into the message.
            if (LastScanInstruments.Count == 0)
            {
                this.UnknownOrOOB(cleanBarcode, scanType, hasInternetAccess);
                Scan notFoundScan = await this.MakeScan(cleanBarcode, scanType, null);
                if (this.LastScanLogMessage != null && this.LastScanLogMessage is CustomLogMessage)
                {
                    ((CustomLogMessage)this.LastScanLogMessage).Analysis = notFoundScan.Analysis_formated;
                }
            } else
            {
                // Every match gets its own Scan, and status and message are overwritten on each
                // pass, so the final state reflects the last instrument. A match that is inside
                // the perimeter and not archived sets nothing here, so the status stays at
                // whatever earlier passes left (None on the first).
                for(int i = 0; i < LastScanInstruments.Count; i++ )
                {
                    Instrument instrument = LastScanInstruments[i];
                    Scan scan = await this.MakeScan(cleanBarcode, scanType, instrument);
                    // Offline it is reported as out of bound offline; online the out-of-bound branch
                    // below reports it with the instrument's details.
                    if (!scan.IsInPerimeter && !hasInternetAccess)
                    {
                        this.UnknownOrOOB(cleanBarcode, scanType, hasInternetAccess);
                    }
                    else if (scan.Analysis.Equals(Scan.ScanAnalysis.ARCHIVED))
                    {
                        LastScanStatus = ScanResultStatus.Archived;
                        LastScanLogMessage =  _scanResultsService.handleResultArchived(cleanBarcode, scanType);
                        if (this.LastScanLogMessage is CustomLogMessage)
                        {
                            ((CustomLogMessage)this.LastScanLogMessage).InstrumentInfosVar = new CustomLogMessage.InstrumentInfos(
                                instrument.Designation,
                                instrument.Constructeur,
                                instrument.ReferenceConstructeur,
                                instrument.NumeroSerie
                            );
                        }
                    }
                    else if (!scan.IsInPerimeter)
                    {
                        LastScanStatus = ScanResultStatus.OutOfBound;
                        LastScanLogMessage = _scanResultsService.handleResultOoB(cleanBarcode, scanType);
                        if (LastScanLogMessage is CustomLogMessage)
                        {
                            ((CustomLogMessage)this.LastScanLogMessage).InstrumentInfosVar = new CustomLogMessage.InstrumentInfos(
                                instrument.Designation,
                                instrument.Constructeur,
                                instrument.ReferenceConstructeur,
                                instrument.Destinataire,
                                instrument.Etat,
                                instrument.Parc,
                                instrument.Site
                            );
                            ((CustomLogMessage)this.LastScanLogMessage).Analysis = scan.Analysis_formated; 

                        }
                    }
                    // Copies the current scan's analysis into any custom message, including one
                    // left over from an earlier pass.
                    if (this.LastScanLogMessage != null && this.LastScanLogMessage is CustomLogMessage)
                    {
                        ((CustomLogMessage)this.LastScanLogMessage).Analysis = scan.Analysis_formated;
                    }
                }
            }
            return LastScanInstruments;
        }

        /// <summary>
        /// Without connectivity, an unknown barcode cannot be told apart from one outside the
        /// user's perimeter, so it is reported as out of bound offline.
        /// </summary>
        private void UnknownOrOOB(string cleanBarcode, Scan.ScanMethod scanType, bool hasInternetAccess)
        {
            if (hasInternetAccess)
            {
                LastScanStatus = ScanResultStatus.Unknown;
                LastScanLogMessage = _scanResultsService.handleResultUnknown(cleanBarcode, scanType);
            }
            else
            {
                LastScanStatus = ScanResultStatus.OutOfBound;
                LastScanLogMessage = _scanResultsService.handleResultOoBOffline(cleanBarcode, scanType);
            }
        }

        public void SetLastScan(LogMessage logMessage, ScanResultStatus status)
        {
            LastScanLogMessage = logMessage;
            LastScanStatus = status;
        }

        /// <summary>
        /// Camera scans cast the message to CustomLogMessage and publish it. Other scans show a
        /// toast when there are matches and the status fits, and fall back to a plain info message
        /// otherwise. Enum.HasFlag here checks that every bit of LastScanStatus is among the bits
        /// of IsSuccess or Duplicate, so a status of None (0) also passes.
        /// </summary>
        public void DisplayScanMessage(LogMessage returnLogMessage, Scan.ScanMethod scanType, string toastQuaternaryText = "")
        {
            if (returnLogMessage == null)
            {
                return;
            }

            if (Scan.ScanMethod.CAMERA.Equals(scanType))
            {
                // Instrument details are added only on success or duplicate, and always come from
                // the first match.
                if ((ScanResultStatus.IsSuccess).HasFlag(LastScanStatus) || (ScanResultStatus.Duplicate).HasFlag(LastScanStatus))
                {
                    ((CustomLogMessage)returnLogMessage).InstrumentInfosVar = new CustomLogMessage.InstrumentInfos(
                            LastScanInstruments[0].Designation,
                            LastScanInstruments[0].Constructeur,
                            LastScanInstruments[0].ReferenceConstructeur,
                            LastScanInstruments[0].Etat
                        );
                }
                ((CustomLogMessage)returnLogMessage).Barcode = LastBarcodeScanned;
                MessagingCenter.Send<ScanService, CustomLogMessage>(
                            this, "ScanResultStatus", (CustomLogMessage)returnLogMessage);
                return;
            }

            // The toast uses the first matching instrument. "status" is "ok" only when the status
            // fits IsSuccess, and "isLost" compares Etat with the localized LOST text.
            if (LastScanInstruments.Count > 0)
            {
                if (ScanResultStatus.IsSuccess.HasFlag(LastScanStatus) || ScanResultStatus.OutOfBound.HasFlag(LastScanStatus))
                {
                    Dictionary<string, string> toastTexts = new Dictionary<string, string> {
                        { "designation", LastScanInstruments[0].Designation},
                        { "marquage", LastScanInstruments[0].Marquage},
                        { "model", LastScanInstruments[0].ReferenceConstructeur},
                        { "inventory_status", toastQuaternaryText},
                        { "status", ScanResultStatus.IsSuccess.HasFlag(LastScanStatus) ? "ok" : "ko"},
                        { "isLost", LastScanInstruments[0].Etat.Equals(AppResources.LOST) ? "yes" : "no"},
                    };
                    MessagingCenter.Send<ScanService, Dictionary<string, string>>(
                        this, "ScanToastMessage", toastTexts);

                    return;
                }
            }

            _userMessages.ShowInfoMessage(returnLogMessage.Message);

        }

        /// <summary>
        /// Publishes the matches so that a subscriber can let the user pick one.
        /// </summary>
        public void DisplayScanList(List<Instrument> instruments, Scan.ScanMethod scanType)
        {
            MessagingCenter.Send<ScanService, List<Instrument>>(
                   this, "ChooseInstruments", instruments);
        }

        /// <summary>
        /// Same as GetAllScansLimit with both offset and limit set to -1.
        /// </summary>
        public async Task<Collection<Scan>> GetAllScans(DateTime date, bool isOoB)
        {
            return await this.GetAllScansLimit(-1, -1, date, isOoB);
        }

        /// <summary>
        /// Scans that are neither NOT_FOUND nor linked to an instrument are filled in with one web
        /// request by Marquage, and only while connected. Scans without a match keep a null
        /// Instrument.
        /// </summary>
        public async Task<Collection<Scan>> GetAllScansLimit(int offset, int limit, DateTime date, bool isOoB)
        {
            Collection<Scan> scans = await _database.GetScans(offset, limit, date, isOoB, LoggedUser.user.Login);
            List<string> marquages = scans.Where(s => !s.Analysis.Equals(Scan.ScanAnalysis.NOT_FOUND) && s.Instrument == null).Select(s => s.Marquage).ToList();
            if (marquages.Any() && _connectivityChecker.IsConnected())
            {
                List<Instrument> instruments = await _webService.GetListOfInstrumentFromMarquage(marquages);
                return new Collection<Scan>(scans.Select(s =>
                {
                    var instrument = instruments.FirstOrDefault(i => i.Marquage == s.Marquage);
                    if( instrument == null) {
                        return s;
                    }
                    s.Instrument = instrument;
                    return s;
                }).ToList());
            }
            return scans;
        }

        public async Task<List<Scan>> GetNotAnalyzedScans(string userLogin)
        {
            return await _database.GetNotAnalyzedScans(userLogin);
        }

        public async Task<List<Scan>> GetSomeScansWebserver(List<int> excludedScans)
        {
            return await _webService.GetSomeScansWebserver(excludedScans);
        }

        /// <summary>
        /// First removes scans via DeleteOldScans(30, login), then keeps the first 1000 returned by
        /// GetAllScans and deletes the rest by Id. GetAllScans filters by LoggedUser.user.Login
        /// with isOoB false, and may itself call the web service to attach instruments.
        /// </summary>
        public async Task CleanLocaleDatabase(string login)
        {
            await _database.DeleteOldScans(30, login);
            //Delete all but the 1000 last
            List<Scan> allScans = (await GetAllScans(DateTime.MinValue, false)).Skip(1000).ToList();
            if (allScans.Any())
                await _database.DeleteScans(allScans.Select(s => s.Id).ToList()); 
        }

        /// <summary>
        /// Any other caller name, including null, maps to SCAN_PAGE.
        /// </summary>
        private Scan.ScanPage _getPageNameFromViewModel(string callerName)
        {
            switch (callerName)
            {
                case "InventoryViewModel":
                    return Scan.ScanPage.INVENTORY_PAGE;
                case "InterventionRequestViewModel":
                    return Scan.ScanPage.INTERVENTION_REQUEST_PAGE;
            }
            return Scan.ScanPage.SCAN_PAGE;
        }

        public enum BarcodeTypeToSearch
        {
            Marquage,
            IdCris,
            OldMarquage,
            All,
            Any,
            Model
        }

        /// <summary>
        /// Returns at once when already connected. On Android the user picks a device from a popup,
        /// and a cancelled choice (null) leaves IsQuickscanConnected false. Other platforms connect
        /// directly. The flag is set only after Connect completes.
        /// </summary>
        public static async Task ConnectQuickscanBluetooth()
        {
            if (App.IsQuickscanConnected)
            {
                return;
            }

            if(Device.RuntimePlatform == "Android")
            {
                List<string> devices = App.BluetoothBarcodeScanner.FindBluetoothDevices();
                BarcodeScannerPopupPage popup = new BarcodeScannerPopupPage(devices);
                popup.Show();
                string selectedDevice = await popup.WaitResponse();
                popup.Close();
                if (selectedDevice != null)
                {
                    App.BluetoothBarcodeScanner.SetBluetoothDevice(selectedDevice);
                    await App.BluetoothBarcodeScanner.Connect();
                }
                else
                {
                    return;
                }
            }else
            {
                await App.BluetoothBarcodeScanner.Connect();
            }
            App.IsQuickscanConnected = true;
        }
    }
}
