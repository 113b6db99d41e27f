/*
 * Temperature units; Celsius is zero and therefore the default value.
 */
namespace ElraLor.Common.Constants
{
    public enum TemperatureUnitType
    {
        Celsius, Fahrenheit
    }
}
