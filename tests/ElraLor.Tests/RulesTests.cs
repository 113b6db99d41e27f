// The rules the app rests on: validation, unique names, the API client's error mapping, site time zones, the cache at start, dialog results.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ElraLor.Model;
using Xunit;

namespace ElraLor.Tests
{
    public class RulesTests
    {
        // Validation, in the app's models as its view models call it (ValidateProperty on the field).
        [Fact]
        public void NetworkSettingsTakeOnlyDottedIPv4AddressesAndPorts1To65535OrNothing()
        {
            var settings = new ApplianceNetworkSettings();
            Func<string, string, bool> valid = (field, value) =>
            {
                typeof(ApplianceNetworkSettings).GetProperty(field).SetValue(settings, value);
                return settings.ValidateProperty(field);
            };
            Assert.All(new[] { "", "0.0.0.0", "192.168.1.254", "255.255.255.0", " 10.0.0.1 " }, ip => Assert.True(valid("StaticIP", ip), ip));
            Assert.All(new[] { "256.1.1.1", "1.2.3", "1.2.3.4.5", "1.2.3.-4", "a.b.c.d", "1.2.3.4/24", "example.com" }, ip => Assert.False(valid("ProxyAddress", ip), ip));
            Assert.All(new[] { "", "1", "8080", "65535" }, port => Assert.True(valid("ProxyPort", port), port));
            Assert.All(new[] { "0", "65536", "99999", "80a", "-1" }, port => Assert.False(valid("ProxyPort", port), port));
            Assert.False(valid("SSID", ""));
        }

        [Fact]
        public void AZoneNameMustHaveTextAndAnInvitationOneEmailAddress()
        {
            Assert.False(new DirectZone { ZoneName = "" }.ValidateProperty("ZoneName"));
            Assert.True(new DirectZone { ZoneName = "Lounge" }.ValidateProperty("ZoneName"));
            var invitation = new DirectSiteInvitation();
            Assert.False(invitation.ValidateProperty("EmailAddress"));
            Assert.All(new[] { "ann", "ann@", "@example.com", "ann@b@example.com" }, email =>
            {
                invitation.EmailAddress = email;
                Assert.False(invitation.ValidateProperty("EmailAddress"), email);
            });
            invitation.EmailAddress = "ann@example.com";
            Assert.True(invitation.ValidateProperty("EmailAddress"));
            Assert.Empty(invitation.Errors["EmailAddress"]);
        }

        // The site's time zone (a Windows id, as the cloud gives it) with its own daylight saving; the device's zone plays no part.
        [Fact]
        public void SiteTimesFollowTheSitesZoneBothWaysAndAnUnknownZoneLeavesTimesAsTheyAre()
        {
            App.TimeZoneForSelectedSite = "GMT Standard Time";
            Assert.Equal(new DateTime(2024, 1, 15, 12, 0, 0), App.GetDateTimeForSiteTimeZone(new DateTime(2024, 1, 15, 12, 0, 0, DateTimeKind.Utc)));
            Assert.Equal(new DateTime(2024, 7, 15, 13, 0, 0), App.GetDateTimeForSiteTimeZone(new DateTime(2024, 7, 15, 12, 0, 0, DateTimeKind.Utc)));
            Assert.Equal(new DateTime(2024, 7, 15, 12, 0, 0), App.GetUtcDateTimeForSiteTimeZone(new DateTime(2024, 7, 15, 13, 0, 0)));
            App.TimeZoneForSelectedSite = "AUS Eastern Standard Time";
            Assert.Equal(new DateTime(2024, 1, 1, 9, 30, 0), App.GetDateTimeForSiteTimeZone(new DateTime(2023, 12, 31, 22, 30, 0, DateTimeKind.Utc)));
            Assert.Equal(new DateTime(2023, 12, 31, 22, 30, 0), App.GetUtcDateTimeForSiteTimeZone(new DateTime(2024, 1, 1, 9, 30, 0)));
            App.TimeZoneForSelectedSite = "Nowhere Standard Time";
            Assert.Equal(new DateTime(2024, 7, 15, 12, 0, 0), App.GetDateTimeForSiteTimeZone(new DateTime(2024, 7, 15, 12, 0, 0, DateTimeKind.Utc)));
            App.TimeZoneForSelectedSite = string.Empty;
        }

