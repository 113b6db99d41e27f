namespace ElraLor.Common.Constants
{
    // In all cases were connection to appliance fails, were going to ask if user wants to try again.
    // BLE could be error for a couple of reasons, when user taps on Appliance button so it wont be added to the list of appliances, and there
    // we wont let a user to change status of appliance. We will check for that and we need to distinguish it. Scan error is error of scanning.
    // Scan timeout should use customizable scan timeout and should still report appliances that were found inside the scan radius.
    // BLEIsNotTurnedOn enables detection to check for State and ask a user to turn on BLE (this way assume that network isnt turned on, but BLE is off).
    public enum ConnectToApplianceResult
    {
        /// <summary>
        /// ConnectionFailed is the default value, so an unset result reads as a failure, never as
        /// success. Each failure value below leads to a different prompt, for example asking the
        /// user to turn Bluetooth on.
        /// </summary>
        ConnectionFailed, // should be shown as an API error "A problem occurred. Try again." (Bug 895)
        ConnectionSucceeded,
        BLEIsNotTurnedOn,
        BLEError,
        BLEScanTimeout,
        BLEConnectionLost,
        BLETimeout,
        BLEStartScanError,
        BLEBondingError // for multi bounding retry, the PIN code dialog may popup after a few retries.
    }
}
