/*
 * Opens the in-app store at the category set in the inspector, which is coin by default.
 */
using UnityEngine;

namespace Galranix
{
    public class OpenStore : MonoBehaviour
    {
        public string category = "coin";
        public void ShowCategory()
        {
            IAPController.ShowStoreCategory(category);
        }
    }
}
