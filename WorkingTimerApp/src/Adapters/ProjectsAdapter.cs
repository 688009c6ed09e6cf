/*
 * Binds a list of projects to RecyclerView rows. OnCreateViewHolder inflates a row and builds a
 * ProjectViewHolder that holds the click callback. OnBindViewHolder then fills that holder with
 * the item at the given position: its id, name, deadline text and colour, budget and archived
 * badge. The three colours are read once in the constructor. The budget is formatted with whatever
 * profile the identity has selected at bind time.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.AndroidCommon;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.Core.Models;
using WorkingTimer.SharedObjects.Auth;

namespace WorkingTimer.App.Adapters
{
    /// <summary>
    /// Adapter for the project list. It shows the deadline, the budget in the selected profile's
    /// currency, and whether the project is archived.
    /// </summary>
    public class ProjectsAdapter: RecyclerView.Adapter
    {
        private readonly Context _context;
        private readonly Identity _identity;
        private readonly Func<Guid, Task> _onItemClick;

        /// <summary>
        /// Neutral, warning and success colours, loaded from resources once per adapter and reused
        /// on every bind.
        /// </summary>
        private readonly Color colorText;
        private readonly Color colorRed;
        private readonly Color colorGreen;

        /// <summary>
        /// The caller's list is kept by reference, not copied, so edits to it show only after the
        /// owner notifies the adapter.
        /// </summary>
        public List<Project> Data { get; }

        public override int ItemCount => Data.Count;


        public ProjectsAdapter(Context context, Identity identity, List<Project> data, Func<Guid, Task> onItemClick)
        {
            _context = context;
            _identity = identity;
            Data = data;
            _onItemClick = onItemClick;

            colorText = new Color(ContextCompat.GetColor(context, Resource.Color.green_grey));
            colorRed = new Color(ContextCompat.GetColor(context, Resource.Color.radio_warning));
            colorGreen = new Color(ContextCompat.GetColor(context, Resource.Color.radio_success));
        }


        public override void OnBindViewHolder(RecyclerView.ViewHolder h, int position)
        {
            var viewHolder = (ProjectViewHolder)h;
            var item = Data[position];

            // The id is rebound with each item, so the holder's single click handler reports the
            // row now shown.
            viewHolder.EntityId = item.EntityId;
            viewHolder.TvName.Text = item.Name;

            if (!item.Deadline.HasValue)
            {
                // The colour is reset here because a recycled holder may still carry the red or
                // green of an earlier row.
                viewHolder.TvDeadline.SetTextColor(colorText);
                viewHolder.TvDeadline.Text = _context?.Resources?.GetString(Resource.String.projects_no_deadline);
            }
            else
            {
                // Whole days until the deadline, truncated toward zero: 36 hours ahead gives 1,
                // and 12 hours past gives 0, which is still shown in green.
                var diff = (item.Deadline.Value - DateTimeOffset.UtcNow).Days;
                // Both date and time use the medium style, and the day count is appended after
                // them.
                var dt = DateTimeUtils.FormatDateTime(item.Deadline.Value, Java.Text.DateFormat.Medium, Java.Text.DateFormat.Medium);

                // Archived projects show only the date, with no day count, in the neutral colour.
                if (!item.IsArchived)
                    dt += $" ({diff}{_context?.Resources?.GetString(Resource.String.text_day)})";

                viewHolder.TvDeadline.Text = dt;
                // A deadline in the past is red, one still ahead is green.
                viewHolder.TvDeadline.SetTextColor(item.IsArchived ? colorText : diff < 0 ? colorRed : colorGreen);
            }

            // With no budget, a resource string is shown. Otherwise the amount goes through the
            // money formatter with the selected profile, which may be null if nothing is selected.
            viewHolder.TvBudget.Text = !item.Budget.HasValue 
                    ? _context?.Resources?.GetString(Resource.String.projects_no_budget)
                    : LocalFormatUtils.FormatMoney(_identity.SelectedProfile, item.Budget.Value);

            // Visibility is set in both branches so a recycled row never keeps the badge of an
            // archived project.
            viewHolder.TvArchived.Visibility = item.IsArchived ? ViewStates.Visible : ViewStates.Gone;
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.item_project, parent, false);

            return new ProjectViewHolder(view, _onItemClick);
        }
    }

    public class ProjectViewHolder : RecyclerView.ViewHolder
    {
        public Guid EntityId { get; set; }

        public TextView TvName { get; }
        public TextView TvBudget { get; }
        public TextView TvDeadline { get; }
        public TextView TvArchived { get; }


        public ProjectViewHolder(View view, Func<Guid, Task> onClick) : base(view)
        {
            TvName = view.FindViewById<TextView>(Resource.Id.tvProjectName);
            TvBudget = view.FindViewById<TextView>(Resource.Id.tvProjectBudget);
            TvDeadline = view.FindViewById<TextView>(Resource.Id.tvProjectDeadline);
            TvArchived = view.FindViewById<TextView>(Resource.Id.tvProjectArchived);

            // EntityId is read when the tap happens, so the handler added once stays right after
            // the holder is rebound.
            view.Click += async (a, b) => await onClick(EntityId);
        }
    }
}
