// A plain stand-in of the Android platform for running the app on .NET: java.util.Currency, backed
// by .NET's RegionInfo (ISOCurrencySymbol, CurrencySymbol) and the cultures' NumberFormatInfo. The
// available currencies are those of the countries .NET knows. As in Java, one instance per code, and
// Symbol is the symbol as written in the default locale ("$" for USD in en-US, "US$" in cs-CZ).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Java.Util
{
    public sealed class Currency : Java.Lang.Object
    {
        /// <summary>Per code: the country whose currency it is (USD: US), and its fraction digits.</summary>
        private static readonly Lazy<Dictionary<string, Currency>> _all = new Lazy<Dictionary<string, Currency>>(Load);

        private readonly string _homeRegion;

        private Currency(string code, string homeRegion, int fractionDigits)
        {
            CurrencyCode = code;
            _homeRegion = homeRegion;
            DefaultFractionDigits = fractionDigits;
        }

        /// <summary>Every currency used by a country that .NET knows, one instance each.</summary>
        public static ICollection<Currency> AvailableCurrencies => _all.Value.Values.ToList();

        /// <summary>The currency of the locale's country; a locale without a country (or with an
        /// unknown one) throws IllegalArgumentException, as in Java.</summary>
        public static Currency GetInstance(Locale locale)
        {
            if (locale == null)
                throw new ArgumentNullException(nameof(locale));
            string code = null;
            if (locale.Country.Length == 2)
            {
                try { code = new RegionInfo(locale.Country).ISOCurrencySymbol; }
                catch (ArgumentException) { }
            }
            if (code == null || !_all.Value.TryGetValue(code, out var currency))
                throw new Java.Lang.IllegalArgumentException("Unsupported locale: " + locale);
            return currency;
        }

        /// <summary>ISO 4217 code ("EUR").</summary>
        public string CurrencyCode { get; }

        /// <summary>Digits after the decimal separator (2 for EUR, 0 for JPY).</summary>
        public int DefaultFractionDigits { get; }

        /// <summary>The symbol as written in the default locale.</summary>
        public string Symbol
        {
            get
            {
                var locale = Locale.Default;
                try
                {
                    if (locale.Country.Length == 2 && new RegionInfo(locale.Country).ISOCurrencySymbol == CurrencyCode)
                        return locale.Culture.NumberFormat.CurrencySymbol;
                    return new RegionInfo(locale.Language + "-" + _homeRegion).CurrencySymbol;
                }
                catch (ArgumentException)
                {
                    return CurrencyCode;
                }
            }
        }

        public override string ToString() => CurrencyCode;

        public override bool Equals(object obj) => ReferenceEquals(this, obj);

        public override int GetHashCode() => CurrencyCode.GetHashCode();

        private static Dictionary<string, Currency> Load()
        {
            var regionsByCode = new Dictionary<string, List<(string region, CultureInfo culture)>>();
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                var regionName = Locale.RegionOf(culture.Name);
                if (regionName.Length != 2)
                    continue;
                RegionInfo region;
                try { region = new RegionInfo(culture.Name); }
                catch (ArgumentException) { continue; }
                var code = region.ISOCurrencySymbol;
                if (code == null || code.Length != 3 || !code.All(char.IsLetter))
                    continue;
                if (!regionsByCode.TryGetValue(code, out var list))
                    regionsByCode[code] = list = new List<(string, CultureInfo)>();
                list.Add((regionName, culture));
            }

            var result = new Dictionary<string, Currency>();
            foreach (var pair in regionsByCode.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                // ISO 4217 codes begin with their country's code (USD: US, GBP: GB); for shared ones
                // without such a country (EUR, XOF) the first country in order stands in.
                var home = pair.Value.FirstOrDefault(r => pair.Key.StartsWith(r.region, StringComparison.Ordinal));
                if (home.region == null)
                    home = pair.Value.OrderBy(r => r.region, StringComparer.Ordinal).First();
                result[pair.Key] = new Currency(pair.Key, home.region, home.culture.NumberFormat.CurrencyDecimalDigits);
            }
            return result;
        }
    }
}
