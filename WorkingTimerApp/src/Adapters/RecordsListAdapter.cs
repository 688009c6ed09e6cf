/*
 * Binds a list of RecordRowViewModel rows to recycled row views, filling in day, time and status
 * fields and showing or hiding icons per row. SetData replaces the rows and rebuilds a
 * position-to-note map, and GetView reads both to tag each day's note button. Tapping a row passes
 * the row stored in the view's Tag to the owning TableFragment's AddNewLine. The note button opens
 * MainActivity's note editor; when a note is deleted there, the matching row's note is cleared and
 * the list is redrawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using WorkingTimer.App.Fragments;
using WorkingTimer.App.Models;
using WorkingTimer.SharedObjects.Models;
using Object = Java.Lang.Object;

namespace WorkingTimer.App.Adapters
{
    class RecordsListAdapter : BaseAdapter
    {
        readonly Activity _activity;
        List<RecordRowViewModel> _data;
        /// <summary>
        /// Maps each row index to that row's Note at the time of the last SetData call; it stays
        /// null until SetData runs, and GetView checks for that.
        /// </summary>
        Dictionary<int, Note> _notes;
        TableFragment _owner;

        public RecordsListAdapter(Activity activity, TableFragment df, List<RecordRowViewModel> data)
        {
            _activity = activity;
            _owner = df;
            _data = data;

            // The inflater is created once from the activity and reused by every GetView call.
            _inflater = LayoutInflater.FromContext(_activity);
        }
        LayoutInflater _inflater;

        public int GetCount() => _data.Count;

        /// <summary>
        /// ToList hands back a new list, so callers can reorder or trim it without changing the
        /// adapter's rows, though the row objects are shared.
        /// </summary>
        public List<RecordRowViewModel> GetItems() => _data.ToList();

        /// <summary>
        /// Ids are plain positions, so they do not identify a row across SetData calls.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override int Count => _data.Count;

        public void SetData(List<RecordRowViewModel> records)
        {
            _data = records;

            // Keys are list indexes, so three rows give keys 0, 1 and 2 mapped to their notes.
            _notes = new Dictionary<int, Note>();
            for (int i = 0; i < _data.Count; i++)
            {
                _notes.Add(i, _data[i].Note);
            }

            // Makes the list redraw its visible rows through GetView.
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            // A recycled convertView is reused as is; only when none is given is a new row
            // inflated, without a parent.
            if (view == null)
                view = _inflater.Inflate(Resource.Layout.row_record_view, null);

            RecordRowViewModel item = _data[position];

            View firstPart = view.FindViewById(Resource.Id.f_record_base);
            // If the layout has no base frame, the view is returned without being filled.
            if (firstPart == null)
                return view;
            var btnEditNote = firstPart.FindViewById<Button>(Resource.Id.btnDiaryNote);

            firstPart.SetBackgroundColor(item.BackColor);

            View borderLine = view.FindViewById(Resource.Id.f_r_text_border);

            var tvDay = view.FindViewById<TextView>(Resource.Id.tvDay);
            tvDay.Text = item.Day.ToString();
            tvDay.SetTextColor(item.FontColor);

            var tvDayCode = view.FindViewById<TextView>(Resource.Id.tvDayCode);
            tvDayCode.Text = item.DayCode;
            tvDayCode.SetTextColor(item.FontColor);

            view.FindViewById(Resource.Id.ic_overnight).Visibility = item.IsOverNight ? ViewStates.Visible : ViewStates.Invisible;
            // The note icon appears only on a day's first line, and only when its note has
            // non-empty content.
            view.FindViewById(Resource.Id.ic_note).Visibility = (item.IsFirstLine && !string.IsNullOrEmpty(item.Note?.Content)) ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById(Resource.Id.ic_comment).Visibility = item.IsFirstLine && !item.IsValid ? ViewStates.Visible : ViewStates.Gone;

            if (item.IsFirstLine)
            {
                // The top row gets no separator; later first lines of a day get one above them.
                borderLine.Visibility = position == 0 ? ViewStates.Gone : ViewStates.Visible;

                btnEditNote.Tag = new RowTuple
                {
                    Note = (_notes != null && _notes.ContainsKey(position)) ? _notes[position] : null,
                    Row = item
                };
                // Removing the handler before adding it keeps a recycled button from firing once
                // for each time it was bound.
                btnEditNote.Click -= BtnEditNote_Click;
                btnEditNote.Click += BtnEditNote_Click;
            }
            else
                borderLine.Visibility = ViewStates.Gone;

            // The row is stored on the view so the click handler reads the row bound now, not the
            // one bound when the handler was attached.
            view.Tag = item;
            // The click handler is attached only to freshly inflated views, and recycled views
            // keep that single handler.
            if (convertView == null)
            {
                view.Click += async (o, a) =>
                {
                    await _owner.AddNewLine((RecordRowViewModel)(o as View).Tag);
                };
            }

            // Special rows show the symbol, time-in frame and separator and hide the normal-day
            // frame; other rows do the reverse.
            view.FindViewById(Resource.Id.tv_special_day_symbol).Visibility = item.IsSpecial ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById(Resource.Id.f_record_normal_days).Visibility = !item.IsSpecial ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById(Resource.Id.f_show_time_in).Visibility = item.IsSpecial ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById(Resource.Id.f_hours_separator).Visibility = item.IsSpecial ? ViewStates.Visible : ViewStates.Invisible;

            if (item.IsSpecial) // symbol
            {
                firstPart.FindViewById<TextView>(Resource.Id.tv_special_day_symbol).Text = item.StatusText;

                view.FindViewById<TextView>(Resource.Id.f_hours_separator).Text = "-";
            }
            else
            {
                firstPart.FindViewById<TextView>(Resource.Id.tv_time_total).Text = item.Hours;
                var tvOverTime = firstPart.FindViewById<TextView>(Resource.Id.tv_time_over);

                firstPart.FindViewById<TextView>(Resource.Id.tv_time_in).Text = item.TimeIn;
                firstPart.FindViewById<TextView>(Resource.Id.tv_time_out).Text = item.TimeOut;
                // The break column shows BackStatusText when it is set and falls back to TimeBreak
                // otherwise.
                firstPart.FindViewById<TextView>(Resource.Id.tv_time_break).Text = string.IsNullOrEmpty(item.BackStatusText) ? item.TimeBreak : item.BackStatusText;

                tvOverTime.Text = item.OverTime;
                tvOverTime.SetTextColor(item.OverTimeColor);
            }

            return view;
        }

        /// <summary>
        /// If the activity is not a MainActivity, the ?. makes the click do nothing.
        /// </summary>
        void BtnEditNote_Click(object o, EventArgs a)
        {
            var tpl = (RowTuple)(o as View).Tag;
            (_activity as MainActivity)
            ?.ShowNoteEditScreen(tpl.Note, isDelete =>
            {
                // On delete, the first row whose note Id matches the edited note has its note
                // cleared; the list is redrawn whether or not anything was deleted.
                if (isDelete && tpl != null)
                {
                    var del = _data.FirstOrDefault(d => d.Note != null && d.Note.Id == tpl.Note?.Id);
                    if (del != null)
                        del.Note = null;
                }

                NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// Returns null for every position; rows are reached through GetItems or the view Tag
        /// instead.
        /// </summary>
        public override Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in a View's Tag.
        /// </summary>
        internal class RowTuple : Object
        {
            internal Note Note { get; set; }
            internal RecordRowViewModel Row { get; set; }
        }
    }
}
