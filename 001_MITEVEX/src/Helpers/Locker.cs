using System.Threading;

namespace MITEVEX.Helpers
{
    /// <summary>
    /// A non-blocking lock: doLock takes it if it is free and tells whether it did.
    /// </summary>
    public class Locker
    {
        private int _locked;

        public bool IsLocked
        {
            get { return Volatile.Read(ref _locked) == 1; }
        }

        public bool doLock()
        {
            return Interlocked.CompareExchange(ref _locked, 1, 0) == 0;
        }

        public void unlock()
        {
            Volatile.Write(ref _locked, 0);
        }
    }
}
