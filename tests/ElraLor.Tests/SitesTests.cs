// Start and resume, terms, sites (browse, open, switch, add, edit, delete), app info and help.
using System;
using System.Linq;
using Xunit;

namespace ElraLor.Tests
{
    /// <summary>
    /// Each test that adds sites starts from NewUser, a fresh signed-up account, and most helpers
    /// expect a given screen, noted on each.
    /// </summary>
    public class SitesTests
    {
        [Fact]
        public void StartedWithASignedInUserInTheCacheTheAppOpensTheOnlySiteAndItsOnlyZone()
        {
            using var phone = NewUser();
            AddSite(phone, "Home");
            AddZone(phone, "Hall");

            // Restart keeps the cached sign-in, so the app goes straight to the only zone of the
            // only site.
            phone.Restart();
            Assert.Contains("Hall", phone.Wait("== ZoneOverviewPage =="));
            // Back from the zone leads up to its site's overview.
            phone.Do("tap " + phone.Number("ic_back_white"));
            Assert.Contains("Home", phone.Wait("== SiteOverviewPage =="));
        }

        [Fact]
        public void PullingTheSiteListFetchesASiteAddedFromAnotherPhone()
        {
            using var phone = NewUser();
            AddSite(phone, "Home");
            // The first phone waits on the sites list that the refresh below updates.
            phone.Do("back");
            phone.Wait("== SitesPage ==");

            // A second phone signs in with the same account, so both see the same sites.
            using var other = new PhoneDriver();
            SignIn(other, phone.Email);
            other.Wait("Home");
            // The second phone gets the same location fix NewUser gives the first, before it adds
            // a site.
            other.Do("position 51.5 -0.12");
            AddSite(other, "Cabin");

            // The first phone has not fetched the new site yet.
            Assert.DoesNotContain("Cabin", phone.Do("screen"));
            // The pull-to-refresh is aimed at the element labelled "list:".
            phone.Do("refresh " + phone.Number("list:"));
            phone.Wait("Cabin");
        }

        [Fact]
        public void ResumingTheAppRefreshesTheSiteOnShow()
        {
            using var phone = NewUser();
            AddSite(phone, "Home");
            phone.Do("sleep");

            // The same account adds a zone from another phone while this one sleeps.
            using var other = new PhoneDriver();
            SignIn(other, phone.Email);
            other.Wait("Home");
            other.Do("tap " + other.Number("Home"));
            other.Wait("== SiteOverviewPage ==");
            AddZone(other, "Study");

            // While asleep the first phone still lacks the new zone; resuming fetches it.
            Assert.DoesNotContain("Study", phone.Do("screen"));
            phone.Do("resume");
            phone.Wait("Study");
        }

        [Fact]
        public void DecliningTheTermsSignsOutAndTheNextSignInAsksAgain()
        {
            Cloud.Ensure();
            using var phone = new PhoneDriver();
            // The email is new on each run: "N" formats the Guid as 32 hex digits, of which the
            // first 12 are kept.
            var email = "terms-" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
            // A new email is asked for a first name, so sign-in waits for that prompt instead of
            // MainPage.
            SignIn(phone, email, "first name");
            phone.Do("answer Ann");
            phone.Wait("last name");
            phone.Do("answer Smith");
            phone.Wait("== DialogMessageTerms ==");
            // Declining the terms signs out back to the login screen.
            phone.Do("tap " + phone.Number("Cancel"));
            phone.Wait("== LoginSignup ==");

            // The account now exists, so the next sign-in skips the name prompts and asks for the
            // terms again.
            SignIn(phone, email, "== DialogMessageTerms ==");
            phone.Do("tap " + phone.Number("I agree"));
            phone.Wait("== SitesPage ==");
        }

        [Fact]
        public void TheSitesTabListsMySitesByName()
        {
            using var phone = NewUser();
            AddSite(phone, "Villa");
            AddSite(phone, "Attic");
            var screen = phone.Do("back");
            Assert.Contains("== SitesPage ==", screen);
            // Attic, added after Villa, comes first, so the list is ordered by name; the screen is
            // the failure message.
            Assert.True(screen.IndexOf("Attic | 0 zones") < screen.IndexOf("Villa | 0 zones"), screen);
        }

        [Fact]
        public void TappingASiteInTheListOpensItsOverview()
        {
            using var phone = NewUser();
            AddSite(phone, "Villa");
            AddSite(phone, "Attic");
            phone.Do("back");
            phone.Do("tap " + phone.Number("Villa"));
            Assert.Contains("Villa", phone.Wait("== SiteOverviewPage =="));
        }

