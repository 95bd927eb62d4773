// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in, not a store. Every purchase answers unpaid,
// unless a test's own call StandInPayNext set that product's next purchase to be paid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, PaymentDeclined, UserCancelled, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> productIds = new List<string>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // The ProductType is ignored, so a NonConsumable is bought like a Consumable and no
            // ownership is kept between purchases.
            if (!productIds.Contains(id)) productIds.Add(id);
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal List<Product> all = new List<Product>();
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public static class UnityPurchasing
    {
        /// <summary>Host-only: the localized price string of each product id ("" when absent).</summary>
        public static Dictionary<string, string> StandInPrices = new Dictionary<string, string>();
        private static readonly HashSet<string> payNext = new HashSet<string>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StandInController { listener = listener };
            foreach (var id in builder.productIds)
                controller.products.all.Add(new Product
                {
                    definition = new ProductDefinition { id = id },
                    metadata = new ProductMetadata { localizedPriceString = StandInPrices.TryGetValue(id, out var price) ? price ?? "" : "" },
                    availableToPurchase = true,
                });
            // OnInitialized is called at once, before Initialize returns, and OnInitializeFailed
            // is never called, unlike Unity IAP, which initializes asynchronously and can report
            // failure.
            listener.OnInitialized(controller, new StandInExtensions());
        }

        /// <summary>Host-only, for tests only: the next purchase of this product is paid.</summary>
        public static void StandInPayNext(string productId) => payNext.Add(productId);

        /// <summary>Host-only: clears the prices and the paid-next marks.</summary>
        public static void StandInReset()
        {
            StandInPrices.Clear();
            payNext.Clear();
        }

        private class StandInExtensions : IExtensionProvider { }

        private class StandInController : IStoreController
        {
            internal IStoreListener listener;
            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(Product product)
            {
                if (product == null || !payNext.Remove(product.definition.id))
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.receipt = JsonConvert.SerializeObject(new { Store = "StandIn", TransactionID = Guid.NewGuid().ToString(), ProductId = product.definition.id, Payload = "" });
                // The PurchaseProcessingResult returned is ignored, so Pending leaves nothing to
                // confirm later, unlike Unity IAP, which keeps a pending purchase and delivers it
                // again until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
        }
    }
}
