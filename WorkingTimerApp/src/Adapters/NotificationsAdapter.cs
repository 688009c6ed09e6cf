/*
 * Binds a RecyclerView list of notification view models. Each row shows a title, the message, a
 * short date-time built from a Unix-millisecond timestamp, and a new or viewed status. The arrow
 * tint follows the same status: green for unread, gray for read. Each holder attaches its click
 * handlers once, at creation, and binding only updates the holder's EntityId. A tap then always
 * reports the id of the notification the row currently shows. Data is exposed so the owner can
 * change the list and notify the adapter itself.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Threading.Tasks;

using WorkingTimer.AndroidCommon;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.Core.ViewModels;

namespace WorkingTimer.App.Adapters
{
    public class NotificationsAdapter: RecyclerView.Adapter
    {
        private readonly Context _context;
        private readonly Func<Guid, Task> _onItemClick;
        private readonly Func<Guid, Task> _onItemDeleteClick;

        private readonly Color _colorGray;
        private readonly Color _colorGreen;

        public System.Collections.Generic.List<AppNotificationViewModel> Data { get; }

        public override int ItemCount => Data.Count;


        public NotificationsAdapter(Context context,
            System.Collections.Generic.List<AppNotificationViewModel> data,
            Func<Guid, Task> onItemClick,
            Func<Guid, Task> onItemDeleteClick)
        {
            _context = context;
            Data = data;
            _onItemClick = onItemClick;
            _onItemDeleteClick = onItemDeleteClick;

            // Both colors are loaded once here rather than on every bind.
            _colorGray = context.LoadColor(Resource.Color.icon_gray);
            _colorGreen = context.LoadColor(Resource.Color.icon_chart);
        }


        public override void OnBindViewHolder(RecyclerView.ViewHolder h, int position)
        {
            var viewHolder = (NotificationViewHolder)h;
            var item = Data[position];

            // Must be set on every bind, because the holder's handlers read it at click time and
            // the holder may be recycled for another item.
            viewHolder.EntityId = item.EntityId;
            viewHolder.TvTitle.Text = item.Title;
            viewHolder.TvContent.Text = item.Message;
            // The timestamp is read as milliseconds since the Unix epoch and formatted with short
            // date and time styles. A null result becomes an empty string.
            viewHolder.TvSenderAndDate.Text = DateTimeUtils.FormatDateTime(DateTimeOffset.FromUnixTimeMilliseconds(item.Timestamp), Java.Text.DateFormat.Short, Java.Text.DateFormat.Short) ?? "";
            // The status string is lowercased; if the context or resources are missing, the label
            // is left empty.
            viewHolder.TvStatus.Text = _context?.Resources?.GetString(item.IsRead ? Resource.String.notification_viewed : Resource.String.notification_new)?.ToLower() ?? string.Empty;
            viewHolder.IbArrow.SetColorFilter(item.IsRead ? _colorGray : _colorGreen);
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.item_notification, parent, false);

            return new NotificationViewHolder(view, _onItemClick, _onItemDeleteClick);
        }
    }

    public class NotificationViewHolder : RecyclerView.ViewHolder
    {
        public Guid EntityId { get; set; }

        public TextView TvTitle { get; }
        public TextView TvSenderAndDate { get; }
        public TextView TvStatus { get; }
        public TextView TvContent { get; }
        public ImageButton IbArrow { get; }


        public NotificationViewHolder(View view, Func<Guid, Task> onClick, Func<Guid, Task> onDelete) : base(view)
        {
            TvTitle = view.FindViewById<TextView>(Resource.Id.notifyTitle);
            TvSenderAndDate = view.FindViewById<TextView>(Resource.Id.notifySenderAndDate);
            TvStatus = view.FindViewById<TextView>(Resource.Id.notifyStatus);
            TvContent = view.FindViewById<TextView>(Resource.Id.notifyContent);
            IbArrow = view.FindViewById<ImageButton>(Resource.Id.btnArrow);

            // The whole row and the arrow button both trigger the same open callback. The delete
            // button triggers its own callback, each with the current EntityId.
            view.Click += async (a, b) => await onClick(EntityId);
            view.FindViewById(Resource.Id.btnArrow).Click += async (a, b) => await onClick(EntityId);
            view.FindViewById(Resource.Id.btnDelete).Click += async (a, b) => await onDelete(EntityId);
        }
    }
}
