/*
 * Exercises the shared logic layer against a TestApp, fetching its managers and stores by type.
 * Most tests first store and select a profile through CreateProfile. Each then drives a manager,
 * the bus or the period info store, and reads the result back through the same app: work days and
 * notes by date, published events and their inverses from the EventStore, and remote events
 * replayed through CloudManager. xUnit builds a new class instance, and so a new TestApp, for
 * every test and disposes it afterwards, so no test sees another's data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LorneVex.Core.Interfaces;
using Newtonsoft.Json;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedLogic.Stores;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Models;
using Xunit;

namespace WorkingTimer.Tests
{
    public class SharedLogicTests : IDisposable
    {
        readonly TestApp _app = new TestApp();

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Saves one profile and reads it back, so the returned instance is the stored one; Single
        /// fails unless the store holds exactly one profile. The profile is then added to the
        /// Identity and selected there before being returned.
        /// </summary>
        async Task<Profile> CreateProfile()
        {
            var profile = new Profile { Name = "Office", Worktime = 480, ProfileGuid = Guid.NewGuid() };
            await _app.Get<ProfileManager>().SetProfile(profile);
            profile = (await _app.Get<ProfileManager>().GetAll()).Single();
            _app.Get<Identity>().Profiles.Add(profile);
            _app.Get<Identity>().SelectProfile(profile.Id);
            return profile;
        }

        [Fact]
        public async Task WorkDayIsCreatedReadInItsMonthAndDeleted()
        {
            var profile = await CreateProfile();
            var manager = _app.Get<WorkDayManager>();
            // In at 08:00 and out at 17:00, given as minutes since midnight (480 and 1020).
            var day = await manager.CreateWorkDay(new WorkDay(new DateTime(2025, 3, 4), profile.Id) { InTime = 8 * 60, OutTime = 17 * 60 }, profile);

            var (groups, summary) = await manager.LoadMonthData(profile, new DateTime(2025, 3, 1), _app.Get<FinancesManager>(), _app.Get<PeriodInfoManager>());
            // 1020 - 480 gives 540 minutes, so the day's GetHours and the month summary both
            // report 540, with nothing deducted.
            Assert.Equal(9 * 60, groups.Values.SelectMany(g => g.GetWorkDays()).Single(w => w.Day == 4).GetHours());
            Assert.Equal(9 * 60, summary.Hours);

            await manager.DeleteWorkDay(day, profile);
            Assert.Empty(await manager.GetWorkDaysByDate(4, 3, 2025, profile.Id));
        }

        [Fact]
        public async Task NoteIsFoundByItsDay()
        {
            var profile = await CreateProfile();
            var notes = _app.Get<NoteManager>();
            await notes.SetNote(new Note { Day = 5, Month = 3, Year = 2025, ProfileId = profile.Id, Content = "dentist" });

            Assert.Equal("dentist", (await notes.GetNoteByDay(5, 3, 2025, profile.Id)).Content);
            // A neighbouring day with no note yields null rather than throwing.
            Assert.Null(await notes.GetNoteByDay(6, 3, 2025, profile.Id));
        }

        [Fact]
        public async Task PublishedEventIsStoredUnsyncedWithItsInverse()
        {
            // The account and the event both carry user id 7, so the stored AccountId is 7
            // whichever of them it is taken from.
            _app.Get<Identity>().Account = new IdentityAccount { UserId = 7 };
            var created = new NoteCreated(Guid.NewGuid(), 7) { Content = "a" };
            var inverse = new NoteDeleted();
            inverse.EventId = Guid.NewGuid();
            inverse.EventType = nameof(NoteDeleted);

            // The inverse is published together with the event, so the store can later find it by
            // the original event's id.
            await _app.Get<IBus>().PublishAsync(created, inverse);

            var store = _app.Get<EventStore>();
            // Single asserts that the publish left exactly one unsynced row; the Guid is stored in
            // its string form.
            var unsynced = (await store.GetServerUnsync()).Single();
            Assert.Equal(created.EventId.ToString(), unsynced.EventId);
            Assert.Equal(7, unsynced.AccountId);
            Assert.Equal(nameof(NoteCreated), unsynced.EventType);
            Assert.Equal(nameof(NoteDeleted), (await store.GetInverseEventByEventId(created.EventId.ToString())).EventType);
        }

        [Fact]
        public async Task AChangedPeriodInfoPublishesThePreviousValueAsItsInverse()
        {
            var profile = await CreateProfile();
            _app.Get<Identity>().Account = new IdentityAccount { UserId = 7 };
            var periods = _app.Get<IPeriodInfoStore>();
            // Each record is set twice so that the second Set changes an existing value instead of
            // creating one.
            await periods.Set(new MonthInfo(profile.Id, 2025, 3, 120m));
            await periods.Set(new MonthInfo(profile.Id, 2025, 3, 180m));
            await periods.Set(new DayInfo(profile.Id, 2025, 3, 4, 6));
            await periods.Set(new DayInfo(profile.Id, 2025, 3, 4, 7));

            var events = _app.Get<EventStore>();
            async Task<string> InverseOf(string type, string value)
            {
                // The type and a piece of the payload pick out the event of the second Set; Single
                // needs exactly one match.
                var changed = (await events.GetServerUnsync()).Single(e => e.EventType == type && e.DataJson.Contains(value));
                return (await events.GetInverseEventByEventId(changed.EventId)).DataJson;
            }
            // The inverse of the change from 120 to 180 carries 120, the value before the change.
            Assert.Contains("\"TransferredOvertime\":120", await InverseOf("MonthInfoModified", "180"));
            // The key and value are matched together, because a bare 7 could also occur elsewhere
            // in the JSON.
            Assert.Contains("\"WorkHours\":6", await InverseOf("DayInfoModified", "\"WorkHours\":7"));
        }

        [Fact]
        public async Task RemoteEventIsReplayedOnceThroughTheHandlerMap()
        {
            var profile = await CreateProfile();
            _app.Get<Identity>().Account = new IdentityAccount { UserId = 7 };
            var created = new WorkDayCreated(profile.ProfileGuid, 7) { Day = 4, Month = 2, Year = 2025, InTime = 480, OutTime = 960 };
            // The event is round-tripped through JSON into an untyped object, so Data holds parsed
            // JSON rather than the typed event.
            var remote = new EventDbModel
            {
                AccountId = 7, EventId = created.EventId.ToString(), EventType = created.EventType, EntityId = created.EntityId.ToString(),
                EntityType = created.EntityType, ProfileGuid = profile.ProfileGuid.ToString(), Timestamp = created.Timestamp,
                Data = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(created))
            };
            var cloud = _app.Get<CloudManager>();

            await cloud.HandleRemoteEvents(new[] { remote });
            // The same event is handled a second time; Single below fails if that added another
            // day.
            await cloud.HandleRemoteEvents(new[] { remote });

            var days = await _app.Get<WorkDayManager>().GetWorkDaysByDate(4, 3, 2025, profile.Id);
            Assert.Equal(480, days.Single().InTime);
        }
    }
}
