/*
 * Platform hook that makes the device vibrate.
 */
namespace MITEVEX.Helpers.Interfaces
{
    public interface IVibrator
    {
        void Vibrate();
    }
}
