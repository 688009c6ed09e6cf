// A plain stand-in of the Android platform for running the app on .NET: Intent, IntentFilter,
// BroadcastReceiver and the manifest attributes the app puts on its receivers.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; private set; }

        /// <summary>The activity class the intent names, if any.</summary>
        public Type ComponentType { get; set; }

        public Bundle Extras { get; private set; } = new Bundle();

        public Intent SetType(string type)
        {
            // Unlike Android's Intent.setType, which also clears any data set before it, this stub
            // keeps Data, so an intent given both SetData and SetType holds both here.
            Type = type;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            // Android's setData also clears a type set before it; here Type stays as it was.
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string value) { Extras.Map[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras.Map[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { Extras.Map[name] = value; return this; }

        public Intent PutExtras(Bundle extras)
        {
            foreach (var pair in extras.Map) Extras.Map[pair.Key] = pair.Value;
            return this;
        }

        public string GetStringExtra(string name) => Extras.Get<string>(name, null);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.Get(name, defaultValue);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras.Map[ExtraIntent] = target;
            chooser.Extras.Map[ExtraTitle] = title;
            return chooser;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (ComponentType != null) parts.Add("cmp=" + ComponentType.FullName);
            if (Extras.Map.TryGetValue(ExtraIntent, out var inner)) parts.Add("{" + inner + "}");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter() { }

        public IntentFilter(string action) { AddAction(action); }

        public void AddAction(string action) => _actions.Add(action);

        /// <summary>
        /// This matches on the action alone, while a platform IntentFilter also checks categories,
        /// data and type. So an intent carrying data can reach a receiver here that the platform
        /// would not match.
        /// </summary>
        internal bool Matches(Intent intent) => intent?.Action != null && _actions.Contains(intent.Action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }
}
