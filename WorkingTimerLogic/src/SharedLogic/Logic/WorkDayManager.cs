using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Interfaces;
using LorneVex.Core.Mobile.Interfaces;
using Newtonsoft.Json;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimerApp.Core.Extensions;
using WorkingTimer.SharedObjects.Helpers;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.SharedLogic.Logic
{
    public class WorkDayManager
    {
        readonly IAnalytics _analytics;
        readonly IWorkDaysStore dsWorkDays;
        readonly INotesStore dsNotes;
        readonly IHolidayStore _holidayStore;
        readonly ILocStore _locStore;
        readonly Identity _identity;
        private readonly IPeriodInfoStore _periodInfoStore;

        public WorkDayManager(IWorkDaysStore store, INotesStore dsNotes, IHolidayStore holidayStore, ILocStore locStore, IAnalytics analytics, Identity identity, IPeriodInfoStore periodInfoStore)
        {
            dsWorkDays = store;
            this.dsNotes = dsNotes;
            _analytics = analytics;
            _identity = identity;
            _holidayStore = holidayStore;
            _locStore = locStore;
            _periodInfoStore = periodInfoStore;
        }

        public async Task<WorkDay> CreateWorkDay(WorkDay wd, Profile profile)
        {
            WorkDay originalDay = await dsWorkDays.GetWorkDay(wd.Id);

            // kontrola: u mesiacov sa nonn-stop rozparsovanim dna na 2 riadky moze stat, ze vzniknu 2 "prazdne" zaznamy, kde 1 je tee oznaceny ako vymazany, 
            // druhy je ako nevymazany, ale stale je prazdny => takychto zaznamov je povodne 2, tee mozme opravit databazu a drat len sa zapiseme takyto 
            // prazdny zanam daneho dna.

            var dayList = await GetWorkDaysByDate(wd.Day, wd.Month, wd.Year, wd.ProfileId);
            // Reuses the Id of the day's only record when it is empty (0 to 0), so saving
            // overwrites it instead of adding a second empty row for the same date.
            if (dayList.Count == 1)
            {
                WorkDay d = dayList[0];
                if (d.ProfileId == wd.ProfileId && d.InTime == 0 && d.OutTime == 0)
                    wd.Id = d.Id; //napojime novu poziadavku na existujuci, "uvolnnie" zaznam daneho dna
            }

            // pokial sa mal na tento den namapovat non-stop denny zaznam, musime jTee rozbit aby sa spravil zmazany zaznam
            var isOvernight = wd.InTime > wd.OutTime;
            // Editing a formerly split shift into a same-day one drops the linked half and unlinks
            // this record.
            if (!isOvernight && originalDay != null)
            {
                if (originalDay.RelatedWdId > 0)
                {
                    // tento "hlavny" dennyzaznam je zmazany
                    await dsWorkDays.DeleteWorkDay(originalDay.RelatedWdId);

                    wd.RelatedWdId = -1;
                    wd.RelatedWorkDayGuid = null;

                    // InTime -1 means this record was the second half of a split shift, stored one
                    // day later than the shift started, so the date is moved back one day before
                    // it is saved as a single day.
                    if (originalDay.InTime == -1)
                    {
                        // tzn. tento WD bol druhou castou rozparsovaneho dna
                        // potrebujw posunut datum "spat" - ukrenit o den dozadu a nanovo namapovat
                        var dtoOrigDay = wd.GetDateTimeOffset().AddDays(-1);
                        wd.Day = dtoOrigDay.Day;
                        wd.Month = dtoOrigDay.Month;
                        wd.Year = dtoOrigDay.Year;
                    }
                }
            }

            // An overnight shift is stored as two linked records: the first day keeps the real in
            // time with OutTime -1, the next day keeps the real out time with InTime -1. The -1
            // marks the open end of each half.
            if (isOvernight)
            {
                WorkDay wdFirst = wd.Copy();
                wdFirst.OutTime = -1;

                WorkDay wdLast = wd.Copy();
                wdLast.InTime = -1;
                wdLast.Id = -1; // zaznam sa vytvori novy    					
                wdLast.RelatedWdId = wd.Id;
                wdLast.RelatedWorkDayGuid = wd.WorkDayGuid;

                // break sa zapocita do kratsej casti rozparsovaneho dna, druhej casti sa break nastavi na 0
                if (wdLast.GetHours() < wdFirst.GetHours()) 
                    wdLast.BrkTime = 0;
                else
                    wdFirst.BrkTime = 0;

                // posun "casti" dna na den dopredu
                var dtoLastPatDay = wd.GetDateTimeOffset().AddDays(1);
                wdLast.Day = dtoLastPatDay.Day;
                wdLast.Month = dtoLastPatDay.Month;
                wdLast.Year = dtoLastPatDay.Year;

                // A zero in any date part makes the date invalid; nothing is saved and null is
                // returned.
                if (wdLast.Day == 0 || wdLast.Month == 0 || wdLast.Year == 0)
                {
                    _analytics.TrackBackendEvent("Data fail", "Invalid WorkDay date");
                    return null;
                }

                // priprav poziadavku "druhej"casti rozparsovaneho dna
                wdLast = await dsWorkDays.SetWorkDay(wdLast);
                if (wdLast == null)
                    return null;

                wdFirst.RelatedWdId = wdLast.Id;
                wdFirst.RelatedWorkDayGuid = wdLast.WorkDayGuid;

                wdFirst = await dsWorkDays.SetWorkDay(wdFirst);
                if (wdFirst == null)
                    return null;

                // The second half was saved before the first half had an Id, so it is linked back
                // here and saved a second time; only then does the pair point at each other.
                if (wdLast.RelatedWdId <= 0)
                {
                    wdLast.RelatedWdId = wdFirst.Id;
                    wdLast.RelatedWorkDayGuid = wdFirst.WorkDayGuid;
                    return await dsWorkDays.SetWorkDay(wdLast);
                }
                else
                {
                    return wdFirst;
                }
            }
            else
            {
                // An empty day (0 to 0) cannot carry a break.
                if (wd.InTime == 0 && wd.OutTime == 0)
                {
                    wd.BrkTime = 0;
                }

                // zmazanie prislusnej wd poziadavky z db, pokial bol doteraz nastaveny typ na dovolenku (predtym boli nastavene dva zaznamy v db)
                if (wd.IsVacation && wd.RelatedWdId != -1)
                {
                    WorkDay relatedWD = await dsWorkDays.GetWorkDay(wd.RelatedWdId);

                    if (relatedWD != null)
                    {
                        relatedWD.RelatedWdId = -1;
                        relatedWD.RelatedWorkDayGuid = null;
                        relatedWD.InTime = 0;
                        relatedWD.OutTime = 0;
                        await DeleteWorkDay(relatedWD, profile);
                    }

                    wd.RelatedWdId = -1;
                    wd.RelatedWorkDayGuid = null;
                }

                return await dsWorkDays.SetWorkDay(wd);
            }
        }

        public async Task DeleteWorkDay(WorkDay wd, Profile profile)
        {
            // zmazat zaznam
            await dsWorkDays.DeleteWorkDay(wd.Id);
            if (wd.RelatedWdId != -1)
                await dsWorkDays.DeleteWorkDay(wd.RelatedWdId);
        }

        public Task<List<WorkDay>> GetWorkDaysByDate(int selectedDay, int selectedMonth, int selectedYear, long profileId)
        {
            return dsWorkDays.GetWorkDaysByDate(selectedDay, selectedMonth, selectedYear, profileId);
        }

        /// <summary>
        /// Vrati vsetky zaznamy v danom obdobi bez ohladu na to v akom mesiaci sa maju prezepniuta
        /// </summary>
        /// <returns></returns>
        public async Task<List<WorkDay>> GetWorkDaysInPeriod(DateTime startDate, DateTime endDate, long profileId)
        {
            // rozparsovane dni su sice v step v DB, ale datume su nepravdive, tak to musime upravit na realne dni
            List<WorkDay> data = new List<WorkDay>();
            // Loads one day at a time from startDate up to but not including endDate; with
            // startDate equal to endDate nothing is loaded, and for a 1 to 31 January range the
            // 31st is skipped.
            while ((endDate - startDate).Days - 1 >= 0) // -1 pre vynimku, aby sme nepreselli poza "vykrajane obddobie"
            {
                List<WorkDay> newDays = await dsWorkDays.GetWorkDaysByDate(startDate.Day, startDate.Month, startDate.Year, profileId);
                if (newDays.Count > 0)
                    data.AddRange(newDays);

                startDate = startDate.AddDays(1);
            }
            return data;
        }

        public Task<WorkDay> GetWorkDay(long id)
        {
            return dsWorkDays.GetWorkDay(id);
        }

        public async Task<DateTime[]> LoadHolidays(Profile profile, DateTime periodDate)
        {
            var country = string.IsNullOrEmpty(profile.Country) ? _locStore.GetCountryCode() : profile.Country;
            var holidays = await _holidayStore.GetHolidays(periodDate, profile.GetLastDayOfPeriod(periodDate), country);
            return holidays ?? Array.Empty<DateTime>();
        }

        private async Task<(List<WorkDay>, int vacations)> GetRawDays(DateTime periodDate, Profile profile)
        {
            if (profile == null)
                return (new List<WorkDay>(), 0);

            bool isMonthSchema = profile.IsMonthWorkPeriod();
            // v tomto mesiaci a v miennej pocet hodin v danom profile, raw data na zobrazenie v aktulanom obdobii
            int max = isMonthSchema ? DateTime.DaysInMonth(periodDate.Year, periodDate.Month) : profile.WorkPeriod;

            // raw data - dni, ktore tam realne boli v danom obdobi
            List<WorkDay> daysOfMonth = await GetWorkDaysInPeriod(periodDate, periodDate.AddDays(max), profile.Id);
            var holidays = await LoadHolidays(profile, periodDate);

            // raw data plus dopocitane do uplneho mesiaca (teda aby bolo z tohoh 28 dni mesiaca, a pripadne pridane prazdne dni)
            List<WorkDay> rawDays = new List<WorkDay>();

            // nafilrujeme mesiace tak, ze sa pouzijem aktualna kalendarova cast (mesiac) period date (pre 21 den mesiaca vrati mal-april, ...)
            int vacations = 0;
            // The loop walks from the period start, one date per step, matching records by full
            // date, so a period may cross a month boundary.
            DateTime nextDate = new DateTime(periodDate.Year, periodDate.Month, periodDate.Day);
            for (int day = 1; day <= max; day++)
            {
                List<WorkDay> wds = daysOfMonth.Where(d => d.Day == nextDate.Day && d.Month == nextDate.Month && d.Year == nextDate.Year).ToList();
                // A lone InTime -1 record is the tail of a shift from the previous day, so this
                // date gets a fresh empty record in the grid instead.
                bool nonstopDay = wds.Count == 1 && wds[0].InTime == -1;
                if (wds.Count == 0 || nonstopDay)
                {
                    // vtvorime zaznam pre den pre ktory na "indexe" dna je zanam
                    WorkDay wd = new WorkDay(nextDate, profile.Id);
                    rawDays.Add(wd);
                }
                else
                {
                    if (wds.Count == 1 && wds[0].IsVacation)
                    {
                        // aktualizuj vypocitanu dovolenku
                        vacations++;
                    }

                    // ak je to mapovany zaznam non-stop straddling, vezmem namiesto mapovaneho nadradeny dennz zaznam v mesiaci
                    bool hasCustomWorkDay = false; // urcuje ci bol nastaveny vlastny denny zaznam
                    List<WorkDay> newList = new List<WorkDay>();
                    WorkDay workDayDefaultIn = null;

                    // When a date has several records, empty 0 to 0 rows and, on the first day of
                    // the period, InTime -1 tails are dropped; real entries are kept. If only the
                    // dropped kinds exist, one empty row is shown in their place.
                    if (wds.Count > 1)
                    {
                        foreach (WorkDay wdDup in wds)
                        {
                            bool isDefaultWorkDay = wdDup.InTime == 0 && wdDup.OutTime == 0; // teda v J/O nic, 0=0 default 0-0
                            // On day 1 the shift started in the previous period, so the tail is
                            // not shown as its own row but still counts as a custom entry.
                            bool isRemoteManDefWorkDayOverMonth = wdDup.InTime == -1 && day == 1; // den v mesiaci je posledny den v mesiaci, teda je tam nonstop, ktory pricina mapovat

                            if (isDefaultWorkDay)
                            {
                                workDayDefaultIn = wdDup;
                            }

                            // pokial to nie je default workday 
                            if (!isDefaultWorkDay && !isRemoteManDefWorkDayOverMonth)
                            {
                                newList.Add(wdDup);
                                hasCustomWorkDay |= wdDup.InTime != -1;
                            }
                            else if (isRemoteManDefWorkDayOverMonth)
                            {
                                hasCustomWorkDay = true;
                            }
                        }

                        if (hasCustomWorkDay)
                        {
                            if (newList.Count == 0)
                            {
                                if (workDayDefaultIn == null)
                                {
                                    rawDays.Add(new WorkDay(nextDate, profile.Id));
                                }
                                else
                                {
                                    rawDays.Add(workDayDefaultIn);
                                }
                            }
                            else
                            {
                                rawDays.AddRange(newList);
                            }
                        }
                        else
                        {
                            // povodnakz vrati len tie duplicitne
                            rawDays.AddRange(wds);
                        }
                    }
                    else
                    {
                        rawDays.AddRange(wds);
                    }
                }

                // pociatocne datum + x (index) = hladany date 
                nextDate = nextDate.AddDays(1);
            }

            // pokial je schema bez zaokruhlovania, pridaj zaznamy non-stopu, pokial su na grid, pretoze ostatne nonstopy su prerovale do dalsieho urovna
            if (profile.WorkPeriod == 0)
            {
                var dbDaysOfMonth = await GetWorkDaysByDate(periodDate.Day, periodDate.Month, periodDate.Year, profile.Id);
                foreach (WorkDay nsDay in dbDaysOfMonth)
                {
                    if (nsDay.InTime == -1 && nsDay.RelatedWdId != -1)
                    {
                        rawDays.Add(nsDay);
                    }
                }
            }

            // sviatky
            if (holidays != null && holidays.Count() > 0)
            {
                // iterujeme len cez aktualne dni, pre ktorye se zobrazi denny zaznam R-P
                foreach (var item in rawDays.Where(i => !i.IsHolidayForce))
                {
                    var isHoliday = holidays.Any(x => x.Day == item.Day && x.Month == item.Month && x.Year == item.Year);
                    item.IsHoliday |= isHoliday;
                    item.IsHolidayNative |= isHoliday;
                }
            }

            return (rawDays, vacations);
        }

        async Task<Dictionary<long, WorkDayGroup>> GroupWorkDays(Profile profile, List<WorkDay> days)
        {
            Dictionary<long, WorkDayGroup> groups = new Dictionary<long, WorkDayGroup>();
            foreach (WorkDay day in days)
            {
                // kontrola zly duplikovany riadok z canvora
                if (day.Day <= DateTime.DaysInMonth(day.Year, day.Month))
                {
                    long groupDate = day.GetDateHash();
                    // The first record of a date starts a group. A later record of the same date
                    // joins it only if it is an absence type or has a time; further empty rows are
                    // ignored.
                    if (!groups.ContainsKey(groupDate) || day.IsVacation || day.IsIllness || day.IsSickDay || day.IsDoctorVisit || day.IsCompensatoryTimeOff || day.RecordType == WorkRecordType.GrantedHoliday || (day.InTime != 0 || day.OutTime != 0))
                    {
                        if (groups.ContainsKey(groupDate))
                        {
                            groups[groupDate].AddWorkDay(day, true);
                        }
                        else
                        {
                            WorkDayGroup grp = await CreateWorkGroup(day, profile);

                            var dayNote = await dsNotes.GetNoteByDay(day.Day, day.Month, day.Year, profile.Id);
                            grp.Note = dayNote?.Content ?? string.Empty;

                            groups.Add(groupDate, grp);
                        }
                    }
                }
            }
            return groups;
        }

        async Task<WorkDayGroup> CreateWorkGroup(WorkDay day, Profile profile)
        {
            // first, try to find a custom info about work hours of this certain day (ignoring time)
            int? workDayPlannedHours = (await _periodInfoStore.GetDay(profile.Id, day.Year, day.Month, day.Day))?.Content?.WorkHours;

            // kontrola na priradenie preddefinovanych, ak bolo nedefinovane
            if (workDayPlannedHours == null)
            {
                workDayPlannedHours = profile.WorkHoursPerDay[new DateTime(day.Year, day.Month, day.Day).DayOfWeek];

                // take non defaut value, if it's set to -1 (the clause should only pass for profile that were created before appearance of this feature, those were settuped to -1, all of new one with correct values)
                if (workDayPlannedHours < 0)
                {
                    workDayPlannedHours = null;
                }
            }

            WorkDayGroup result = new WorkDayGroup(profile, new List<WorkDay>(), workDayPlannedHours);
            result.AddWorkDay(day, true);
            return result;
        }

        public async Task<bool> TryUsePlannedDates(Profile profile)
        {
            // Planned times are applied only when at least one of PlannedIn or PlannedOut is
            // positive, only on weekdays, and only if today has no record or a single empty one.
            if (profile == null || (profile.PlannedIn <= 0 && profile.PlannedOut <= 0))
                return false;

            var date = DateTimeOffset.Now;
            if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                return false;

            var days = await GetWorkDaysByDate(date.Day, date.Month, date.Year, profile.Id);
            WorkDay wd = null;
            if (days.Count == 1 && days[0].InTime == 0 && days[0].OutTime == 0)
            {
                wd = days[0];
            }
            else if (days.Count == 0)
            {
                wd = new WorkDay
                {
                    Day = date.Day,
                    Month = date.Month,
                    Year = date.Year,
                    ProfileId = profile.Id
                };
            }

            if (wd != null)
            {
                wd.InTime = profile.PlannedIn;
                wd.OutTime = profile.PlannedOut;
                wd.BrkTime = profile.BreakTime;

                await dsWorkDays.SetWorkDay(wd);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Spocita info z mesica pre dashboard
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="periodDate"></param>
        /// <param name="finManager"></param>
        /// <param name="periodInfoManager"></param>
        /// <returns>Dictionary<long, WorkDayGroup>, WorkMonthSummary</returns>
        public async Task<(Dictionary<long, WorkDayGroup> dict, WorkMonthSummary summary)> LoadMonthData(Profile profile, DateTime periodDate, FinancesManager finManager, PeriodInfoManager periodInfoManager)
        {
            // validapcia vtupneho ojektu
            if (periodDate.Year < 1900 || periodDate.Year > 3000) // osetrenie proti "rozbitu" pri vymazani zaznamu 31.12.2000
            {
                throw new ArgumentException("Year value is not valid.");
            }

            // implicitna inicializacia v lokalnom obore
            (var rawDays, int vacations) = await GetRawDays(periodDate, profile);

            #region Fix duplicity for same dates - only during data migration
            try
            {
                // pokial su tam, v db, 2 takee dni, v tom istom case (teda od-do), pokial ano, je tam duplicitna informacia, vymaz ju
                var groups = from x in rawDays
                             group x by new { x.Day, x.InTime, x.OutTime } into grp
                             where grp.Count() > 1
                             select grp;

                foreach (var grp in groups)
                {
                    for (int i = 1; i < grp.Count(); i++)
                    {
                        var day = grp.ElementAt(i);
                        _analytics.TrackEvent("Delete duplicit work day", "custom",
                            JsonConvert.SerializeObject(new { accountId = profile.AccountId, profileGuid = profile.ProfileGuid, wdGuid = day.WorkDayGuid }));
                        await dsWorkDays.DeleteWorkDay(day.Id, false);
                    }
                }
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
            }
            #endregion


            // preocesovanie spojenych dni
            Dictionary<long, WorkDayGroup> groups2 = await GroupWorkDays(profile, rawDays);

            // vypocitane dashboard
            WorkMonthSummary summary = await GetMonthSummaryData(periodDate, groups2, finManager, periodInfoManager, profile);

            return (groups2, summary);
        }

        /// <summary>
        /// Prepocitava celkovy cas za vsetky mesiace od zaciatku vykazovania.
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="retention">Pocet mesiacov pre ktory prepocet provadet</param>
        /// <returns></returns>
        public async Task<long> CalculateAvailableOvertime(int year, int month, int retention = 1)
        {
            if (retention <= 0)
                return 0;

            long overTime = 0;
            // Adds the overtime of the retention months before the given month, not including the
            // given month. For 2024 and month 1 with retention 2, it covers December and November
            // of 2023.
            for (int i = 0; i < retention; i++)
            {
                if (--month == 0)
                {
                    year--;
                    month = 12;
                }
                overTime += await CalculateMonthOvertime(year, month);
            }
            return overTime;
        }

        private async Task<long> CalculateMonthOvertime(int year, int month)
        {
            var profile = _identity.SelectedProfile;
            var profileId = profile.Id;
            // number of days for computation of work fund per month
            List<WorkDay> daysOfMonth = await dsWorkDays.GetWorkDaysByDate(-1, month, year, profileId);
            if (daysOfMonth.Count == 0)
            {
                return 0;
            }

            long totalWorkFund = 0;

            // get dates when somebody worked or when work day were planned and missed (not weekend day)
            int[] daysInWork = daysOfMonth.Select(wd => wd.Day).ToArray();
            int daysCount = DateTime.DaysInMonth(year, month);
            for (int i = 1; i <= daysCount; i++)
            {
                if (!daysInWork.Contains(i) && DateUtils.IsPassedDate(year, month, i))
                {
                    // this day was missed out
                    if (profile.IsWeekendWorkDay == true || (!DateUtils.IsWeekend(year, month, i)))
                    {
                        totalWorkFund += profile.Worktime;
                    }
                }
            }

            Dictionary<long, WorkDayGroup> allMonthDayGroups = await GroupWorkDays(profile, daysOfMonth);
            // Overtime is the groups' overtime minus the fund of missed days.
            long monthOverTime = allMonthDayGroups.Sum(g => g.Value.GetOverTime()) - totalWorkFund;
            return monthOverTime;
        }

        /// <summary>
        /// The value 0 becomes the only excluded Id, so records with Id 0 are left out of the sum.
        /// </summary>
        public Task<long> GetTotalCompensatoryTimeOff(int year, int month) => GetTotalCompensatoryTimeOff(year, month, 0);
        public async Task<long> GetTotalCompensatoryTimeOff(int year, int month, params long[] excludedDayIds)
        {
            if (_identity.SelectedProfile == null)
            {
                return 0;
            }

            List<WorkDay> all = await dsWorkDays.GetWorkDaysByDate(-1, month, year, _identity.SelectedProfile.Id);
            var compTimeoffDays = all.Where(w => w.IsCompensatoryTimeOff && !excludedDayIds.Contains(w.Id)).ToList();
            if (compTimeoffDays.Count == 0)
                return 0;

            return compTimeoffDays.Sum(w => w.GetHours());
        }

        private async Task<WorkMonthSummary> GetMonthSummaryData(DateTime periodDate, Dictionary<long, WorkDayGroup> groups, FinancesManager finManager, PeriodInfoManager periodInfoManager, Profile profile)
        {
            long wHours = 0;
            long wOvertime = 0;
            int wVacation = 0;
            int wHolidays = 0;
            decimal wMoney = 0;

            HashSet<int> usedDays = new HashSet<int>();
            FinanceModel finModel = await finManager.GetFinanceModel(profile);

            foreach (WorkDayGroup group in groups.Values)
            {
                wVacation += group.IsVacation ? (int)group.TotalHours : 0;
                wMoney += await finManager.CalculateMoney(profile, group, finModel);
                wHours += group.TotalHours;
                wOvertime += group.GetOverTime();
                wHolidays += group.IsHoliday ? 1 : 0;
                usedDays.Add(group.Day);
            }

            var now = DateTime.Now;
            bool isMonthPeriod = profile.IsMonthWorkPeriod();
            var dayCount = profile.GetPeriodDayCount(periodDate);

            if (profile.Worktime > 0)
            {
                // for past date only when holidays to fit overtime somehow
                if ((now - periodDate).Days >= 0)
                {
                    var holidays = await LoadHolidays(profile, periodDate) ?? Array.Empty<DateTime>();
                    var date = new DateTime(periodDate.Year, periodDate.Month, periodDate.Day);
                    for (int i = 0; i < dayCount; i++)
                    {
                        if ((now - date).Days < 0)
                        {
                            // date is back in the future
                            break;
                        }

                        var dow = date.DayOfWeek;
                        // The && binds tighter than ||: a day with a group always counts as
                        // covered, and a holiday counts only if holidays are not work days and the
                        // date has no forced non-holiday record.
                        bool isHoliday = usedDays.Contains(date.Day)
                            || (holidays.Any(x => x.Day == date.Day && x.Month == date.Month && x.Year == date.Year) && !profile.IsHolidayWorkDay)
                            && !await dsWorkDays.HasForcedFalseHoliday(profile.Id, date);
                        if (isHoliday || (!profile.IsWeekendWorkDay && (dow == DayOfWeek.Saturday || dow == DayOfWeek.Sunday)))
                        {
                            date = date.AddDays(1.0);
                        }
                        else
                        {
                            wOvertime -= profile.Worktime;
                            date = date.AddDays(1.0);
                        }
                    }
                }
            }

            // Monthly periods add the overtime carried into this month and subtract the overtime
            // carried into the next one.
            if (isMonthPeriod) // current period
            {
                DateTime nextPeriod = periodDate.AddMonths(1);
                wOvertime += await periodInfoManager.GetTransfarredOvertime(profile, periodDate.Year, periodDate.Month)
                    - await periodInfoManager.GetTransfarredOvertime(profile, nextPeriod.Year, nextPeriod.Month);
            }

            return new WorkMonthSummary
            {
                Hours = wHours,
                Overtime = wOvertime,
                Vacation = wVacation,
                Money = wMoney,
                Holidays = wHolidays
            };
        }

        // kolko DNI sa ma odpracovat = teda v grid info aj v hornom lavom ramceku
        public async Task<int> GetWorkingDays(Profile profile, DateTime periodDate)
        {
            if (profile == null)
                return 0;

            // number of working days in period
            int workingDays = 0;
            var dayCount = profile.GetPeriodDayCount(periodDate);
            DateTime date = new DateTime(periodDate.Year, periodDate.Month, periodDate.Day);

            for (int i = 1; i <= dayCount; i++)
            {
                if (profile.IsWeekendWorkDay == true || (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday))
                    workingDays++;

                date = date.AddDays(1.0);
            }
            DateTime endDate = periodDate.AddDays(dayCount);

            // public holidays during work days
            int publicHolidays = 0;
            if (!profile.IsHolidayWorkDay)
            {
                var country = string.IsNullOrEmpty(profile.Country) ? _locStore.GetCountryCode() : profile.Country;
                var nativeResult = await _holidayStore.GetHolidays(periodDate, endDate, country);
                var holidayRecords = (nativeResult ?? Array.Empty<DateTime>()).ToList();
                var dbResult = await dsWorkDays.GetHolidays(periodDate, endDate, profile.Id);
                foreach (var item in dbResult)
                {
                    // unique items only, using IEquatable interface is probably a waste of time
                    if (!holidayRecords.Any(x => x.Day == item.Day && x.Month == item.Month && x.Year == item.Year))
                    {
                        holidayRecords.Add(item);
                    }
                }

                if (holidayRecords.Count > 0)
                {
                    foreach (var item in holidayRecords)
                    {
                        // A holiday counts only on a weekday without a forced non-holiday record.
                        // Holidays from the store and from the database are merged first by date,
                        // so each date counts once.
                        bool countIt = item.DayOfWeek != DayOfWeek.Saturday
                            && item.DayOfWeek != DayOfWeek.Sunday
                            && !await dsWorkDays.HasForcedFalseHoliday(profile.Id, item);
                        if (countIt)
                        {
                            publicHolidays++;
                        }
                    }
                }
            }

            // The number of working days in the period minus the public holidays falling on them.
            return workingDays - publicHolidays;
        }

        public async Task<(int fund, int fundWithUpdates)> GetMonthFund(Profile profile, DateTime periodDate)
        {
            if (profile == null)
                return (0, 0);

            int workTime = (int)profile.Worktime;
            int workDays = await GetWorkingDays(profile, periodDate);
            // The fund is in hours: for example, 21 days at 480 minutes gives 168.
            int standard = workDays * workTime / 60;

            int withUpdatesDelta = 0; // in minutes
            int daysCount = profile.GetPeriodDayCount(periodDate);
            for (int i = 1; i <= daysCount; i++)
            {
                DayInfo dayInfo = await _periodInfoStore.GetDay(profile.Id, periodDate);
                if (dayInfo?.Content != null)
                {
                    // we have custom value
                    withUpdatesDelta += workTime - dayInfo.Content.WorkHours;
                }
                else
                {
                    // look for day plan per default
                    var weekDayHours = profile.WorkHoursPerDay[periodDate.DayOfWeek];
                    if (weekDayHours >= 0)
                    {
                        // not to break old version where this are not set when create a profile, there're negative
                        withUpdatesDelta += workTime - weekDayHours;
                    }
                }
                periodDate = periodDate.AddDays(1.0);
            }

            return (standard, standard - withUpdatesDelta / 60);
        }
    }
}
