/*
 * Formats amounts as currency with the device locale's number format. It picks the currency by ISO
 * code, or uses the locale's own currency when none is given.
 */
using System;
using System.Linq;
using Java.Text;
using Java.Util;

namespace WorkingTimer.AndroidCommon.Utils
{
    public static class LocalFormatUtils
    {
        public static string FormatMoney(SharedObjects.Models.Profile profile, decimal money)
        {
            return FormatMoney(profile?.Currency, money);
        }

        public static string FormatMoney(string currency, decimal money)
        {
            var numberFormat = NumberFormat.CurrencyInstance;
            // Any failure while choosing the currency is swallowed, and formatting goes on with
            // whatever currency the formatter already had.
            try
            {
                numberFormat.Currency = string.IsNullOrEmpty(currency) ? Currency.GetInstance(Locale.Default) : Currency.AvailableCurrencies.FirstOrDefault(c => c.CurrencyCode.Equals(currency));
            }
            catch
            {
                // ignored
            }

            return numberFormat.Format((double) money);
        }
    }
}
