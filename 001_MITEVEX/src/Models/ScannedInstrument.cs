/*
 * Sorts a scanned barcode, once at construction, by which key of the instrument it matched. The
 * result is exposed only as a flag and as a name.
 */
namespace MITEVEX.Models
{
    /// <summary>
    /// An instrument found by a scan, with the key (ScannedKey) the barcode matched.
    /// </summary>
    public class ScannedInstrument
    {
        private readonly ScannedKey _scannedKey;

        public ScannedInstrument(Instrument instrument, string barcode)
        {
            // Any barcode type not listed here, including one that matched no key, becomes Other.
            switch (instrument.GetBarcodeType(barcode))
            {
                case InstrumentBarcodeType.MARQUAGE:
                    _scannedKey = ScannedKey.Marquage;
                    break;
                case InstrumentBarcodeType.ANCIENMARQUAGE:
                    _scannedKey = ScannedKey.AncienMarquage;
                    break;
                case InstrumentBarcodeType.IDCRIS:
                    _scannedKey = ScannedKey.IdCris;
                    break;
                default:
                    _scannedKey = ScannedKey.Other;
                    break;
            }
        }

        /// <summary>
        /// True for AncienMarquage, IdCris and Other alike.
        /// </summary>
        public bool IsNotMarquage => _scannedKey != ScannedKey.Marquage;

        /// <summary>
        /// The enum member name, e.g. "AncienMarquage".
        /// </summary>
        public string ScannedKeyString => _scannedKey.ToString();
    }
}
