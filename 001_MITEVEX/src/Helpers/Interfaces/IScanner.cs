/*
 * Abstract base for camera scanners. Subclasses start the scan activity and report what happens
 * through the Call methods, which raise the scan, instrument-chosen and close events for
 * subscribers.
 */
using MITEVEX.Events;
using MITEVEX.Models;

namespace MITEVEX.Helpers.Interfaces
{
    public abstract class IScanner
    {
        public delegate void OnDidScanHandler(CameraScannedData data);
        public delegate void OnInstrumentChoosenHandler(Instrument data);
        public delegate void OnCloseScannerHandler();

        public event OnDidScanHandler OnDidScan;
        public event OnInstrumentChoosenHandler OnInstrumentChoosen;
        public event OnCloseScannerHandler OnCloseScanner;

        /// <summary>
        /// Invokes the event with no null check, so a subscriber must be attached first; with none,
        /// this throws NullReferenceException.
        /// </summary>
        public void CallOnDidScan(CameraScannedData data)
        {
            OnDidScan.Invoke(data);
        }

        public void CallOnInstrumentSelected(Instrument instrument)
        {
            OnInstrumentChoosen.Invoke(instrument);
        }

        public void CallOnCloseScanner()
        {
            OnCloseScanner.Invoke();
        }

        public abstract void StartScanActivity();


    }

}
