using Xunit;

namespace MITEVEX.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainActivityStartsTheAppOnTheLoginPage()
        {
            using (var phone = new Phone())
            {
                // the news popup shown over the login page closes with the back button
                string screen = phone.Host.Back();

                Assert.StartsWith("== " + AppResources.PAGE_NAME_LOGIN + " ==", screen);
                Assert.Contains("Champ " + AppResources.INSTRUMENT_USER + " : ", screen);
                Assert.Contains("Champ " + AppResources.PASSWORD + " : ", screen);
                Assert.Empty(phone.Host.Crashes);
            }
        }
    }
}
