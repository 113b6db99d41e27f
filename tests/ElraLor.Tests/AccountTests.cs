// The account and the offline popup while signed in: profile, password, account deletion, sign-out and signing in again.
using System.Text.RegularExpressions;
using Xunit;

namespace ElraLor.Tests
{
    public class AccountTests
    {
        [Fact]
        public void EditProfileShowsTheNewNameAndEmailOnTheSettingsTab()
        {
            // Each test drives its own PhoneDriver, disposed when the test ends, and signs up
            // first, so every test starts signed in on a new account.
            using var phone = new PhoneDriver();
            phone.SignUp();
            Settings(phone);
            phone.Do("tap " + phone.Number("Edit profile"));
            phone.Wait("browser: First name");
            phone.Do("answer Beth");
            phone.Wait("browser: Last name");
            // An empty answer must keep the last name from sign-up: the wait below expects "Beth
            // Smith" and the initials "BS".
            phone.Do("answer ");
            phone.Wait("browser: Email");
            var email = "beth-" + phone.Email;
            phone.Do("answer " + email);
            var screen = phone.Wait("Beth Smith");
            Assert.Contains(email, screen);
            Assert.Contains("BS", screen);
            // The next edit opens for the account as edited.
            phone.Do("tap " + phone.Number("Edit profile"));
            phone.Wait("browser: First name (Beth;");
        }

        [Fact]
        public void AfterResetPasswordTheNextSignInAsksForTheNewPassword()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            Settings(phone);
            phone.Do("tap " + phone.Number("Reset password"));
            phone.Wait("browser: New password");
            phone.Do("answer n3w-Secret");
            phone.Wait("== SettingsPage ==");
            SignOut(phone);
            LogIn(phone, phone.Email);
            phone.Wait("browser: Password for");
            // A wrong password first: the test expects the prompt to ask again, then accept the
            // password set by the reset.
            phone.Do("answer wrong");
            phone.Wait("browser: Wrong password");
            phone.Do("answer n3w-Secret");
            phone.Wait("== SitesPage ==");
        }

        [Fact]
        public void DeleteAccountSignsOutAndTheEmailSignsUpAsNew()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            Settings(phone);
            // The first tap only asks for confirmation; the account goes on "YES, DELETE".
            phone.Do("tap " + phone.Number("DELETE ACCOUNT"));
            phone.Wait("YES, DELETE");
            phone.Do("tap " + phone.Number("YES, DELETE"));
            phone.Wait("== LoginSignup ==");
            LogIn(phone, phone.Email);
            // The deleted email no longer signs in: logging in with it is expected to lead into
            // sign-up, which asks for the first name.
            phone.Wait("yet; to sign up, your first name");
        }

        [Fact]
        public void SignOutThenSignInWithTheSameEmailSkipsTheNamesAndTheTerms()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            Settings(phone);
            SignOut(phone);
            LogIn(phone, phone.Email);
            var screen = phone.Wait("== SitesPage ==");
            // No "browser:" prompt on the sites page shows that signing in asked for nothing past
            // the email.
            Assert.DoesNotContain("browser:", screen);
            Settings(phone);
            Assert.Contains(phone.Email, phone.Screen);
        }

        [Fact]
        public void OfflineWhileSignedInOnePopupNoInternetCoversThePageUntilTryAgainFindsTheNetwork()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            Settings(phone);
            phone.Do("offline");
            phone.Wait("== PopupNoInternet ==");
            // The app checks again on resume; with its popup on top it pushes no second one.
            phone.Do("sleep");
            phone.Do("resume");
            // While still offline, TRY AGAIN must leave the popup on screen: the wait returns once
            // the button is shown again, and the popup header is checked on that screen.
            phone.Do("tap " + phone.Number("TRY AGAIN"));
            phone.Wait("TRY AGAIN");
            Assert.Contains("== PopupNoInternet ==", phone.Screen);
            phone.Do("online");
            // Once online, the same tap must close the popup and show the settings page under it,
            // still signed in.
            phone.Do("tap " + phone.Number("TRY AGAIN"));
            var screen = phone.Wait("== SettingsPage ==");
            Assert.DoesNotContain("PopupNoInternet", screen);
            Assert.Contains(phone.Email, screen);
        }

        static void Settings(PhoneDriver phone)
        {
            // The tab label may carry a leading asterisk, so the regex takes the number in
            // brackets before it, e.g. "[3] *Settings" gives "3"; with no match the group is empty
            // and only "tap " is sent.
            phone.Do("tap " + Regex.Match(phone.Screen, @"\[(\d+)\] \*?Settings").Groups[1].Value);
            phone.Wait("== SettingsPage ==");
        }

        static void SignOut(PhoneDriver phone)
        {
            phone.Do("tap " + phone.Number("Sign out"));
            phone.Wait("Are you sure you want to sign out?");
            // The second "Sign out" is the confirmation's button, looked up after the question is
            // on screen.
            phone.Do("tap " + phone.Number("Sign out"));
            phone.Wait("== LoginSignup ==");
        }

        static void LogIn(PhoneDriver phone, string email)
        {
            phone.Do("tap " + phone.Number("LOG IN"));
            phone.Wait("browser: Email");
            // The next screen is left to the caller: a password prompt, sign-up questions or the
            // sites page, depending on the account.
            phone.Do("answer " + email);
        }
    }
}
