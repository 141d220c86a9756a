/*
 * Handler signature receiving a scanned barcode with its scan method and search type.
 */
using MITEVEX.Models;
using MITEVEX.Services;

namespace MITEVEX.Helpers.Abstracts {
	public delegate void OnBarcodeScannedEventHandler(string barcode, Scan.ScanMethod scanMethod, ScanService.BarcodeTypeToSearch marquageType);
}
