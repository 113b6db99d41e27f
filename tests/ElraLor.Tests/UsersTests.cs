// Site users, invitations, ownership, notifications and push, with two phones on one cloud.
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace ElraLor.Tests
{
    public class UsersTests
    {
        [Fact]
        public void TheOwnerInvitesAnEmailAndSeesTheInvitationSent()
        {
            using var owner = Owner();
            // A GUID in "N" format is 32 hex digits with no hyphens; its first eight make the
            // guest address unique on each run, so invitations from other runs on the same cloud
            // cannot collide with it.
            var email = "guest-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            Tap(owner, "ic_small_add");
            owner.Wait("== DialogEmailAddressInput ==");
            // Two different errors in a row, then a valid address: the error border goes.
            owner.Do("type " + owner.Number("Email address") + " abc");
            // Typing into the same field again replaces "abc" with a blank value. Both values are
            // invalid, so the error border is asserted on the screen returned after the second
            // one.
            Assert.Contains("(error border)", owner.Do("type " + owner.Number("Email address") + " "));
            Assert.DoesNotContain("(error border)", owner.Do("type " + owner.Number("Email address") + " " + email));
            Tap(owner, "Send invite");
            Assert.Contains(email + " | Invitation sent", owner.Wait("Invitation sent"));
        }

        [Fact]
        public void TheOwnerCancelsAPendingInvitation()
        {
            using var owner = Owner();
            // Owner() leaves the phone on the Users page, and Invite starts from there, so the
            // delete icon tapped next belongs to this invitation.
            Invite(owner, "guest-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com");
            Tap(owner, "ic_small_delete");
            Tap(owner, "Remove site access");
            owner.Wait("NO USERS");
        }

        // On the Users page of all sites, an email invited to two sites, removed from one, stays on the other.
        [Fact]
        public void AnInvitationRemovedFromOneSiteStaysOnTheOther()
        {
            using var owner = Owner();
            // Home gets two invitations, so it keeps one after guest@ is removed from it.
            Invite(owner, "guest@example.com");
            Invite(owner, "other@example.com");
            // Each back is checked against the page it should reach, UsersPage to SiteSettingsPage
            // to SiteOverviewPage to SitesPage. The next back is only sent once that page is
            // shown.
            foreach (var page in new[] { "SiteSettingsPage", "SiteOverviewPage", "SitesPage" })
            {
                owner.Do("back");
                owner.Wait("== " + page + " ==");
            }
            // Cabin is added from the sites page. The back returns to the screen where
            // OpenSettings can find the Settings tab.
            SitesTests.AddSite(owner, "Cabin");
            owner.Do("back");
            OpenSettings(owner);
            Tap(owner, "Users");
            owner.Wait("== UsersPage ==");
            Invite(owner, "guest@example.com", "Cabin");
            // The tempered part ((?!--).)*? keeps the email inside the Home section, before the
            // next "--" header. The lazy .*? then stops at the first delete icon after that email,
            // and group 2 captures its element number.
            var home = Regex.Match(owner.Wait("-- Cabin --"), @"(?s)-- Home --((?!--).)*?guest@example\.com.*?\[(\d+)\] \(img ic_small_delete");
            owner.Do("tap " + home.Groups[2].Value);
            // The wait on "to Home?" ensures the confirmation is for Home and not Cabin before it
            // is accepted.
            Tap(owner, "Remove site access", "to Home?");
            // This polls the screen up to 100 times at 100 ms, about 10 s, while the Home section
            // still lists guest@.
            for (int i = 0; i < 100 && Regex.IsMatch(owner.Do("screen"), @"(?s)-- Home --((?!--).)*guest@"); i++)
            {
                Thread.Sleep(100);
            }
            // These asserts use the last screen from the polling loop. Home must no longer hold
            // guest@, while Cabin still does.
            Assert.DoesNotMatch(@"(?s)-- Home --((?!--).)*guest@", owner.Screen);
            Assert.Matches(@"(?s)-- Cabin --((?!--).)*guest@", owner.Screen);
        }

        [Fact]
        public void TheInvitedUserAcceptsOnTheSecondPhoneAndGetsTheSite()
        {
            using var owner = Owner();
            // Second invites through the owner's phone, so it must come after Owner() has left
            // that phone on the Users page.
            using var second = Second(owner);
            // Accepting goes through the invitation in the second phone's notifications and waits
            // for "Site access".
            Accept(second);
            Tap(second, "Go to sites");
            // "0 zones" shows that the second user sees the owner's Home without any zones added.
            Assert.Contains("Home | 0 zones", second.Wait("== SitesPage =="));
        }

        [Fact]
        public void TheOwnerTransfersOwnershipToTheUserWhoAccepted()
        {
            using var owner = Owner();
            using var second = Second(owner);
            Accept(second);
            // The owner's phone goes back from UsersPage. The transfer entry is then tapped once
            // SiteSettingsPage is shown.
            owner.Do("back");
            Tap(owner, "Transfer site ownership", "== SiteSettingsPage ==");
            Tap(owner, "Sam Second");
            Tap(owner, "Transfer ownership", "== DialogTransferOwnership ==");
            // DONE is tapped only after the dialog confirms the new owner. The owner then lands on
            // the sites page.
            Tap(owner, "DONE", "is now the owner");
            owner.Wait("== SitesPage ==");
        }

        [Fact]
        public void OpeningAnUnreadNotificationShowsItAndMarksItRead()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            OpenNotifications(phone);
            // The "1 new" marker proves that the welcome notification from sign-up is still unread
            // before it is opened.
            Tap(phone, "Add your site", "1 new");
            phone.Wait("Welcome to ElraLor");
            phone.Do("back");
            phone.Wait("== NotificationsPage ==");
            // Coming back must clear both the unread count on the page and the app badge.
            WaitGone(phone, "1 new");
            Assert.DoesNotContain("app badge", phone.Screen);
        }

        [Fact]
        public void OneNotificationIsDeletedFromItsMenuThenTheRestBySelectAll()
        {
            using var owner = Owner();
            using var second = Second(owner);
            OpenNotifications(second);
            // This waits until the invitation is listed, then opens the first dots menu on the
            // page.
            Tap(second, "ic_small_dots", "invited you");
            Tap(second, "Delete notification");
            Tap(second, "YES", "== DialogMessageNoImage ==");
            WaitGone(second, "invited you");
            // After the single delete, Clear starts selection mode. Select all and delete then
            // remove what is left, including the sign-up notification "Add your site".
            Tap(second, "Clear", "== NotificationsPage ==");
            Tap(second, "Select all");
            Tap(second, "ic_small_delete");
            Tap(second, "YES", "== DialogMessageNoImage ==");
            WaitGone(second, "Add your site");
        }

        // The cloud only pushes to a registered handle
        [Fact]
        public void ThePushHandleIsRegisteredSoAPushFromTheCloudRaisesTheBadge()
        {
            using var owner = Owner();
            using var second = Second(owner);
            // A badge of 1 comes from the invitation. The push from the cloud must raise it to 2
            // and show the invitation text as a notification.
            second.Wait("(app badge: 1)");
            second.Do("push");
            second.Wait("(notification: Site invitation: Olive Owner invited you to use Home.)");
            second.Wait("(app badge: 2)");
        }

        // The 403 path
        [Fact]
        public void WhenTheOwnerRemovesTheUserWhileTheyViewTheSiteTheyAreSentBackToTheSites()
        {
            using var owner = Owner();
            using var second = Second(owner);
            Accept(second);
            Tap(second, "Go to sites");
            Tap(second, "Home |");
            second.Wait("== SiteOverviewPage ==");
            owner.Do("back");
            Tap(owner, "Users", "== SiteSettingsPage ==");
            Tap(owner, "ic_small_delete", "Sam Second");
            Tap(owner, "Remove site access");
            owner.Wait("NO USERS");
            // The second phone is put to sleep and resumed after its access is removed. The
            // removal message and the empty sites list are only awaited after that.
            second.Do("sleep");
            second.Do("resume");
            second.Wait("Your access to a site has been removed.");
            Assert.Contains("NO SITES FOUND", second.Wait("== SitesPage =="));
        }

        // Waits for the page (else the text itself), then taps the first element with the text.
        static void Tap(PhoneDriver phone, string text, string page = null)
        {
            // With no page given, this waits for the text itself. The tap then goes to the element
            // number that Number finds for the text.
            phone.Wait(page ?? text);
            phone.Do("tap " + phone.Number(text));
        }

        static void WaitGone(PhoneDriver phone, string text)
        {
            // This polls up to 100 times at 100 ms, about 10 s. The assert on the final screen
            // fails the test if the text is still there.
            for (int i = 0; i < 100 && phone.Do("screen").Contains(text); i++)
            {
                Thread.Sleep(100);
            }
            Assert.DoesNotContain(text, phone.Screen);
        }

        // Olive signs up, adds the site Home (location denied: no location asked) and opens its Users page.
        static PhoneDriver Owner() => Started(phone =>
        {
            phone.SignUp(first: "Olive", last: "Owner");
            // Location is denied before the site is added, so the site form does not ask for one.
            phone.Do("deny location");
            Tap(phone, "ic_add_hub_white");
            Tap(phone, "DONE", "== InfoCardPage ==");
            phone.Wait("== AddEditSite ==");
            phone.Do("type " + phone.Number("Enter a site name") + " Home");
            Tap(phone, "Create site");
            Tap(phone, "DONE", "== AddSiteSuccess ==");
            // The dots on the site overview open its settings, where Users leads to this site's
            // Users page.
            Tap(phone, "ic_add_dots_white", "== SiteOverviewPage ==");
            Tap(phone, "Users", "== SiteSettingsPage ==");
            phone.Wait("== UsersPage ==");
        });

        // Sam signs up on a second phone, and Olive invites him.
        static PhoneDriver Second(PhoneDriver owner) => Started(phone =>
        {
            phone.SignUp(first: "Sam", last: "Second");
            // The invitation goes to the address this phone signed up with. The owner's phone must
            // be on a Users page at this point.
            Invite(owner, phone.Email);
        });

        // A new phone after the steps; it is closed if they fail.
        static PhoneDriver Started(Action<PhoneDriver> steps)
        {
            // The caller's using only gets the phone once the steps succeed. Until then this
            // method owns it and disposes it on any exception before rethrowing.
            var phone = new PhoneDriver();
            try
            {
                steps(phone);
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        // From a Users page; the site is picked first on the page of all sites.
        static void Invite(PhoneDriver owner, string email, string site = null)
        {
            Tap(owner, "ic_small_add");
            // Only the Users page of all sites asks for a site through SelectSite. A site-specific
            // Users page goes straight to the email dialog.
            if (site != null)
            {
                Tap(owner, site + " |", "== SelectSite ==");
            }
            owner.Wait("== DialogEmailAddressInput ==");
            owner.Do("type " + owner.Number("Email address") + " " + email);
            Tap(owner, "Send invite");
            owner.Wait("Invitation sent");
        }

        static void OpenSettings(PhoneDriver phone)
        {
            // This reads the current screen without waiting and takes the number of the element
            // whose text is "Settings", with an optional leading "*".
            phone.Do("tap " + Regex.Match(phone.Screen, @"\[(\d+)\] \*?Settings").Groups[1].Value);
            phone.Wait("== SettingsPage ==");
        }

        static void OpenNotifications(PhoneDriver phone)
        {
            OpenSettings(phone);
            Tap(phone, "Notifications", "== SettingsPage ==");
            phone.Wait("== NotificationsPage ==");
        }

        static void Accept(PhoneDriver second)
        {
            OpenNotifications(second);
            // The invitation notification opens DialogNotification, and YES accepts it.
            Tap(second, "invited you");
            Tap(second, "YES", "== DialogNotification ==");
            second.Wait("Site access");
        }
    }
}
