/*
 * Keeps the scan page's selection of instruments: each scanned barcode is checked against the
 * logged user's access level, shown as a card and, when eligible, held for a batch update.
 * CheckInstrument runs first and records a status on the shared scan service. HandleInstrument
 * then reads that status and the service's last scanned instruments to decide whether to add a
 * card to ScannedInstruments and whether to also hold the instrument in Instruments. The two lists
 * are matched by marquage, which lets RemoveInstrumentFromSelected drop an entry from both.
 * HandleValidateCases opens a popup whose validation sends the held instruments the user may
 * update.
 */
using System; 
using System.Threading.Tasks;
using System.Windows.Input;
using MITEVEX.ViewModels.Components;
using MITEVEX.Services;
using MITEVEX.Models;
using static MITEVEX.Models.Scan;
using MITEVEX.Constants;
using MITEVEX.Exceptions;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using MITEVEX.Views.Components;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Extensions;

namespace MITEVEX.ViewModels.Components
{
    public class ScanPageViewModel : ScannableViewModel
    {
        private IScanResultsService scanResultsService;
        public IAppColorService _appColorService;
        /// <summary>
        /// Set by CheckInstrument and passed to every result message, so
        /// DisplayAppropriateScanSuccessMessage and HandleErrorMessage report the scan method of
        /// the latest CheckInstrument call.
        /// </summary>
        private ScanMethod currentScanType;
        private ICommand _removeInstrumentCommand;
        private ICommand _editSelectedBarcodesCommand;
        /// <summary>
        /// Instruments held for the update, with at most one entry per marquage; out-of-bound scans
        /// get a card in ScannedInstruments but no entry here.
        /// </summary>
        public List<Instrument> Instruments;

        public ICommand RemoveInstrumentCommand
        {
            get => _removeInstrumentCommand;
            set => SetValue(ref _removeInstrumentCommand, value);
        }

        public ICommand EditSelectedBarcodesCommand
        {
            get => _editSelectedBarcodesCommand;
            set => SetValue(ref _editSelectedBarcodesCommand, value);
        }


