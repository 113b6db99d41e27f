// Jobs 24 and 27-30: add an appliance by its ID and security code (typed or from the QR code), rename it,
// move it or several to another zone, delete it. Each test uses its own simulated appliances (stubs/appliances.json).
using System;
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
            phone.Do("tap " + phone.Number("Save name"));
            phone.Wait("Wi-Fi setup");
        }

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
            var frame = lines.Take(at).Last(line => Regex.IsMatch(line, @"^\s*\[\d+\]\s*$"));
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
