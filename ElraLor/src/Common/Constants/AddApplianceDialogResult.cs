namespace ElraLor.Common.Constants
{
    /// <summary>
    /// The first member, ValidationErrorOccurred, is the default value of this enum, so an unset
    /// result reads as a validation error.
    /// </summary>
    public enum AddApplianceDialogResult
    {
        /// <summary>
        /// form has validation errors, user correction required (default when running this dialog)
        /// </summary>
        ValidationErrorOccurred,  

        /// <summary>
        /// the appliance was successfully added
        /// </summary>
        ApplianceAddedSuccessfully,

        /// <summary>
        /// connection to the appliance timed out or another error occurred
        /// </summary>
        ConnectionToApplianceError
    }
}
