/*
 * Platform hook that reads the current CultureInfo and sets a new locale.
 */
using System.Globalization;

namespace ElraLor.Common.DependancyService
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
