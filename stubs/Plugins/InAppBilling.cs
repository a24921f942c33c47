// Stand-in for Plugin.InAppBilling (the cross-platform in-app billing plugin): a store that answers unpaid.
// It holds no purchase, refuses to connect and refuses every purchase, and lists no products. Only a test's own
// call to CrossInAppBilling.GrantPurchaseForTests puts a purchase on the account (the store then connects); the
// app never calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    /// <summary>
    /// Only four of the plugin's error codes; others it has, such as UserCancelled, don't exist
    /// here.
    /// </summary>
    public enum PurchaseError { AppStoreUnavailable, BillingUnavailable, PaymentInvalid, PaymentNotAllowed }

    /// <summary>
    /// Only the product id; the plugin's purchase also carries its id, token, state and transaction
    /// date.
    /// </summary>
    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
    }

    /// <summary>
    /// Name and price only; the plugin's product also has its id, description and price in
    /// micro-units.
    /// </summary>
    public class InAppBillingProduct
    {
        public string Name { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message = null)
            : base(message ?? "Purchase failed: " + error) { PurchaseError = error; }

        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null);
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
    }

    public static class CrossInAppBilling
    {
        static readonly Store store = new Store();

        public static bool IsSupported => true;
        public static IInAppBilling Current => store;

        /// <summary>For tests only: the account holds a purchase of productId until the returned handle is disposed.</summary>
        public static IDisposable GrantPurchaseForTests(string productId, ItemType itemType) => store.Grant(productId, itemType);

        sealed class Store : IInAppBilling
        {
            readonly List<(ItemType Type, InAppBillingPurchase Purchase)> held = new List<(ItemType, InAppBillingPurchase)>();

            public IDisposable Grant(string productId, ItemType itemType)
            {
                var entry = (itemType, new InAppBillingPurchase { ProductId = productId });
                lock (held) held.Add(entry);
                return new Revoke(() => { lock (held) held.Remove(entry); });
            }

            (ItemType Type, InAppBillingPurchase Purchase)[] Held() { lock (held) return held.ToArray(); }

            public Task<bool> ConnectAsync() => Task.FromResult(Held().Length > 0);

            public Task DisconnectAsync() => Task.CompletedTask;

            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
                Task.FromResult(Held().Where(h => h.Type == itemType).Select(h => h.Purchase).ToList().AsEnumerable());

            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null)
            {
                var owned = Held().FirstOrDefault(h => h.Type == itemType && h.Purchase.ProductId == productId).Purchase;
                return owned != null ? Task.FromResult(owned) : Task.FromException<InAppBillingPurchase>(
                    new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed, "The store refused the purchase of " + productId + "."));
            }

            public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
                Task.FromResult(Enumerable.Empty<InAppBillingProduct>());
        }

        sealed class Revoke : IDisposable
        {
            readonly Action action;
            public Revoke(Action action) { this.action = action; }
            public void Dispose() => action();
        }
    }
}
