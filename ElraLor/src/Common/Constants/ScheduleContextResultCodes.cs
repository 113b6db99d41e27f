/*
 * Schedule actions numbered 0 to 3; ViewEdit is zero, so unset results read ViewEdit.
 */
namespace ElraLor.Common.Constants
{
    public enum ScheduleContextResultCodes
    {
        ViewEdit,
        SetToZones,
        CopyTo,
        Delete,
    }
}
