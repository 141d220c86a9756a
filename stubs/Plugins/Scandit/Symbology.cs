// Stand-in for Scandit's barcode picker: only the members this app calls.
namespace Scandit.BarcodePicker.Unified
{
    /// <summary>
    /// The kind of barcode the camera read.
    /// </summary>
    public enum Symbology
    {
        Unknown,
        Code128,
        DataMatrix,
        Qr
    }
}
