// Local replacement of the app's outside server, for runs and tests on this machine.
// Public holidays (nationwide days only) for a few countries, by ISO 3166 alpha-3 code (alpha-2
// is accepted too, as the app falls back to it for some locales). A rule is "MM-DD" (fixed),
// "E+n"/"E-n" (days from Easter Sunday, Gregorian computus) or "N:month:weekday:nth" (nth weekday
// of a month, weekday 0 = Sunday, nth -1 = last). Unknown countries have none.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LocalServer
{
    public static class Holidays
    {
        /// <summary>How a fixed holiday on a weekend is made up: "next" = the next free weekday,
        /// "nearest" = Saturday to Friday and Sunday to Monday; both keep the day itself too.</summary>
        record Country(string Alpha2, string Substitute, string[] Rules);

        static Country C(string alpha2, string rules, string substitute = null) => new Country(alpha2, substitute, rules.Split(' '));

        static readonly Dictionary<string, Country> Countries = new Dictionary<string, Country>
        {
            ["SVK"] = C("SK", "01-01 01-06 E-2 E+1 05-01 05-08 07-05 08-29 09-01 09-15 11-01 11-17 12-24 12-25 12-26"),
            ["CZE"] = C("CZ", "01-01 E-2 E+1 05-01 05-08 07-05 07-06 09-28 10-28 11-17 12-24 12-25 12-26"),
            ["DEU"] = C("DE", "01-01 E-2 E+1 05-01 E+39 E+50 10-03 12-25 12-26"),
            ["AUT"] = C("AT", "01-01 01-06 E+1 05-01 E+39 E+50 E+60 08-15 10-26 11-01 12-08 12-25 12-26"),
            ["POL"] = C("PL", "01-01 01-06 E+0 E+1 05-01 05-03 E+49 E+60 08-15 11-01 11-11 12-25 12-26"),
            ["HUN"] = C("HU", "01-01 03-15 E-2 E+1 05-01 E+50 08-20 10-23 11-01 12-25 12-26"),
            ["FRA"] = C("FR", "01-01 E+1 05-01 05-08 E+39 E+50 07-14 08-15 11-01 11-11 12-25"),
            ["ITA"] = C("IT", "01-01 01-06 E+0 E+1 04-25 05-01 06-02 08-15 11-01 12-08 12-25 12-26"),
            ["ESP"] = C("ES", "01-01 01-06 E-2 05-01 08-15 10-12 11-01 12-06 12-08 12-25"),
            ["GBR"] = C("GB", "01-01 E-2 E+1 N:5:1:1 N:5:1:-1 N:8:1:-1 12-25 12-26", "next"),
            ["USA"] = C("US", "01-01 N:1:1:3 N:2:1:3 N:5:1:-1 06-19 07-04 N:9:1:1 N:10:1:2 11-11 N:11:4:4 12-25", "nearest"),
        };

        /// <summary>The days (1-31) of the month that are public holidays, ascending.</summary>
        public static int[] Days(string countryCode, int year, int month)
        {
            var code = (countryCode ?? "").Trim().ToUpperInvariant();
            var country = Countries.TryGetValue(code, out var c) ? c : Countries.Values.FirstOrDefault(x => x.Alpha2 == code);
            if (country == null) return Array.Empty<int>();
            // Neighbouring years too: a substitute day can cross the new year.
            return Enumerable.Range(year - 1, 3).SelectMany(y => ForYear(country, y))
                .Where(d => d.Year == year && d.Month == month).Select(d => d.Day).Distinct().OrderBy(d => d).ToArray();
        }

        static IEnumerable<DateTime> ForYear(Country c, int year)
        {
            var days = new SortedSet<DateTime>(c.Rules.Select(r => Resolve(r, year)));
            if (c.Substitute == null) return days;
            var result = new SortedSet<DateTime>(days);
            foreach (var d in days.Where(d => d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday))
            {
                if (c.Substitute == "nearest")
                    result.Add(d.AddDays(d.DayOfWeek == DayOfWeek.Saturday ? -1 : 1));
                else
                {
                    var s = d.AddDays(1);
                    while (s.DayOfWeek == DayOfWeek.Saturday || s.DayOfWeek == DayOfWeek.Sunday || result.Contains(s)) s = s.AddDays(1);
                    result.Add(s);
                }
            }
            return result;
        }

        static DateTime Resolve(string rule, int year)
        {
            if (rule[0] == 'E') return Easter(year).AddDays(int.Parse(rule.Substring(1)));
            if (rule[0] == 'N')
            {
                var p = rule.Split(':').Skip(1).Select(int.Parse).ToArray(); // month, weekday, nth
                if (p[2] > 0)
                {
                    var first = new DateTime(year, p[0], 1);
                    return first.AddDays(((p[1] - (int)first.DayOfWeek + 7) % 7) + 7 * (p[2] - 1));
                }
                var last = new DateTime(year, p[0], DateTime.DaysInMonth(year, p[0]));
                return last.AddDays(-(((int)last.DayOfWeek - p[1] + 7) % 7));
            }
            return new DateTime(year, int.Parse(rule.Substring(0, 2)), int.Parse(rule.Substring(3, 2)));
        }

        /// <summary>Easter Sunday by the anonymous Gregorian algorithm (Meeus/Jones/Butcher).</summary>
        public static DateTime Easter(int year)
        {
            int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4;
            int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }
    }
}
