// Local replacement of the app's outside server, for runs and tests on this machine.
// Renders the monthly work report the app posts to api/export/excel, as xlsx or pdf: one row per
// work entry (date from the yyyymmdd key, in/out/break, hours, overtime, kind, note) and a summary
// from the day groups' totals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MiniExcelLibs;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;

namespace LocalServer
{
    // The app's export model (fields read case-insensitively). Times are minutes; Month is 0-based.
    public class ExportRequest
    {
        public JsonObject DeviceInfo;
        public int Year, Month, WeekendMode, WorkPeriod;
        public long Worktime; // minutes a day
        public string Recipient, ProfileName, Note, Wage, Format;
        public Dictionary<long, DayGroup> WorkDays; // keyed by yyyymmdd
    }

    public class DayGroup
    {
        public bool IsPayed, IsIllness, IsVacation, IsPublicHoliday, IsSickDay;
        public long Overtime, Hours;
        public List<DayEntry> WorkDays;
    }

    public class DayEntry
    {
        public long InTime, OutTime; // minutes of the day; -1: the shift goes on over midnight
        public long BreakTime, Hours, Overtime;
        public bool IsHoliday; // vacation
        public bool IsIllness, IsSickDay, IsHomeOffice, IsCompensatoryTimeOff, IsUnpaidVacation, IsTraining, IsDoctorVisit, IsTechnicalDay;
        public int RecordType;
        public string Note;
    }

    public static class Report
    {
        static readonly string[] Columns = { "Date", "Day", "In", "Out", "Break", "Hours", "Overtime", "Kind", "Note" };

        static Report() => GlobalFontSettings.FontResolver = new SystemFontResolver();

        public static (string Name, byte[] Data) Xlsx(ExportRequest m)
        {
            var rows = Rows(m).Select(r => Columns.Zip(r).ToDictionary(p => p.First, p => (object)p.Second)).ToList();
            var summary = Summary(m).Select(s => new Dictionary<string, object> { ["Item"] = s.Item, ["Value"] = s.Value }).ToList();
            var sheets = new Dictionary<string, object> { ["Report"] = rows, ["Summary"] = summary };
            using var ms = new MemoryStream();
            ms.SaveAs(sheets, excelType: ExcelType.XLSX);
            return (FileName(m, "xlsx"), ms.ToArray());
        }

        public static (string Name, byte[] Data) Pdf(ExportRequest m)
        {
            double[] widths = { 58, 26, 36, 36, 36, 40, 56, 104, 131 }, pair = { 120, 403 };
            const double left = 36, top = 40, bottom = 800, line = 13;
            var font = new XFont(SystemFontResolver.Family, 8.5, XFontStyle.Regular);
            var bold = new XFont(SystemFontResolver.Family, 8.5, XFontStyle.Bold);
            var title = new XFont(SystemFontResolver.Family, 14, XFontStyle.Bold);
            var doc = new PdfDocument();
            doc.Info.Title = Title(m);
            XGraphics g = null;
            double y = 0;

            void NewPage()
            {
                g?.Dispose();
                var page = doc.AddPage();
                page.Size = PdfSharpCore.PageSize.A4;
                g = XGraphics.FromPdfPage(page);
                y = top;
            }
            void Row(string[] cells, XFont f, double[] w)
            {
                if (y + line > bottom) NewPage();
                double x = left;
                for (int i = 0; i < cells.Length; i++)
                {
                    g.DrawString(Fit(g, cells[i], f, w[i] - 4), f, XBrushes.Black, new XRect(x, y, w[i] - 4, line), XStringFormats.TopLeft);
                    x += w[i];
                }
                y += line;
            }

            NewPage();
            g.DrawString(Title(m), title, XBrushes.Black, new XRect(left, y, 520, 20), XStringFormats.TopLeft);
            y += 28;
            Row(Columns, bold, widths);
            g.DrawLine(XPens.Gray, left, y - 1, left + widths.Sum(), y - 1);
            foreach (var r in Rows(m)) Row(r, font, widths);
            y += line;
            foreach (var (item, value) in Summary(m)) Row(new[] { item, value }, bold, pair);
            g.Dispose();
            using var ms = new MemoryStream();
            doc.Save(ms, false);
            return (FileName(m, "pdf"), ms.ToArray());
        }

        static string Title(ExportRequest m) =>
            $"Work report {m.Month + 1:D2}/{m.Year}" + (string.IsNullOrEmpty(m.ProfileName) ? "" : " - " + m.ProfileName);

        static string FileName(ExportRequest m, string ext) => $"{m.Year}-{m.Month + 1:D2}.{ext}";

