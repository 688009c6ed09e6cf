/*
 * Lists profiles in the right-side menu, showing each profile's name and, when present, its
 * company name. A tap selects the profile through the activity, and a long tap opens its edit
 * screen. The row stores the profile id in its Tag, so the handlers attached at inflation always
 * act on the profile the row currently shows. SetItems swaps the list and redraws.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

using Java.Lang;

using System;
using System.Collections.Generic;

using WorkingTimer.App.Models;

namespace WorkingTimer.App.Adapters
{
	public class MenuRightAdapter: BaseAdapter
	{
		private readonly MainActivity _activity;
		private readonly LayoutInflater _inflater;

		private List<ProfileListItem> _items;

		// ----------------------------------------------------------------------------------------
		//       CONSTRUCTOR
		// ----------------------------------------------------------------------------------------
		public MenuRightAdapter(MainActivity activity, List<ProfileListItem> items)
		{
			_activity = activity;
			_inflater = (LayoutInflater)activity.GetSystemService(Context.LayoutInflaterService);
			_items = items;
		}

		/// <summary>
		/// Replaces the list reference and calls NotifyDataSetChanged so the ListView rebinds its
		/// visible rows.
		/// </summary>
		public void SetItems(List<ProfileListItem> items)
		{
			_items = items;
			NotifyDataSetChanged();
		}

		// ----------------------------------------------------------------------------------------
		#region Overrides

		public override int Count 
		{
			get { return _items.Count; }
		}


		public override Java.Lang.Object GetItem (int position) 
		{
			return _items [position];
		}


		public override long GetItemId (int position) 
		{
			// Always 0; the profile id travels in the row's Tag instead.
			return 0;
		}


		public override View GetView (int i, View vi, ViewGroup viewGroup)
		{
			if (vi == null)
			{
				vi = _inflater.Inflate(Resource.Layout.item_right_menu, null);

				// Both handlers cast Tag to long and ignore ids of zero or less. A row whose
				// profile has no positive id therefore does nothing when tapped or long-pressed.
				vi.LongClick += async (o, a) => 
				{
					long id = (long)(o as View).Tag;
					if (id > 0) await _activity?.ShowEditProfileScreen(id);
				};
				vi.Click += async (o, a) => 
				{
					long id = (long)(o as View).Tag;
					if (id > 0) await _activity?.SelectProfile(id);
				};
			}

			var profile = _items [i];
			
			// профиль
			TextView tvProfName = vi.FindViewById<TextView>(Resource.Id.textProfile);
			tvProfName.Text = profile.Name;

			// описание профиля
			TextView tvProfDesc = vi.FindViewById<TextView>(Resource.Id.textDescription);
			if (string.IsNullOrWhiteSpace(profile.CompanyName))
			{
				// Recycled rows may have been shown with a company before, so both branches set
				// Visibility explicitly.
				tvProfDesc.Visibility = ViewStates.Gone;
			}
			else
			{
				tvProfDesc.Text = profile.CompanyName;
				tvProfDesc.Visibility = ViewStates.Visible;
			}

			// Set after binding on every call, so the handlers attached at inflation read the id
			// of the current profile.
			vi.Tag = profile.Id;

			return vi;
		}

		#endregion Overrides
		// ----------------------------------------------------------------------------------------
	}
}
