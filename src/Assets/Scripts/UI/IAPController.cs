using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    /// <summary>
    /// Окно магазина: товары выбранной категории с ценой, нажатие покупает товар
    /// </summary>
    public class IAPController : MonoBehaviour
    {
        public Transform productsParent;
        public Button productPrefab;
        public string category;

        public static void ShowStoreCategory(string category)
        {
            // Reuses an open store window. Otherwise it loads the "Store" prefab under the first
            // Canvas found.
            IAPController store = FindObjectOfType<IAPController>();
            if (store == null)
                store = Instantiate(Resources.Load<IAPController>("Store"), FindObjectOfType<Canvas>().transform);
            store.ShowCategory(category);
        }

        public void ShowCategory(string newCategory)
        {
            category = newCategory;
            // Destroy is deferred to the end of the frame, so childCount stays fixed in this loop
            // and every old item is removed.
            for (int i = 0; i < productsParent.childCount; i++)
                Destroy(productsParent.GetChild(i).gameObject);
            foreach (PurchaseManager.SparkProducts product in PurchaseManager.PurchaseManager.GetProducts())
            {
                if (product.category != category)
                    continue;
                Button item = Instantiate(productPrefab, productsParent);
                item.name = product._id;
                // Uses the store's localized price when the platform product is known, otherwise
                // the raw cost.
                item.GetComponentInChildren<Text>().text = product.uProduct != null ? product.uProduct.metadata.localizedPriceString : product.cost.ToString();
                // foreach gives each pass its own product variable, so each button buys its own
                // item.
                item.onClick.AddListener(() => PurchaseManager.PurchaseManager.instance.BuyProductID(product._id));
            }
        }

        public void Close()
        {
            Destroy(gameObject);
        }
    }
}
