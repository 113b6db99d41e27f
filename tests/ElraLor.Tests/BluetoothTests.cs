// An appliance's Wi-Fi set up and changed over Bluetooth (the phone's radio and the simulated appliances).
// Each test is its own class so the slow Bluetooth runs go in parallel; each uses its own appliance.
using System;
using ElraLor.Common.Utils;
using Xunit;

namespace ElraLor.Tests
{
    public static class BluetoothTests
    {
        public class SetUp
        {
            [Fact]
            public void ATypedHiddenSsidWithStaticIpAndProxyConnectsAndTheApplianceIsAdded()
            {
                using var phone = new PhoneDriver();
                ToWifiList(phone, "ELR100021", "350172");
                phone.Do("tap " + phone.Number("Enter network name manually"));
                phone.Wait("== AddApplianceAdvanced ==");
                Type(phone, "Enter your Wi-Fi network name", "Workshop");
                StaticIpAndProxy(phone);
                Connect(phone, "Save settings and connect", "sawdust2019");
                phone.Wait("== AddApplianceToZone ==", 50);
                Assert.Contains("APPLIANCE ADDED", ToNewZone(phone));
            }
        }

        public class WrongPassword
        {
            [Fact]
            public void AWrongWifiPasswordEndsInCantConnectToTheAppliance()
            {
                using var phone = new PhoneDriver();
                ToWifiList(phone, "ELR100023", "827095");
                phone.Do("tap " + phone.Number("Smith Home"));
                Connect(phone, null, "garden-gate");
                Assert.Contains("Can't connect to the appliance", phone.Wait("== DialogMessageWithImage ==", 50));
            }
        }

        public class Change
        {
            [Fact]
            public void TheCurrentSettingsAreReadBackEditedAndWritten()
            {
                using var phone = new PhoneDriver();
                ToWifiList(phone, "ELR100022", "614408");
                phone.Do("tap " + phone.Number("Smith Home"));
                Connect(phone, null, "garden-gate-42");
                phone.Wait("== AddApplianceToZone ==", 50);
                ToNewZone(phone);
                phone.Do("tap " + phone.Number("DONE"));
                phone.Wait("== SiteOverviewPage ==");
                // The appliance keeps its settings while the phone is closed; the reopened app shows the only zone.
                phone.Restart();
                // Android keeps the location permission granted before; the stand-in phone is told so again.
                phone.Do("grant location");

                Assert.Contains("Wi-Fi name\nSmith Home\n", ReadBack(phone));
                // The Wi-Fi name row sits above the proxy section's row and its first field.
                phone.Do("tap " + (phone.Number("(Proxy server)") - 2));
                phone.Wait("Smith Home 5G");
                phone.Do("tap " + phone.Number("Smith Home 5G"));
                StaticIpAndProxy(phone);
                Connect(phone, "Save settings and connect", "garden-gate-42");
                phone.Wait("== ZoneOverviewPage ==", 50);

                var screen = ReadBack(phone);
                Assert.Contains("Smith Home 5G", screen);
                Assert.Contains("edit: 192.168.7.20 (IP address)", screen);
                Assert.Contains("edit: 3128 (Proxy port)", screen);
            }
        }

        /// <summary>The byte formats the appliance takes and gives (ble.md §5), as the app's ByteArrayHelper makes and reads them.</summary>
        public class ByteFormats
        {
            [Fact]
            public void AddressesGoInNetworkOrderAndNumbersLittleEndian()
            {
                Assert.Equal(new byte[] { 192, 168, 1, 10 }, ByteArrayHelper.GetByteArrayForIPAddress("192.168.1.10"));
                Assert.Equal("192.168.1.10", ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(new byte[] { 192, 168, 1, 10 })));
                Assert.Equal(new byte[4], ByteArrayHelper.GetByteArrayForIPAddress(""));
                Assert.Equal("", ByteArrayHelper.ReadIpFromByteArray(new byte[4]));
                Assert.Equal(new byte[] { 0x90, 0x1F }, ByteArrayHelper.GetByteArrayForU16Int("8080"));
                Assert.Equal("8080", ByteArrayHelper.UInt16StringFromBytes(ByteArrayHelper.ToLittleEndian(new byte[] { 0x90, 0x1F })));
                // The connection request 2000 as the app writes it, and a state code as it reads it.
                Assert.Equal(new byte[] { 0xD0, 0x07 }, ByteArrayHelper.ToLittleEndian(BitConverter.GetBytes((ushort)2000)));
                Assert.Equal(400, BitConverter.ToUInt16(ByteArrayHelper.ToLittleEndian(new byte[] { 0x90, 0x01 }), 0));
                Assert.Equal("Café", ByteArrayHelper.StringFromBytes(new byte[] { 0x43, 0x61, 0x66, 0xC3, 0xA9, 0, 0 }));
                Assert.Equal(new byte[0], ByteArrayHelper.GetByteArrayForString(""));
            }
        }

