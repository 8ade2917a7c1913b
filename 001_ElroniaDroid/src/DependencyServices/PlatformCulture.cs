using System;

namespace Elronia.Droid.DependencyServices
{
    /// <summary>
    /// A platform locale string ("gsw-CH", "ms_MY") split into its parts; LanguageCode is the part
    /// before the first '-' or '_', e.g. "gsw" for "gsw-CH".
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            if (string.IsNullOrEmpty(platformCultureString))
            {
                throw new ArgumentException("Expected culture identifier", nameof(platformCultureString));
            }

            var normalized = platformCultureString.Replace("_", "-");
            var dashIndex = normalized.IndexOf("-", StringComparison.Ordinal);
            LanguageCode = dashIndex > 0 ? normalized.Substring(0, dashIndex) : normalized;
        }

        public string LanguageCode { get; set; }
    }
}
