// A plain stand-in of the Android platform for running the app on .NET: Dialog and AlertDialog
// (with its Builder). A shown dialog is kept in a list the
// host reads; an alert's buttons are real Buttons (ids button1/2/3) that run their handler with
// the dialog as sender and then dismiss it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private static readonly List<Dialog> OpenList = new List<Dialog>();
        private bool _created;

        public Dialog(Context context) : this(context, 0) { }

        /// <summary>
        /// The theme id is ignored in this stub, whereas Android styles the dialog with it.
        /// </summary>
        public Dialog(Context context, int themeResId)
        {
            Context = context;
            Window = new Window(context);
        }

        internal static IReadOnlyList<Dialog> Open
        {
            get { lock (OpenList) return OpenList.ToList(); }
        }

        public Context Context { get; }

        public Window Window { get; }

        public bool IsShowing { get; private set; }

        internal bool IsCancelable { get; private set; } = true;

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        internal void Create()
        {
            if (_created) return;
            _created = true;
            OnCreate(null);
        }

        public virtual void Show()
        {
            if (IsShowing) return;
            Create();
            IsShowing = true;
            lock (OpenList) OpenList.Add(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (OpenList) OpenList.Remove(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            if (IsShowing) CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public virtual void SetCancelable(bool flag) => IsCancelable = flag;

        /// <summary>
        /// This is ignored in this stub. On Android it decides whether a touch outside the window
        /// cancels the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        public bool RequestWindowFeature(int featureId) => true;

        public void SetContentView(int layoutResId)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResId, Window.Content, true);
        }

        public void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            if (view.Parent is ViewGroup parent) parent.RemoveView(view);
            Window.Content.AddView(view);
        }

        public View FindViewById(int id) => Window.Content.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.Content.FindViewById<T>(id);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class AlertDialog : Dialog
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;
        public const int ButtonNeutral = -3;

        internal readonly AlertParams Params;

        public AlertDialog(Context context) : this(context, 0) { }

        public AlertDialog(Context context, int themeResId) : base(context, themeResId)
        {
            Params = new AlertParams(context);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Params.BuildView(this));
            SetCancelable(Params.Cancelable);
        }

        /// <summary>The alert's button (positive, negative or neutral) once it is shown.</summary>
        public Button GetButton(int whichButton) =>
            FindViewById<Button>(whichButton switch
            {
                ButtonPositive => Android.Resource.Id.Button1,
                ButtonNegative => Android.Resource.Id.Button2,
                _ => Android.Resource.Id.Button3,
            });

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly AlertParams _params;

            public Builder(Context context) : this(context, 0) { }

            public Builder(Context context, int themeResId)
            {
                _context = context;
                _params = new AlertParams(context);
            }

            public Builder SetTitle(string title) { _params.Title = title; return this; }
            public Builder SetTitle(int titleId) { _params.Title = _context.GetString(titleId); return this; }
            public Builder SetMessage(string message) { _params.Message = message; return this; }
            public Builder SetMessage(int messageId) { _params.Message = _context.GetString(messageId); return this; }
            /// <summary>
            /// The icon id is stored but BuildView never shows it, whereas Android shows the icon
            /// beside the alert's title.
            /// </summary>
            public Builder SetIcon(int iconId) { _params.IconId = iconId; return this; }
            public Builder SetCancelable(bool cancelable) { _params.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _params.SetButton(ButtonPositive, text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(_context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _params.SetButton(ButtonNegative, text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(_context.GetString(textId), handler);

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                CopyTo(dialog);
                return dialog;
            }

            internal void CopyTo(AlertDialog dialog) => _params.CopyTo(dialog.Params);

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    /// <summary>What an alert shows; builds its views (title, message, custom view, buttons).</summary>
    internal sealed class AlertParams
    {
        private readonly Context _context;
        private readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        public AlertParams(Context context) { _context = context; }

        public string Title { get; set; }
        public string Message { get; set; }
        public int IconId { get; set; }
        public View View { get; set; }
        public bool Cancelable { get; set; } = true;

        public void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler) => _buttons[which] = (text, handler);

        public void CopyTo(AlertParams other)
        {
            other.Title = Title;
            other.Message = Message;
            other.IconId = IconId;
            other.View = View;
            other.Cancelable = Cancelable;
            foreach (var pair in _buttons) other._buttons[pair.Key] = pair.Value;
        }

        public View BuildView(Dialog dialog)
        {
            var root = new LinearLayout(_context);
            if (Title != null)
                root.AddView(new TextView(_context) { Id = Android.Resource.Id.Title, Text = Title });
            if (Message != null)
                root.AddView(new TextView(_context) { Id = Android.Resource.Id.Message, Text = Message });
            var custom = View;
            if (custom != null)
            {
                if (custom.Parent is ViewGroup parent) parent.RemoveView(custom);
                root.AddView(custom);
            }
            // Shown in the platform's order: neutral, negative, positive.
            foreach (var which in new[] { AlertDialog.ButtonNeutral, AlertDialog.ButtonNegative, AlertDialog.ButtonPositive })
            {
                if (!_buttons.TryGetValue(which, out var b)) continue;
                var button = new Button(_context)
                {
                    Id = which switch
                    {
                        AlertDialog.ButtonPositive => Android.Resource.Id.Button1,
                        AlertDialog.ButtonNegative => Android.Resource.Id.Button2,
                        _ => Android.Resource.Id.Button3,
                    },
                    Text = b.Text,
                };
                button.Click += (_, _) =>
                {
                    b.Handler?.Invoke(dialog, new DialogClickEventArgs(which));
                    dialog.Dismiss();
                };
                root.AddView(button);
            }
            return root;
        }
    }
}
