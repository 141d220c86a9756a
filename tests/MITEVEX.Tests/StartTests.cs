using System;
using System.IO;
using AndroidHost;
using MITEVEX.Droid;
using Xunit;

namespace MITEVEX.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainActivityStartsTheAppOnTheLoginPage()
        {
            string data = Path.Combine(Path.GetTempPath(), "mitevex-start-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MITEVEX_DATA_DIR", data);
            try
            {
                using (var host = new Host(() => new MainActivity()))
                {
                    host.Start();
                    // the news popup shown over the login page closes with the back button
                    string screen = host.Back();

                    Assert.StartsWith("== " + AppResources.PAGE_NAME_LOGIN + " ==", screen);
                    Assert.Contains("Champ " + AppResources.INSTRUMENT_USER + " : ", screen);
                    Assert.Contains("Champ " + AppResources.PASSWORD + " : ", screen);
                    Assert.Empty(host.Crashes);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MITEVEX_DATA_DIR", null);
                if (Directory.Exists(data))
                {
                    Directory.Delete(data, true);
                }
            }
        }
    }
}
