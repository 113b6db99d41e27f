// The Schedules tab (browse, create, edit periods, copy/import/reset a day, apply, overwrite, delete).
using Xunit;

namespace ElraLor.Tests
{
    public class SchedulesTests
    {
        [Fact]
        public void TheSchedulesTabShowsDefault24hWhichOpensReadOnly()
        {
            using var phone = Start();
            // Start always ends on the Schedules tab waiting for this row, so it can be tapped at
            // once.
            Tap(phone, "Default 24h");
            var screen = phone.Wait("== ScheduleDetailsPage ==");
            // The screen Wait returns holds the whole day, which here is a single Comfort period
            // running the full 24 hours from midnight.
            Assert.Contains("00:00 | Comfort | 24h", screen);
            // The add icon is what adds a period, so its absence is how this test tells that the
            // page is read-only.
            Assert.DoesNotContain("ic_small_add", screen);
        }

        [Fact]
        public void ANewScheduleCopiedFromDefault24hIsListedUnderItsSite()
        {
            using var phone = Start();
            // The new schedule must open with the single Comfort period of Default 24h, which
            // shows its plan was copied and not taken from the new-plan default.
            Assert.Contains("00:00 | Comfort | 24h", AddSchedule(phone, "Evenings", "Default 24h"));
            Tap(phone, "ic_back");
            // AddSchedule ends on the details page, so back is needed to reach the list; each row
            // reads "name | description", and AddSchedule sets the description to "NAME plan".
            var screen = phone.Wait("Evenings | Evenings plan");
            // The schedule is listed under the Home site's heading, which Start created.
            Assert.Contains("-- Home --", screen);
        }

        [Fact]
        public void AScheduleAppliedToAZoneShowsOnTheZone()
        {
            using var phone = Start(zone: "Lounge");
            AddSchedule(phone, "Nights");
            Tap(phone, "ic_back");
            // below = 1 taps the element just under the row, its action button, which leads to
            // "Set schedule for zones" next.
            Tap(phone, "Nights | Nights plan", 1);
            Tap(phone, "Set schedule for zones");
            Tap(phone, "Lounge");
            Tap(phone, "Save");
            phone.Wait("The schedule 'Nights' now applies to Lounge.");
            Tap(phone, "DONE");
            // DONE returns to the schedule list before the tab switch below.
            phone.Wait("== SchedulesList ==");
            // Tab 1 is left of the Schedules tab (tab 2 in Start); its Home row leads to the zone.
            phone.Do("tap 1");
            Tap(phone, "Home |");
            Tap(phone, "Lounge");
            // The zone's screen names the schedule applied to it.
            phone.Wait("Nights |");
        }

        [Fact]
        public void CopyingAScheduleOntoAnotherOverwritesItsPlan()
        {
            using var phone = Start();
            AddSchedule(phone, "Office");
            // Office gets a 12:15 Away period, which the new-plan default lacks, so the copy can
            // be told apart from Guest's own plan.
            AddPeriod(phone, "12:15", "btnAway");
            Tap(phone, "Save changes");
            phone.Wait("Office | Office plan");
            AddSchedule(phone, "Guest");
            // Guest is left unsaved on its details page, so back is needed; Office was left by
            // Save changes, which returns to the list.
            Tap(phone, "ic_back");
            phone.Wait("Guest | Guest plan");
            Tap(phone, "Office | Office plan", 1);
            Tap(phone, "Copy schedule to");
            Tap(phone, "Guest | Guest plan");
            Tap(phone, "Save");
            // Guest already has a plan, so the copy asks before overwriting it.
            Tap(phone, "YES, CONTINUE");
            phone.Wait("The schedule 'Office' now applies to Guest.");
            Tap(phone, "DONE");
            Tap(phone, "Guest | Guest plan");
            // After the copy, Guest shows Office's 12:15 Away period.
            Assert.Contains("12:15 | Away", phone.Wait("== ScheduleDetailsPage =="));
        }

        [Fact]
        public void ADeletedScheduleLeavesTheList()
        {
            using var phone = Start();
            AddSchedule(phone, "Old");
            Tap(phone, "ic_back");
            Tap(phone, "Old | Old plan", 1);
            Tap(phone, "Delete schedule");
            Tap(phone, "YES, DELETE");
            // This polls the screen up to 50 times until the row is gone and has no body; it only
            // gives the delete time to land, and it never fails on its own, since the assertion
            // below decides.
            for (int i = 0; i < 50 && phone.Do("screen").Contains("Old | Old plan"); i++)
            {
            }
            // Leaving for tab 1 and coming back to tab 2 shows the list again before the final
            // check.
            phone.Do("tap 1");
            phone.Do("tap 2");
            Assert.DoesNotContain("Old | Old plan", phone.Wait("Default 24h"));
        }

