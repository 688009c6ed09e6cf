/*
 * Shows the selected profile's company and the requests tied to it. LoadData reads the profile
 * from the container scope, switches between the company panel and the no-company text, then calls
 * LoadRequests twice: first from the local data cache, then from the remote store while a spinner
 * turns. Each LoadRequests call maps requests to view models and replaces the adapter's whole list
 * on the UI thread, so the remote result overwrites the cached one. LoadData uses views found in
 * OnCreateView, so it must run after the view exists. The leave button sends a command over the
 * bus carrying the profile's company and profile ids.
 */
using Android.Views;
using AndroidX.Fragment.App;
using Android.Widget;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedLogic.Stores;
using WorkingTimer.SharedObjects.Interfaces;
using System.Linq;
using WorkingTimerApp.Core.Models;
using WorkingTimerApp.Core.Interfaces;
using System.Collections.Generic;
using WorkingTimer.AndroidCommon.Models;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Commands.Company;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.AndroidCommon;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using WorkingTimer.App.Adapters;
using AndroidX.ConstraintLayout.Widget;
using System;
using WorkingTimer.SharedObjects.Models;
using Android.Views.Animations;
using LorneVex.Core.Interfaces;

namespace WorkingTimer.App.Fragments
{

    /// <summary>
    /// The user's company: its name, the request list (cache then remote) and a leave button.
    /// </summary>
    public class CompanyFragment : Fragment
    {
        /// <summary>
        /// Key under which requests are read from DataCacheStore; only the cache path uses it.
        /// </summary>
        const string REQUESTS_COLLECTION_TYPE = "requests";
        private TextView _tvNoCompany;
        private ConstraintLayout _clCompany;
        private TextView _tvCompanyName;
        private RecyclerView _rvRequests;
        private TextView _tvNoRequests;
        private ImageView _ivLoaderAvatar;
        private ImageView _ivLoaderRequests;
        /// <summary>
        /// Created with an empty list in OnCreateView; LoadRequests refills its Data rather than
        /// building a new adapter.
        /// </summary>
        private RequestsAdapter _adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.fragment_company, container, false);
            _tvNoCompany = view.FindViewById<TextView>(Resource.Id.tvNoCompany);
            _clCompany = view.FindViewById<ConstraintLayout>(Resource.Id.clCompany);
            _tvCompanyName = view.FindViewById<TextView>(Resource.Id.tvCompanyName);
            _rvRequests = view.FindViewById<RecyclerView>(Resource.Id.rvRequests);
            _tvNoRequests = view.FindViewById<TextView>(Resource.Id.tvNoRequests);
            _ivLoaderAvatar = view.FindViewById<ImageView>(Resource.Id.ivLoaderAvatar);
            _ivLoaderRequests = view.FindViewById<ImageView>(Resource.Id.ivLoaderCompanyRequests);
            // The click event does not wait for LeaveCompany, so further taps are not blocked
            // while a leave command is in flight.
            view.FindViewById(Resource.Id.btnLeaveCompany).Click += async (a, b) =>
            {
                await LeaveCompany();
            };

            // Tapping a request does nothing; the handler completes immediately.
            _adapter = new RequestsAdapter(new List<RequestViewModel>(), (Guid requestId) =>
            {
                return Task.CompletedTask;
            });

