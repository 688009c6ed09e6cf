/*
 * A dialog that inflates the loader layout and shows an optional caption beneath it. Show(string)
 * stores the caption before calling base.Show, and OnCreate reads that field while building the
 * view. Calling the inherited Show() without text leaves the caption unset.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace WorkingTimer.AndroidCommon
{
    public class LoaderDialog : AlertDialog
    {
        string _text;

        public LoaderDialog(Context context) : base(context)
        {
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.dialog_loader);

            var loaderTextView = FindViewById<TextView>(Resource.Id.tv_loader_text)!;
            var textIsEmpty = string.IsNullOrEmpty(_text);

            if (!textIsEmpty)
            {
                loaderTextView.Text = _text;
            }

            // A null or empty caption collapses the text view with Gone, so no blank row is left
            // under the loader.
            loaderTextView.Visibility = textIsEmpty ? ViewStates.Gone : ViewStates.Visible;
        }

        public void Show(string text)
        {
            _text = text;

            base.Show();
        }
    }
}
