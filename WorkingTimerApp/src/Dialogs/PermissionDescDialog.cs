/*
 * A dialog that shows one string resource with an OK button that dismisses it. Show(int) stores
 * the text before showing, because OnCreate, which runs during the show, copies _text into the
 * message view.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;


namespace WorkingTimer.App.Dialogs
{
  public class PermissionDescDialog:AlertDialog
  {
    private string _text;

    public PermissionDescDialog(Context context):base(context)
    { }

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      SetContentView(Resource.Layout.Dialog_PermissionDescDialog);

      FindViewById<TextView>(Resource.Id.tv_message).Text = _text;

      FindViewById<Button>(Resource.Id.b_ok).Click += (a, b) => Dismiss();
    }

    public void Show(int textRes)
    {
      // Skips showing entirely while the app is not in the foreground.
      if (!App.IsOnForeground)
        return;

      _text = Context.GetString(textRes);
      Show();
    }
  }
}
