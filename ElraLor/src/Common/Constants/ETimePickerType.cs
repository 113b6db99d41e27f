/*
 * Kinds of time picker; OneTime is zero and therefore the default value.
 */
namespace ElraLor.Common.Constants
{
    public enum ETimePickerType
    {
        OneTime, 
        StartTime, 
        EndTime
    }
}
