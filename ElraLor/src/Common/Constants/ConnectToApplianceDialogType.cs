namespace ElraLor.Common.Constants
{
    /// <summary>
    /// ConnectToApplianceDialog is used in 2 scenarios. To bond with appliance (assign oem token appropriate for given appliance), or to write some characteristic to appliance.
    /// E.g. write CurrentTime characteristic for appliance, so appliance has the appropriate time set. This enum determines how will dialog handle things.
    /// </summary>
    public enum ConnectToApplianceDialogType
    {
        /// <summary>
        /// BLEBonding assigns the appliance its token; the write type sends characteristics such as
        /// the current time; BondAndRead bonds, then reads.
        /// </summary>
        BLEBonding,
        BLEWriteCharacteristics,
        BLEBondAndRead
    }
}