        // A new account with a site; the appliance added by ID and PIN, named, bonded over Bluetooth, up to the phone's Wi-Fi list.
        static void ToWifiList(PhoneDriver phone, string id, string pin)
        {
            phone.SignUp();
            phone.Do("tap " + phone.Number("ic_add_hub_white"));
            phone.Wait("DONE");
            phone.Do("tap " + phone.Number("DONE"));
            Type(phone, "Enter a site name", "Home");
            phone.Do("tap " + phone.Number("Create site"));
            phone.Wait("YES, CONTINUE");
            phone.Do("tap " + phone.Number("YES, CONTINUE"));
            phone.Wait("ADD A PRODUCT");
            phone.Do("tap " + phone.Number("ADD A PRODUCT"));
            phone.Wait("SKIP");
            phone.Do("tap " + phone.Number("SKIP"));
            phone.Wait("Skip to manual entry");
            phone.Do("tap " + phone.Number("Skip to manual entry"));
            Type(phone, "Enter appliance ID", id);
            Type(phone, "Enter PIN", pin);
            phone.Do("tap " + phone.Number("] Next"));
            phone.Wait("== AddApplianceName ==");
            Type(phone, "Enter a custom name", "Hall heater");
            phone.Do("tap " + phone.Number("Save name"));
            phone.Wait("flashing blue");
            phone.Do("tap " + phone.Number("flashing blue"));
            phone.Wait("== WifiList ==", 40);
            phone.Wait("Smith Home");
        }

        static void Type(PhoneDriver phone, string placeholder, string text) => phone.Do("type " + phone.Number(placeholder) + " " + text);

        // Opens both sections of the advanced settings and fills them in.
        static void StaticIpAndProxy(PhoneDriver phone)
        {
            phone.Do("tap " + (phone.Number("(IP address)") - 1));
            Type(phone, "(IP address)", "192.168.7.20");
            Type(phone, "(Gateway)", "192.168.7.1");
            Type(phone, "(Subnet mask)", "255.255.255.0");
            Type(phone, "(DNS server 1)", "192.168.7.1");
            phone.Do("tap " + (phone.Number("(Proxy server)") - 1));
            Type(phone, "(Proxy server)", "192.168.7.2");
            Type(phone, "(Proxy port)", "3128");
        }

        // Taps the button (if any) that asks for the password, types it and connects.
        static void Connect(PhoneDriver phone, string button, string password)
        {
            if (button != null)
            {
                phone.Do("tap " + phone.Number(button));
            }
            phone.Wait("== DialogWifiPasswordInput ==");
            Type(phone, "(Wi-Fi password)", password);
            phone.Do("tap " + phone.Number("] Connect"));
        }

        // From AddApplianceToZone: a new zone "Hall", the appliance assigned to it.
        static string ToNewZone(PhoneDriver phone)
        {
            phone.Do("tap " + phone.Number("ic_small_plus"));
            phone.Wait("== InfoCardPage ==");
            phone.Do("tap " + phone.Number("DONE"));
            Type(phone, "Enter a custom name", "Hall");
            phone.Do("tap " + phone.Number("ic_sofa"));
            phone.Do("tap " + phone.Number("Create zone"));
            phone.Wait("NEXT");
            phone.Do("tap " + phone.Number("NEXT"));
            phone.Wait("Hall | 0 products");
            phone.Do("tap " + phone.Number("Hall | 0 products"));
            return phone.Wait("APPLIANCE ADDED");
        }

        // On the zone overview: the appliance's Change Wi-Fi connection, bonded and read back over Bluetooth.
        static string ReadBack(PhoneDriver phone)
        {
            phone.Wait("Hall heater |");
            phone.Do("tap " + (phone.Number("Hall heater |") + 1));
            phone.Do("tap " + phone.Number("Change Wi-Fi connection"));
            phone.Do("tap " + phone.Number("flashing blue"));
            return phone.Wait("== EditApplianceNetwork ==", 40);
        }
    }
}
