/*
 * Serves the three pages of the first-run setup pager. Every page inflates the same layout, and
 * binding shows only the screen that matches the position. Page 0 gets the advance callback. Page
 * 1 reads the draft profile stored as JSON under "init_new_user", prepares the spinners and the
 * work-time picker, and keeps its holder. Page 2 wires the done action. SaveProfile reads the kept
 * page-1 holder, checks the name and wage, and writes the profile back under the same key, so page
 * 1 must have been bound before it is called.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using LorneVex.Core.Mobile.Interfaces;
using Newtonsoft.Json;
using WorkingTimer.App.Fragments;
using WorkingTimer.App.Helpers;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.SharedObjects.Models;
using Resource = WorkingTimer.App.Resource;
using WorkingTimerApp.Core;

namespace WorkingTimer.App.Adapters
{
  public class InitSetupSlidesAdapter : RecyclerView.Adapter
  {
    /// <summary>
    /// Matches the three screens that OnBindViewHolder switches between, one per position 0 to 2.
    /// </summary>
    const int PAGES_COUNT = 3;

    private readonly Fragment _owner;
    private readonly IPreferenceStore _prefsStore;

    private readonly Action _moveNext;
    private readonly Func<Task> _onDone;
    /// <summary>
    /// A single stored delegate, so the page-2 bind can remove the same instance it added earlier;
    /// a fresh lambda would never match on removal.
    /// </summary>
    private readonly EventHandler _onDoneClick;

    /// <summary>
    /// Set when page 1 binds; SaveProfile reads the name, wage and spinner values from it.
    /// </summary>
    private InitSetupSlideViewHolder _dataProfileHolder;
    public override int ItemCount => PAGES_COUNT;

    /// <summary>
    /// Work time in minutes, 480 being 8 hours. The picker writes hours*60+minutes, so 7:30 gives
    /// 450. The page-1 bind does not load it from the stored profile.
    /// </summary>
    private int _worktime = 8 * 60;

    public InitSetupSlidesAdapter(Fragment owner, IPreferenceStore prefsStore, Action moveNext, Func<Task> onDone)
    {
      _owner = owner;
      _prefsStore = prefsStore;
      _moveNext = moveNext;
      _onDone = onDone;
      _onDoneClick = async (a, b) => await _onDone.Invoke();
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder h, int position)
    {
      var holder = (InitSetupSlideViewHolder) h;

      holder.Screen1.Visibility = position == 0 ? ViewStates.Visible : ViewStates.Gone;
      holder.Screen2.Visibility = position == 1 ? ViewStates.Visible : ViewStates.Gone;
      holder.Screen3.Visibility = position == 2 ? ViewStates.Visible : ViewStates.Gone;

      if (position == 0)
      {
        holder.MoveNext = _moveNext;
      }

      if (position == 1)
      {
        // Both spinners go through ProfileFragment.SetupWorkPeriods before their selections are
        // set below.
        ProfileFragment.SetupWorkPeriods(_owner.Activity, holder.SpinnerWorkPeriod, holder.SpinnerWeekStart);

        var profile = GetStoredprofile();
        // A stored Worktime of 0 hides the work-hours controls and forces _worktime to 0, so
        // SaveProfile then stores 0.
        if (profile.Worktime > 0)
        {

          holder.BtnWorkHours.Visibility = ViewStates.Visible;
          holder.TvWorkHours.Visibility = ViewStates.Visible;

          ViewUtils.SetOnClickTimePicker(_owner, _prefsStore, holder.BtnWorkHours,
            () => _worktime,
            s => _worktime = s.Item1 * 60 + s.Item2, false);

          var isAngloAmerican = CalendarHelper.IsAngloAmerican(profile);

          // SaveProfile maps work-period position 2 to a 7-day period, and it stores the
          // week-start position 6 directly as WeekStartDay. Position 0 gives period 0 and day 0.
          holder.SpinnerWorkPeriod.SetSelection(isAngloAmerican ? 2 : 0);
          holder.SpinnerWeekStart.SetSelection(isAngloAmerican ? 6 : 0);
        }
        else
        {
          holder.BtnWorkHours.Visibility = ViewStates.Gone;
          holder.TvWorkHours.Visibility = ViewStates.Gone;

          _worktime = 0;
        }
        _dataProfileHolder = holder;
      }

      if (position == 2)
      {
        // Runs on every bind, so the handler is removed before it is added again.
        var createWorkEvent = holder.Screen3.FindViewById(Resource.Id.ll_create_work_event);
        createWorkEvent.Click -= _onDoneClick;
        createWorkEvent.Click += _onDoneClick;
      }
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
      // attachToRoot is false because the RecyclerView attaches the item view itself.
      var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.View_InitSetupSlide, parent, false);
      return new InitSetupSlideViewHolder(view, _prefsStore);
    }

    /// <summary>
    /// Returns an empty string once the profile is saved, or else a localized message for the first
    /// failed check: empty name, then name too long, then wage not a number. On failure nothing is
    /// written, even though Worktime was already set on the local copy.
    /// </summary>
    public string SaveProfile()
    {
      var profile = GetStoredprofile();

      profile.Worktime = _worktime;
      if (!string.IsNullOrWhiteSpace(_dataProfileHolder.EtName.Text))
      {
        profile.Name = _dataProfileHolder.EtName.Text;
      }
      else
      {
        return _owner.Activity?.Resources?.GetString(Resource.String.profile_empty_name);
      }

      if (profile.Name.Length > BaseConfig.PROFILE_NAME_LIMIT)
      {
        return _owner.Activity?.Resources?.GetString(Resource.String.longer_name);
      }

      // decimal.TryParse uses the current culture, so the decimal separator follows the device
      // locale. The value is stored as a double.
      if (decimal.TryParse(_dataProfileHolder.EtWage.Text, out decimal result))
      {
        profile.CashPerHour = (double)result;
      }
      else
      {
        return _owner.Activity?.Resources?.GetString(Resource.String.hourly_wage_empty);
      }

      // Spinner position 1 gives 14, position 2 gives 7, and any other position gives 0.
      profile.WorkPeriod = _dataProfileHolder.SpinnerWorkPeriod.SelectedItemPosition == 1 ? 14
        : _dataProfileHolder.SpinnerWorkPeriod.SelectedItemPosition == 2 ? 7
        : 0;

      profile.WeekStartDay = _dataProfileHolder.SpinnerWeekStart.SelectedItemPosition;

      // Written under the key that GetStoredprofile reads, so a later bind of page 1 starts from
      // the saved values.
      _prefsStore.SetValue("init_new_user", JsonConvert.SerializeObject(profile));

      return string.Empty;
    }

    /// <summary>
    /// If nothing is stored, the empty default string deserializes to null, and a new profile with
    /// Worktime 480 is returned instead.
    /// </summary>
    private Profile GetStoredprofile()
    {

      var profileStr = _prefsStore.GetValue<string>("init_new_user", string.Empty);
      var profile = JsonConvert.DeserializeObject<Profile>(profileStr) ?? new Profile(){Worktime = 8 * 60};

      return profile;
    }
  }
}