        public ScanPageViewModel(IScanService scanService, IInstrumentService instrumentService, IScanResultsService scanResultsService, IAppColorService appColorService) : base(instrumentService, scanService, scanResultsService)
        {
            this.scanResultsService = scanResultsService;
            _appColorService = appColorService;
            ScannedInstruments = new ObservableCollection<CardItem>();
            Instruments = new List<Instrument>();
            // Because the required level starts at U_LEVEL, CheckInstrument takes its U_LEVEL
            // branch unless AccessLevelRequired is changed afterwards.
            AccessLevelRequired = BusinessConstants.InstrumentAccess.U_LEVEL;
            // RemoveInstrumentCommand is not assigned here, and cards read it at creation, so it
            // must be set before instruments are scanned for their clear icon to work.
            EditSelectedBarcodesCommand = new Command(async () => await HandleValidateCases());
            // Tags the shared scan service with this class's type name, "ScanPageViewModel".
            _scanService.CallerName = GetType().Name;
        }
        /// <summary>
        /// Navigate to the modification state page upon successful validation.
        /// </summary>
        public async Task HandleValidateCases()
        {
            try
            {
                // With nothing held, an exception carrying the user message is thrown into the
                // outer catch, so the popup never opens.
                if (Instruments.Count <= 0)
                {
                    var noInstrumentException = new Exception("no instruments in list");
                    ExceptionHandler.SetUserMessage(noInstrumentException, AppResources.NO_INSTRUMENT_SELECTED);
                    throw noInstrumentException;
                }

                var popup = new ModificationDataPopup();
                // Runs when the popup validates, not now. Each held instrument is checked again
                // and only those at C_LEVEL or above are sent; for example, with three held and
                // one below C_LEVEL, the update gets two. If none qualify, an empty list is still
                // sent.
                popup.OnValidate += async (user, localisation) =>
                {
                    try
                    {
                        var instrumentsCopy = new List<Instrument>();
                        foreach (var instru in Instruments)
                        {
                            var instrumentAccessLevel = await _instrumentService.CanUserAccessInstrument(instru, LoggedUser.user);
                            if (instrumentAccessLevel >= BusinessConstants.InstrumentAccess.C_LEVEL)
                            {
                                instrumentsCopy.Add(instru);
                            }
                        }
                        await _instrumentService.CreateInstrumentsUpdate(instrumentsCopy, localisation, user);
                    }
                    catch (RefreshTokenInvalidException e)
                    {
                        throw e;
                    }
                    catch (Exception exception)
                    {
                        // Any other failure gets the update-failure message before being thrown on
                        // to whatever raised OnValidate.
                        ExceptionHandler.SetUserMessage(exception, AppResources.INSTRUMENT_UPDATE_FAILURE);
                        throw exception;
                    }
                };
                await Application.Current.MainPage.Navigation.PushPopupAsync(popup, false);
            }
            catch (Exception e)
            {
                // Reports the empty-list exception or any error raised while building and pushing
                // the popup.
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first match sets LastScanStatus and returns. For
        /// example, with AccessLevelRequired at U_LEVEL, a user at exactly U_LEVEL gets
        /// WriteUnauthorized with the modification message, and a user above U_LEVEL gets Success
        /// with a success message.
        /// </summary>
        public override async Task<LogMessage> CheckInstrument(Instrument instrument, ScanMethod scanMethod)
        {
            string barcode = _scanService.LastBarcodeScanned;
            currentScanType = scanMethod;
            var instrumentAccessLevel = await _instrumentService.CanUserAccessInstrument(instrument, LoggedUser.user);
            var scannedInstrument = new ScannedInstrument(instrument, barcode);

            // Below U_LEVEL, the scan is refused as read-unauthorized whatever level is required.
            if (instrumentAccessLevel < BusinessConstants.InstrumentAccess.U_LEVEL)
            {
                _scanService.LastScanStatus = ScanResultStatus.ReadUnauthorized;
                return scanResultsService.handleResultConsultationUnauthorized(barcode, currentScanType);
            }

            // Applies only when T_LEVEL is required and the user's level is under it.
            if (AccessLevelRequired == BusinessConstants.InstrumentAccess.T_LEVEL && instrumentAccessLevel < BusinessConstants.InstrumentAccess.T_LEVEL)
            {
                _scanService.LastScanStatus = ScanResultStatus.WriteUnauthorized;
                return scanResultsService.handleResultInterventionActionUnauthorized(barcode, currentScanType);
            }

            if (AccessLevelRequired == BusinessConstants.InstrumentAccess.U_LEVEL)
            {

                if (instrumentAccessLevel == BusinessConstants.InstrumentAccess.U_LEVEL)
                {
                    _scanService.LastScanStatus = ScanResultStatus.WriteUnauthorized;
                    return scanResultsService.handleResultModificationUnauthorized(barcode, currentScanType);
                }

                _scanService.LastScanStatus = ScanResultStatus.Success;
                return DisplayAppropriateScanSuccessMessage(scannedInstrument, barcode);
            }

            // A C_LEVEL requirement succeeds with no message at all; callers get null.
            if (AccessLevelRequired == BusinessConstants.InstrumentAccess.C_LEVEL)
            {
                _scanService.LastScanStatus = ScanResultStatus.Success;
                return null;
            }

            // Reached for required levels other than U_LEVEL and C_LEVEL; the required level, not
            // the user's, picks the error message.
            return HandleErrorMessage(AccessLevelRequired, barcode);
        }

        /// <summary>
        /// Add the last instrument scanned to the ScannedInstruments list and CurrentInstruments list.
        /// </summary>
        public override async Task HandleInstrument(string marquage)
        {
            // Unknown and Archived scans add nothing to either list.
            if (_scanService.LastScanStatus.Equals(ScanResultStatus.Unknown) || _scanService.LastScanStatus.Equals(ScanResultStatus.Archived))
            {
                return;
            }

            // Takes only the first instrument of the last scan, so LastScanInstruments must hold
            // at least one.
            var instrument = _scanService.LastScanInstruments.ElementAt(0);

            AddInstrumentToScannedBarcodes(instrument);

            // Out-of-bound instruments are shown greyed but never sent in the update; an
            // instrument already held is not held twice.
            if (!_scanService.LastScanStatus.Equals(ScanResultStatus.OutOfBound) && GetSelectedInstrumentIndexInstruments(instrument.Marquage) < 0)
            {
                Instruments.Add(instrument);
            }
        }

        /// <summary>
        /// Add the last instrument scanned to the ScannedInstruments list.
        /// </summary>
        /// <param name="instrument">The instrument to add</param>
        public virtual void AddInstrumentToScannedBarcodes(Instrument instrument)
        {
            // Cards are matched by TertiaryField, which CreateNewCardInstrument fills with the
            // marquage.
            var cardInstrumentIndex = GetSelectedInstrumentIndexScannedInstruments(instrument.Marquage);

            // A marquage already shown is not added twice.
            if (cardInstrumentIndex < 0)
            {
                CardItem cardInstrument = CreateNewCardInstrument(instrument);

                ScannedInstruments.Add(cardInstrument);
            }
        }

        /// <summary>
        /// Create a new card instrument with the given instrument.
        /// </summary>
        /// <param name="instrument">The instrument to add</param>
        public CardItem CreateNewCardInstrument(Instrument instrument)
        {
            // A missing instrument or marquage gives an empty card, which has no isOutOfBound entry.
            if (instrument == null || instrument.Marquage == null)
            {
               // This card's TertiaryField stays at CardItem's default, so it will not match a
               // marquage in later lookups.
               return new CardItem();
            }


            var cardInstrument = new CardItem
            {
                TertiaryField = instrument.Marquage,
                PrimaryField = instrument.Designation,
                SecondaryField = instrument.ReferenceConstructeur,
                QuaternaryField = instrument.Constructeur,
                ImageUrl = instrument.ImageUrl,
                RightIconSource = "md-clear",
                RightIconCommand = RemoveInstrumentCommand,
            };

            // The out-of-bound flag comes from the scan service's last status at creation time, so
            // a card made outside the scan flow takes whatever status the previous scan left.
            cardInstrument.ExtraData.Add("isOutOfBound", _scanService.LastScanStatus.Equals(ScanResultStatus.OutOfBound));

            if (cardInstrument.ExtraData["isOutOfBound"].Equals(true))
            {
                cardInstrument.BackgroundColor = _appColorService.GetColor("lightGreyColor");
            }

            return cardInstrument;
        }

        /// <summary>
        /// Get the index of the instrument based on a given barcode in the Instruments list 
        /// </summary>
        /// <param name="marquage">The barcode corresponding to the instrument</param>
        public int GetSelectedInstrumentIndexInstruments(string marquage)
        {
            // Linear search returning the first index whose marquage is equal by string ==, or -1
            // when none matches.
            for (var i = 0; i < Instruments.Count; i++)
            {
                if (Instruments.ElementAt(i).Marquage == marquage)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Get the index of the instrument based on a given barcode in the ScannedInstruments list 
        /// </summary>
        /// <param name="marquage">The barcode corresponding to the instrument</param>
        public int GetSelectedInstrumentIndexScannedInstruments(string marquage)
        {
            // Same search over the cards, comparing TertiaryField; -1 means the marquage has no
            // card.
            for (var i = 0; i < ScannedInstruments.Count; i++)
            {
                if (ScannedInstruments.ElementAt(i).TertiaryField == marquage)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Remove an instrument from both lists based on its barcode
        /// </summary>
        /// <param name="barcode">The barcode corresponding to the instrument</param>
        public void RemoveInstrumentFromSelected(string barcode)
        {
            // Both indexes are found before removing, and each list is handled on its own, so a
            // marquage present only as a greyed out-of-bound card is removed from
            // ScannedInstruments alone.
            var scannedInstrumentIndex = GetSelectedInstrumentIndexScannedInstruments(barcode);
            var instrumentIndex = GetSelectedInstrumentIndexInstruments(barcode);

            if (scannedInstrumentIndex >= 0)
            {
                ScannedInstruments.RemoveAt(scannedInstrumentIndex);
            }

            if (instrumentIndex >= 0)
            {
                Instruments.RemoveAt(instrumentIndex);
            }
        }

        public LogMessage DisplayAppropriateScanSuccessMessage(ScannedInstrument scannedInstrument, string barcode)
        {
            // When the scanned key was not the marquage, the message also reports the key that
            // matched, taken from ScannedKeyString.
            if (scannedInstrument.IsNotMarquage)
            {
                return scanResultsService.handleResultAlternativeBarcodeFound(barcode, scannedInstrument.ScannedKeyString, currentScanType);
            }
            return scanResultsService.handleResultSuccess(barcode, currentScanType);
        }

        public LogMessage HandleErrorMessage(int instrumentAccessRequested, string barcode)
        {
            // Maps the required level to a status and message: U_LEVEL gives ReadUnauthorized,
            // while C_LEVEL and T_LEVEL give WriteUnauthorized. Any other value leaves the status
            // untouched and returns null.
            switch (instrumentAccessRequested)
            {
                case BusinessConstants.InstrumentAccess.U_LEVEL:
                    _scanService.LastScanStatus = ScanResultStatus.ReadUnauthorized;
                    return scanResultsService.handleResultConsultationUnauthorized(barcode, currentScanType);

                case BusinessConstants.InstrumentAccess.C_LEVEL:
                    _scanService.LastScanStatus = ScanResultStatus.WriteUnauthorized;
                    return scanResultsService.handleResultModificationUnauthorized(barcode, currentScanType);

                case BusinessConstants.InstrumentAccess.T_LEVEL:
                    _scanService.LastScanStatus = ScanResultStatus.WriteUnauthorized;
                    return scanResultsService.handleResultInterventionActionUnauthorized(barcode, currentScanType);

                default:
                    return null;
            }
        }
    }
}
