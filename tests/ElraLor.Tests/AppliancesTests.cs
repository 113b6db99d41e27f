// Appliances: add an appliance by its ID and security code (typed or from the QR code), rename it,
// move it or several to another zone, delete it. Each test uses its own simulated appliances (stubs/appliances.json).
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using ZXing;
using ZXing.Common;

namespace ElraLor.Tests
{
    public class AppliancesTests
    {
        [Fact]
        public void AScannedQRCodeGivesTheIdAndPinAndTheNamedApplianceGoesOnToWiFiSetup()
        {
            using var phone = new PhoneDriver();
            phone.SignUp();
            AddSite(phone, "Home");
            phone.Do("tap " + phone.Number("ADD A PRODUCT"));
            CloseCards(phone);
            phone.Wait("== AddApplianceVerifyPage ==");

            // Without the camera permission the app asks for it in the phone's settings.
            phone.Do("deny camera");
            phone.Do("tap " + phone.Number("SCAN QR CODE"));
            phone.Wait("Allow camera access in Settings");
            phone.Do("tap " + phone.Number("Not now"));
            phone.Do("grant camera");
            phone.Do("tap " + phone.Number("SCAN QR CODE"));
            phone.Wait("== ScanQRCodePage ==");
            phone.Do("scan " + QRPicture(phone, "ELR100011,574354"));
            Assert.Contains("APPLIANCE ID | ELR100011 | PIN | 574354", phone.Wait("== AddApplianceVerifyPage =="));

            phone.Do("tap " + phone.Number("Next"));
            Assert.Contains("ElraLor Panel 500", phone.Wait("== AddApplianceName =="));
            phone.Do("type " + phone.Number("Enter a custom name") + " Hall heater");
            // Naming always leads into the Wi-Fi set-up over Bluetooth, which has no skip; the rest of adding
            // (the zone, DialogAddAppliance, AddApplianceSuccess) runs in AddAppliance below.
            phone.Do("tap " + phone.Number("Save name"));
            phone.Wait("Wi-Fi setup");
        }

        // The tests below first add appliances over Bluetooth (some 45 s each), so each is a class of its own: they run in parallel.
        public class Rename
        {
            [Fact]
            public void RenamingAnApplianceShowsTheNewNameInItsZone()
            {
                using var phone = SiteWithZones("Lounge");
                AddAppliance(phone, "ELR100013", "998485", "Window heater", "Lounge");
                OpenZone(phone, "Lounge");
                phone.Do("tap " + Menu(phone, "Window heater"));
                phone.Do("tap " + phone.Number("Rename"));
                phone.Wait("== RenameAppliance ==");
                phone.Do("type " + phone.Number("Enter a custom name") + " Bay heater");
                phone.Do("tap " + phone.Number("Save changes"));
                Assert.DoesNotContain("Window heater", phone.Wait("Bay heater | ElraLor Panel 1500"));
            }
        }

        public class MoveOne
        {
            [Fact]
            public void AnApplianceMovedToAnotherZoneIsListedThere()
            {
                using var phone = SiteWithZones("Lounge", "Bedroom");
                AddAppliance(phone, "ELR100014", "919166", "Desk heater", "Lounge");
                OpenZone(phone, "Lounge");
                phone.Do("tap " + Menu(phone, "Desk heater"));
                phone.Do("tap " + phone.Number("Move to another zone"));
                phone.Wait("== SelectZone ==");
                phone.Do("tap " + phone.Number("Bedroom"));
                phone.Wait("The product has been moved to Bedroom.");
                phone.Do("tap " + phone.Number("DONE"));
                Assert.DoesNotContain("Desk heater", phone.Wait("== ZoneOverviewPage =="));
                phone.Do("tap " + phone.Number("ic_back_white"));
                phone.Wait("== SiteOverviewPage ==");
                OpenZone(phone, "Bedroom");
                phone.Wait("Desk heater | ElraLor Panel 500");
            }
        }

        public class MoveSeveral
        {
            [Fact]
            public void SeveralAppliancesMovedFromTheZoneSettingsAreListedInTheOtherZone()
            {
                using var phone = SiteWithZones("Lounge", "Bedroom");
                AddAppliance(phone, "ELR100015", "588269", "Hall heater", "Lounge");
                AddAppliance(phone, "ELR100016", "573780", "Bay heater", "Lounge");
                OpenZone(phone, "Lounge");
                phone.Do("tap " + phone.Number("ic_add_dots_white"));
                phone.Wait("== ZoneSettingsPage ==");
                phone.Do("tap " + phone.Number("Move appliances"));
                phone.Wait("== MoveAppliancesPage ==");
                phone.Do("tap " + phone.Number("Hall heater"));
                phone.Do("tap " + phone.Number("Bay heater"));
                phone.Do("tap " + phone.Number("Select"));
                phone.Wait("== SelectZone ==");
                phone.Do("tap " + phone.Number("Bedroom"));
                phone.Wait("The products have been moved to Bedroom.");
                phone.Do("tap " + phone.Number("DONE"));
                phone.Wait("== ZoneSettingsPage ==");
                phone.Do("tap " + phone.Number("ic_back"));
                phone.Wait("== ZoneOverviewPage ==");
                phone.Do("tap " + phone.Number("ic_back_white"));
                phone.Wait("== SiteOverviewPage ==");
                OpenZone(phone, "Bedroom");
                Assert.Contains("Hall heater", phone.Wait("Bay heater"));
            }
        }

