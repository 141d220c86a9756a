/*
 * Turns each scan outcome into a log message whose text comes from a localized resource filled
 * with the barcode. Every handler checks the scan method. A camera scan gets a CustomLogMessage
 * carrying a message type and a flag, and any other method gets a plain LogMessage with the same
 * text. Successful scans are typed SUCCESS, refusals such as duplicates or missing rights WARNING,
 * and the unknown-instrument case FAIL. The not-found, offline, archived and unknown cases also
 * set the flag to true and pass the barcode along separately.
 */
using System;
using MITEVEX.Models;
using static MITEVEX.Models.Scan;

namespace MITEVEX.Services
{
    public class ScanResultsService : IScanResultsService
    {
        /// <summary>
        /// Nothing in this class reads or writes it; it only holds whatever status a caller stores.
        /// </summary>
        public ScanResultStatus LastScanStatus { get; set; }

        public LogMessage handleResultSuccess(string barcode, ScanMethod scanType)
        {
            // Only CAMERA is compared, so every other ScanMethod value falls through to the plain
            // LogMessage.
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.SCANNED_BARCODE_SUCCESS, barcode), CustomLogMessage.MessageType.SUCCESS, false);
            }
            return new LogMessage(string.Format(AppResources.SCANNED_BARCODE_SUCCESS, barcode));
        }

        /// <summary>
        /// The resource receives barcode as its first argument and alternativeKey as its second.
        /// For example, barcode "A1" and key "B2" put "A1" in {0} and "B2" in {1}.
        /// </summary>
        public LogMessage handleResultAlternativeBarcodeFound(string barcode, string alternativeKey, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.SCANNED_BARCODE_IS_IDCRIS_OR_OLD_MARQUAGE, barcode, alternativeKey), CustomLogMessage.MessageType.SUCCESS, false);
            }
            return new LogMessage(string.Format(AppResources.SCANNED_BARCODE_IS_IDCRIS_OR_OLD_MARQUAGE, barcode, alternativeKey));
        }

        /// <summary>
        /// Same shape as handleResultSuccess but with the reverse-inventory text; the camera
        /// message is typed SUCCESS with a false flag.
        /// </summary>
        public LogMessage handleResultSuccessReverseInventory(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.SCANNED_BARCODE_SUCCESS_REVERSE, barcode), CustomLogMessage.MessageType.SUCCESS, false);
            }
            return new LogMessage(string.Format(AppResources.SCANNED_BARCODE_SUCCESS_REVERSE, barcode));
        }
        
        /// <summary>
        /// Differs from handleResultSuccessReverseInventory only in its resource text, and both
        /// camera messages are SUCCESS with a false flag.
        /// </summary>
        public LogMessage handleResultSuccessAddNewReverseInventory(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.SCANNED_BARCODE_SUCCESS_REVERSE_ADD, barcode), CustomLogMessage.MessageType.SUCCESS, false);
            }
            return new LogMessage(string.Format(AppResources.SCANNED_BARCODE_SUCCESS_REVERSE_ADD, barcode));
        }

        /// <summary>
        /// Takes no barcode, because an empty result has none to show.
        /// </summary>
        public LogMessage handleResultEmpty(ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                // string.Format gets no arguments here, so the resource text comes back unchanged
                // when it has no placeholders, matching the plain branch below.
                return new CustomLogMessage(string.Format(AppResources.SCANNED_BARCODE_FAILURE_EMPTY), CustomLogMessage.MessageType.WARNING, false);
            }
            return new LogMessage(AppResources.SCANNED_BARCODE_FAILURE_EMPTY);
        }

        /// <summary>
        /// First of the warning handlers: the camera message is typed WARNING with a false flag,
        /// and the barcode appears only inside the formatted text.
        /// </summary>
        public LogMessage handleResultDuplicate(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.SCANNED_BARCODE_FAILURE_DUPLICATE, barcode), CustomLogMessage.MessageType.WARNING, false);
            }
            return new LogMessage(string.Format(AppResources.SCANNED_BARCODE_FAILURE_DUPLICATE, barcode));
        }

        /// <summary>
        /// Same WARNING-and-false camera arguments as the duplicate case, with the not-accessible
        /// text.
        /// </summary>
        public LogMessage handleResultNotAccessible(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.SCANNED_BARCODE_FAILURE_NOT_ACCESSIBLE, barcode), CustomLogMessage.MessageType.WARNING, false);
            }
            return new LogMessage(string.Format(AppResources.SCANNED_BARCODE_FAILURE_NOT_ACCESSIBLE, barcode));
        }

        /// <summary>
        /// Produces the same WARNING message shape, here for an instrument that cannot be put in an
        /// intervention request.
        /// </summary>
        public LogMessage handleResultIneligibleForInterventionRequest(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.SCANNED_BARCODE_FAILURE_NOT_ELIGIBLE, barcode), CustomLogMessage.MessageType.WARNING, false);
            }
            return new LogMessage(string.Format(AppResources.SCANNED_BARCODE_FAILURE_NOT_ELIGIBLE, barcode));
        }

        /// <summary>
        /// This handler and the next two differ only in resource text (viewing, updating,
        /// intervention actions), and all give WARNING camera messages with a false flag.
        /// </summary>
        public LogMessage handleResultConsultationUnauthorized(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.INSTRUMENT_VISUALIZATION_UNAUTHORIZED, barcode), CustomLogMessage.MessageType.WARNING, false);
            }
            return new LogMessage(string.Format(AppResources.INSTRUMENT_VISUALIZATION_UNAUTHORIZED, barcode));
        }

        public LogMessage handleResultModificationUnauthorized(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.INSTRUMENT_UPDATE_UNAUTHORIZED, barcode), CustomLogMessage.MessageType.WARNING, false);
            }
            return new LogMessage(string.Format(AppResources.INSTRUMENT_UPDATE_UNAUTHORIZED, barcode));
        }

        public LogMessage handleResultInterventionActionUnauthorized(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.INSTRUMENT_INTERVENTION_UNAUTHORIZED, barcode), CustomLogMessage.MessageType.WARNING, false);
            }
            return new LogMessage(string.Format(AppResources.INSTRUMENT_INTERVENTION_UNAUTHORIZED, barcode));
        }

        /// <summary>
        /// Uses the not-found resource text. Unlike the earlier warnings, the camera message sets
        /// the flag to true and also receives the raw barcode as a separate argument.
        /// </summary>
        public LogMessage handleResultOoB(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.INSTRUMENT_NOT_FOUND, barcode), CustomLogMessage.MessageType.WARNING, true, barcode);
            }
            return new LogMessage(string.Format(AppResources.INSTRUMENT_NOT_FOUND, barcode));
        }

        /// <summary>
        /// The only handler whose camera message is typed FAIL; like the not-found case, it sets
        /// the flag and passes the barcode.
        /// </summary>
        public LogMessage handleResultUnknown(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.INSTRUMENT_UNKNOWN, barcode), CustomLogMessage.MessageType.FAIL, true, barcode);
            }
            return new LogMessage(string.Format(AppResources.INSTRUMENT_UNKNOWN, barcode));
        }

        /// <summary>
        /// Same camera arguments as handleResultOoB (WARNING, true and the barcode), with the
        /// offline resource text.
        /// </summary>
        public LogMessage handleResultOoBOffline(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.INSTRUMENT_OUT_OF_BOUNDS_OFFLINE, barcode), CustomLogMessage.MessageType.WARNING, true, barcode);
            }
            return new LogMessage(string.Format(AppResources.INSTRUMENT_OUT_OF_BOUNDS_OFFLINE, barcode));
        }

        /// <summary>
        /// Archived instruments get the same WARNING, true and barcode camera arguments, while the
        /// non-camera branch, as everywhere, drops type, flag and barcode.
        /// </summary>
        public LogMessage handleResultArchived(string barcode, ScanMethod scanType)
        {
            if (ScanMethod.CAMERA.Equals(scanType))
            {
                return new CustomLogMessage(string.Format(AppResources.INSTRUMENT_ARCHIVED, barcode), CustomLogMessage.MessageType.WARNING, true, barcode);
            }
            return new LogMessage(string.Format(AppResources.INSTRUMENT_ARCHIVED, barcode));
        }
    }
}
