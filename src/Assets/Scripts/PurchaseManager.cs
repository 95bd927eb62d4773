/*
 * Links the server's product catalog to Unity IAP. Start waits for GLOBAL's setups, fetches the
 * products, registers each one that has a googleKey as a consumable and initializes Unity
 * Purchasing. OnInitialized then attaches the store Product to each of them. A product without a
 * googleKey is bought on the server for coins. Other products go through the store, and
 * ProcessPurchase forwards the receipt to the server and completes the transaction at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galranix;
using UnityEngine;
using UnityEngine.Purchasing;

namespace PurchaseManager
{
    /// <summary>
    /// Товар магазина с сервера; uProduct - тот же товар в магазине платформы
    /// </summary>
    [Serializable]
    public class SparkProducts
    {
        public string _id;
        public string category;
        public string googleKey;
        public int cost;
        public Wallet reward;
        /// <summary>
        /// NonSerialized, so parsing the server data leaves it empty. It is filled only in
        /// OnInitialized.
        /// </summary>
        [NonSerialized] public Product uProduct;
    }

    /// <summary>
    /// Связывает товары сервера с магазином платформы: покупки за деньги идут в магазин,
    /// оплаченные - на сервер (GooglePlayBought), покупки за монеты - на сервер (VirtualBought)
    /// </summary>
    public class PurchaseManager : MonoBehaviour, IStoreListener
    {
        public static PurchaseManager instance;
        /// <summary>
        /// Static and shared by all instances. It is empty until the server's product list arrives.
        /// </summary>
        private static List<SparkProducts> products = new List<SparkProducts>();
        private IStoreController controller;

        private void Awake()
        {
            instance = this;
        }

        private IEnumerator Start()
        {
            yield return new WaitUntil(() => GLOBAL.Instance.setupsLoaded);
            GLOBAL.Instance.currentServer.GetProducts(ProductsReceived, null);
        }

        private void ProductsReceived(List<SparkProducts> list)
        {
            products = list;
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (SparkProducts product in products)
                if (!string.IsNullOrEmpty(product.googleKey))
                    builder.AddProduct(product.googleKey, ProductType.Consumable);
            UnityPurchasing.Initialize(this, builder);
        }

        public static List<SparkProducts> GetProducts()
        {
            return products;
        }

        public static SparkProducts FindProduct(string shortCode)
        {
            return products.Find(x => x._id == shortCode);
        }

        /// <summary>
        /// Покупка товара по его _id или googleKey: за деньги - через магазин, за монеты - на сервере
        /// </summary>
        public void BuyProductID(string productId)
        {
            // Matches either id. The first product found wins.
            SparkProducts spark = products.Find(x => x._id == productId || x.googleKey == productId);
            if (spark == null)
                Debug.Log("Product not found: " + productId);
            else if (string.IsNullOrEmpty(spark.googleKey))
                GLOBAL.Instance.currentServer.VirtualBought(spark._id);
            else if (spark.uProduct != null && spark.uProduct.availableToPurchase)
                controller.InitiatePurchase(spark.uProduct);
            else
                Debug.Log("Store product not available: " + spark.googleKey);
        }

        public void OnInitialized(IStoreController storeController, IExtensionProvider extensions)
        {
            controller = storeController;
            foreach (SparkProducts product in products)
                if (!string.IsNullOrEmpty(product.googleKey))
                    product.uProduct = controller.products.WithID(product.googleKey);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("Store initialization failed: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            string storeId = e.purchasedProduct.definition.id;
            // An unknown store id is still sent to the server, using the store id itself.
            SparkProducts product = products.Find(x => x.googleKey == storeId);
            GLOBAL.Instance.currentServer.GooglePlayBought(e.purchasedProduct.receipt, product != null ? product._id : storeId);
            // Complete tells Unity IAP the transaction is finished whatever the server does with
            // it, so the purchase is not delivered again.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Debug.Log("Purchase failed: " + product.definition.id + " " + reason);
        }
    }
}