            _rvRequests.SetAdapter(_adapter);
            return view;
        }

        public async Task LoadData()
        {
            var scope = App.ContainerScope.ServiceProvider;
            var dataCacheStore = scope.GetService<DataCacheStore>();
            var identity = scope.GetService<Identity>();
            var profile = identity.SelectedProfile;
            // Guid.Empty company id is treated as having no company.
            var hasCompany = profile.CompanyId != Guid.Empty;

            // If the fragment is detached, Activity is null and the panels keep their previous
            // visibility.
            Activity?.RunOnUiThread(() => 
            {
                _tvNoCompany.Visibility = hasCompany ? ViewStates.Gone : ViewStates.Visible;
                _clCompany.Visibility = hasCompany ? ViewStates.Visible : ViewStates.Gone;
            });
            if (hasCompany)
            {
                
                // Set directly, not through RunOnUiThread, so it relies on LoadData being called
                // on the UI thread.
                _tvCompanyName.Text = profile.CompanyName;
               // Cached requests are shown first so the list fills before the remote call.
               await LoadRequests(dataCacheStore, identity);

                // Only the remote load sits inside the try; an error from the cache load above
                // propagates to the caller.
                try
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        var anim = AnimationUtils.LoadAnimation(Activity, Resource.Animation.loader_ccw);
                        _ivLoaderRequests.StartAnimation(anim);
                        _ivLoaderRequests.Visibility = ViewStates.Visible;
                    });
                    // Remote reload errors are swallowed, leaving the cached list visible; the
                    // spinner is still cleared.
                    await LoadRequests(dataCacheStore, identity, fromRemote: true);
                }
                catch {}
                finally
                {
                    // Runs after a successful reload and after a swallowed error alike, so the
                    // spinner never stays visible.
                    Activity?.RunOnUiThread(() =>
                    {
                        _ivLoaderRequests.Visibility = ViewStates.Gone;
                        _ivLoaderRequests.ClearAnimation();
                    });
                }
            }
        }

        private async Task LoadRequests(DataCacheStore dataCacheStore, Identity identity, bool fromRemote = false)
        {
            // Both branches overwrite this, so the initial empty array is only a starting value.
            Request[] requests = Array.Empty<Request>();
            if (fromRemote)
            {
                // Without a selected profile Guid.Empty is sent as the profile id.
                var profileId = identity.SelectedProfile?.ProfileGuid ?? Guid.Empty; 
                var reqs = await App.ContainerScope.ServiceProvider.GetService<IRequestStore>().LoadMyRequestsRemote(profileId);
                requests = reqs.ToArray();
            }
            else 
            {
                var reqs = await dataCacheStore.Get<Request>(REQUESTS_COLLECTION_TYPE);
                requests = reqs.ToArray();
            }


            // For example, zero requests gives an empty model array, so the no-requests text is
            // shown and the list is hidden.
            var hasRequests = requests.Length != 0;
            // Newest first. For requests the user sent, the receiver's name is shown instead of
            // the sender's.
            var models = hasRequests ? requests.OrderByDescending(x => x.CreatedAt).Select(e => new RequestViewModel()
            {
                Date = DateTimeUtils.FormatDateTime(e.CreatedAt),
                EntityId = e.EntityId,
                Sender = e.SenderId == identity.GetUserId() ? e.ReceiverName : e.Sender,
                RequestType = e.RequestType,
                State = Activity.GetString(GetStatusDesc(e.State))
            }).ToArray() : Array.Empty<RequestViewModel>();

            // The list is cleared before adding, so a remote reload that returns nothing replaces
            // the cached items with an empty list.
            Activity?.RunOnUiThread(() =>
            {
                _adapter.Data.Clear();
                _adapter.Data.AddRange(models);
                _adapter.NotifyDataSetChanged();

                _tvNoRequests.Visibility = hasRequests ? ViewStates.Gone : ViewStates.Visible;
                _rvRequests.Visibility = hasRequests ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        /// <summary>
        /// Maps a state to a string resource id; any unlisted state falls back to Unknown.
        /// </summary>
        public static int GetStatusDesc(WorkRequestState status)
        {
            // Starts at Unknown and is replaced only by a matching case, for example ACCEPTED
            // gives Accepted and any other state keeps Unknown.
            var resId = Resource.String.Unknown;
            switch (status)
            {
                case WorkRequestState.ACCEPTED:
                    resId = Resource.String.Accepted;
                    break;
                case WorkRequestState.EXPIRED:
                    resId = Resource.String.Expired;
                    break;
                case WorkRequestState.PENDING:
                    resId = Resource.String.Pending;
                    break;
                case WorkRequestState.REJECTED:
                    resId = Resource.String.Rejected;
                    break;
            }
            return resId;
        }

        /// <summary>
        /// The result is ignored, so nothing is shown or refreshed afterwards on success or
        /// failure.
        /// </summary>
        private async Task LeaveCompany()
        {
            var identity = this.GetService<Identity>();
            var profile = identity.SelectedProfile;

            // The ids are copied from the selected profile as they stand, so a profile whose
            // company id is Guid.Empty still sends that value.
            await this.GetService<IBus>().SendRemoteAsync(new LeaveCompanyCommand()
            {
                CompanyId = profile.CompanyId,
                ProfileId = profile.ProfileGuid
            });
        }
    }
}
