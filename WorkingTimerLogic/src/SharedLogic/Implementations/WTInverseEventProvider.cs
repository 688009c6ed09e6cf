/*
 * Produces the undo event for a recorded event, using values read from the profile, finance model,
 * note, work day and period info stores. Provide copies the account and event id of the source
 * event, loads the event's profile, then branches on the runtime type of the event data. Creations
 * become deletions, deletions become creations filled from stored state, and modifications become
 * events of the same type that carry the stored values. The five stores come in through the
 * constructor and are only read here. Data of a type no branch handles yields null, and project
 * event types return the record with no type or data set.
 */
using MassTransit;
using LorneVex.WorkingTimer.Core.Events.PeriodInfo;
using System;
using System.Linq;
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.Core.Events.PeriodInfo;
using WorkingTimer.Core.Events.Profile;
using WorkingTimer.Core.Events.Project;
using WorkingTimer.SharedObjects.ApiModels;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Extensions;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;
using WorkingTimerApp.Core.Utils;

namespace WorkingTimer.SharedLogic.Implementations
{
    /// <summary>
    /// Builds the undo event for a recorded event from the state held in the local stores. It must
    /// run before the store applies the change, or the "original" values it reads will already be
    /// the new ones.
    /// </summary>
    public class WTInverseEventProvider : IInverseEventProvider
    {
        /// <summary>
        /// The stores are only read, never written, so calling Provide does not change local state.
        /// Which store a call uses depends on the branch that the event data's type selects.
        /// </summary>
        private readonly IProfileStore _profileStore;
        private readonly IFinanceModelsStore _finModelStore;
        private readonly INotesStore _noteStore;
        private readonly IWorkDaysStore _workDayStore;
        private readonly IPeriodInfoStore _periodInfoStore;

        /// <summary>
        /// Each store is kept as given, with no checks. The profile store is used on every call.
        /// The other stores are used only when their branch runs.
        /// </summary>
        public WTInverseEventProvider(
            IProfileStore profileStore,
            IFinanceModelsStore finModelStore,
            INotesStore noteStore,
            IWorkDaysStore workDaysStore,
            IPeriodInfoStore periodInfoStore)
        {
            _profileStore = profileStore;
            _finModelStore = finModelStore;
            _noteStore = noteStore;
            _workDayStore = workDaysStore;
            _periodInfoStore = periodInfoStore;
        }