        [Fact]
        public void SwitchingSiteShowsTheOtherSiteInItsTimeZone()
        {
            using var phone = NewUser();
            AddSite(phone, "Villa", "Tokyo");
            AddZone(phone, "Loft");
            // Adding Attic makes it the current site, so the picker must switch back to Villa.
            AddSite(phone, "Attic");
            // This icon opens the site picker.
            phone.Do("tap " + phone.Number("ic_control_hub"));
            phone.Wait("== SelectSite ==");
            phone.Do("tap " + phone.Number("Villa"));
            phone.Wait("Loft");
            AssertOverrideEndsInAnHour(phone, "Loft", "Asia/Tokyo");
        }

        [Fact]
        public void AddingASiteWithATimeZoneShowsItsOverviewInThatZone()
        {
            using var phone = NewUser();
            // AddSite returns the overview screen holding the new site's name.
            Assert.Contains("Tokyo flat", AddSite(phone, "Tokyo flat", "Tokyo"));
            AddZone(phone, "Loft");
            AssertOverrideEndsInAnHour(phone, "Loft", "Asia/Tokyo");
        }

        [Fact]
        public void RenamingASiteAndChangingItsTimeZoneShowInItsOverview()
        {
            using var phone = NewUser();
            AddSite(phone, "Tokyo flat", "Tokyo");
            AddZone(phone, "Loft");
            phone.Do("tap " + phone.Number("ic_add_dots_white"));
            phone.Do("tap " + phone.Number("Site details"));
            phone.Do("tap " + phone.Number("Site name"));
            phone.Wait("== AddEditSite ==");
            phone.Do("type " + phone.Number("Enter a site name") + " Maui");
            // The time zone changes from Tokyo to Hawaii, which the override check below reads.
            PickTimeZone(phone, "Hawaii");
            phone.Do("tap " + phone.Number("Save changes"));
            phone.Wait("Site name | Maui");
            // Two backs lead from the site details back to the overview.
            phone.Do("tap " + phone.Number("ic_back"));
            phone.Do("tap " + phone.Number("ic_back"));
            Assert.Contains("Maui", phone.Wait("== SiteOverviewPage =="));
            AssertOverrideEndsInAnHour(phone, "Loft", "Pacific/Honolulu");
        }

        [Fact]
        public void TheOwnerDeletesASite()
        {
            using var phone = NewUser();
            AddSite(phone, "Shed");
            phone.Do("tap " + phone.Number("ic_add_dots_white"));
            phone.Do("tap " + phone.Number("Delete site"));
            phone.Do("tap " + phone.Number("YES, DELETE"));
            Assert.DoesNotContain("Shed", phone.Wait("NO SITES FOUND"));
        }

        [Fact]
        public void FiveQuickTapsOnTheVersionHideTheEnvironmentLabel()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            phone.Do("tap 3");  // the Settings tab
            phone.Do("tap " + phone.Number("Info"));
            // The version element's number is fetched once and tapped five times in a row.
            var version = phone.Number("v 1.0.0 DEV");
            for (int i = 0; i < 5; i++)
            {
                phone.Do("tap " + version);
            }
            // The trailing newline makes the check fail if DEV still follows the version on that
            // line.
            Assert.Contains("] v 1.0.0\n", phone.Wait("The environment label will be hidden"));
            phone.Do("tap " + phone.Number("ic_back"));
            // DEV on a line of its own is the environment label.
            Assert.DoesNotContain("\nDEV\n", phone.Wait("== SettingsPage =="));
        }

        [Fact]
        public void TheHelpCardsLeadToPrivacyAndTermsWhoseLinksOpenInTheBrowser()
        {
            // Help is reached from the login screen, with no sign-in needed.
            using var phone = new PhoneDriver();
            phone.Wait("== LoginSignup ==");
            phone.Do("tap " + phone.Number("ic_small_help"));
            // Two NEXT taps reach the card with the full-terms link.
            phone.Do("tap " + phone.Number("NEXT"));
            phone.Do("tap " + phone.Number("NEXT"));
            phone.Do("tap " + phone.Number("] View full terms"));
            phone.Wait("== PrivacyAndTermsPage ==");
            // Each link is reported as opening in the browser, not within the app.
            Assert.Contains("browser opens https://www.heating-app.example/iot/privacy-policy", phone.Do("tap " + phone.Number("Privacy policy")));
            Assert.Contains("browser opens https://www.heating-app.example/iot/controls-terms", phone.Do("tap " + phone.Number("Terms and conditions")));
            Assert.Contains("browser opens https://www.heating-app.example/iot/cookie-policy", phone.Do("tap " + phone.Number("Cookie statement")));
        }

