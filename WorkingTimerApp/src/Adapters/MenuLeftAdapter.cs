/*
 * Fills the rows of the left-side menu from a list of MenuLeftItem, drawing each icon and label in
 * one tint color loaded from resources. A tapped row reports its position to the onClick callback.
 * Each row view stores its position in its Tag, and the click handler reads it back when the row
 * is tapped.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Java.Lang;

using System;
using System.Collections.Generic;
using WorkingTimer.AndroidCommon;
using WorkingTimer.App.Models;

namespace WorkingTimer.App.Adapters
{
	// Адаптер для левого меню, здесь просто некоторое заполнение списка айтемов
	public class MenuLeftAdapter : BaseAdapter
	{
		private LayoutInflater	_inflater		= null;
		private Resources		_resources		= null;

		private List<MenuLeftItem> _items		= null;
		private readonly Action<int> _onClick	= null;

		/// <summary>
		/// The default is replaced in the constructor by the "about" color resource.
		/// </summary>
		private Color _tintColor				= Color.DarkGray;

		public MenuLeftAdapter(MainActivity activity, List<MenuLeftItem> items, Action<int> onClick)
		{
			_inflater	= (LayoutInflater)activity.GetSystemService(Context.LayoutInflaterService);
			_resources	= activity.Resources;
			_items		= items;
			_onClick	= onClick;
			_tintColor	= activity.LoadColor(Resource.Color.about);
		}

		// ----------------------------------------------------------------------------------------
		#region Overrides

		public override int Count
		{
			get	{ return _items.Count; }
		}


		public override Java.Lang.Object GetItem(int position)
		{
			return _items[position];
		}


		/// <summary>
		/// Every row reports id 0; rows are told apart by the position kept in Tag, not by this id.
		/// </summary>
		public override long GetItemId(int i)
		{
			return 0;
		}


		public override View GetView(int i, View view, ViewGroup viewGroup)
		{
			bool isNew = (view == null);

			if (isNew)
			{
				// The handler is attached only when a row view is first inflated. Attaching it
				// again on every bind would stack duplicate handlers on recycled views.
				view		= _inflater.Inflate(Resource.Layout.item_left_menu, null);

				// добавляем обработчик потому что у вьюх полученных из адаптера не возник бы события
				// т.к. они находятся внутри лайаута (колличество таких событий прогрессирует)
				view.Click += (o, _) => { _onClick?.Invoke( (int)(o as View).Tag); };
			}

			// Rewritten on every bind, so a recycled view reports the position it currently shows,
			// not the one it was created for.
			view.Tag	= i;

			MenuLeftItem item = _items[i];

			// icon
			ImageView icon = view.FindViewById<ImageView>(Resource.Id.iconMenu);
			icon.SetImageResource(item.IconRes);
			icon.SetColorFilter(_tintColor);

			// text
			TextView text = view.FindViewById<TextView>(Resource.Id.textMenu);
			text.SetTextColor(_tintColor);
			text.Text = _resources.GetString(item.TextRes);

			return view;
		}

		#endregion Overrides
		// ----------------------------------------------------------------------------------------
	}
}
