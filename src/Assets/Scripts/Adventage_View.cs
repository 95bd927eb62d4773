/*
 * Fills one purchased-advantage row in the UI. SetAdventage builds a resource path from the
 * product id and uses it for both the icon sprite and the localized name. It turns an absolute
 * expiry time into the time remaining. That remaining time picks a tint from the colors table and
 * chooses an hours or minutes label.
 */
using System;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class Adventage_View : MonoBehaviour
    {

        public Text productName;
        public Text productDuration;
        public Image productIcon;
        public Image productColored;

        /// <summary>
        /// Scanned in list order: the first entry whose tillHours is above the remaining hours
        /// wins. Entry 0 is also the fallback tint.
        /// </summary>
        public List<ColorDependency> colors = new List<ColorDependency>();

        [Serializable]
        public struct ColorDependency
        {
            public int tillHours;
            public Color color;
        }
        /// <summary>
        /// duration is an expiry moment in milliseconds, in the same timeline as
        /// GLOBAL.CurrentTimeSeconds after dividing by 1000.
        /// </summary>
        public void SetAdventage(string id, long duration)
        {
            // For example, "frame_gold" maps to "Iap/frames/gold" and "noads" maps to
            // "Iap/adv/noads". The same path is the sprite resource and the localization key.
            string pr = id.StartsWith("frame_")?$"Iap/frames/{id.Split('_')[1]}": string.Format("Iap/adv/{0}", id);
            productIcon.sprite = Resources.Load<Sprite>(pr);
            // The long integer division drops milliseconds before subtracting. For example, 10,000
            // s minus 2,800 s gives 7,200 s, which is 2 hours.
            TimeSpan availableTime = new TimeSpan(0, 0, Mathf.FloorToInt(duration / 1000 - GLOBAL.CurrentTimeSeconds));
            // With entries {1h: red, 24h: yellow}, 2 hours left gives yellow. 30 hours left
            // matches nothing, so it keeps entry 0's red.
            if (colors.Count > 0)
            {
                productColored.color = colors[0].color;
                foreach (var cD in colors)
                {
                    if (availableTime.TotalHours < cD.tillHours)
                    {
                        productColored.color = cD.color;
                        break;
                    }
                }
            }
            productName.text = LanguageManager.Instance.GetTextValue(pr);
            // Above one hour it shows floored whole hours (2.5 h shows 2). Otherwise the hours
            // argument is fixed at 0 and only the minutes component is shown.
            if (availableTime.TotalHours > 1)
            {
                productDuration.text = string.Format(LanguageManager.Instance.GetTextValue("time/H"), Mathf.FloorToInt((float)availableTime.TotalHours));
            }
            else
                productDuration.text = string.Format(LanguageManager.Instance.GetTextValue("time/HM"), 0, availableTime.Minutes);

        }
    }
}
