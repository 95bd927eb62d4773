/*
 * Each time the object is enabled, it picks one localization key at random from hints and shows
 * its translated text.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using UnityEngine.UI;
namespace Galranix
{
    public class FillTips : MonoBehaviour
    {
        public List<string> hints;
        public Text description;
        void OnEnable()
        {
            // Random.Range with integers excludes the upper bound, so any index from 0 to Count-1
            // can come out.
            var v = hints[Random.Range(0, hints.Count)];
            if (description != null)
            {
                description.text = LanguageManager.Instance.GetTextValue(v);
            }
        }
    }
}
