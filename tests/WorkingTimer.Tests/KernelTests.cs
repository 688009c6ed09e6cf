/*
 * Unit tests of the event and observable kernel, with no server or UI. They check that an event's
 * envelope survives a JSON round trip, that a typed handler can be reached through the untyped
 * IHandleEvent interface, and that BaseAsyncObservable delivers values to keyed subscribers either
 * at once or in batches. The two nested classes give the abstract bases the smallest concrete
 * shape needed to create them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorneVex.Core.Implementations;
using LorneVex.Core.Interfaces;
using Newtonsoft.Json;
using WorkingTimer.Core.Events;
using WorkingTimer.Core.Events.App.Company;
using WorkingTimer.Core.Interfaces;
using Xunit;

namespace WorkingTimer.Tests
{
    public class KernelTests
    {
        class IntObservable : BaseAsyncObservable<int> { }

        class NoteCreatedCounter : BaseEventHandler<NoteCreated>
        {
            /// <summary>
            /// Counts Handle calls, so the test can see that the untyped call reached this
            /// override.
            /// </summary>
            public int Handled;
            public override int Version => 1;
            public override Task<long> Handle(NoteCreated @event) { Handled++; return Task.FromResult(0L); }
        }

        [Fact]
        public void EventKeepsEnvelopeAndTypeThroughJson()
        {
            var company = Guid.NewGuid();
            var ev = new WorkRequestStateChanged(Guid.NewGuid(), 42, company);
            // The JSON is read back into the concrete type and then used through IWtEvent, so the
            // assertions show that every interface property carries over. That includes EventType
            // and EntityType, which the constructor was never given.
            var back = (IWtEvent)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(ev), typeof(WorkRequestStateChanged));

            Assert.NotEqual(Guid.Empty, ev.EventId);
            Assert.Equal(ev.EventId, back.EventId);
            Assert.Equal(ev.EntityId, back.EntityId);
            Assert.Equal("WorkRequestStateChanged", back.EventType);
            Assert.Equal("WorkRequest", back.EntityType);
            Assert.Equal(42, back.AccountId);
            Assert.Equal(company, back.ProfileGuid);
        }

        [Fact]
        public async Task HandlerIsReachedThroughTheUntypedEntry()
        {
            var handler = new NoteCreatedCounter();
            IHandleEvent untyped = handler;
            // The override returns 0, so this awaited value, together with the counter, proves the
            // call reached NoteCreatedCounter.
            Assert.Equal(0L, await untyped.Handle(new NoteCreated()));
            Assert.Equal(1, handler.Handled);
        }

        [Fact]
        public async Task ObservableDeliversToKeyedSubscribersBatchesAndStopsAfterUnsubscribe()
        {
            var obs = new IntObservable();
            var seen = new List<string>();
            obs.Subscribe("a", v => { seen.Add("a" + v); return Task.CompletedTask; });
            // A second Subscribe under key "a" replaces the first one: only "A" entries appear in
            // the results below.
            obs.Subscribe("a", v => { seen.Add("A" + v); return Task.CompletedTask; });
            obs.SubscribeBatch("b", vs => { seen.Add("b" + string.Join("", vs)); return Task.CompletedTask; });

            // A non-local Notify goes straight to the key subscriber and to the batch subscriber,
            // which gets a one-item list ("b1").
            await obs.Notify(1);
            Assert.Equal(new[] { "A1", "b1" }, seen);

            seen.Clear();
            // Local notifications are queued instead of delivered. NotifyBatch then hands each
            // queued value to the key subscribers in order and the whole queue as one list to the
            // batch subscriber, giving "A2", "A3", "b23".
            await obs.Notify(2, isLocal: true);
            await obs.Notify(3, true);
            Assert.Empty(seen);
            await obs.NotifyBatch();
            Assert.Equal(new[] { "A2", "A3", "b23" }, seen);

            seen.Clear();
            // This second NotifyBatch adds nothing to seen, because the queue was drained, so "b4"
            // can only come from the non-local Notify(4) after key "a" is gone.
            await obs.NotifyBatch();
            obs.Unsubscribe("a");
            await obs.Notify(4);
            Assert.Equal(new[] { "b4" }, seen);
        }
    }
}
