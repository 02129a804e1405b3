/*
 * Contract for getting the current CultureInfo and applying a new locale.
 */
using System.Globalization;

namespace Acquisition
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