        /// <summary>One row per work entry, ordered by date; a day group without entries (a public
        /// holiday, say) still gets one row.</summary>
        static IEnumerable<string[]> Rows(ExportRequest m)
        {
            foreach (var (key, grp) in (m.WorkDays ?? new Dictionary<long, DayGroup>()).OrderBy(p => p.Key))
            {
                var ok = DateTime.TryParseExact(key.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date);
                var dateText = ok ? date.ToString("yyyy-MM-dd") : key.ToString();
                var dayText = ok ? date.ToString("ddd", CultureInfo.InvariantCulture) : "";
                var entries = grp?.WorkDays ?? new List<DayEntry>();
                if (entries.Count == 0)
                {
                    yield return new[] { dateText, dayText, "", "", "", Hm(grp?.Hours ?? 0), Hm(grp?.Overtime ?? 0, true), Kind(grp, null), "" };
                    continue;
                }
                foreach (var e in entries)
                    yield return new[] { dateText, dayText, Clock(e.InTime), Clock(e.OutTime), Hm(e.BreakTime), Hm(e.Hours), Hm(e.Overtime, true), Kind(grp, e), e.Note ?? "" };
            }
        }

        static List<(string Item, string Value)> Summary(ExportRequest m)
        {
            var groups = (m.WorkDays ?? new Dictionary<long, DayGroup>()).Values.Where(x => x != null).ToList();
            var s = new List<(string, string)>
            {
                ("Profile", m.ProfileName ?? ""),
                ("Month", $"{m.Month + 1:D2}/{m.Year}"),
                ("Daily work time", Hm(m.Worktime)),
                ("Days worked", groups.Count(x => x.Hours > 0).ToString()),
                ("Total hours", Hm(groups.Sum(x => x.Hours))),
                ("Overtime", Hm(groups.Sum(x => x.Overtime), true)),
                ("Vacation days", groups.Count(x => x.IsVacation).ToString()),
                ("Sick days", groups.Count(x => x.IsIllness || x.IsSickDay).ToString()),
                ("Public holidays", groups.Count(x => x.IsPublicHoliday).ToString()),
            };
            if (!string.IsNullOrEmpty(m.Wage)) s.Add(("Wage", m.Wage));
            if (!string.IsNullOrEmpty(m.Note)) s.Add(("Note", m.Note));
            return s;
        }

        static string Kind(DayGroup g, DayEntry e)
        {
            var k = new List<string>();
            if (g?.IsPublicHoliday == true) k.Add("Public holiday");
            if (g?.IsVacation == true || e?.IsHoliday == true) k.Add("Vacation");
            if (g?.IsIllness == true || e?.IsIllness == true) k.Add("Illness");
            if (g?.IsSickDay == true || e?.IsSickDay == true) k.Add("Sick day");
            if (e?.IsHomeOffice == true) k.Add("Home office");
            if (e?.IsCompensatoryTimeOff == true) k.Add("Time off in lieu");
            if (e?.IsUnpaidVacation == true) k.Add("Unpaid leave");
            if (e?.IsTraining == true) k.Add("Training");
            if (e?.IsDoctorVisit == true) k.Add("Doctor visit");
            if (e?.IsTechnicalDay == true) k.Add("Technical day");
            return k.Count == 0 ? "Work" : string.Join(", ", k);
        }

        static string Clock(long minutes) => minutes < 0 ? "..." : $"{minutes / 60 % 24:D2}:{minutes % 60:D2}";

        static string Hm(long minutes, bool signed = false)
        {
            var sign = minutes < 0 ? "-" : signed && minutes > 0 ? "+" : "";
            var a = Math.Abs(minutes);
            return $"{sign}{a / 60}:{a % 60:D2}";
        }

        static string Fit(XGraphics g, string text, XFont f, double width)
        {
            if (g.MeasureString(text, f).Width <= width) return text;
            while (text.Length > 0 && g.MeasureString(text + "...", f).Width > width) text = text.Substring(0, text.Length - 1);
            return text + "...";
        }
    }

    /// <summary>Gives the pdf writer the machine's DejaVu Sans (or any TrueType font found) for
    /// every family asked for.</summary>
    public class SystemFontResolver : IFontResolver
    {
        public const string Family = "Report Sans";
        static readonly string[] Dirs = { "/usr/share/fonts", "/usr/local/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) };

        public string DefaultFontName => Family;

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new FontResolverInfo(isBold ? "bold" : "regular");

        public byte[] GetFont(string faceName)
        {
            var files = Dirs.Where(d => !string.IsNullOrEmpty(d) && Directory.Exists(d))
                .SelectMany(d => Directory.EnumerateFiles(d, "*.ttf", SearchOption.AllDirectories)).ToList();
            var want = faceName == "bold" ? "DejaVuSans-Bold.ttf" : "DejaVuSans.ttf";
            var file = files.FirstOrDefault(f => Path.GetFileName(f) == want)
                ?? files.FirstOrDefault(f => Path.GetFileName(f) == "DejaVuSans.ttf")
                ?? files.FirstOrDefault()
                ?? throw new FileNotFoundException("No TrueType font found for the pdf report.");
            return File.ReadAllBytes(file);
        }
    }
}
