/*
 * Gets and sets the current culture and returns a country code string.
 */
using System.Globalization;
using System.Resources;
using Elronia.Resx;

namespace Elronia.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
        string GetCountryCode();
    }
}
