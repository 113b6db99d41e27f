/*
 * Zone selection modes; CopyScheduleTo is zero and therefore the default value.
 */
namespace ElraLor.Common.Constants
{
    public enum SelectZoneMode
    {
        CopyScheduleTo,
        MoveSingleAppliance,
        MoveMultipleAppliances,
        DeleteZone
    }
}
