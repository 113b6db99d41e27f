namespace ElraLor.Common.Constants
{
    /// <summary>
    /// We can add appliance to a zone or to no zone. We want to edit appliance name only from zone, not from show archived popup.
    /// This enum determines page type.
    /// </summary>
    public enum AddEditApplianceBLEPageType
    {
        /// <summary>
        /// Chooses whether the BLE page adds a new appliance or edits an existing one's name.
        /// </summary>
        AddAppliance,
        EditAppliance,
    }
}
