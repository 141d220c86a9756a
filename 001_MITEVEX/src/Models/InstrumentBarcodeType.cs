/*
 * Barcode identifier kinds MARQUAGE, ANCIENMARQUAGE and IDCRIS, plus NONE.
 */
namespace MITEVEX.Models
{
    public enum InstrumentBarcodeType
    {
        NONE,
        MARQUAGE,
        ANCIENMARQUAGE,
        IDCRIS
    }
}
