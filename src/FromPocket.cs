/*
 * Configures one pocket button: Init sets the icon, the localized label, whether it can be
 * clicked, and its disabled sprite. SetState then swaps between the active and inactive child
 * objects. Both the state passed to Init and the one passed to SetState must be true for the
 * active look to show.
 */
using SmartLocalization;
using SmartLocalization.Editor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace Galranix
{
    public class FromPocket : MonoBehaviour
    {
        public LocalizedText label;
        public Image iconImg;
        public GameObject activeState, deactiveState;
        public Image activeStateImg;
        public Button btn;
        public bool isActive = true;
        public void Init(string title = null, Sprite iconActive = null, Sprite iconDeactive = null, bool state = true, UnityAction action = null)
        {
            if (iconActive != null && iconImg != null)
            {
                iconImg.sprite = iconActive;
            }
            if (label != null)
            {
                label.localizedKey = title;
                // A null or empty title hides the label instead of showing an empty key.
                label.gameObject.SetActive(!string.IsNullOrEmpty(title));
            }
            isActive = state;
            if (btn != null)
            {
                btn.interactable = state;
                // A click action is attached only to enabled buttons, and earlier listeners are
                // not removed here.
                if (state && action != null)
                    btn.onClick.AddListener(action);
                // SpriteState is a struct, so it is copied, changed and assigned back for the new
                // disabled sprite to take effect.
                SpriteState spriteState = btn.spriteState;
                spriteState.disabledSprite = iconDeactive;
                btn.spriteState = spriteState;
            }
        }
        public void SetState(bool state)
        {
            // The whole switch is skipped when activeStateImg is unassigned, even though the code
            // only toggles activeState and deactiveState.
            if (activeStateImg != null)
            {
                if (state && isActive)
                {
                    activeState.SetActive(true);
                    deactiveState.SetActive(false);
                }
                else {
                    activeState.SetActive(false);
                    deactiveState.SetActive(true);
                }
            }
        }
    }
}
