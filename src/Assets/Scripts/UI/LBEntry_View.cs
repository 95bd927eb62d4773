/*
 * Fills one leaderboard-style row from an ExtraInfo record: display name, avatar, optional frame,
 * an online or offline background and a level worked out from recent scores. The record is kept on
 * the row so that ShowPlayer can open that player's profile when the row is tapped.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class LBEntry_View : MonoBehaviour
    {
        public ExtraInfo extraInfo;
        public Text username;
        public RawImage avatar;
        public Text clanName;
        public Text playerLevel;
        public RawImage clanIcon;
        public Button btn;
        public Image avatarBackgorund;
        public Image avatarFrame;

        public void SetPlayer(ExtraInfo extra, string lang)
        {
            extraInfo = extra;
            if (username != null)
            {
                username.text = User_View.UsernameForm(extraInfo.displayName);
            }
            // The Facebook picture is used only when no custom icon is set. Otherwise the server
            // resolves the icon, with gender passed along.
            if (string.IsNullOrEmpty(extra.icon) && !string.IsNullOrEmpty(extra.fb_id))
            {
                avatar.texture = FBPPManager.getPP(extra.fb_id);
            }
            else
            {
                avatar.texture = GLOBAL.Instance.currentServer.GetImage(extra.icon, extra.gender);
            }
            if (!string.IsNullOrEmpty(extra.currentFrame) && avatarFrame != null)
            {
                avatarFrame.enabled = extra.currentFrame != string.Empty;
                avatarFrame.sprite = UserManager.GetAvatarFrame(extra.currentFrame);
            }
            avatarBackgorund.sprite = extra.isOnline ? User_View.Instance.statusOnline : User_View.Instance.statusOffline;
            // The level comes from the sum of every entry in last5scores. For example, 10, 20, 0,
            // 5 and 15 pass 50.
            playerLevel.text = User_View.Instance.GetPlayerLevel(extra.last5scores.Sum());
        }

        public void ShowPlayer()
        {
            Debug.Log("ShowPlayerShowPlayerShowPlayer");
            UserProfile_view.ShowProfile(extraInfo._id);
        }
        
    }
}
