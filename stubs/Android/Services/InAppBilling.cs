// A plain stand-in of an outside service for running the app on .NET: Plugin.InAppBilling (Google
// Play billing). It answers UNPAID: the store connects, knows the asked products with plain local
// prices, owns nothing (GetPurchasesAsync is empty), and a purchase ends not completed (the user
// cancelled: InAppBillingPurchaseException with PurchaseError.UserCancelled).
// Only a test's own call may give the store a purchase: CrossInAppBilling.SetOwnedPurchaseForTest,
// which nothing in the app or the host calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        private static readonly UnpaidBilling _current = new UnpaidBilling();

        public static IInAppBilling Current => _current;

        /// <summary>FOR TESTS ONLY: the store then holds this purchase (of this item type) as owned:
        /// GetPurchasesAsync lists it, PurchaseAsync of its product id answers it, and
        /// AcknowledgePurchaseAsync of its token succeeds. Null takes every such purchase away
        /// again. Nothing in the app or the host calls this.</summary>
        public static void SetOwnedPurchaseForTest(InAppBillingPurchase purchase, ItemType itemType = ItemType.Subscription)
        {
            _current.SetOwned(purchase, itemType);
        }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
    }

    /// <summary>Checks a purchase's signature; the stand-in completes no purchase that would need it.</summary>
    public interface IInAppBillingVerifyPurchase
    {
    }

    public enum ItemType
    {
        InAppPurchase,
        Subscription,
    }

    /// <summary>The states of a purchase, named and ordered as the app's WTPurchaseState.</summary>
    public enum PurchaseState
    {
        Purchased,
        Canceled,
        Refunded,
        Purchasing,
        Failed,
        Restored,
        Deferred,
        FreeTrial,
        PaymentPending,
        Unknown,
    }

    public enum PurchaseError
    {
        BillingUnavailable,
        DeveloperError,
        ItemUnavailable,
        GeneralError,
        UserCancelled,
        AppStoreUnavailable,
        AlreadyOwned,
        NotOwned,
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencyCode { get; set; }
        public long MicrosPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : this(error, "Purchase failed: " + error) { }

        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    internal sealed class UnpaidBilling : IInAppBilling
    {
        /// <summary>Plain prices in the default locale's currency, by product id.</summary>
        private static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal>
        {
            ["remove_ads_sub"] = 0.99m,
            ["remove_ads_sub_3m"] = 2.49m,
            ["remove_ads_sub_6m"] = 3.99m,
            ["add_profile"] = 1.99m,
            ["add_attendance_export"] = 1.99m,
        };
        private const decimal OtherPrice = 0.99m;

        private readonly object _lock = new object();
        private readonly Dictionary<string, InAppBillingProduct> _products = new Dictionary<string, InAppBillingProduct>();
        private readonly List<(InAppBillingPurchase purchase, ItemType type)> _owned = new List<(InAppBillingPurchase, ItemType)>();

        internal void SetOwned(InAppBillingPurchase purchase, ItemType itemType)
        {
            lock (_lock)
            {
                if (purchase == null)
                    _owned.Clear();
                else
                    _owned.Add((purchase, itemType));
            }
        }

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>The asked products, one instance per id, priced locally.</summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            var result = new List<InAppBillingProduct>();
            lock (_lock)
            {
                foreach (var id in (productIds ?? Array.Empty<string>()).Where(x => !string.IsNullOrEmpty(x)).Distinct())
                {
                    if (!_products.TryGetValue(id, out var product))
                        _products[id] = product = MakeProduct(id);
                    result.Add(product);
                }
            }
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(result);
        }

        /// <summary>Empty, unless a test has set a purchase.</summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (_lock)
            {
                var owned = _owned.Where(o => o.type == itemType).Select(o => o.purchase).ToList();
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(owned);
            }
        }

        /// <summary>Not completed: the user cancels. Only a purchase a test has set is answered.</summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            lock (_lock)
            {
                var owned = _owned.FirstOrDefault(o => o.type == itemType && o.purchase.ProductId == productId).purchase;
                if (owned != null)
                    return Task.FromResult(owned);
            }
            return Task.FromException<InAppBillingPurchase>(
                new InAppBillingPurchaseException(PurchaseError.UserCancelled, "The purchase of " + productId + " was cancelled."));
        }

        /// <summary>Succeeds only for the token of a purchase a test has set.</summary>
        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken)
        {
            lock (_lock)
            {
                if (purchaseToken != null && _owned.Any(o => o.purchase.PurchaseToken == purchaseToken))
                    return Task.FromResult(true);
            }
            return Task.FromException<bool>(new InAppBillingPurchaseException(PurchaseError.NotOwned, "No purchase has this token."));
        }

        private static InAppBillingProduct MakeProduct(string id)
        {
            var price = Prices.TryGetValue(id, out var p) ? p : OtherPrice;
            var format = Java.Text.NumberFormat.CurrencyInstance;
            return new InAppBillingProduct
            {
                ProductId = id,
                LocalizedPrice = format.Format((double)price),
                CurrencyCode = format.Currency?.CurrencyCode ?? string.Empty,
                MicrosPrice = (long)(price * 1_000_000m),
            };
        }
    }
}
