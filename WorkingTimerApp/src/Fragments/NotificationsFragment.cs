/*
 * Shows the user's app notifications in a RecyclerView, with an empty-state view and a spinning
 * loader. LoadData first renders what the store already holds, then calls ReloadData and renders
 * again when that returns a non-empty id. LoadData needs OnCreateView to have run, because it uses
 * the views and adapter created there. Tapping an item may open a details screen, and closing one
 * deletes it remotely, then locally, then reloads the list. View changes are posted to the UI
 * thread and are skipped when the fragment has no activity.
 */
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Fragment.App;
using System.Threading.Tasks;
using WorkingTimer.App.Adapters;
using System.Collections.Generic;
using Android.Content;
using WorkingTimer.SharedObjects.Auth;
using LorneVex.Core.Mobile.Interfaces;
using AndroidX.RecyclerView.Widget;
using System;
using WorkingTimer.Core.ViewModels;
using WorkingTimer.AndroidCommon;
using System.Linq;
using WorkingTimer.SharedLogic.Providers;
using Microsoft.Extensions.DependencyInjection;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.Core.Commands;
using WorkingTimer.App.Extensions;
using LorneVex.Core.Models;
using WorkingTimer.Core.Events.Profile;

namespace WorkingTimer.App.Fragments
{

    public class NotificationsFragment : Fragment
    {
        private NotificationsAdapter _adapter;
        private RecyclerView _rvItems;
        private View _vEmpty;
        private ImageView _ivLoader;

        private IAppNotificationStore _store;
        /// <summary>
        /// Each service is resolved from the app container on first use and cached in its backing
        /// field.
        /// </summary>
        private IAppNotificationStore Store => _store ?? (_store = App.ContainerScope.GetInstance<IAppNotificationStore>());
        private ObservableProvider _obsProvider;
        private ObservableProvider ObsProvider => _obsProvider ??= App.ContainerScope.GetInstance<ObservableProvider>();
        private IBus _bus;
        private IBus Bus => _bus ?? (_bus = App.ContainerScope.GetInstance<IBus>());

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.fragment_notifications, container, false);
            _rvItems = view.FindViewById<RecyclerView>(Resource.Id.rvNotifications);
            _vEmpty = view.FindViewById(Resource.Id.vEmpty);

            _ivLoader = view.FindViewById<ImageView>(Resource.Id.ivLoaderNotifications);
            // Starts empty; the two callbacks handle a tap on an item and its close action, both
            // keyed by the notification's entity id.
            _adapter = new NotificationsAdapter(Activity, new List<AppNotificationViewModel>(), async (a) => await HandleNotificationAction(a), async (a) => await HandleNotificationCloseAction(a));
            _rvItems.SetAdapter(_adapter);
            var layoutManager = new LinearLayoutManager(Activity, RecyclerView.Vertical, false);
            _rvItems.SetLayoutManager(layoutManager);

            return view;
        }

        public async Task LoadData()
        {
            var notifications = await Store.Get();
            UpdateUIWithData(notifications);
            Activity?.RunOnUiThread(() => 
            {
                _ivLoader.StartAnimation(AnimationUtils.LoadAnimation(Activity, Resource.Animation.loader_ccw));
                _ivLoader.Visibility = ViewStates.Visible;
            });

            try
            {
                // A non-empty id is saved as the last read notification id, and the list is read
                // and rendered again; Guid.Empty leaves the first rendering in place.
                var lastNotificationId = await Store.ReloadData();
                if (lastNotificationId != Guid.Empty)
                {
                    this.GetService<IPreferenceStore>().SetValue("lastReadNotificationId", lastNotificationId.ToString());
                    var models = await Store.Get();
                    UpdateUIWithData(models);
                }
            }
            finally
            {
                // Runs even if the reload throws, so a failed reload still hides the loader.
                Activity?.RunOnUiThread(() =>
                {
                    _ivLoader.Visibility = ViewStates.Gone;
                    _ivLoader.ClearAnimation();
                });
            }
        }

        private void UpdateUIWithData(ICollection<AppNotificationViewModel> notifications)
        {
            // Unread items come first because false sorts before true, and each group runs from
            // oldest to newest timestamp: unread 10:00, read 09:00 and unread 08:00 become unread
            // 08:00, unread 10:00, read 09:00. The array is built before posting to the UI thread.
            var models = notifications.OrderBy(x => x.IsRead).ThenBy(x => x.Timestamp).ToArray();
            Activity?.RunOnUiThread(() =>
            {
                _adapter.Data.Clear();
                _adapter.Data.AddRange(models);
                _adapter.NotifyDataSetChanged();

                // Exactly one of the empty view and the list is visible.
                var isEmpty = models.Length == 0;
                _vEmpty.Visibility = isEmpty ? ViewStates.Visible : ViewStates.Gone;
                _rvItems.Visibility = isEmpty ? ViewStates.Gone : ViewStates.Visible;


            });
        }

        private async Task HandleNotificationAction(Guid entityId)
        {
            var models = await Store.Get();
            var model = models.Where(x => x.EntityId == entityId).FirstOrDefault();
            // Unknown or already read notifications do nothing.
            if (model == null || model.IsRead)
            {
                return;
            }

            // Only this event type has a screen to open, and it is shown with the entity id.
            if (model.SourceEventType == "CompanyEmployeeInvited")
            {
                await ObsProvider.ShowScreen(Screens.CompanyEmployeeDetailsActivity, entityId);
            }
        }

        private async Task HandleNotificationCloseAction(Guid entityId)
        {
            
            // Deletes on the server first; the local copy is removed and the whole list reloaded
            // only when that succeeds, otherwise an error dialog appears and the list is
            // unchanged.
            var result = await Bus.SendRemoteAsync(new NotificationDeleteCommand() { EntityId = entityId });
            if (result)
            {
                await Store.Delete(entityId);
                await LoadData();
            }
            else
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.Oops_something_went_wrong);
            }
        }
    }
}
