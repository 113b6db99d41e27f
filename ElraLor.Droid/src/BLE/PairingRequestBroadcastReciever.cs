using System;
using System.Text;
using Android.Bluetooth;
using Android.Content;
using ElraLor.BLE;
using ElraLor.Common.Utils;

namespace ElraLor.Droid.BLE
{
    /// <summary>
    /// Answers the system's pairing request with the appliance's security code, so the user is not
    /// asked for the PIN.
    /// </summary>
    public class PairingRequestBroadcastReciever : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                var pin = BLECache.TargetBLEDevicePin;
                var device = intent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as BluetoothDevice;
                // Without a PIN, or when the device does not take it, the system dialog asks the user.
                if (!string.IsNullOrEmpty(pin) && device != null && device.SetPin(Encoding.UTF8.GetBytes(pin)))
                {
                    InvokeAbortBroadcast();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnReceive), typeof(PairingRequestBroadcastReciever).ToString());
            }
        }
    }
}