        // A site whose date differs from the phone's: the override's date list starts at the site's today, and the
        // override's end goes to the cloud in UTC and comes back in site time, shown as a time alone only on the site's today.
        [Fact]
        public void AnOverrideInAFarSiteIsDatedInTheSitesTimeZone()
        {
            var gb = CultureInfo.GetCultureInfo("en-GB");
            var now = DateTime.UtcNow;
            var site = new[] { ("Dateline Standard Time", 0), ("New Zealand Standard Time", 23) }
                .Select(z => (Index: z.Item2, Now: TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, z.Item1)))
                .Where(z => z.Now.Date != DateTime.Today).OrderBy(z => Math.Abs(z.Now.Hour - 12)).First();
            using var phone = new PhoneDriver();
            phone.SignUp();
            phone.Do("deny location");
            Tap(phone, "ic_add_hub_white");
            Tap(phone, "DONE", "== InfoCardPage ==");
            phone.Wait("== AddEditSite ==");
            phone.Do("type " + phone.Number("Enter a site name") + " Far away");
            phone.Do("tap " + After(phone, "(Time zone)"));
            phone.Wait("== DialogSFPicker ==");
            phone.Do("pick " + phone.Number("items:") + " " + site.Index);
            Tap(phone, "] OK");
            Tap(phone, "Create site", site.Index == 0 ? "Date Line" : "Auckland");
            Tap(phone, "DONE", "== AddSiteSuccess ==");
            AddZone(phone, "Lounge");
            Tap(phone, "] Lounge");
            phone.Wait("== ZoneOverviewPage ==");
            phone.Do("tap " + After(phone, "Away", 2));
            Tap(phone, "Continuous", "== DialogOverride ==");
            Tap(phone, "Until a set date");
            phone.Wait("] Until a set date");
            phone.Do("tap " + After(phone, "Until a set date"));
            Assert.Matches(@"\[2\] \*?" + site.Now.ToString("dd MMMM yyyy", gb), phone.Wait("== DialogDatePicker =="));
            Tap(phone, "OK");
            var until = Regex.Match(phone.Wait("] Until a set date"), @"\] (\d\d \w+ \d{4})\n\[\d+\] (\d\d:\d\d)");
            var date = DateTime.ParseExact(until.Groups[1].Value, "dd MMMM yyyy", gb);
            Tap(phone, "Confirm");
            var shown = (date == site.Now.Date ? "" : date.ToString("dd-MMM-yyyy ", gb)) + until.Groups[2].Value;
            Assert.Contains("] Until " + shown + "\n", phone.Wait("] Until "));
        }

