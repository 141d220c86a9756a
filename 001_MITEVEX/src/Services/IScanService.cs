/*
 * Declares the scan contract: recording a scan, verifying a barcode into matching instruments,
 * holding the last scan's caller, message, status, instruments and barcode, showing results to the
 * user, and reading, fetching or cleaning stored scans.
 */
using MITEVEX.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static MITEVEX.Services.ScanService;


namespace MITEVEX.Services
{
    public interface IScanService
    {
        string CallerName { get; set; }
        LogMessage LastScanLogMessage { get; set; }
        ScanResultStatus LastScanStatus { get; set; }
        List<Instrument> LastScanInstruments { get; set; }
        string LastBarcodeScanned { get; set; }

        Task<Scan> MakeScan(string barcode, Scan.ScanMethod scanType, Instrument instrumentToScan);
        /// <summary>
        /// BarcodeTypeToSearch resolves through the static import of ScanService at the top of the
        /// file.
        /// </summary>
        Task<List<Instrument>> VerifyInstrument(string barcode, Scan.ScanMethod scanType, BarcodeTypeToSearch barcodeType);
        void SetLastScan(LogMessage logMessage, ScanResultStatus status);
        void DisplayScanMessage(LogMessage returnLogMessage, Scan.ScanMethod scanType, string toastQuaternaryText = "");
        void DisplayScanList(List<Instrument> instruments, Scan.ScanMethod scanType);
        Task<Collection<Scan>> GetAllScans(System.DateTime date, bool isOoB);
        /// <summary>
        /// Takes the same date and isOoB filters as GetAllScans, with offset and limit added to
        /// read a window.
        /// </summary>
        Task<Collection<Scan>> GetAllScansLimit(int offset, int limit, System.DateTime date, bool isOoB);
        Task<List<Scan>> GetNotAnalyzedScans(string userLogin);
        Task<List<Scan>> GetSomeScansWebserver(List<int> excludedScans);
        Task CleanLocaleDatabase(string login);
    }
}
