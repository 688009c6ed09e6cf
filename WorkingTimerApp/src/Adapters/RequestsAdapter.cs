/*
 * Binds a RecyclerView list of request view models. Each row shows the title, description, date,
 * sender and state as ready-made strings. On creation each holder gets one click handler, and
 * binding updates only the holder's EntityId, so a tap passes the current item's id to the
 * supplied callback. Data is exposed for the owner to change.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Threading.Tasks;
using WorkingTimer.AndroidCommon.Models;

namespace WorkingTimer.App.Adapters
{
    public class RequestsAdapter: RecyclerView.Adapter
    {
        private readonly Func<Guid, Task> _onItemClick;

        /// <summary>
        /// The adapter keeps this list reference, so changes to it become visible after the owner
        /// notifies the adapter.
        /// </summary>
        public System.Collections.Generic.List<RequestViewModel> Data { get; }

        public override int ItemCount => Data.Count;


        public RequestsAdapter(System.Collections.Generic.List<RequestViewModel> data, Func<Guid, Task> onItemClick)
        {
            Data = data;
            _onItemClick = onItemClick;
        }


        public override void OnBindViewHolder(RecyclerView.ViewHolder h, int position)
        {
            var viewHolder = (RequestViewHolder)h;
            var item = Data[position];

            // Rewritten on every bind, because the holder may be reused for a different request.
            viewHolder.EntityId = item.EntityId;
            viewHolder.TvTitle.Text = item.Title;
            viewHolder.TvDesc.Text = item.Description;
            viewHolder.TvDate.Text = item.Date;
            viewHolder.TvSender.Text = item.Sender;
            viewHolder.TvState.Text = item.State;
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.item_request, parent, false);

            return new RequestViewHolder(view, _onItemClick);
        }
    }

    public class RequestViewHolder: RecyclerView.ViewHolder
    {
        public Guid EntityId { get; set; }

        public TextView TvTitle { get; }
        public TextView TvDesc { get; }
        public TextView TvDate { get; }
        public TextView TvSender { get; }
        public TextView TvState { get; }

        public RequestViewHolder(View view, Func<Guid, Task> onClick) : base(view)
        {
            TvTitle = view.FindViewById<TextView>(Resource.Id.tvTitle);
            TvDesc = view.FindViewById<TextView>(Resource.Id.tvDesc);
            TvDate = view.FindViewById<TextView>(Resource.Id.tvDate);
            TvSender = view.FindViewById<TextView>(Resource.Id.tvSender);
            TvState = view.FindViewById<TextView>(Resource.Id.tvState);

            // Attached once per holder. It reads EntityId at click time rather than capturing it,
            // so a recycled row reports its current item.
            view.Click += async (a, b) => await onClick(EntityId);
        }
    }
}
