namespace MITEVEX.Helpers
{
    public static class Logger
    {
        public static void Log(string message)
        {

#if __ENABLE_LOG__
    System.Diagnostics.Debug.WriteLine(message);
#endif


        }
    }
}