        /// <summary>
        /// The chain of type tests means the first matching branch wins. Each branch sets EventType
        /// to the name of the event class it builds, and that name is the inverse of the source
        /// type. For example, NoteDeleted data produces an undo event of type NoteCreated. The
        /// result is null only when the data matches no branch and is not a project event.
        /// </summary>
        public async Task<InverseEventDbModel> Provide(EventDbModel model)
        {
            // The undo event keeps the account and event id of the source event, so it can be
            // matched to it. Its timestamp is the current UTC time in Unix milliseconds.
            InverseEventDbModel invEvent = new InverseEventDbModel
            {
                AccountId = model.AccountId,
                EventId = model.EventId,
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            
            // This converted guid is passed to the profile lookup and to the profile branches.
            // Later branches convert model.ProfileGuid again inline, through the same call.
            Guid profileGuid = GuidUtils.GetAsGuid(model.ProfileGuid);

            // The profile is loaded for every event type; many branches below read it without a
            // null check.
            var profile = await _profileStore.GetProfile(profileGuid);

            // MARK: Profile events
            if (model.Data is ProfileCreated)
            {
                // Undoing a creation is a deletion with a fresh event id.
                invEvent.EventType = nameof(ProfileDeleted);
                // The arguments are the new event id, the profile guid and the account. The
                // deleted profile is identified by the source event's profile guid.
                invEvent.Data = new ProfileDeleted(
                    NewId.NextGuid(),
                    profileGuid,
                    model.AccountId);
            }
            else if (model.Data is ProfileModified)
            {
                // Modify events invert to the same type with the values currently stored, so
                // applying them restores the state before the change.
                invEvent.EventType = nameof(ProfileModified);
                invEvent.Data = new ProfileModified(profileGuid, model.AccountId)
                {
                    BreakTime =  profile.BreakTime,
                    CashPerHour = profile.CashPerHour,
                    Country = profile.Country,
                    Currency = profile.Currency,
                    Holidays = profile.Holidays,
                    Name = profile.Name,
                    OvertimeFundRetention = profile.OvertimeFundRetention,
                    PlannedIn = profile.PlannedIn,
                    PlannedOut = profile.PlannedOut,
                    SickDays = profile.SickDays,
                    TimeRound = profile.TimeRound,
                    Type = profile.Type,
                    WeekStartDay = profile.WeekStartDay,
                    WorkDaysFlags = profile.WorkDaysFlags,
                    WorkPeriod = profile.WorkPeriod,
                    Worktime = profile.Worktime
                };
            }
            else if (model.Data is ProfileDeleted)
            {
                // A deleted profile is recreated under the same guid from the stored fields, so
                // the profile must still be readable here.
                invEvent.EventType = nameof(ProfileCreated);
                invEvent.Data = new ProfileCreated(GuidUtils.GetAsGuid(model.ProfileGuid), model.AccountId)
                {
                    BreakTime = profile.BreakTime,
                    CashPerHour = profile.CashPerHour,
                    Country = profile.Country,
                    Currency = profile.Currency,
                    Holidays = profile.Holidays,
                    Name = profile.Name,
                    OvertimeFundRetention = profile.OvertimeFundRetention,
                    PlannedIn = profile.PlannedIn,
                    PlannedOut = profile.PlannedOut,
                    SickDays = profile.SickDays,
                    TimeRound = profile.TimeRound,
                    Type = profile.Type,
                    WeekStartDay = profile.WeekStartDay,
                    WorkDaysFlags = profile.WorkDaysFlags,
                    WorkPeriod = profile.WorkPeriod,
                    Worktime = profile.Worktime
                };
            }
            else if (model.Data is ProfileCalendarSettingsUpdated)
            {
                invEvent.EventType = nameof(ProfileCalendarSettingsUpdated);
                // The profile guid is passed twice. Each weekday lookup expects all seven days in
                // WorkHoursPerDay.
                invEvent.Data = new ProfileCalendarSettingsUpdated(NewId.NextGuid(), profileGuid, profileGuid, model.AccountId)
                {
                    MondayWorkHours = profile.WorkHoursPerDay[DayOfWeek.Monday],
                    TuesdayWorkHours = profile.WorkHoursPerDay[DayOfWeek.Tuesday],
                    WednesdayWorkHours = profile.WorkHoursPerDay[DayOfWeek.Wednesday],
                    ThursdayWorkHours = profile.WorkHoursPerDay[DayOfWeek.Thursday],
                    FridayWorkHours = profile.WorkHoursPerDay[DayOfWeek.Friday],
                    SaturdayWorkHours = profile.WorkHoursPerDay[DayOfWeek.Saturday],
                    SundayWorkHours = profile.WorkHoursPerDay[DayOfWeek.Sunday]
                };
            }
            // MARK: Finance models
            else if (model.Data is FinanceModelModified)
            {
                // If the profile has no finance models, FirstOrDefault returns null. That case
                // leads to the values-free event built below.
                invEvent.EventType = nameof(FinanceModelModified);
                // Only the first finance model of the profile is used.
                FinanceModel finModel = (await _finModelStore.GetModelsByProfile(profile.Id)).FirstOrDefault();
                if (finModel != null)
                {
                    // Every rate and the UseShifts flag are copied from the stored model. Applying
                    // this event therefore puts back the finance settings that were in force
                    // before the change.
                    invEvent.Data = new FinanceModelModified(GuidUtils.GetAsGuid(model.ProfileGuid), model.AccountId)
                    {
                        Holiday = finModel.Holiday,
                        OverTime = finModel.OverTime,
                        Regular = finModel.Regular,
                        Saturday = finModel.Saturday,
                        ShiftAfternoon = finModel.ShiftAfternoon,
                        ShiftNight = finModel.ShiftNight,
                        Sunday = finModel.Sunday,
                        UseShifts = finModel.UseShifts,
                    };
                }
                else
                {
                    // With no stored finance model the undo event carries only ids and no values.
                    invEvent.Data = new FinanceModelModified(GuidUtils.GetAsGuid(model.ProfileGuid), model.AccountId);
                }
            }
            // MARK: Note events
            else if (model.Data is NoteCreated nc)
            {
                // No store lookup is needed here, because the note did not exist before it was
                // created. Day, month, year and entity id come straight from the NoteCreated data,
                // so the undo event deletes the same day's note. The constructor's third argument
                // comes from the record's EntityId, while the initializer sets EntityId from the
                // event data.
                invEvent.EventType = nameof(NoteDeleted);
                invEvent.Data = new NoteDeleted(GuidUtils.GetAsGuid(model.ProfileGuid), model.AccountId, GuidUtils.GetAsGuid(model.EntityId))
                {
                    Day = nc.Day,
                    Month = nc.Month,
                    Year = nc.Year,
                    EntityId = nc.EntityId
                };
            }
            else if (model.Data is NoteModified nm)
            {
                invEvent.EventType = nameof(NoteModified);
                // The note is located by day, month, year and profile id, not by entity id. Its
                // current content is the value the change is about to overwrite.
                var originalNote = await _noteStore.GetNoteByDay(
                    nm.Day,
                    nm.Month,
                    nm.Year,
                    profile.Id);
                // If the store has no note for that day, Content becomes an empty string. Applying
                // the undo event then leaves an empty note instead of failing.
                invEvent.Data = new NoteModified(GuidUtils.GetAsGuid(model.ProfileGuid), model.AccountId, GuidUtils.GetAsGuid(model.EntityId))
                {
                    Day = nm.Day,
                    Month = nm.Month,
                    Year = nm.Year,
                    Content = originalNote?.Content ?? "",
                    EntityId = nm.EntityId
                };
            }
            else if (model.Data is NoteDeleted nd)
            {
                invEvent.EventType = nameof(NoteCreated);
                // This is the same lookup by date as in the modify branch. The note's text comes
                // only from the store, because the NoteDeleted data carries no content. If the
                // note is already gone, the recreated note gets empty content.
                var originalNote = await _noteStore.GetNoteByDay(
                    nd.Day,
                    nd.Month,
                    nd.Year,
                    profile.Id);
                // Unlike NoteDeleted, this constructor takes no entity id. The entity id is set in
                // the initializer from the deleted note's event data, so the recreated note keeps
                // its identity.
                invEvent.Data = new NoteCreated(GuidUtils.GetAsGuid(model.ProfileGuid), model.AccountId)
                {
                    Day = nd.Day,
                    Month = nd.Month,
                    Year = nd.Year,
                    Content = originalNote?.Content ?? "",
                    EntityId = nd.EntityId
                };
            }
            // MARK: WorkDay events
            else if (model.Data is WorkDayCreated wd)
            {
                // Undoing a work day creation deletes it and keeps the link to its related day.
                invEvent.EventType = nameof(WorkDayDeleted);
                // The work day guid and related guid both come from the creation event itself, so
                // the store is not read in this branch.
                invEvent.Data = new WorkDayDeleted(wd.WorkDayGuid, GuidUtils.GetAsGuid(model.ProfileGuid), model.AccountId)
                {
                    RelatedWorkDayGuid = wd.RelatedWorkDayGuid
                };
            }
            else if (model.Data is WorkDayModified wdm)
            {
                invEvent.EventType = nameof(WorkDayModified);
                // The stored work day is read without a null check, so it must exist when this
                // runs. It is read with a one-based month, while events carry it zero-based.
                var workDay = await _workDayStore.Get(wdm.WorkDayGuid);
                // Every field is copied from the stored day except Month, which is shifted down by
                // one. For example, a day stored with Month 3 produces an event with Month 2. The
                // stored IsHolidayNative value fills the event's IsHolidayPublic field.
                // RelatedWorkDayGuid is converted from the stored value, whereas the delete branch
                // takes it from the event data.
                invEvent.Data = new WorkDayModified(wdm.WorkDayGuid, GuidUtils.GetAsGuid(model.ProfileGuid), model.AccountId)
                {
                    BrkTime = workDay.BrkTime,
                    CashPerHour = workDay.CashPerHour,
                    Day = workDay.Day,
                    Hours = workDay.Hours,
                    InTime = workDay.InTime,
                    IsCompensatoryTimeOff = workDay.IsCompensatoryTimeOff,
                    IsDayPaid = workDay.IsDayPaid,
                    IsDoctorVisit = workDay.IsDoctorVisit,
                    IsHoliday = workDay.IsHoliday,
                    IsHolidayForce = workDay.IsHolidayForce,
                    IsHolidayPublic = workDay.IsHolidayNative,
                    IsHomeoffice = workDay.IsHomeoffice,
                    IsIllness = workDay.IsIllness,
                    IsSickDay = workDay.IsSickDay,
                    IsTechnicalDay = workDay.IsTechnicalDay,
                    IsTraining = workDay.IsTraining,
                    IsUnpaidVacation = workDay.IsUnpaidVacation,
                    Money = workDay.Money,
                    Month = workDay.Month - 1,
                    OutTime = workDay.OutTime,
                    RecordType = workDay.RecordType,
                    RelatedWorkDayGuid = GuidUtils.GetAsGuid(workDay.RelatedWorkDayGuid),
                    UseShifts = workDay.UseShifts,
                    UseFinances = workDay.UseFinances,
                    Year = workDay.Year
                };
            }
            else if (model.Data is WorkDayDeleted wdd)
            {
                invEvent.EventType = nameof(WorkDayCreated);
                // As in the modify branch, the result is used without a null check. The work day
                // must still be in the store when this runs, or reading its fields throws.
                var workDay = await _workDayStore.Get(wdd.WorkDayGuid);
                // Recreation reuses the deleted day's guid, so references to it keep working.
                invEvent.Data = new WorkDayCreated(wdd.WorkDayGuid, wdd.WorkDayGuid, GuidUtils.GetAsGuid(model.ProfileGuid), model.AccountId)
                {
                    BrkTime = workDay.BrkTime,
                    CashPerHour = workDay.CashPerHour,
                    Day = workDay.Day,
                    Hours = workDay.Hours,
                    InTime = workDay.InTime,
                    IsCompensatoryTimeOff = workDay.IsCompensatoryTimeOff,
                    IsDayPaid = workDay.IsDayPaid,
                    IsDoctorVisit = workDay.IsDoctorVisit,
                    IsHoliday = workDay.IsHoliday,
                    IsHolidayForce = workDay.IsHolidayForce,
                    IsHolidayPublic = workDay.IsHolidayNative,
                    IsHomeoffice = workDay.IsHomeoffice,
                    IsIllness = workDay.IsIllness,
                    IsSickDay = workDay.IsSickDay,
                    IsTechnicalDay = workDay.IsTechnicalDay,
                    IsTraining = workDay.IsTraining,
                    IsUnpaidVacation = workDay.IsUnpaidVacation,
                    Money = workDay.Money,
                    Month = workDay.Month - 1,
                    OutTime = workDay.OutTime,
                    RecordType = workDay.RecordType,
                    RelatedWorkDayGuid = wdd.RelatedWorkDayGuid,
                    UseShifts = workDay.UseShifts,
                    UseFinances = workDay.UseFinances,
                    Year = workDay.Year,
                    WorkDayGuid = wdd.WorkDayGuid,
                    EntityId = wdd.EntityId
                };
            }
            // MARK: Info events
            else if (model.Data is DayInfoModified dim)
            {
                invEvent.EventType = nameof(DayInfoModified);
                // The stored day info is looked up by profile id and the exact year, month and day
                // from the event. The undo event reuses those same date parts, so it targets the
                // same entry.
                DayInfo original = await _periodInfoStore.GetDay(profile.Id, dim.Year, dim.Month, dim.Day);
                // The account comes before the profile guid in this constructor and in the other
                // period info constructors below. This is the reverse of the order used by the
                // profile, note and work day constructors. If the stored day or its content is
                // missing, WorkHours becomes null instead of a number.
                invEvent.Data = new DayInfoModified(model.AccountId, GuidUtils.GetAsGuid(model.ProfileGuid), dim.Year, dim.Month, dim.Day)
                {
                    WorkHours = original?.Content?.WorkHours
                };
            }
            else if (model.Data is MonthInfoModified mim)
            {
                invEvent.EventType = nameof(MonthInfoModified);
                // The stored month is found by profile id, year and month taken from the event.
                // The event's month value is passed through unchanged, with no one-based
                // adjustment like the one in the work day branches.
                MonthInfo original = await _periodInfoStore.GetMonth(profile.Id, mim.Year, mim.Month);
                // When no month info is stored, the undo event sets TransferredOvertime to 0.
                // Undoing the first change for a month therefore resets its transferred overtime
                // to zero.
                invEvent.Data = new MonthInfoModified(model.AccountId, GuidUtils.GetAsGuid(model.ProfileGuid), mim.Year, mim.Month)
                {
                    TransferredOvertime = original?.TransferredOvertime ?? 0
                };
            }
            else if (model.Data is YearInfoModified yim)
            {
                invEvent.EventType = nameof(YearInfoModified);
                // The stored year is found by profile id and year alone.
                YearInfo original = await _periodInfoStore.GetYear(profile.Id, yim.Year);
                // When no year info is stored, RemainingVacation falls back to 0, the same as the
                // month branch. Undoing the first change for a year therefore sets its remaining
                // vacation to zero.
                invEvent.Data = new YearInfoModified(model.AccountId, GuidUtils.GetAsGuid(model.ProfileGuid), yim.Year)
                {
                    RemainingVacation = original?.RemainingVacation ?? 0
                };
            }
            // MARK: Project events
            else if (!(model.Data is ProjectCreated ||
                model.Data is ProjectDeleted ||
                model.Data is ProjectArchived ||
                model.Data is ProjectModified))
            {
                // Only data that matched none of the branches above and is none of the four
                // project types reaches this point. Callers must therefore handle a null result
                // for such events.
                return null;
            }

            // Project events reach this line with only the account, the event id and the timestamp
            // set.
            return invEvent;
        }
    }
}
