using System.Collections.ObjectModel;
using System.Collections.Generic;
using MITEVEX.Constants;
using MITEVEX.Models;
using System.Windows.Input;
using System.Linq;
using System.Threading.Tasks;
using System;
using static MITEVEX.Models.Scan;
using MITEVEX.Services;
using Xamarin.Forms;
using MITEVEX.Exceptions;

namespace MITEVEX.ViewModels.Components
{
    /// <summary>
    /// Base for screens that scan barcodes, keeping the list of cards already scanned and one log
    /// message per found instrument.
    /// </summary>
    public abstract class ScannableViewModel : BaseViewModel
    {
        protected IInstrumentService _instrumentService;
        public IScanService _scanService;
        protected IScanResultsService _scanResultsService;
        /// <summary>
        /// Defaults to 1 unless a subclass changes it.
        /// </summary>
        public int AccessLevelRequired = BusinessConstants.InstrumentAccess.U_LEVEL;
        
        /// <summary>
        /// Raw status key mapped to a display text when a non-camera scan concludes.
        /// </summary>
        public string InventoryStatus;

        #region LOGIC PROPERTIES

        private ScanMethod _lastScanMethod;

        /// <summary>
        /// Index-aligned with the scan service's last instruments; SelectInstrument relies on that.
        /// </summary>
        private List<LogMessage> _logMessages;

        #endregion

        #region BINDING PROPERTIES

        private ObservableCollection<CardItem> _scannedInstruments;
        public ObservableCollection<CardItem> ScannedInstruments
        {
            get { return _scannedInstruments; }
            set
            {
                SetValue(ref _scannedInstruments, value);
                // Each assignment adds a handler to the new collection, keeping the count in step
                // with it.
                ScannedInstruments.CollectionChanged += (s, e) =>
                {
                    CountScannedInstrument();
                };
            }
        }

        private int _scannedInstrumentsCount;
        public int ScannedInstrumentsCount
        {
            get { return _scannedInstrumentsCount; }
            set
            {
                SetValue(ref _scannedInstrumentsCount, value);
            }
        }

        public ICommand BluetoothToolbarItemCommand { get; set; }

        #endregion
        public ScannableViewModel(IInstrumentService instrumentService, IScanService scanService, IScanResultsService scanResultsService) : base()
        {
            _instrumentService = instrumentService;
            _scanService = scanService;
            _scanResultsService = scanResultsService;

            ScannedInstruments = new ObservableCollection<CardItem>();
            _logMessages = new List<LogMessage>();

            BluetoothToolbarItemCommand = new Command(async () =>
            {
                await ConnectBluetooth();
            });
        }

