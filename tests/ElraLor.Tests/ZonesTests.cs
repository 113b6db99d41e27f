// Overrides, a zone's overview, temperatures, child lock, schedule, and adding, renaming and deleting zones.
using System.Text.RegularExpressions;
using Xunit;

namespace ElraLor.Tests
{
    public class ZonesTests
    {
        // Signs up, adds the site Home (location denied, so none is asked for) and waits on its overview.
        static PhoneDriver NewSite()
        {
            var phone = new PhoneDriver();
            phone.SignUp();
            phone.Do("deny location");
            // The site is added from the sites page. The first-use info card has to be dismissed
            // before AddEditSite appears.
            Tap(phone, "ic_add_hub_white");
            phone.Wait("== InfoCardPage ==");
            Tap(phone, "DONE");
            phone.Wait("== AddEditSite ==");
            phone.Do("type " + phone.Number("Enter a site name") + " Home");
            Tap(phone, "Create site");
            phone.Wait("== AddSiteSuccess ==");
            Tap(phone, "DONE");
            // "NO ZONES" marks the new site's overview with an empty zone list.
            phone.Wait("NO ZONES");
            return phone;
        }

        // Adds a zone from the site overview (AddZoneAppliance, first-use cards, AddZone) and waits for it in the zone list.
        static void AddZone(PhoneDriver phone, string name)
        {
            Tap(phone, "ic_add_to");
            Tap(phone, "btnZone");
            phone.Wait("== InfoCardPage ==");
            Tap(phone, "DONE");
            phone.Wait("== AddZone ==");
            phone.Do("type " + phone.Number("Enter a custom name") + " " + name);
            Tap(phone, "Create zone");
            phone.Wait("== AddZoneSuccess ==");
            Tap(phone, "DONE");
            // Zone list entries show as "[n] name", so "] " plus the name matches only an entry
            // that ends in that name.
            phone.Wait("] " + name);
        }

        // A new site with one zone, Kitchen, opened on its ZoneOverviewPage.
        static PhoneDriver OpenNewZone()
        {
            var phone = NewSite();
            AddZone(phone, "Kitchen");
            Tap(phone, "] Kitchen");
            phone.Wait("== ZoneOverviewPage ==");
            // Child lock is awaited as well as the page title, so the zone's contents are on
            // screen before tests read them.
            phone.Wait("Child lock");
            return phone;
        }

        /// <summary>
        /// This returns the screen that Do gives back after the tap, which lets tests assert on the
        /// result of the tap directly.
        /// </summary>
        static string Tap(PhoneDriver phone, string text) => phone.Do("tap " + phone.Number(text));

        /// <summary>
        /// Without (?s), the . cannot cross a newline, so the match stays on the "tabs:" line. The
        /// greedy .* takes the last element there whose text is the title.
        /// </summary>
        static string TapTab(PhoneDriver phone, string title) => phone.Do("tap " + Regex.Match(phone.Screen, @"tabs:.*\[(\d+)\] \*?" + title).Groups[1].Value);

        // Adding the appliance over Bluetooth takes some 45 s, so this is a class of its own: it runs in parallel.
        public class SiteWide
        {
            [Fact]
            public void ASiteWideEcoOverrideShowsTheZoneInEcoAndNormalReturnsItToTheSchedule()
            {
                using var phone = AppliancesTests.SiteWithZones("Lounge");
                AppliancesTests.AddAppliance(phone, "ELR100001", "482913", "Hall heater", "Lounge");
                Tap(phone, "btnEco");
                phone.Wait("== DialogOverride ==");
                Tap(phone, "Confirm");
                // The Eco override shows the zone at 17°C in Eco, with the eco icon.
                Assert.Contains("(img ic_eco_solid)", phone.Wait("] Lounge | 17°C | Eco"));
                Tap(phone, "btnNormal");
                // The default schedule keeps Comfort all day.
                Assert.Contains("(img ic_schedule_white)\n", phone.Wait("] Lounge | 21°C | Comfort"));
            }
        }

        [Fact]
        public void AZoneComfortOverrideUntilASetTimeShowsItsEndAndNormalReturnsToTheSchedule()
        {
            using var phone = OpenNewZone();
            Tap(phone, "btnComfort");
            Tap(phone, "Continuous");
            Tap(phone, "Until a set date");
            // The date and the time follow the duration on the dialog.
            phone.Do("tap " + (phone.Number("Until a set date") + 1));
            phone.Do("pick " + phone.Number("items:") + " 1");
            Tap(phone, "OK");
            // This opens the time field, two elements after the duration choice, and sets the
            // wheels to 08:15.
            phone.Do("tap " + (phone.Number("Until a set date") + 2));
            phone.Do("pick " + phone.Number("wheels:") + " 08:15");
            Tap(phone, "OK");
            Tap(phone, "Confirm");
            // The end of the override is shown as dd-Mon-yyyy followed by the chosen time.
            Assert.Matches(@"\] Until \d\d-\w{3}-\d{4} 08:15\n", phone.Wait("== ZoneOverviewPage =="));

            Tap(phone, "btnNormal");
            // Once the zone is back on its schedule, the Until line shows and 08:15 appears
            // nowhere on the screen.
            Assert.DoesNotMatch("08:15", phone.Wait("Default 24h | Until"));
        }

