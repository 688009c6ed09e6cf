/*
 * An alert dialog that shows one help text in the Dialog_Help layout. The text is picked either by
 * one of the HELP_ constants or given directly as a string. Both Show overloads call the base Show
 * first, because the layout is set in OnCreate, which runs during that first show. Only then do
 * they look up views and attach the close handler.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;


namespace WorkingTimer.App.Dialogs
{
  public class HelpDialog:AlertDialog
  {
    private const   string TAG = "HELP";

    public const int HELP_PROFILE_WORK_TIME = 1;
    public const int HELP_PROFILE_FLEXIBLE = 2;
    public const int HELP_PROFILE_BREAK = 3;
    public const int HELP_PROFILE_ROUNDING = 4;
    public const int HELP_PROFILE_HOLIDAYS = 5;
    public const int HELP_PROFILE_MONEY = 6;
    public const int HELP_MSETUP = 7;

    public HelpDialog(Context context):base(context)
    {
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      SetContentView(Resource.Layout.Dialog_Help);
    }

    /// <summary>
    /// Does nothing while the app is not in the foreground.
    /// </summary>
    public void Show(int message)
    {
      if (!App.IsOnForeground)
        return;

      // The views exist only after this call has run OnCreate, so Init and FindViewById must come
      // after it.
      Show();
      Init();
      var messageTextView = FindViewById<TextView>(Resource.Id.tv_message);
      // A value with no case here, HELP_MSETUP included, leaves the message view with the text it
      // already has.
      switch (message)
      {
        case HELP_PROFILE_WORK_TIME:
          messageTextView.SetText(Resource.String.help_profile_work_time);
          break;
        case HELP_PROFILE_FLEXIBLE:
          messageTextView.SetText(Resource.String.help_profile_flexible);
          break;
        case HELP_PROFILE_BREAK:
          messageTextView.SetText(Resource.String.help_profile_break);
          break;
        case HELP_PROFILE_ROUNDING:
          messageTextView.SetText(Resource.String.help_profile_rounding);
          break;
        case HELP_PROFILE_HOLIDAYS:
          messageTextView.SetText(Resource.String.help_profile_holidays);
          break;
        case HELP_PROFILE_MONEY:
          messageTextView.SetText(Resource.String.help_profile_money);
          break;
      }

    }

    /// <summary>
    /// Unlike the int overload, this one has no foreground check.
    /// </summary>
    public void Show(string message)
    {
      Show();
      Init();
      FindViewById<TextView>(Resource.Id.tv_message).Text = message;
    }

    /// <summary>
    /// Runs after each Show so the close button exists. Each call adds one more handler that
    /// dismisses the dialog.
    /// </summary>
    private void Init()
    {
      FindViewById<ImageButton>(Resource.Id.btn_close).Click += (a, b) => Dismiss();
    }
  }
}
