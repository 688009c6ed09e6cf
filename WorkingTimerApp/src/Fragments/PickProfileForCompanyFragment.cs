/*
 * Lets the signed-in user answer a company invitation, either by attaching one of their existing
 * profiles or by creating a new one, and sends the answer as a ConfirmCompanyInvitationCommand
 * over the bus. OnCreateView binds the views and buttons. LoadData must then run to store the
 * notification id and fill the profile spinner, both of which ConnectProfile reads. Both buttons
 * go through ConnectProfile and return to the previous screen only after a successful send.
 * _worktime is shared by the time picker callbacks and the new-profile command.
 */
using Android.Widget;
using AndroidX.Fragment.App;
using System.Linq;
using WorkingTimer.App.Helpers;
using static WorkingTimer.AndroidCommon.SpecterDialog;
using static WorkingTimer.AndroidCommon.Utils.ViewUtils;
using Fragment = AndroidX.Fragment.App.Fragment;
using static Xamarin.Essentials.Platform;
using Android.Content;
using Android.OS;
using Android.Views;
using Plugin.InAppBilling;
using System;
using System.Threading.Tasks;
using WorkingTimer.AndroidCommon.Models;
using WorkingTimer.App.Extensions;
using WorkingTimer.AndroidCommon;
using WorkingTimer.App.Models;
using WorkingTimer.Core.Commands;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Enums;
using WorkingTimer.SharedObjects.Models;
using Microsoft.Extensions.DependencyInjection;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimerApp.Core;

namespace WorkingTimer.App.Fragments
{
    public class PickProfileForCompanyFragment : Fragment
    {
        private Spinner _sProfiles;
        private Spinner _sWorkPeriod;
        private Spinner _sWeekStart;
        private EditText _etProfileName;
        private TextView _bProfileWorktime;

        /// <summary>
        /// Work time for a new profile, in minutes. The default of 60 * 8 is 480 minutes, which is
        /// 8 hours.
        /// </summary>
        private int _worktime = 60 * 8;
        private Guid _appNotificationEntityId;

        public PickProfileForCompanyFragment()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_pickprofileforcompany, container, false);

            _sProfiles = view.FindViewById<Spinner>(Resource.Id.ProfilePickProfileForCompanySpinnerProfiles);

            view.FindViewById<Button>(Resource.Id.ProfilePickProfileForCompanyButtonConfirm).Click += OnConfirmButtonClick;
            view.FindViewById<Button>(Resource.Id.ProfilePickProfileForCompanyButtonAdd).Click += OnAddButtonClick;

            _etProfileName = view.FindViewById<EditText>(Resource.Id.createProfileName);
            _bProfileWorktime = view.FindViewById<TextView>(Resource.Id.createProfileTime);

            _sWorkPeriod = view.FindViewById<Spinner>(Resource.Id.workProfileWorkPeriod);
            _sWeekStart = view.FindViewById<Spinner>(Resource.Id.workProfileWeekStart);

            // The country spinners are hidden because ConnectProfile takes country and currency
            // from the device's default locale.
            view.FindViewById(Resource.Id.profileCountrySpinners).Visibility = ViewStates.Gone;

            ProfileFragment.SetupWorkPeriods(Activity, _sWorkPeriod, _sWeekStart);

            // The picker reads the current _worktime and writes the picked time back as minutes,
            // so 7 hours 30 minutes becomes 7 * 60 + 30 = 450.
            SetOnClickTimePicker(this, App.ContainerScope.ServiceProvider.GetService<IPreferenceStore>(), _bProfileWorktime, () =>
            {
                return _worktime;
            }, x =>
            {
                _worktime = x.hours * 60 + x.minutes;
            }, false);