        // A new account on the sites tab, its phone with a location fix.
        static PhoneDriver NewUser()
        {
            var phone = new PhoneDriver();
            phone.SignUp();
            // The location fix is set before any site is added.
            phone.Do("position 51.5 -0.12");
            return phone;
        }

        /// <summary>
        /// then names the screen that ends sign-in; callers whose sign-in continues to name prompts
        /// or terms pass that marker instead.
        /// </summary>
        static string SignIn(PhoneDriver phone, string email, string then = "== MainPage ==")
        {
            phone.Wait("== LoginSignup ==");
            phone.Do("tap " + phone.Number("LOG IN"));
            phone.Wait("browser: Email");
            // The browser sign-in page asks for the email, and answer fills it in.
            phone.Do("answer " + email);
            return phone.Wait(then);
        }

        // Adds a site from the sites tab or a site overview and returns the new site's overview.
        internal static string AddSite(PhoneDriver phone, string name, string zone = null)
        {
            // The info card shows only at times, so the screen returned by the tap decides whether
            // DONE is needed.
            if (phone.Do("tap " + phone.Number("ic_add_hub_white")).Contains("== InfoCardPage =="))
            {
                phone.Do("tap " + phone.Number("DONE"));
            }
            phone.Wait("== AddEditSite ==");
            phone.Do("type " + phone.Number("Enter a site name") + " " + name);
            if (zone != null)
            {
                PickTimeZone(phone, zone);
            }
            phone.Do("tap " + phone.Number("Create site"));
            // SITE CREATED must appear before DONE leads to the overview.
            phone.Wait("SITE CREATED");
            phone.Do("tap " + phone.Number("DONE"));
            phone.Wait("== SiteOverviewPage ==");
            // The returned screen is the overview showing the name.
            return phone.Wait(name);
        }

        // On AddEditSite: picks the time zone whose name contains zone.
        static void PickTimeZone(PhoneDriver phone, string zone)
        {
            phone.Do("tap " + phone.Number("btnOpenTimezonePicker"));
            phone.Wait("== DialogSFPicker ==");
            // The zone must be listed before the picker on the "items:" list can choose it.
            phone.Wait(zone);
            phone.Do("pick " + phone.Number("items:") + " " + zone);
            // "] OK" matches the dialog's OK element.
            phone.Do("tap " + phone.Number("] OK"));
            phone.Wait("== AddEditSite ==");
        }

        // From a site overview: adds a zone and returns to the overview.
        static void AddZone(PhoneDriver phone, string name)
        {
            phone.Do("tap " + phone.Number("ic_add_to"));
            phone.Wait("== AddZoneAppliance ==");
            // As in AddSite, the info card is dismissed only when it appears.
            if (phone.Do("tap " + phone.Number("btnZone")).Contains("== InfoCardPage =="))
            {
                phone.Do("tap " + phone.Number("DONE"));
            }
            phone.Wait("== AddZone ==");
            phone.Do("type " + phone.Number("Enter a custom name") + " " + name);
            phone.Do("tap " + phone.Number("Create zone"));
            phone.Wait("ZONE ADDED");
            phone.Do("tap " + phone.Number("DONE"));
            phone.Wait("== SiteOverviewPage ==");
            phone.Wait(name);
        }

        // From a site overview: the zone's Eco override proposes to end an hour from now in the site's time zone.
        static void AssertOverrideEndsInAnHour(PhoneDriver phone, string zoneName, string zone)
        {
            phone.Do("tap " + phone.Number(zoneName));
            phone.Wait("== ZoneOverviewPage ==");
            phone.Do("tap " + phone.Number("btnEco"));
            var screen = phone.Wait("== DialogOverride ==");
            // The expected end is now plus an hour, converted from UTC into the site's time zone
            // by its id.
            var end = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow.AddHours(1), TimeZoneInfo.FindSystemTimeZoneById(zone));
            // A minute earlier is also accepted, since the clock may roll over between the dialog
            // and this line: a dialog opened at 01:59:59 UTC proposes 11:59 in Tokyo, while a
            // check at 02:00:00 expects 12:00.
            Assert.True(new[] { end, end.AddMinutes(-1) }.Any(t => screen.Contains("] " + t.ToString("HH:mm"))), screen);
        }
    }
}
