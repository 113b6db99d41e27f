// The app starts on the stand-in phone; offline, the no-internet popup lies on top.
using Xunit;

namespace ElraLor.Tests
{
    public class StartTests
    {
        [Fact]
        public void WithAnEmptyCacheTheAppShowsLoginSignup()
        {
            using var phone = new PhoneDriver();
            phone.Wait("== LoginSignup ==");
        }

        [Fact]
        public void GoingOfflinePutsPopupNoInternetOnTopUntilTryAgainFindsTheNetwork()
        {
            using var phone = new PhoneDriver();
            phone.Wait("== LoginSignup ==");

            phone.Do("offline");
            Assert.DoesNotContain("== LoginSignup ==", phone.Wait("== PopupNoInternet =="));

            // The app does not close the popup when the network comes back; its TRY AGAIN does.
            phone.Do("online");
            Assert.Contains("== PopupNoInternet ==", phone.Screen);
            phone.Do("tap " + phone.Number("TRY AGAIN"));
            phone.Wait("== LoginSignup ==");
        }

        [Fact]
        public void StartedOfflineTheAppShowsPopupNoInternet()
        {
            using var phone = new PhoneDriver("--offline");
            phone.Wait("== PopupNoInternet ==");
        }
    }
}