            return view;
        }

        /// <summary>
        /// Uses the spinners bound in OnCreateView, so it must be called after the view is created.
        /// The spinner lists the identity's profiles sorted by name, and each item carries the
        /// profile's Guid.
        /// </summary>
        public void LoadData(Guid appNotificationEntityId)
        {
            _appNotificationEntityId = appNotificationEntityId;

            var identity = App.ContainerScope.ServiceProvider.GetService<Identity>();

            var data = identity.Profiles.Select(p => new SimpleSpinnerItem<Guid>
            {
                Name = p.Name,
                Value = p.ProfileGuid,
            }).OrderBy(p => p.Name).ToList();

            var adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, data);
            _sProfiles.Adapter = adapter;

            // Each index picks an entry in the lists that ProfileFragment.SetupWorkPeriods loaded
            // into these spinners.
            var isAngloAmerican = CalendarHelper.IsAngloAmerican(null);
            _sWorkPeriod.SetSelection(isAngloAmerican ? 2 : 0);
            _sWeekStart.SetSelection(isAngloAmerican ? 6 : 0);
        }

        /// <summary>
        /// Returns true only when the remote send reports success. It returns false when no
        /// existing profile is selected, when validation fails, or when the send fails. Every path
        /// after the selection check shows a dialog.
        /// </summary>
        private async Task<bool> ConnectProfile(bool isNewProfile)
        {
            var selectedProfile = _sProfiles.SelectedItem as SimpleSpinnerItem<Guid>;
            if (!isNewProfile && selectedProfile == null)
                return false;

            // A new profile gets its id generated here, so the command carries the id the profile
            // will use.
            var profileId = isNewProfile ? MassTransit.NewId.NextGuid() : selectedProfile.Value;

            var bus = App.ContainerScope.ServiceProvider.GetService<IBus>();
            var identity = App.ContainerScope.ServiceProvider.GetService<Identity>();

            var cmd = new ConfirmCompanyInvitationCommand
            {
                Email = identity.Account.Email,
                ProfileId = profileId.ToString(),
                AppNotificationEntityId = _appNotificationEntityId,
            };

            if (isNewProfile)
            {
                cmd.NewProfileName = _etProfileName.Text;
                cmd.NewProfileWorktime = _worktime;

                // The country and currency come from the device's default locale rather than from
                // a user choice.
                cmd.NewProfileCountry = Java.Util.Locale.Default.ISO3Country;
                cmd.NewProfileCurrency = Java.Util.Currency.GetInstance(Java.Util.Locale.Default).CurrencyCode;

                // Validation runs only for new profiles and stops before anything is sent, so the
                // user can correct the name and retry.
                if (string.IsNullOrWhiteSpace(cmd.NewProfileName))
                {
                    ShowDialog(Activity, Resource.String.ex_02025);
                    return false;
                }

                // Names longer than BaseConfig.PROFILE_NAME_LIMIT are rejected with their own
                // message.
                if (cmd.NewProfileName.Length > BaseConfig.PROFILE_NAME_LIMIT)
                {
                    ShowDialog(Activity, Resource.String.ex_02026);
                    return false;
                }
            }

            var result = await bus.SendRemoteAsync(cmd);

            if (result)
            {
                ShowDialog(Activity, isNewProfile ? Resource.String.copro_02002 : Resource.String.copro_02003);
            }
            else
            {
                ShowDialog(Activity, Resource.String.ge_02017);
            }

            return result;
        }

        /// <summary>
        /// Attaches the selected existing profile. On failure the screen stays open after the error
        /// dialog so the user can try again.
        /// </summary>
        private async void OnConfirmButtonClick(object sender, EventArgs e)
        {
            var result = await ConnectProfile(false);

            if (result)
                (Activity as MainActivity)?.GoBack();
        }

        /// <summary>
        /// Creates a new profile from the name and work time fields and leaves the screen only on
        /// success.
        /// </summary>
        private async void OnAddButtonClick(object sender, EventArgs e)
        {
            var result = await ConnectProfile(true);

            if (result)
                (Activity as MainActivity)?.GoBack();
        }
    }
}
