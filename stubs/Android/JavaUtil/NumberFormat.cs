// A plain stand-in of the Android platform for running the app on .NET: java.text.NumberFormat (its
// currency instance) and DecimalFormatSymbols, backed by the NumberFormatInfo of the default
// locale's CultureInfo. A currency formatter keeps the locale's separators and symbol placement and
// writes the chosen Currency's symbol and fraction digits ("€1,234.50" in en-US for EUR).
using System;
using System.Globalization;
using Java.Util;

namespace Java.Text
{
    public class NumberFormat : Java.Lang.Object
    {
        private readonly Locale _locale;
        private Currency _currency;

        private NumberFormat(Locale locale, Currency currency)
        {
            _locale = locale;
            _currency = currency;
        }

        /// <summary>A currency formatter for the default locale, set to that locale's currency.</summary>
        public static NumberFormat CurrencyInstance
        {
            get
            {
                var locale = Locale.Default;
                Currency currency = null;
                try { currency = Currency.GetInstance(locale); }
                catch (Java.Lang.IllegalArgumentException) { }
                return new NumberFormat(locale, currency);
            }
        }

        /// <summary>The currency written; setting null throws, as in Java.</summary>
        public Currency Currency
        {
            get => _currency;
            set => _currency = value ?? throw new ArgumentNullException(nameof(value));
        }

        public string Format(double value)
        {
            var info = (NumberFormatInfo)_locale.Culture.NumberFormat.Clone();
            if (_currency != null)
            {
                info.CurrencySymbol = _currency.Symbol;
                info.CurrencyDecimalDigits = _currency.DefaultFractionDigits;
            }
            return value.ToString("C", info);
        }
    }

    public class DecimalFormatSymbols : Java.Lang.Object
    {
        private readonly NumberFormatInfo _info;

        private DecimalFormatSymbols(Locale locale) { _info = locale.Culture.NumberFormat; }

        /// <summary>The symbols of the default locale.</summary>
        public static DecimalFormatSymbols Instance => new DecimalFormatSymbols(Locale.Default);

        /// <summary>The locale's decimal separator ('.' in en-US, ',' in de-DE).</summary>
        public char DecimalSeparator => _info.NumberDecimalSeparator.Length > 0 ? _info.NumberDecimalSeparator[0] : '.';
    }
}
