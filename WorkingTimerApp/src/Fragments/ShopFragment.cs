/*
 * Shop tab offering one-, three- and six-month ad-removal subscriptions. OnCreateView binds the
 * cards and wires each one to start a purchase for its month count through Payments. LoadItemsInfo
 * then queries the current subscription and shows the remaining ad-free days. It also loads
 * product prices, hides cards for products the store did not return, and marks the active plan
 * with a check icon, a gray card and _disabledMonths, so clicking that card does nothing. View
 * updates from LoadItemsInfo are posted to the UI thread, and exceptions are reported to
 * analytics.
 */
namespace WorkingTimer.App.Fragments
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.CardView.Widget;
    using AndroidX.Core.Content;
    using AndroidX.Fragment.App;
    using Microsoft.Extensions.DependencyInjection;
    using Plugin.InAppBilling;
    using LorneVex.Core.Mobile.Interfaces;
    using WorkingTimer.App.Implementations;
    using WorkingTimer.App.Services;
    using WorkingTimer.SharedObjects.Auth;
    using Resources = WorkingTimer.App.Resource;

    public class ShopFragment : Fragment
    {
        private IAnalytics _analytics;

        private Payments _payments;

        private SubscriptionService _subSrv;

        private Identity _identity;

        CardView _cvAds1M;
        CardView _cvAds3M;
        CardView _cvAds6M;
        TextView _tvAdsRemovedTil;
        TextView _tvAdsPrice1M;
        TextView _tvAdsPrice3M;
        TextView _tvAdsPrice6M;
        TextView _tvAdsText;
        ImageView _ivCheck1M;
        ImageView _ivCheck3M;
        ImageView _ivCheck6M;

        /// <summary>
        /// Month count of the currently active plan, 0 when none, compared by the card click
        /// handlers. Only LoadItemsInfo changes it, and only when product info loads, so until then
        /// every card is clickable.
        /// </summary>
        private int _disabledMonths = 0;

        private int _colWhiteRes;

        private int _colGrayRes;

        /// <summary>
        /// Lazily resolved and cached on first use, like SubSrv and Identity below.
        /// </summary>
        private IAnalytics Analytics => _analytics ?? (_analytics = App.ContainerScope.GetInstance<IAnalytics>());

        private SubscriptionService SubSrv => _subSrv ?? (_subSrv = App.ContainerScope.GetInstance<SubscriptionService>());

        private Identity Identity => _identity ?? (_identity = App.ContainerScope.GetInstance<Identity>());

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this._colWhiteRes = ContextCompat.GetColor(Activity, Resource.Color.colorWhite);
            this._colGrayRes = ContextCompat.GetColor(Activity, Resource.Color.colorGrayLight);
            // Payments is resolved eagerly here because the card click handlers below use the
            // field directly.
            this._payments = App.ContainerScope.GetInstance<Payments>();

            // Use this to return your custom view for this Fragment
            var view = inflater.Inflate(Resource.Layout.fragment_tab_shop, container, false);

            _tvAdsRemovedTil = view.FindViewById<TextView>(Resource.Id.tv_ads_removed_till);
            _tvAdsText = view.FindViewById<TextView>(Resource.Id.tv_ads_text);
            _tvAdsPrice1M = view.FindViewById<TextView>(Resource.Id.tv_ads_price_1m);
            _tvAdsPrice3M = view.FindViewById<TextView>(Resource.Id.tv_ads_price_3m);
            _tvAdsPrice6M = view.FindViewById<TextView>(Resource.Id.tv_ads_price_6m);
            _ivCheck1M = view.FindViewById<ImageView>(Resource.Id.iv_check_1m);
            _ivCheck3M = view.FindViewById<ImageView>(Resource.Id.iv_check_3m);
            _ivCheck6M = view.FindViewById<ImageView>(Resource.Id.iv_check_6m);

            _cvAds1M = view.FindViewById<CardView>(Resource.Id.cv_ads_1m);
            // Ignored when one month is the active plan; otherwise starts the one-month purchase.
            // The 3- and 6-month cards follow the same pattern with their own counts.
            _cvAds1M.Click += async (a, b) =>
            {
                if (_disabledMonths == 1)
                    return;

                await _payments.PayRemoveAds(1);
            };
            _cvAds3M = view.FindViewById<CardView>(Resource.Id.cv_ads_3m);
            _cvAds3M.Click += async (a, b) =>
            {
                if (_disabledMonths == 3)
                    return;

                await _payments.PayRemoveAds(3);
            };
            _cvAds6M = view.FindViewById<CardView>(Resource.Id.cv_ads_6m);
            _cvAds6M.Click += async (a, b) =>
            {
                if (_disabledMonths == 6)
                    return;

                await _payments.PayRemoveAds(6);
            };

            return view;
        }

        /// <summary>
        /// Queries subscription status before prices, because the later UI callback uses productId
        /// to mark the active plan. A null or empty productId means no subscription: the
        /// remaining-time label is hidden and the default text shown. Otherwise the user is tracked
        /// as paying, with "0" sent when there is no account.
        /// </summary>
        public async Task LoadItemsInfo()
        {
            try
            {
                (string productId, long until) = await SubSrv.LoadSubscriptionInfo(true);

                if (string.IsNullOrEmpty(productId))
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        _tvAdsRemovedTil.Visibility = ViewStates.Gone;
                        _tvAdsText.SetText(Resource.String.tv_shop_ads_text);
                    });
                }
                else
                {
                    Analytics.TrackEvent("paying_user", "commerce", Identity.Account?.UserId.ToString() ?? "0");

                    var now = DateTimeOffset.UtcNow;
                    var u = DateTimeOffset.FromUnixTimeMilliseconds(until);
                    // A non-positive expiry displays one day: u is a day past a slightly later
                    // UtcNow, so Days comes out as 1.
                    if (until <= 0)
                    {
                        u = DateTimeOffset.UtcNow.AddDays(1);
                    }
                    else
                    {
                        // Временное доп. время на случай задержки выполнения запроса проверки подписки
                        TimeSpan diffZeroTest = u.Subtract(now);
                        // Only whole days count: with 10 hours left Days is 0, so u moves to 34
                        // hours ahead and the label reads 1; with 5 days left u is unchanged and
                        // the label reads 5.
                        if (diffZeroTest.Days <= 0)
                            u = u.AddDays(1);
                    }

                    Activity?.RunOnUiThread(() =>
                    {
                        _tvAdsText.SetText(Resource.String.tv_shop_ads_text_2);
                        _tvAdsRemovedTil.Visibility = ViewStates.Visible;
                        _tvAdsRemovedTil.Text = $"{u.Subtract(now).Days} {Activity.Resources.GetString(Resource.String.days)}";
                    });
                }

                (List<InAppBillingProduct> items, bool status) = await _payments.GetItemsDesc();

                // When the product query reports failure, cards, prices, check icons and
                // _disabledMonths keep their previous state.
                if (status)
                {
                    // These three product ids map to the 1-, 3- and 6-month cards, and the same
                    // ids are matched against productId below.
                    InAppBillingProduct removeAdsSub1m = items.FirstOrDefault(p => p.ProductId == "remove_ads_sub");
                    InAppBillingProduct removeAdsSub3m = items.FirstOrDefault(p => p.ProductId == "remove_ads_sub_3m");
                    InAppBillingProduct removeAdsSub6m = items.FirstOrDefault(p => p.ProductId == "remove_ads_sub_6m");
                    Activity?.RunOnUiThread(() =>
                    {
                        if (removeAdsSub1m != null)
                        {
                            _cvAds1M.Visibility = ViewStates.Visible;
                            _tvAdsPrice1M.Text = removeAdsSub1m.LocalizedPrice;
                        }
                        else
                        {
                            _cvAds1M.Visibility = ViewStates.Gone;
                        }

                        if (removeAdsSub3m != null)
                        {
                            _cvAds3M.Visibility = ViewStates.Visible;
                            _tvAdsPrice3M.Text = removeAdsSub3m.LocalizedPrice;
                        }
                        else
                        {
                            _cvAds3M.Visibility = ViewStates.Gone;
                        }

                        if (removeAdsSub6m != null)
                        {
                            _cvAds6M.Visibility = ViewStates.Visible;
                            _tvAdsPrice6M.Text = removeAdsSub6m.LocalizedPrice;
                        }
                        else
                        {
                            _cvAds6M.Visibility = ViewStates.Gone;
                        }

                        _ivCheck1M.Visibility = productId == "remove_ads_sub" ? ViewStates.Visible : ViewStates.Gone;
                        _ivCheck3M.Visibility = productId == "remove_ads_sub_3m" ? ViewStates.Visible : ViewStates.Gone;
                        _ivCheck6M.Visibility = productId == "remove_ads_sub_6m" ? ViewStates.Visible : ViewStates.Gone;

                        // The active plan's card turns gray and the others white. A null or
                        // unknown productId falls to default, which whitens every card and clears
                        // _disabledMonths so all of them can be bought.
                        switch (productId)
                        {
                            case "remove_ads_sub":
                                _cvAds1M.SetCardBackgroundColor(_colGrayRes);
                                _cvAds3M.SetCardBackgroundColor(_colWhiteRes);
                                _cvAds6M.SetCardBackgroundColor(_colWhiteRes);
                                _disabledMonths = 1;
                                break;
                            case "remove_ads_sub_3m":
                                _cvAds1M.SetCardBackgroundColor(_colWhiteRes);
                                _cvAds3M.SetCardBackgroundColor(_colGrayRes);
                                _cvAds6M.SetCardBackgroundColor(_colWhiteRes);
                                _disabledMonths = 3;
                                break;
                            case "remove_ads_sub_6m":
                                _cvAds1M.SetCardBackgroundColor(_colWhiteRes);
                                _cvAds3M.SetCardBackgroundColor(_colWhiteRes);
                                _cvAds6M.SetCardBackgroundColor(_colGrayRes);
                                _disabledMonths = 6;
                                break;
                            default:
                                _cvAds1M.SetCardBackgroundColor(_colWhiteRes);
                                _cvAds3M.SetCardBackgroundColor(_colWhiteRes);
                                _cvAds6M.SetCardBackgroundColor(_colWhiteRes);
                                _disabledMonths = 0;
                                break;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Catches failures from any step, including the subscription query. UI updates
                // already posted still apply, and the steps after the failure are skipped.
                Analytics.TrackException(ex);
            }
        }
    }
}
