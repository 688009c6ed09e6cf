/*
 * Shows a list of period summaries (PeriodListItem) for YearFragment, with one row per item, in
 * one of two layouts. On every bind it reads the current profile through the supplied getter. If
 * the profile is a project, only the compact project block is filled: name, money and worked
 * hours. Otherwise the full block shows working days, planned hours, vacations, overtime and its
 * transfers, plus an optional progress bar. Zero amounts appear as "-", and hour and day values
 * get localized suffixes built once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Runtime;
using Android.Views;
using Android.Widget;

using Java.Util;

using WorkingTimer.App.Fragments;
using WorkingTimer.App.Utils;
using WorkingTimer.App.Models;

using AdapterView = Android.Widget.AdapterView;
using FormatUtils = WorkingTimer.App.Utils.FormatUtils;
using WorkingTimer.App.Helpers;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.App.Adapters
{
	class MonthsListAdapter: Android.Widget.BaseAdapter
	{
		private MainActivity activity;
		private List<PeriodListItem> data;

        /// <summary>
        /// Called at the start of every GetView, so a profile change takes effect on the next bind
        /// without rebuilding the adapter.
        /// </summary>
        private readonly Func<Profile> _profileGetter;

		private readonly LayoutInflater _inflater;

        /// <summary>
        /// Both hold a leading space so they can be appended directly after a number.
        /// </summary>
        private string sDay, sHours;

        // ------------------------------------------------------------------------
        public MonthsListAdapter(YearFragment owner, Func<Profile> profileGetter)
        {
	        if (owner == null) throw new ArgumentNullException(nameof(owner));
            // The cast requires the fragment to be hosted by MainActivity.
            activity = (MainActivity)owner.Activity;
            data = new List<PeriodListItem>();
            sDay = " " + owner.Activity?.Resources?.GetString(Resource.String.text_day);
            sHours = " " + owner.Activity?.Resources?.GetString(Resource.String.text_hours2);
            _profileGetter = profileGetter;
            _inflater = LayoutInflater.FromContext(activity);
        }

		// ----------------------------------------------------------------------------------------
		private Currency GetCurrencyFormat(Profile profile)
		{
			try
			{
				// With no currency code set on the profile, the default locale's currency is used.
				// Otherwise the first available currency whose code equals the stored one is
				// returned, or null if none matches. Any exception falls back to the currency of
				// Locale.Germany.
				return string.IsNullOrEmpty(profile?.Currency)
					? Currency.GetInstance(Locale.Default)
					: Currency.AvailableCurrencies.FirstOrDefault(c => c.CurrencyCode.Equals(profile.Currency));
			}
			catch
			{
			}

			return Currency.GetInstance(Locale.Germany);
		}

		// ----------------------------------------------------------------------------------------
		//       OVERRIDES
		// ----------------------------------------------------------------------------------------
		public override int Count => data.Count;

        /// <summary>
        /// Replaces the backing list reference but does not call NotifyDataSetChanged itself.
        /// </summary>
        public void AddItems(List<PeriodListItem> data)
        {
            this.data = data;
        }


		public override Java.Lang.Object GetItem (int position)
		{
			return data [position];
		}


		public override long GetItemId (int position)
		{
			return 0;
		}


		public override View GetView(int position, View vi, ViewGroup viewGroup)
		{
			Profile profile = _profileGetter();

			if (vi == null)
			{
				vi = _inflater.Inflate(Resource.Layout.full_list_child, null);
			}

			// set child views
			var isProject    = profile.IsProject;
			var projectView  = vi.FindViewById(Resource.Id.scroll_project);
            // Both containers exist in every row, and exactly one is made visible. Recycled rows
            // therefore need both set on every bind.
            projectView.Visibility = isProject ? ViewStates.Visible : ViewStates.Gone;
            vi.FindViewById(Resource.Id.child_contents).Visibility = isProject ? ViewStates.Gone : ViewStates.Visible;

			var item     = data[position];
			var money    = LocalFormatUtils.FormatMoney(profile, (decimal)item.Money);
			// Zero hours show as "-"; any other value is formatted by Time2String and followed by
			// the hours suffix.
			var worked   = item.WorkedHours == 0 ? "-" : FormatUtils.Time2String(item.WorkedHours, false,false) + sHours;

			if (isProject)
			{
				projectView.FindViewById<TextView>(Resource.Id.projectName).Text = item.Name;
				projectView.FindViewById<TextView>(Resource.Id.projectMoney).Text = money;
				projectView.FindViewById<TextView>(Resource.Id.childWorkedHours).Text = worked;

				// Returns early, so the non-project fields below keep whatever a previous bind
				// left in them. They are hidden in this mode.
				return vi;
			}

            SetTextToView(Resource.Id.textName,          item.Name,   vi);
			SetTextToView(Resource.Id.textMoney,         money,         vi);
			SetTextToView(Resource.Id.childWorkedHours,  worked,  vi);

			// When the hours with updates differ from the base hours, both are shown. For example,
			// 160 base and 168 updated give "168 (160)" followed by the hours suffix; equal values
			// show a single number.
			var busyHours      = (item.WorkingHours == 0) ? "-" :
				(item.WorkingHours != item.WorkingHoursWithUpdates) ? $"{item.WorkingHoursWithUpdates} ({item.WorkingHours}) {sHours}" : (item.WorkingHours + sHours);

			var vacations      = CalendarHelper.FormatVacations(profile, activity, item.Vacation, false);
			var overtime       = item.Overtime == 0 ? "-" : FormatUtils.Time2String(item.Overtime, false,false) + sHours;
			var toOvertime     = item.TransferredOvertimeTo == 0 ? "-" : FormatUtils.Time2String(item.TransferredOvertimeTo, false,false) + sHours;
			var fromOvertime   = item.TransferredOvertimeFrom == 0 ? "-" : FormatUtils.Time2String(item.TransferredOvertimeFrom, false,false) + sHours;

			SetTextToView(Resource.Id.childWorkingDays, item.WorkingDays + sDay, vi);
			SetTextToView(Resource.Id.childWorkingHours, busyHours, vi);
			SetTextToView(Resource.Id.childVacations,   vacations, vi);
			SetTextToView(Resource.Id.childOvertime,    overtime, vi);
			SetTextToView(Resource.Id.childToOvertime,  toOvertime, vi);
			SetTextToView(Resource.Id.childFromOvertime,fromOvertime, vi);

			ProgressBar progress = vi.FindViewById<ProgressBar>(Resource.Id.projectProgresBar);
			// The progress views are optional in the layout, so each is set only if it is found.
			if (progress != null)
				progress.Progress = item.Progress;

			TextView tvPrgLabel = vi.FindViewById<TextView>(Resource.Id.projectPercentLabel);
			if (tvPrgLabel != null)
				tvPrgLabel.Text = string.Format("{0}%", item.Progress);

			return vi;
		}

		/// <summary>
		/// Skips silently when the parent is null or has no TextView with that id.
		/// </summary>
		private void SetTextToView(int id, string text, View parent)
		{
			if (parent == null)
				return;

			TextView tv = parent.FindViewById<TextView>(id);
			if (tv != null) tv.Text = text;
		}
	}
}
