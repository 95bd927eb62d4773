/*
 * Draws a two-part bar whose done part and remaining part meet at a fractional position across the
 * parent.
 */
using UnityEngine;

namespace Galranix
{
    public class ZipBar : MonoBehaviour
    {
        public RectTransform doneTransform;
        public RectTransform leftTransform;

        /// <summary>
        /// Used directly as an anchor fraction of the parent, so 0 to 1 spans its full width.
        /// </summary>
        private float _Value;

        /// <summary>
        /// Setting this redraws the bar at once. For example, 0.3 ends the done part and starts the
        /// left part at 30% of the parent's width.
        /// </summary>
        public float _value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                Recalculate();
            }
        }

        public void Recalculate()
        {
            if (leftTransform != null)
                leftTransform.anchorMin = new Vector2(_Value, leftTransform.anchorMin.y);

            if (doneTransform != null)
                doneTransform.anchorMax = new Vector2(_Value, doneTransform.anchorMax.y);
        }
    }
}
