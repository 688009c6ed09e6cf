using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using WorkingTimer.App;
using Xunit;

namespace WorkingTimer.Tests
{
    /// <summary>
    /// The app started as its host starts it (the Application class, then the launcher activity)
    /// on the Android stand-in, with its data in a temporary folder; a person's taps and typing.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wt-app-" + Guid.NewGuid().ToString("N"));

        public AppSession()
        {
            StandInHost.DataFolder = Folder;
            StandInHost.Start(typeof(WorkingTimer.App.App));
            Idle();
        }

        /// <summary>A first start: anonymous sign-in, then the first setup with that profile.</summary>
        public static AppSession Anonymous(string profileName = "Office")
        {
            var app = new AppSession();
            app.Tap("lc_b_signin_anonym");
            app.FirstSetup(profileName);
            return app;
        }

        /// <summary>The first setup's slides: an employee with a profile name and wage.</summary>
        public void FirstSetup(string profileName)
        {
            Tap("imageEmployee");
            Type("editUserName", profileName);
            Type("editUserWage", "12");
            Tap("b_next");
            Tap("btnAccept");
            Tap("ll_create_work_event");
            Assert.True(Until(() => Activity is MainActivity && Text("bProfile") == profileName));
        }

        /// <summary>The sign-up form filled in for a new account with that e-mail.</summary>
        public void SignUp(string email)
        {
            Tap("fcl_b_create_screen_sign_up");
            Type("si_et_first_name", "Ann");
            Type("si_et_last_name", "Lee");
            Type("si_et_email", email);
            Type("si_et_password", "password1");
            Tap("si_b_submit");
        }

        public T Get<T>() => WorkingTimer.App.App.ContainerScope.GetInstance<T>();

        public Activity Activity => StandInHost.CurrentActivity;

        /// <summary>Work off the main thread, whose awaits would wait for the blocked main loop.</summary>
        public T Wait<T>(Func<System.Threading.Tasks.Task<T>> work) => System.Threading.Tasks.Task.Run(work).GetAwaiter().GetResult();

        public void Idle() => StandInHost.RunUntilIdle(100, 5000);

        /// <summary>Lets the app work until the condition holds; false when it doesn't within the time.</summary>
        public bool Until(Func<bool> condition, int timeoutMs = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                StandInHost.RunUntilIdle(20, 200);
            }
            return true;
        }

        /// <summary>The visible view with that id, on the dialog on top or else on the activity.</summary>
        public View Find(string id, int nth = 1)
            => new[] { StandInHost.ScreenRoot, Activity?.Window.DecorView }
                .SelectMany(root => StandInHost.VisibleViews(root).Select(v => v.View))
                .Where(v => StandInHost.IdName(v.Id) == id).Skip(nth - 1).FirstOrDefault();

        public string Text(string id) => (Find(id) as TextView)?.Text;

        public void Tap(string id, int nth = 1)
        {
            Assert.True(Until(() => Find(id, nth) != null), $"no visible view '{id}' on {Activity?.GetType().Name}");
            StandInHost.Tap(Find(id, nth));
            Idle();
        }

        public void Type(string id, string text)
        {
            Assert.True(Until(() => Find(id) != null), $"no visible view '{id}'");
            ((TextView)Find(id)).Text = text;
        }

        public void Dispose()
        {
            WorkingTimer.App.App.CancellationTokenSource.Cancel();
            foreach (var dialog in StandInHost.OpenDialogs) dialog.Dismiss();
            while (StandInHost.CurrentActivity is Activity activity)
            {
                activity.Finish();
                StandInHost.RunUntilIdle(20, 1000);
            }
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