        public async Task ConnectBluetooth()
        {
            try
            {
                await MITEVEX.Services.ScanService.ConnectQuickscanBluetooth();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        public void DisconnectBluetooth()
        {
            try
            {
                App.BluetoothBarcodeScanner.Disconnect();
                App.IsQuickscanConnected = false;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        protected void CountScannedInstrument()
        {
            ScannedInstrumentsCount = ScannedInstruments.Count;
        }

        /// <summary>
        /// Récupèrele(s) instrument(s) correspondant au(x) code-barre(s) lu(s)
        /// </summary>
        /// <param name="marquage">Marquage (code-barre) à rechercher</param>
        /// <param name="scanMethod">Méthode d'acquisition de l'instrument (Laser, Quickscan, Camera...)</param>
        public async Task CheckBarcode(string marquage, ScanMethod scanMethod, ScanService.BarcodeTypeToSearch marquageType)
        {
            List<Instrument> instruments = await _scanService.VerifyInstrument(marquage, scanMethod, marquageType);
            // Cleared first so messages from an earlier scan never mix with this one.
            _logMessages.Clear();
            if ((_scanService.LastScanStatus.Equals(ScanResultStatus.Empty))
                || (instruments.Count == 0))
                _logMessages.Add(_scanService.LastScanLogMessage);
            else
            {
                LogMessage LogToAdd = null;
                foreach (Instrument instrument in instruments)
                {
                    // SingleOrDefault throws if two cards already share this marking, compared
                    // case-insensitively.
                    CardItem existingCard = ScannedInstruments.SingleOrDefault(X => X.TertiaryField.ToLower() == instrument.Marquage.ToLower());
                    if (existingCard != null)
                    {
                        // An instrument already on screen is reported as a duplicate and not
                        // checked again.
                        _scanService.SetLastScan(_scanResultsService.handleResultDuplicate(marquage, scanMethod), ScanResultStatus.Duplicate);
                        if (_scanService.LastScanStatus != ScanResultStatus.None)
                            LogToAdd = _scanService.LastScanLogMessage;
                    }
                    else
                    {

                        LogToAdd = await CheckInstrument(instrument, scanMethod);
                    }
                    // One entry per instrument, even when LogToAdd stays null or keeps the
                    // previous instrument's message.
                    _logMessages.Add(LogToAdd);
                }
            }
        }

        /// <summary>
        /// Scanne un marquage puis réalise les actions nécessaire en cas de succès
        /// </summary>
        /// <param name="barcode">Marquage à rechercher</param>
        /// <param name="scanMethod">Méthode d'acquisition de l'instrument (Laser, Quickscan, Camera...)</param>
        public async Task CheckAndHandleBarcode(string barcode, ScanMethod scanMethod, ScanService.BarcodeTypeToSearch marquageType)
        {
            try
            {
                // Stored because SelectInstrument later concludes the scan without a scan method
                // passed in.
                _lastScanMethod = scanMethod;

                await CheckBarcode(barcode, scanMethod, marquageType);

                // Two or more hits show a choice list and the scan is concluded later in
                // SelectInstrument.
                if (_scanService.LastScanInstruments.Count >= 2)
                    _scanService.DisplayScanList(_scanService.LastScanInstruments, scanMethod);
                else if (_scanService.LastScanInstruments.Count > 1 && scanMethod.Equals(ScanMethod.CAMERA))
                {
                    return; // If camera scanning we do not conclude scan, unless only one instrument was found in "CheckBarcode"
                            // With multiple instruments found, we let the user pick between every possible scanresult, and conclude the scan then (SelectInstrument)
                }
                else
                {
                    // Zero or one hit concludes at once; CheckBarcode always leaves at least one
                    // message, so index 0 exists.
                    await ConcludeScan(barcode, scanMethod, _logMessages[0]);
                }
            }
            catch(Exception e)
            {
                ExceptionHandler.HandleException(e);
                // A failed check or handling releases the locks ConcludeScan would have released,
                // so the next scans are still taken.
                if (scanMethod.Equals(ScanMethod.MANUAL))
                    Device.BeginInvokeOnMainThread(() => App.ManualScanLocker.Release());
                App.QuickscanLocker.unlock();
            }
        }

        public async Task ConcludeScan(string barcode, ScanMethod scanMethod, LogMessage logMessage)
        {
            if (_scanService.LastScanInstruments.Count > 0)
            {
                await HandleInstrument(barcode);
            }

            // Stays empty for camera scans or unknown status keys, so no inventory state is shown.
            string inventoryStatus = "";

            // Camera scans never show an inventory state.
            if (!scanMethod.Equals(ScanMethod.CAMERA) && !string.Empty.Equals(InventoryStatus))
            {
                switch (InventoryStatus)
                {
                    case "expected":
                        inventoryStatus = AppResources.INVENTORY_STATE_VALIDATED;
                        break;
                    case "unexpected_and_in_bound":
                        inventoryStatus = AppResources.INVENTORY_STATE_UNEXPECTED;
                        break;
                    case "unexpected_and_out_of_bound":
                        inventoryStatus = AppResources.INVENTORY_STATE_OUT_OF_BOUND;
                        break;
                    default:
                        break;
                }
            }

            // Camera results are displayed directly; other methods marshal to the UI thread first.
            if (scanMethod.Equals(ScanMethod.CAMERA))
                _scanService.DisplayScanMessage(logMessage, scanMethod, inventoryStatus);
            else
                Device.BeginInvokeOnMainThread(() => { _scanService.DisplayScanMessage(logMessage, scanMethod, inventoryStatus); });
            
            // Releases the manual-entry lock so another manual code can be submitted, once this
            // scan's message is shown (it reads the scan service's last results).
            if (scanMethod.Equals(ScanMethod.MANUAL))
                Device.BeginInvokeOnMainThread(() => App.ManualScanLocker.Release());

            // Always reached, so the Bluetooth scanner is unlocked after each concluded scan; after
            // an exception earlier CheckAndHandleBarcode unlocks it.
            App.QuickscanLocker.unlock();
        }

        /// <summary>
        /// Effectue une action sur le programme une fois un instrument scanné (récupération, ajout à une liste, mise en sécurité...)
        /// </summary>
        /// <param name="marquage">Marquage à rechercher</param>
        public abstract Task HandleInstrument(string marquage);

        /// <summary>
        /// Affiche le rapport de scan récupéré par un scan réussi
        /// </summary>
        /// <param name="instrument">Instrument choisi parmi les résultats du scan</param>
        public async Task SelectInstrument(Instrument instrument)
        {
            // The chosen instrument's position picks its log message, which needs both lists in
            // the same order; a marking not found gives -1 and throws.
            LogMessage messageToDisplay = _logMessages[_scanService.LastScanInstruments.FindIndex(x => x.Marquage.Equals(instrument.Marquage))];

            // Leaving only the chosen instrument makes ConcludeScan handle that one.
            _scanService.LastScanInstruments.Clear();
            _scanService.LastScanInstruments.Add(instrument);

            await ConcludeScan(instrument.Marquage, _lastScanMethod, messageToDisplay);
        }

        /// <summary>
        /// Vérifie un instrument scanné et retourne le rapport correspondant
        /// </summary>
        /// <param name="instrument">Instrument à vérifier</param>
        /// <param name="scanMethod">Méthode d'acquisition de l'instrument (Laser, Quickscan, Camera...)</param>
        public abstract Task<LogMessage> CheckInstrument(Instrument instrument, ScanMethod scanMethod);
    }
}
