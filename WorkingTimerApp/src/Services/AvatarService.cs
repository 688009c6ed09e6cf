using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using LorneVex.Core.Mobile.Interfaces;
using Refractored.Controls;

namespace WorkingTimer.App.Services
{
    /// <summary>
    /// The account's picture, kept as the address of the chosen image. With a picture the round
    /// view shows it; without one the plain placeholder view is shown.
    /// </summary>
    public class AvatarService
    {
        private const string PREF_AVATAR = "avatar-uri";

        private readonly IPreferenceStore _prefs;

        public AvatarService(IPreferenceStore prefs)
        {
            _prefs = prefs;
        }

        public Task SaveAvatar(System.Uri uri)
        {
            _prefs.SetValue(PREF_AVATAR, uri.ToString());
            return Task.CompletedTask;
        }

        public Task LoadAvatar(Activity activity, CircleImageView avatar, ImageView placeholder)
        {
            var uri = _prefs.GetValue<string>(PREF_AVATAR, null);
            activity.RunOnUiThread(() =>
            {
                if (uri != null)
                    avatar.SetImageURI(Android.Net.Uri.Parse(uri));
                avatar.Visibility = uri != null ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
                placeholder.Visibility = uri != null ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
            });
            return Task.CompletedTask;
        }
    }
}
