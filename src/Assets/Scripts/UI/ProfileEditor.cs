/*
 * Lets the player edit their display name, avatar and profile background, holding the changes
 * locally until Apply sends them. OnEnable loads the current name and avatar, and SetName checks
 * with the server that the name is unique as the user types. The picker methods hold the chosen
 * textures until Apply uploads and clears them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class ProfileEditor : MonoBehaviour
    {
        public InputField inputField;
        public string curName;
        public RawImage avatar;
        public Texture2D avatarTexture;
        public Texture2D background;
        public GameObject notUniqueName;
        public GameObject smallUsernameGO;

        /// <summary>
        /// True only after the server reports no user with the current candidate name. Any edit
        /// resets it.
        /// </summary>
        private bool goodName;

        public RawImage bg;

        public void OnEnable()
        {
            ExtraInfo ei = UserManager.Instance.extra;
            inputField.text = ei.displayName; 
            if (string.IsNullOrEmpty(ei.icon) && !string.IsNullOrEmpty(ei.fb_id))
            {
                avatar.texture = FBPPManager.getPP(ei.fb_id);
            }
            else
            {
                avatar.texture = GLOBAL.Instance.currentServer.GetImage(ei.icon, ei.gender);
            }
        }

        public void SetName(string newName)
        {
            if(string.IsNullOrEmpty(newName))
            {
                curName = newName;
            }
            else
            {
                // Only the first space-separated word is kept, so "Ann Lee" becomes "Ann".
                curName = newName.Split(' ')[0];
            }
            notUniqueName.gameObject.SetActive(false);
            goodName = false;
            // Only names of four or more characters are checked. Any match from FindByName means
            // the name is taken.
            if(!string.IsNullOrEmpty(curName) && curName.Length > 3)
            {
                string asked = curName;
                GLOBAL.Instance.currentServer.FindByName(
                       curName,
                       (response) => {
                           // A reply for a name the user has since changed is dropped, because
                           // curName no longer matches the captured value.
                           if (asked != curName) return;
                           goodName = response.Count == 0;
                           notUniqueName.gameObject.SetActive(!goodName);
                       },
                       (s) => {
                           Debug.Log(s);
                       });
            }

            if(smallUsernameGO != null)
            {
                // This hint follows the raw input length, not the first word that was kept.
                smallUsernameGO.SetActive(string.IsNullOrEmpty(newName) || !(newName.Length > 3));
            }
        }

        public void PickAvatar()
        {
            ImageLoader.GetPicture((Texture2D texture) => {
                avatarTexture = texture;
                avatar.texture = texture;
            }, 208, 208, true);
        }

        public void SetBackground()
        {
            ImageLoader.GetPicture((Texture2D texture) => {
                background = texture;
            }, 750, 154, true);
        }

        public void Apply()
        {
            // The name is sent only if the uniqueness check came back empty, so calling Apply
            // before the reply arrives skips it.
            if (goodName)
            {
                UserManager.ChangeDisplayedName(curName);
                goodName = false;
            }

            if (avatarTexture != null)
            {
                GLOBAL.Instance.currentServer.ChangeTexture(avatarTexture, "icon");
                // Textures are cleared after upload so that a second Apply does not send them
                // again.
                avatarTexture = null;
            }

            if (background != null)
            {
                bg.texture = background;
                GLOBAL.Instance.currentServer.ChangeTexture(background, "bg");
                background = null;
            }

        }
    }
}
