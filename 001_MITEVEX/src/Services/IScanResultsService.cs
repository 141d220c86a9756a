/*
 * Declares one handler per scan outcome, each turning its inputs and the scan method into a
 * LogMessage, alongside a read-write last scan status.
 */
using MITEVEX.Models;

namespace MITEVEX.Services
{
    public interface IScanResultsService
    {
        ScanResultStatus LastScanStatus { get; set; }
        LogMessage handleResultSuccess(string barcode, Scan.ScanMethod scanType);
        /// <summary>
        /// Carries the alternative key in addition to the scanned barcode.
        /// </summary>
        LogMessage handleResultAlternativeBarcodeFound(string barcode, string alternativeKey, Scan.ScanMethod scanType);
        /// <summary>
        /// This is the only handler that takes no barcode, since there is none to report.
        /// </summary>
        LogMessage handleResultEmpty(Scan.ScanMethod scanType);
        LogMessage handleResultDuplicate(string barcode, Scan.ScanMethod scanType);
        LogMessage handleResultNotAccessible(string barcode, Scan.ScanMethod scanType);
        LogMessage handleResultIneligibleForInterventionRequest(string barcode, Scan.ScanMethod scanType);
        LogMessage handleResultConsultationUnauthorized(string barcode, Scan.ScanMethod scanType);
        LogMessage handleResultModificationUnauthorized(string barcode, Scan.ScanMethod scanType);
        LogMessage handleResultInterventionActionUnauthorized(string barcode, Scan.ScanMethod scanType);
        LogMessage handleResultUnknown(string barcode, Scan.ScanMethod scanType);
        LogMessage handleResultOoBOffline(string barcode, Scan.ScanMethod scanType);
        LogMessage handleResultOoB(string barcode, Scan.ScanMethod scanType);
        LogMessage handleResultArchived(string barcode, Scan.ScanMethod scanType);
    }
}
