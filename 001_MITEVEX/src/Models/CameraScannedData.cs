namespace MITEVEX.Models
{
    /// <summary>
    /// One camera scan: the barcode read and its symbology.
    /// </summary>
    public class CameraScannedData
    {
        public string Barcode { get; set; }

        public Scandit.BarcodePicker.Unified.Symbology Symbology { get; set; }
    }
}
