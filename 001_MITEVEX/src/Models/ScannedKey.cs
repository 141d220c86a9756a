/*
 * Scanned key kinds: Marquage, AncienMarquage, IdCris, or Other.
 */
namespace MITEVEX.Models
{
    public enum ScannedKey
    {
        Marquage,
        AncienMarquage,
        IdCris,
        Other
    }
}
