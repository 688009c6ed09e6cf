using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimer.SharedLogic.Services;
using WorkingTimerApp.Core.Observables;

namespace WorkingTimer.App.Services
{
    /// <summary>
    /// The running work counter. Its start time, pauses and the start of the current pause are kept
    /// in the preferences (the keys CounterCommonService clears), so a restart can resume it.
    /// Every second it broadcasts the elapsed time and the pause time to the main screen; when
    /// counting is switched off it saves the records through CounterCommonService.
    /// </summary>
    public static class CounterService
    {
        public const string ACTION = "com.lornevex.workingtimer.counter";
        public const string EXTRA_STATUS = "status";
        public const string EXTRA_PAUSE = "pause";

        private const string START_TIME = "START_TIME";
        private const string PAUSES = "PAUSES";
        private const string PAUSE_TIME = "PAUSE_TIME";

        private static Handler _handler;
        private static bool _isTicking;

        public static bool IsCountingOn { get; set; }

        private static IPreferenceStore Prefs => App.ContainerScope.GetInstance<IPreferenceStore>();

        public static bool IsStartTimeSet(Context context) => Prefs.GetValue(START_TIME, 0L) > 0;

        public static bool GetIsPaused(Context context) => Prefs.GetValue(PAUSE_TIME, 0L) > 0;

        /// <summary>
        /// Starts a pause, or ends the current one and keeps it with the others.
        /// </summary>
        public static void PauseCounting(Context context)
        {
            var prefs = Prefs;
            var pauseStart = prefs.GetValue(PAUSE_TIME, 0L);
            if (pauseStart > 0)
            {
                var pauses = GetPauses(prefs);
                pauses.Add((pauseStart, Now()));
                prefs.SetValue(PAUSES, string.Join(";", pauses.Select(p => $"{p.start},{p.end}")));
                prefs.SetValue(PAUSE_TIME, 0L);
            }
            else
            {
                prefs.SetValue(PAUSE_TIME, Now());
            }
        }

        /// <summary>
        /// Starts counting from startTime (Unix ms), from a kept start time, or from now.
        /// </summary>
        public static void StartCounting(Context context, long startTime)
        {
            var prefs = Prefs;
            if (startTime > 0 || !IsStartTimeSet(context))
                prefs.SetValue(START_TIME, startTime > 0 ? startTime : Now());
            _handler ??= new Handler(Looper.MainLooper);
            if (!_isTicking)
            {
                _isTicking = true;
                Tick(context);
            }
        }

        private static async void Tick(Context context)
        {
            var prefs = Prefs;
            if (!IsCountingOn)
            {
                _isTicking = false;
                var start = DateTimeOffset.FromUnixTimeMilliseconds(prefs.GetValue(START_TIME, 0L)).ToLocalTime();
                if (GetIsPaused(context))
                    PauseCounting(context);
                var pauses = GetPauses(prefs).Select(p => (DateTimeOffset.FromUnixTimeMilliseconds(p.start).ToLocalTime(),
                    DateTimeOffset.FromUnixTimeMilliseconds(p.end).ToLocalTime())).ToList();
                await App.ContainerScope.GetInstance<CounterCommonService>().SaveProgress(start, pauses);
                // As the day editor does after a save, so the main screen and the table show the records.
                await App.ContainerScope.GetInstance<ObservableProvider>().RaisNotification<WorkDaysChangedObservable, int>(0);
                Broadcast(context, string.Empty, string.Empty);
                return;
            }

            var now = Now();
            var pauseStart = prefs.GetValue(PAUSE_TIME, 0L);
            var paused = GetPauses(prefs).Sum(p => p.end - p.start) + (pauseStart > 0 ? now - pauseStart : 0);
            Broadcast(context, Format(now - prefs.GetValue(START_TIME, now) - paused), pauseStart > 0 ? Format(now - pauseStart) : string.Empty);
            _handler.PostDelayed(() => Tick(context), 1000);
        }

        private static void Broadcast(Context context, string status, string pause)
        {
            var intent = new Intent(ACTION);
            intent.PutExtra(EXTRA_STATUS, status);
            intent.PutExtra(EXTRA_PAUSE, pause);
            context.SendBroadcast(intent);
        }

        private static List<(long start, long end)> GetPauses(IPreferenceStore prefs)
            => (prefs.GetValue(PAUSES, string.Empty) ?? string.Empty)
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(','))
                .Select(p => (long.Parse(p[0]), long.Parse(p[1])))
                .ToList();

        private static string Format(long ms) => TimeSpan.FromMilliseconds(Math.Max(0, ms)).ToString(@"h\:mm\:ss");

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
