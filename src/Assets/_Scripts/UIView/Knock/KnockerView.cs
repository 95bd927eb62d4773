using System;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    /// <summary>
    /// Chat-list row that previews a conversation's last message and unread count.
    /// </summary>
    public class KnockerView : MonoBehaviour
    {
        
        [SerializeField] Text amountTxt;
        [SerializeField] RawImage avatar;
        [SerializeField] Image avatarFrame;
        [SerializeField] Text usernameTxt, msgTxt;
        [SerializeField] Image msgImage;
        Knock dialog;
        int _maxPreviewMessageLength = 20; 
        public void SetKnock(Knock knock)
        {
            Debug.Log("Setknock");
            var guyId = string.Empty;
            dialog = knock;
            // Treats the chat as two-party: the other user is whichever of the first two ids is
            // not mine.
            if (dialog.ids[0] == UserManager.myInfo.userId)
                guyId = dialog.ids[1];
            else
                guyId = dialog.ids[0];
            // Stays blank until the profile callback supplies the name.
            usernameTxt.text = string.Empty;
            
            UserManager.GetProfile(guyId, SetAvatarAndFrame);
                string lastMessage = knock.lastMsg.msg;
            // Trim strips every leading and trailing parenthesis, so "(name)" and "name" both
            // match a sticker name.
            string possibleStickerName = lastMessage.Trim(new char[] { '(', ')' });
            var isSticker = IsSticker(possibleStickerName);
            if (isSticker)
                msgImage.sprite = BottomKnocker.Instance.Stickers.Find(x => x.Name.ToString().Equals(possibleStickerName)).Image;
            else if (lastMessage.Length > _maxPreviewMessageLength)
                msgTxt.text = lastMessage.Substring(0, _maxPreviewMessageLength) + "...";
            else
                msgTxt.text = lastMessage;
            msgTxt.gameObject.SetActive(!isSticker);
            msgImage.gameObject.SetActive(isSticker);
            // The badge is shown only when there are unread messages and the last one was not sent
            // by me.
            amountTxt.transform.parent.gameObject.SetActive(knock.newAmount>0 &&dialog.lastMsg.sender != UserManager.myInfo.userId);
            amountTxt.text = dialog.newAmount.ToString();
        }

        void SetAvatarAndFrame(ExtraInfo extra)
        {
            // A null profile leaves the name and avatar unchanged.
            if (extra != null)
            {
                usernameTxt.text = User_View.UsernameForm(extra.displayName);
                if (string.IsNullOrEmpty(extra.icon) && !string.IsNullOrEmpty(extra.fb_id))
                {
                    avatar.texture = FBPPManager.getPP(extra.fb_id);
                }
                else
                    avatar.texture = GLOBAL.Instance.currentServer.GetImage(extra.icon, extra.gender);
                if (avatarFrame != null)
                {
                    avatarFrame.enabled = extra.currentFrame != string.Empty;
                    avatarFrame.sprite = UserManager.GetAvatarFrame(extra.currentFrame);

                }
            }
        }
        public void ShowPlayer()
        {
            UserProfile_view.ShowProfile(dialog.ids[0] == UserManager.myInfo.userId? dialog.ids[1]:  dialog.ids[0]);
        }

        public void RemoveChat()
        {
            KnockModule.inst.RemoveChat(dialog._id);
            Destroy(gameObject);
        }

        public void Ban()
        {
            // false targets the block list.
            UserManager.Add2List(dialog.getGuy(), false);
            Destroy(gameObject);
        }

        public void ShowMessages()
        {
            KnockKnock.ShowMessage(dialog);
        }
        private bool IsSticker(string message) {
            foreach (var sticker in BottomKnocker.Instance.Stickers)
            {
                if (message.Equals(sticker.Name.ToString()))
                    return true;
            }
            return false;
        }
        
    }
}