        public class Delete
        {
            [Fact]
            public void AnApplianceDeletedFromTheSiteLeavesTheZoneList()
            {
                using var phone = SiteWithZones("Lounge");
                AddAppliance(phone, "ELR100017", "632510", "Window heater", "Lounge");
                OpenZone(phone, "Lounge");
                phone.Do("tap " + Menu(phone, "Window heater"));
                phone.Do("tap " + phone.Number("Delete from site"));
                phone.Wait("Are you sure you want to delete this appliance from the site?");
                phone.Do("tap " + phone.Number("YES, DELETE"));
                Assert.DoesNotContain("Window heater", phone.Wait("== ZoneOverviewPage =="));
            }
        }

        // A new account with a site and the zones, on the site overview.
        internal static PhoneDriver SiteWithZones(params string[] zones)
        {
            var phone = new PhoneDriver();
            phone.SignUp();
            AddSite(phone, "Home");
            phone.Do("tap " + phone.Number("DONE"));
            phone.Wait("== SiteOverviewPage ==");
            zones.ToList().ForEach(zone => AddZone(phone, zone));
            return phone;
        }

        // From the site overview: the appliance added by its typed ID and PIN, its Wi-Fi set up over
        // Bluetooth (the phone's network "Smith Home" of stubs/wifi.json), then put in the zone.
        internal static void AddAppliance(PhoneDriver phone, string id, string pin, string name, string zone)
        {
            phone.Do("tap " + phone.Number("ic_add_to"));
            phone.Wait("== AddZoneAppliance ==");
            phone.Do("tap " + Under(phone, "ic_add_product"));
            CloseCards(phone);
            phone.Wait("== AddApplianceVerifyPage ==");
            phone.Do("tap " + phone.Number("Skip to manual entry"));
            phone.Do("type " + phone.Number("Enter appliance ID") + " " + id);
            phone.Do("type " + phone.Number("Enter PIN") + " " + pin);
            phone.Do("tap " + phone.Number("Next"));
            phone.Wait("== AddApplianceName ==");
            phone.Do("type " + phone.Number("Enter a custom name") + " " + name);
            phone.Do("tap " + phone.Number("Save name"));
            phone.Wait("== AddEditApplianceBLE ==");
            phone.Do("tap " + phone.Number("flashing blue"));
            phone.Wait("] Smith Home", 45);
            phone.Do("tap " + phone.Number("Smith Home"));
            phone.Do("type " + phone.Number("Wi-Fi password") + " garden-gate-42");
            phone.Do("tap " + phone.Number("Connect"));
            phone.Wait("== AddApplianceToZone ==", 45);
            phone.Do("tap " + phone.Number(zone + " |"));
            phone.Wait("== AddApplianceSuccess ==");
            phone.Do("tap " + phone.Number("DONE"));
            phone.Wait("== SiteOverviewPage ==");
        }

        static void OpenZone(PhoneDriver phone, string zone)
        {
            phone.Do("tap " + phone.Number(zone));
            phone.Wait("== ZoneOverviewPage ==", 30);
        }

        // The number of an appliance's menu (the dots after its row on the zone overview).
        static int Menu(PhoneDriver phone, string appliance) => phone.Number(appliance + " |") + 1;

        // From the sites tab: a new site (no location asked), ending on AddSiteSuccess.
        static void AddSite(PhoneDriver phone, string name)
        {
            phone.Do("deny location");
            phone.Do("tap " + phone.Number("ic_add_hub_white"));
            CloseCards(phone);
            phone.Wait("== AddEditSite ==");
            phone.Do("type " + phone.Number("Enter a site name") + " " + name);
            phone.Do("tap " + phone.Number("Create site"));
            phone.Wait("== AddSiteSuccess ==");
            phone.Do("grant location");
        }

        // From the site overview: a new zone, back on the overview.
        static void AddZone(PhoneDriver phone, string name)
        {
            phone.Do("tap " + phone.Number("ic_add_to"));
            phone.Wait("== AddZoneAppliance ==");
            phone.Do("tap " + Under(phone, "ic_add_zone"));
            CloseCards(phone);
            phone.Wait("== AddZone ==");
            phone.Do("type " + phone.Number("Enter a custom name") + " " + name);
            phone.Do("tap " + phone.Number("Create zone"));
            phone.Wait("== AddZoneSuccess ==");
            phone.Do("tap " + phone.Number("DONE"));
            phone.Wait("== SiteOverviewPage ==");
        }

        // The first-use help cards, if they show.
        static void CloseCards(PhoneDriver phone)
        {
            if (phone.Screen.Contains("== InfoCardPage =="))
            {
                phone.Do("tap " + phone.Number(phone.Screen.Contains("] SKIP") ? "SKIP" : "DONE"));
            }
        }

        // The number of the empty tappable frame drawn under a picture (e.g. the tiles of AddZoneAppliance).
        static int Under(PhoneDriver phone, string image)
        {
            var lines = phone.Screen.Split('\n').ToList();
            var at = lines.FindIndex(line => line.Contains("(img " + image + ")"));
            var frame = lines.Take(at).Last(line => Regex.IsMatch(line, @"^\s*\[\d+\]\s*(\(\w+\))?\s*$"));
            return int.Parse(Regex.Match(frame, @"\d+").Value);
        }

        // A QR code with the text, as a binary PGM picture for the phone's camera ("scan FILE").
        static string QRPicture(PhoneDriver phone, string text)
        {
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 200, Height = 200 } };
            var qr = writer.Write(text);
            var file = Path.Combine(phone.DataFolder, "qr.pgm");
            var grey = Enumerable.Range(0, qr.Width * qr.Height).Select(i => qr.Pixels[i * 4]);
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes($"P5\n{qr.Width} {qr.Height}\n255\n").Concat(grey).ToArray());
            return file;
        }
    }
}