        [Fact]
        public void AZoneShowsItsComfortTemperatureScheduleAndChildLock()
        {
            using var phone = OpenNewZone();
            var screen = phone.Screen;
            // The comfort temperature shows as the element "*21" at the end of its line, and the
            // child lock switch starts off.
            Assert.Matches(@"\] \*21\n", screen);
            Assert.Contains("Default 24h | Until", screen);
            Assert.Contains("switch: off", screen);
        }

        [Fact]
        public void TheComfortTemperatureFromTheCarouselAndTheEcoOneFromSettingsAreKept()
        {
            using var phone = OpenNewZone();
            Tap(phone, "btnEditTemperature");
            phone.Do("pick " + phone.Number("items:") + " 23");
            Tap(phone, "SET TEMPERATURE");
            // The carousel value 23 replaces 21 on the overview. The settings page must then keep
            // it alongside the Eco value 16 set there.
            Assert.Matches(@"\] \*23\n", phone.Wait("Child lock"));

            Tap(phone, "ic_add_dots_white");
            Tap(phone, "Eco mode temperature");
            phone.Wait("== SetZoneTemperaturePage ==");
            phone.Do("pick " + phone.Number("items:") + " 16");
            Tap(phone, "SET TEMPERATURE");
            var settings = phone.Wait("== ZoneSettingsPage ==");
            Assert.Contains("Eco mode temperature | 16", settings);
            Assert.Contains("Comfort mode temperature | 23", settings);
        }

        [Fact]
        public void TheChildLockStaysOnWhenTheZoneIsOpenedAgain()
        {
            using var phone = OpenNewZone();
            // The screen returned by the tap must already show the switch on. Reopening the zone
            // from the site overview checks that the change is kept.
            Assert.Contains("switch: on", Tap(phone, "switch: off"));
            Tap(phone, "ic_back_white");
            Tap(phone, "] Kitchen");
            Assert.Contains("switch: on", phone.Wait("Child lock"));
        }

        [Fact]
        public void AZoneCanFollowAnotherScheduleOfItsSite()
        {
            using var phone = NewSite();
            AddZone(phone, "Kitchen");
            // The back leads from the site overview to SitesPage, where the Schedules tab is.
            phone.Do("back");
            phone.Wait("== SitesPage ==");
            TapTab(phone, "Schedules");
            Tap(phone, "ic_add_to");
            // Adding a schedule first asks for its site, which is listed as "Home |".
            phone.Wait("Home |");
            Tap(phone, "Home |");
            phone.Wait("== AddSchedule ==");
            phone.Do("type " + phone.Number("Enter a schedule name") + " Workdays");
            phone.Do("type " + phone.Number("Add a description") + " Office hours");
            Tap(phone, "Create schedule");
            phone.Wait("== ScheduleDetailsPage ==");
            Tap(phone, "ic_back");
            phone.Wait("== SchedulesList ==");
            TapTab(phone, "Sites");
            Tap(phone, "Home |");
            phone.Wait("] Kitchen");
            Tap(phone, "] Kitchen");
            phone.Wait("Child lock");

            // The dots on the zone overview list the site's schedules. Choosing Workdays must make
            // it the zone's schedule.
            Tap(phone, "ic_small_dots");
            phone.Wait("Workdays");
            Tap(phone, "Workdays");
            Assert.Matches(@"\] Workdays", phone.Wait("== ZoneOverviewPage =="));
        }

        [Fact]
        public void AnAddedZoneIsListedOnTheSite()
        {
            using var phone = NewSite();
            AddZone(phone, "Kitchen");
            Assert.DoesNotContain("NO ZONES", phone.Screen);
        }

        [Fact]
        public void ARenamedZoneShowsItsNewName()
        {
            using var phone = OpenNewZone();
            Tap(phone, "ic_add_dots_white");
            Tap(phone, "Rename zone");
            phone.Do("type " + phone.Number("Enter a custom name") + " Lounge");
            Tap(phone, "Save changes");
            phone.Wait("== ZoneSettingsPage ==");
            Tap(phone, "ic_back");
            Tap(phone, "ic_back_white");
            Assert.Contains("] Lounge", phone.Wait("ZONES"));
        }

        // Adding the appliance over Bluetooth takes some 45 s, so this is a class of its own.
        public class Delete
        {
            [Fact]
            public void TheApplianceOfADeletedZoneMovedToAnotherZoneIsListedThere()
            {
                using var phone = AppliancesTests.SiteWithZones("Lounge", "Bedroom");
                AppliancesTests.AddAppliance(phone, "ELR100002", "731560", "Hall heater", "Lounge");
                Tap(phone, "] Lounge");
                // The appliance added to Lounge must be listed in that zone before the zone is
                // deleted.
                phone.Wait("Hall heater |", 30);
                Tap(phone, "ic_add_dots_white");
                Tap(phone, "DELETE ZONE");
                // After DELETE ZONE, the confirmation row is tapped. "Move to another zone" then
                // asks for the zone that takes the appliances.
                Tap(phone, "] Delete zone");
                Tap(phone, "Move to another zone");
                phone.Wait("== SelectZone ==");
                Tap(phone, "Bedroom");
                phone.Wait("DONE");
                Tap(phone, "DONE");
                // Lounge is gone from the site's zone list and Bedroom is still there. Bedroom
                // must now list the moved appliance.
                Assert.DoesNotContain("] Lounge", phone.Wait("] Bedroom"));
                Tap(phone, "] Bedroom");
                phone.Wait("Hall heater | ElraLor Panel 1000", 30);
            }
        }
    }
}
