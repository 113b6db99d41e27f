namespace ElraLor.BLE
{
    /// <summary>
    /// Names of the appliance's network setup characteristics; see BLEConfiguration.
    /// </summary>
    public enum BleCharaceracteristics
    {
        ConnectionType,
        SSID,
        Password,
        DHCPStaticIP,
        StaticIP,
        StaticNetmask,
        StaticGateway,
        StaticDNS_1,
        StaticDNS_2,
        DHCPManualProxy,
        ProxyServer,
        ProxyPort,
        ProxyUsername,
        ProxyPassword,
        ConnectionStateRequest
    }
}