        // The periods of a day and their rules, a class of their own so they run beside the list tests.
        public class Days
        {
            [Fact]
            public void AddedChangedAndDeletedPeriodsAreSavedToTheCloud()
            {
                using var phone = Start();
                AddSchedule(phone, "Work");
                AddPeriod(phone, "12:15", "btnAway");
                // The element below the 07:00 row opens that period for editing; its time is
                // changed to 06:30 and its mode to Comfort.
                Tap(phone, "07:00 |", 1);
                Tap(phone, "07:00");
                phone.Do("pick " + phone.Number("wheels") + " 06:30");
                Tap(phone, "OK");
                Tap(phone, "btnComfort");
                Tap(phone, "Confirm");
                // The second element below the 22:00 row deletes that period, as the last
                // assertion confirms.
                Tap(phone, "22:00 |", 2);
                // The weekly view is opened and closed only to check that it appears; it changes
                // nothing in the plan.
                Tap(phone, "ic_schedule");
                phone.Wait("== DialogScheduleWeeklyView ==");
                Tap(phone, "OK");
                var screen = SaveAndReopen(phone, "Work | Work plan");
                // Durations run to the next period's start: 06:30 to 12:15 is 5h 45m.
                Assert.Contains("06:30 | Comfort | 5h 45m", screen);
                // With 22:00 deleted, Away runs from 12:15 to midnight, 11h 45m.
                Assert.Contains("12:15 | Away | 11h 45m", screen);
                Assert.DoesNotContain("22:00", screen);
            }

            [Fact]
            public void MondaysPlanCopiedToTuesdayIsSavedForTuesdayOnly()
            {
                using var phone = Start();
                AddSchedule(phone, "Work");
                AddPeriod(phone, "12:15", "btnAway");
                // The first Copy plan opens the day choice and the second confirms it with Tuesday
                // selected.
                Tap(phone, "Copy plan");
                Tap(phone, "btnTue");
                Tap(phone, "Copy plan");
                SaveAndReopen(phone, "Work | Work plan");
                // Tap returns the screen after its tap, so tapping TUE yields Tuesday's plan.
                Assert.Contains("12:15 | Away", Tap(phone, "TUE"));
                // Wednesday keeps the new-plan default, so only the chosen day received the copy.
                Assert.DoesNotContain("12:15", Tap(phone, "WED"));
            }

            [Fact]
            public void ImportingADayTakesThatDayFromTheOtherSchedule()
            {
                using var phone = Start();
                AddSchedule(phone, "Office");
                AddPeriod(phone, "12:15", "btnAway");
                Tap(phone, "Save changes");
                phone.Wait("Office | Office plan");
                AddSchedule(phone, "Guest");
                Tap(phone, "Import plan");
                phone.Wait("== SelectSchedule ==");
                // Choosing Office imports the matching day from it into Guest's day being shown.
                Tap(phone, "Office");
                phone.Wait("12:15 | Away");
                Assert.Contains("12:15 | Away", SaveAndReopen(phone, "Guest | Guest plan"));
            }

            [Fact]
            public void ResetDayBringsBackThePlanAsItWasOpened()
            {
                using var phone = Start();
                AddSchedule(phone, "Work");
                AddPeriod(phone, "12:15", "btnAway");
                // Deleting 22:00 after adding 12:15 gives Reset day both an added and a removed
                // period to undo.
                Tap(phone, "22:00 |", 2);
                // The first Reset day asks for confirmation naming Monday, and the second confirms
                // it.
                Tap(phone, "Reset day");
                phone.Wait("reset the plan for Monday");
                Tap(phone, "Reset day");
                // The deleted 22:00 Eco period is back and the added 12:15 one is gone.
                var screen = phone.Wait("22:00 | Eco");
                Assert.DoesNotContain("12:15", screen);
            }

