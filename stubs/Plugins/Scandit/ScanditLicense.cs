// Stand-in for Scandit's barcode picker: only the members this app calls.
namespace Scandit.BarcodePicker.Unified
{
    /// <summary>
    /// The licence the barcode picker checks before the camera starts. No key can be verified
    /// here, so every key is refused.
    /// </summary>
    public static class ScanditLicense
    {
        public static bool IsValid(string appKey)
        {
            return false;
        }
    }
}
