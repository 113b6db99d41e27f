/*
 * Which temperature an update targets; Comfort is zero and the default.
 */
namespace ElraLor.Common.Constants
{
    public enum UpdateTemperatureMode
    {
        Comfort, Eco
    }
}