            // The rules of a day: at most 8 periods, the first period's start fixed, no two periods at one time.
            [Fact]
            public void ADayKeepsItsRulesForPeriods()
            {
                using var phone = Start();
                AddSchedule(phone, "Busy");
                // This opens the first period, where tapping its 00:00 start only shows the rule
                // message.
                Tap(phone, "btnChangePeriodMode");
                Tap(phone, "00:00");
                phone.Wait("The first period of the day always starts at 00:00.");
                Tap(phone, "OK");
                Tap(phone, "Cancel");
                Tap(phone, "ic_small_add");
                // A new period starts at 00:00; moving it to 07:00 collides with the existing
                // 07:00 period, so Confirm is refused.
                Tap(phone, "00:00");
                phone.Do("pick " + phone.Number("wheels") + " 07:00");
                Tap(phone, "OK");
                Tap(phone, "Confirm");
                phone.Wait("Another period already starts at this time.");
                Tap(phone, "OK");
                Tap(phone, "Cancel");
                // The day already holds 00:00, 07:00 and 22:00; five more make eight, the limit.
                foreach (var time in new[] { "01:00", "02:00", "03:00", "04:00", "05:00" })
                {
                    AddPeriod(phone, time, "btnEco");
                }
                // At eight periods the add icon disappears.
                Assert.DoesNotContain("ic_small_add", phone.Wait("05:00 | Eco"));
            }
        }

        // A fresh account with the site Home (saved without a location) and the zone if given, on the Schedules tab.
        static PhoneDriver Start(string zone = null)
        {
            var phone = new PhoneDriver();
            phone.SignUp();
            // The info card shown before the site form is dismissed with DONE.
            Tap(phone, "ic_add_hub_white");
            Tap(phone, "DONE");
            phone.Wait("== AddEditSite ==");
            // Number finds the field by its hint text, and type writes into that element.
            phone.Do("type " + phone.Number("Enter a site name") + " Home");
            // Location is refused before Create site, so the site is saved without one.
            phone.Do("deny location");
            Tap(phone, "Create site");
            Tap(phone, "DONE");
            phone.Wait("== SiteOverviewPage ==");
            if (zone != null)
            {
                Tap(phone, "ic_add_to");
                Tap(phone, "btnZone");
                Tap(phone, "DONE");
                phone.Wait("== AddZone ==");
                phone.Do("type " + phone.Number("Enter a custom name") + " " + zone);
                Tap(phone, "Create zone");
                Tap(phone, "DONE");
                phone.Wait(zone);
            }
            // From the site overview, back reaches the sites list, and tab 2 is the Schedules tab.
            phone.Do("back");
            phone.Wait("== SitesPage ==");
            phone.Do("tap 2");
            phone.Wait("Default 24h");
            return phone;
        }

        // Creates a schedule for Home (described "NAME plan"), copied from the named one or the app's new plan; ends on its periods.
        static string AddSchedule(PhoneDriver phone, string name, string copyFrom = null)
        {
            Tap(phone, "ic_add_to");
            phone.Wait("== SelectSite ==");
            // The "Home |" prefix matches the site's row and not the site name elsewhere.
            Tap(phone, "Home |");
            phone.Wait("== AddSchedule ==");
            phone.Do("type " + phone.Number("Enter a schedule name") + " " + name);
            phone.Do("type " + phone.Number("Add a description") + " " + name + " plan");
            if (copyFrom != null)
            {
                // The copy picker is opened only when copyFrom is given, and OK confirms the
                // chosen schedule.
                Tap(phone, "btnOpenCopyFromPicker");
                Tap(phone, copyFrom);
                Tap(phone, "OK");
            }
            Tap(phone, "Create schedule");
            // The returned screen lists the new schedule's periods and is still unsaved.
            return phone.Wait("== ScheduleDetailsPage ==");
        }

        // Adds a period to the day shown, turning the time wheels and choosing the mode button.
        static void AddPeriod(PhoneDriver phone, string time, string mode)
        {
            Tap(phone, "ic_small_add");
            // A new period starts at 00:00, and tapping that time opens the wheels.
            Tap(phone, "00:00");
            phone.Do("pick " + phone.Number("wheels") + " " + time);
            Tap(phone, "OK");
            Tap(phone, mode);
            Tap(phone, "Confirm");
            // Waiting for the "time |" row makes the period added before the next step.
            phone.Wait(time + " |");
        }

        // Saves, then opens the schedule again from the list, which the tab fetched from the cloud.
        static string SaveAndReopen(PhoneDriver phone, string row)
        {
            Tap(phone, "Save changes");
            // Save changes returns to the list, and the row reopens the saved schedule.
            Tap(phone, row);
            return phone.Wait("== ScheduleDetailsPage ==");
        }

        // Taps the element whose line shows the text (waiting for it), or the one that many elements below it (a row's buttons).
        static string Tap(PhoneDriver phone, string text, int below = 0)
        {
            // Waiting happens only when the current screen lacks the text, which saves a wait when
            // it is already shown.
            if (!phone.Screen.Contains(text))
            {
                phone.Wait(text);
            }
            // The element number plus below picks a row's button: a row at 12 with below 2 taps
            // element 13+1, that is 14.
            return phone.Do("tap " + (phone.Number(text) + below));
        }
    }
}
