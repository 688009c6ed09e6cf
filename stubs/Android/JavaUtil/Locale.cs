// A plain stand-in of the Android platform for running the app on .NET: java.util.Locale, backed by
// .NET's CultureInfo and RegionInfo. Locale.Default follows CultureInfo.CurrentCulture; like an
// Android device, which always has a language and a country, it falls back to en-US when the
// current culture is the invariant one (LANG=C) and to the language's main country when the culture
// names no country.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private static readonly Lazy<Locale[]> _available = new Lazy<Locale[]>(() =>
            CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Where(c => !string.IsNullOrEmpty(c.Name))
                .Select(c => new Locale(c))
                .ToArray());

        public static readonly Locale Us = new Locale("en", "US");
        public static readonly Locale Germany = new Locale("de", "DE");

        /// <summary>The .NET culture the locale formats with.</summary>
        internal CultureInfo Culture { get; }

        public Locale(string language, string country)
            : this(CultureFor(language, country), language, country) { }

        internal Locale(CultureInfo culture) : this(culture, culture.TwoLetterISOLanguageName, RegionOf(culture.Name)) { }

        private Locale(CultureInfo culture, string language, string country)
        {
            Culture = culture;
            Language = (language ?? string.Empty).ToLowerInvariant();
            Country = (country ?? string.Empty).ToUpperInvariant();
        }

        /// <summary>The device locale: the current .NET culture, made specific if it is not.</summary>
        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                if (string.IsNullOrEmpty(culture.Name))
                    return Us;
                if (culture.IsNeutralCulture || RegionOf(culture.Name).Length == 0)
                {
                    try { culture = CultureInfo.CreateSpecificCulture(culture.Name); }
                    catch (CultureNotFoundException) { return Us; }
                    if (string.IsNullOrEmpty(culture.Name) || RegionOf(culture.Name).Length == 0)
                        return Us;
                }
                return new Locale(culture);
            }
        }

        /// <summary>Every culture .NET knows, language-only ones included (their Country is empty).</summary>
        public static Locale[] GetAvailableLocales() => (Locale[])_available.Value.Clone();

        /// <summary>Two-letter language code, lower case ("en").</summary>
        public string Language { get; }

        /// <summary>Two-letter country code, upper case ("US"), a UN M.49 number ("001"), or empty.</summary>
        public string Country { get; }

        /// <summary>Three-letter country code ("USA"); empty without a country. A region with no such code
        /// (numeric ones like "001") throws MissingResourceException, as in Java.</summary>
        public string ISO3Country
        {
            get
            {
                if (Country.Length == 0)
                    return string.Empty;
                string iso3 = null;
                if (IsLetters(Country))
                {
                    try { iso3 = new RegionInfo(Country).ThreeLetterISORegionName; }
                    catch (ArgumentException) { }
                }
                if (string.IsNullOrEmpty(iso3) || !IsLetters(iso3))
                    throw new MissingResourceException("Couldn't find 3-letter country code for " + Country, "FormatData_" + ToString(), "ShortCountry");
                return iso3;
            }
        }

        /// <summary>Three-letter language code ("eng").</summary>
        public string ISO3Language => Language.Length == 0 ? string.Empty : Culture.ThreeLetterISOLanguageName;

        /// <summary>The country's name in the default locale's language ("Germany"); empty without a country.</summary>
        public string DisplayCountry
        {
            get
            {
                if (Country.Length == 0)
                    return string.Empty;
                var language = Default.Language;
                try
                {
                    var region = new RegionInfo(language + "-" + Country);
                    return language == "en" ? region.EnglishName : region.NativeName;
                }
                catch (ArgumentException)
                {
                    try { return new RegionInfo(Culture.Name).EnglishName; }
                    catch (ArgumentException) { return Country; }
                }
            }
        }

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;

        public override bool Equals(object obj) => obj is Locale other && other.Language == Language && other.Country == Country;

        public override int GetHashCode() => ToString().GetHashCode();

        private static CultureInfo CultureFor(string language, string country)
        {
            language = language ?? string.Empty;
            country = country ?? string.Empty;
            foreach (var name in new[] { country.Length > 0 ? language + "-" + country : null, language })
            {
                if (string.IsNullOrEmpty(name))
                    continue;
                try { return CultureInfo.GetCultureInfo(name); }
                catch (CultureNotFoundException) { }
            }
            return CultureInfo.InvariantCulture;
        }

        /// <summary>The region subtag of a culture name: "CN" of "zh-Hans-CN", "001" of "en-001".</summary>
        internal static string RegionOf(string cultureName)
        {
            var parts = (cultureName ?? string.Empty).Split('-', '_');
            for (int i = parts.Length - 1; i >= 1; i--)
            {
                var p = parts[i];
                if ((p.Length == 2 && IsLetters(p)) || (p.Length == 3 && p.All(char.IsDigit)))
                    return p.ToUpperInvariant();
            }
            return string.Empty;
        }

        private static bool IsLetters(string s) => s.All(c => (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'));
    }

    /// <summary>java.util.MissingResourceException: thrown by Locale.ISO3Country for regions without a code.</summary>
    public class MissingResourceException : Java.Lang.RuntimeException
    {
        public MissingResourceException(string message, string className, string key) : base(message)
        {
            ClassName = className;
            Key = key;
        }

        public string ClassName { get; }
        public string Key { get; }
    }
}