        [Fact]
        public void ASiteNeedsANameOfAtMost20CharactersNotYetUsedInAnyCase()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            AddSite(phone, "Home");
            Tap(phone, "ic_add_hub_white");
            phone.Wait("== AddEditSite ==");
            Tap(phone, "Create site");
            Assert.Contains("(Enter a site name) (error border)", phone.Wait("(error border)"));
            phone.Do("type " + phone.Number("Enter a site name") + " Holiday cottage by the sea");
            // Cut to 20 characters, and valid again, so the border goes.
            Assert.Contains("edit: Holiday cottage by t (Enter a site name)\n", phone.Screen);
            phone.Do("type " + phone.Number("Enter a site name") + " hOME");
            Tap(phone, "Create site");
            phone.Wait("Site name in use");
        }

        [Fact]
        public void ARenamedZoneMayKeepItsOwnNameButNotTakeAnotherZones()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            AddSite(phone, "Home");
            AddZone(phone, "Lounge");
            AddZone(phone, "Kitchen");
            Tap(phone, "Kitchen");
            Tap(phone, "ic_add_dots_white", "== ZoneOverviewPage ==");
            Tap(phone, "Rename zone", "== ZoneSettingsPage ==");
            phone.Wait("== AddZone ==");
            phone.Do("type " + phone.Number("Enter a custom name") + " lounge");
            Tap(phone, "Save changes");
            Tap(phone, "OK", "Zone name in use");
            phone.Wait("== AddZone ==");
            phone.Do("type " + phone.Number("Enter a custom name") + " KITCHEN");
            Tap(phone, "Save changes");
            // The settings page's own back hands the renamed zone to the zone's page beneath (the back key does not).
            Tap(phone, "ic_back", "== ZoneSettingsPage ==");
            Assert.Contains("KITCHEN", phone.Wait("== ZoneOverviewPage =="));
        }

        // The cloud answers 410 for a site deleted meanwhile (here on the user's other phone): back to the sites, now fetched again.
        [Fact]
        public void OpeningASiteDeletedOnAnotherPhoneGoesBackToTheSitesWithoutIt()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            AddSite(phone, "Home");
            using var other = new PhoneDriver();
            Tap(other, "LOG IN", "== LoginSignup ==");
            other.Wait("browser: Email");
            other.Do("answer " + phone.Email);
            other.Wait("Home |");
            Tap(phone, "ic_add_dots_white");
            Tap(phone, "Delete site", "== SiteSettingsPage ==");
            Tap(phone, "YES, DELETE");
            phone.Wait("NO SITES FOUND");
            Tap(other, "Home |");
            Assert.Contains("== SitesPage ==", other.Wait("NO SITES FOUND"));
        }

        // A dialog answers the page beneath with the button pressed (the confirming ones: AccountTests); Cancel and the back key change nothing.
        [Fact]
        public void CancelAndTheBackKeyOnADialogLeaveThePageBeneathAsItWas()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            Tap(phone, "Settings");
            Tap(phone, "DELETE ACCOUNT", "== SettingsPage ==");
            Tap(phone, "CANCEL", "YES, DELETE");
            Tap(phone, "Sign out", "== SettingsPage ==");
            phone.Wait("Are you sure you want to sign out?");
            phone.Do("back");
            Assert.Contains(phone.Email, phone.Wait("== SettingsPage =="));
            Tap(phone, "Sites");
            Assert.Contains("== MainPage ==", phone.Wait("NO SITES FOUND"));
        }

        // The cloud answers 504 when no appliance of the zone replies (ELR100004 is offline, stubs/appliances.json):
        // the Client throws DeviceDidNotReplyException and the page shows its own error dialog. A class of its own, as it adds an appliance.
        public class NoReply
        {
            [Fact]
            public void AnEcoTemperatureForAZoneWhoseApplianceIsOfflineShowsTheTemperatureError()
            {
                using var phone = AppliancesTests.SiteWithZones("Lounge");
                AppliancesTests.AddAppliance(phone, "ELR100004", "968214", "Towel rail", "Lounge");
                Tap(phone, "Lounge |");
                Tap(phone, "ic_add_dots_white", "== ZoneOverviewPage ==");
                Tap(phone, "Eco mode temperature", "== ZoneSettingsPage ==");
                phone.Wait("== SetZoneTemperaturePage ==");
                phone.Do("pick " + phone.Number("items:") + " 16");
                Tap(phone, "SET TEMPERATURE");
                Assert.Contains("Something went wrong while updating the temperature.", phone.Wait("Could not update temperature"));
                // The Logger hands the error to App Center, which writes it to the phone's log.
                Assert.Contains("AppCenter error: ElraLor.Common.Utils.DeviceDidNotReplyException", phone.Log);
            }
        }

        // Waits for the page (else the text itself), then taps the first element with the text (a tab by its name).
        static void Tap(PhoneDriver phone, string text, string page = null)
        {
            phone.Wait(page ?? text);
            var tab = Regex.Match(phone.Screen, @"\[(\d+)\] \*?" + Regex.Escape(text) + @"\b");
            phone.Do("tap " + (phone.Screen.StartsWith("== MainPage") && tab.Success ? int.Parse(tab.Groups[1].Value) : phone.Number(text)));
        }

        // The number of the n-th element below the first line with the text (for elements without a text of their own).
        static int After(PhoneDriver phone, string text, int n = 1)
        {
            var below = phone.Screen.Substring(phone.Screen.IndexOf(text, StringComparison.Ordinal));
            return int.Parse(Regex.Matches(below, @"^\s*\[(\d+)\]", RegexOptions.Multiline)[n - 1].Groups[1].Value);
        }

        // Adds a site from the sites tab or a site's overview (location denied, so none is asked) and waits for its overview.
        static void AddSite(PhoneDriver phone, string name)
        {
            phone.Do("deny location");
            Tap(phone, "ic_add_hub_white");
            phone.Wait("== InfoCardPage ==");
            Tap(phone, "DONE");
            phone.Wait("== AddEditSite ==");
            phone.Do("type " + phone.Number("Enter a site name") + " " + name);
            Tap(phone, "Create site");
            Tap(phone, "DONE", "== AddSiteSuccess ==");
            phone.Wait("== SiteOverviewPage ==");
        }

        // Adds a zone from the site's overview (the help cards come the first time) and waits for the overview with it.
        static void AddZone(PhoneDriver phone, string name)
        {
            Tap(phone, "ic_add_to", "== SiteOverviewPage ==");
            phone.Wait("== AddZoneAppliance ==");
            phone.Do("tap 2");
            if (phone.Wait("New zone").Contains("== InfoCardPage =="))
            {
                Tap(phone, "DONE");
            }
            phone.Wait("== AddZone ==");
            phone.Do("type " + phone.Number("Enter a custom name") + " " + name);
            Tap(phone, "Create zone");
            Tap(phone, "DONE", "== AddZoneSuccess ==");
            phone.Wait("] " + name);
        }
    }
}
