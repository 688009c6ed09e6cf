/*
 * Decides whether to show a release-notes page by comparing the version returned by the meta-info
 * API with the version last shown, which is kept in preferences. Nothing happens without a
 * callback or before any profile exists. The latest enabled URL is stored so that it can be opened
 * again later through GetWhatsNewUrl.
 */
using LorneVex.Core.Mobile.Interfaces;
using System;
using WorkingTimer.SharedLogic.API;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.SharedLogic.Logic
{
    public class WhatsNewManager
    {
        const bool FORCE_SHOW = false;
        public const string PLATFORM_ANDROID = "android";
        public const string PLATFORM_IOS = "ios";

        private readonly MetaInfoApiGate _apiGate;
        private readonly IPreferenceStore _prefs;
        private readonly IProfileStore _profileStore;

        public WhatsNewManager(MetaInfoApiGate apiGate, IPreferenceStore prefs, IProfileStore profileStore)
        {
            _apiGate = apiGate;
            _prefs = prefs;
            _profileStore = profileStore;
        }

        public async Task TryShowWhatsNew(Action<string> showUrlAction, string platform, string lang)
        {
            if(showUrlAction == null || !await _profileStore.AnyProfiles())
            {
                return;
            }

            // The stored version defaults to 0, so the first enabled entry with a non-zero version
            // is shown.
            var oldVersion = _prefs.GetValue<int>("whatsnew-version", 0);

            var whatsNew = await _apiGate.GetWhatsNewLink(platform, lang);

			if (whatsNew != null && whatsNew.IsEnabled)
			{
				// The URL is stored whenever the entry is enabled, even when that version was
				// already shown.
				_prefs.SetValue("whatsnew-url", whatsNew.Url);
			}


			if (whatsNew == null || !whatsNew.IsEnabled || (oldVersion == whatsNew.Version))
            {
                return;
            }

            showUrlAction(whatsNew.Url);
            // The version is recorded only after the callback returns, so if the callback throws,
            // the page is offered again on the next call.
            _prefs.SetValue("whatsnew-version", whatsNew.Version);
        }

        public string GetWhatsNewUrl()
        {
            // Returns an empty string until an enabled entry has been fetched once.
            return _prefs.GetValue<string>("whatsnew-url", string.Empty);
        }
    }
}
