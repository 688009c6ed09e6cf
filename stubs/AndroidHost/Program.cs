// The start of the app on the Android stand-in: it plays the Android system for the app. It
// creates the app's Application class and its launcher activity, runs the main-thread loop, and
// reads typed commands from standard input, one a line:
//   show                  the screen: each visible view (id, type, text, checked state, page address), new toasts
//   tap ID [N]            taps the view with that id (the Nth one when several show it; 1 is first)
//   type ID TEXT          types TEXT into the view with that id (replacing its text)
//   button positive|negative|neutral   chooses a button of the dialog on top
//   back                  the back key
//   wait MS               lets the app work for MS milliseconds
//   toasts                every toast shown so far
//   quit
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;

namespace WorkingTimer.AndroidHost
{
    public static class Program
    {
        private static int _toastsShown;

        public static int Main()
        {
            StandInHost.Start(typeof(WorkingTimer.App.App));
            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    var command = line.Trim();
                    if (command.StartsWith("wait "))
                    {
                        Thread.Sleep(int.Parse(command.Substring(5)));
                        continue;
                    }
                    using var done = new ManualResetEventSlim();
                    StandInHost.Post(() =>
                    {
                        try { Execute(command); }
                        catch (Exception ex) { Console.WriteLine("error: " + ex.Message); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                    Thread.Sleep(300);
                }
                StandInHost.Stop();
            }) { IsBackground = true };
            input.Start();
            StandInHost.Run();
            return 0;
        }

        private static void Execute(string command)
        {
            var parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            switch (parts.FirstOrDefault())
            {
                case "show":
                    Show();
                    break;
                case "tap":
                    StandInHost.Tap(Find(parts[1], parts.Length > 2 ? int.Parse(parts[2]) : 1));
                    break;
                case "type":
                    ((TextView)Find(parts[1], 1)).Text = parts.Length > 2 ? parts[2] : string.Empty;
                    break;
                case "button":
                    var which = parts[1] switch { "positive" => AlertDialog.ButtonPositive, "negative" => AlertDialog.ButtonNegative, _ => AlertDialog.ButtonNeutral };
                    var dialog = StandInHost.OpenDialogs.LastOrDefault() as AlertDialog ?? throw new InvalidOperationException("no alert dialog is open");
                    StandInHost.Tap(dialog.GetButton(which));
                    break;
                case "back":
                    StandInHost.Back();
                    break;
                case "toasts":
                    foreach (var toast in StandInHost.Toasts) Console.WriteLine("toast: " + toast);
                    break;
                default:
                    Console.WriteLine("commands: show, tap ID [N], type ID TEXT, button positive|negative|neutral, back, wait MS, toasts, quit");
                    break;
            }
        }

        private static View Find(string idName, int nth)
            => StandInHost.VisibleViews(StandInHost.ScreenRoot).Select(v => v.View)
                   .Where(v => StandInHost.IdName(v.Id) == idName).Skip(nth - 1).FirstOrDefault()
               ?? throw new InvalidOperationException($"no visible view '{idName}'");

        private static void Show()
        {
            Console.WriteLine($"== {StandInHost.CurrentActivity?.GetType().Name}{(StandInHost.OpenDialogs.Any() ? " + dialog" : "")}");
            foreach (var (view, depth) in StandInHost.VisibleViews(StandInHost.ScreenRoot))
            {
                var line = $"{new string(' ', depth * 2)}{StandInHost.IdName(view.Id) ?? "-"} {view.GetType().Name}";
                if (view is TextView text && !string.IsNullOrEmpty(text.Text)) line += $" \"{text.Text}\"";
                if (view is CompoundButton compound) line += compound.Checked ? " [x]" : " [ ]";
                if (view is CheckedTextView checkedText) line += checkedText.Checked ? " [x]" : " [ ]";
                if (view is EditText edit && string.IsNullOrEmpty(edit.Text) && !string.IsNullOrEmpty(edit.Hint)) line += $" ({edit.Hint})";
                if (view is Android.Webkit.WebView web && !string.IsNullOrEmpty(web.Url)) line += $" <{web.Url}>";
                Console.WriteLine(line);
            }
            foreach (var toast in StandInHost.Toasts.Skip(_toastsShown)) Console.WriteLine("toast: " + toast);
            _toastsShown = StandInHost.Toasts.Count;
        }
    }
}
