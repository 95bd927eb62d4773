/*
 * A UI row representing one other user, filled either by SetCandidate, which requests the profile
 * and renders it in Setup, or by SetupLB from a leaderboard entry. Every button handler forwards
 * the stored _id to UserManager's list calls, where true means the friend list and false the block
 * list. Several handlers destroy the row right after the call. SetF_B_List shows the add or remove
 * button of each pair according to the current membership of the id in the extra white and black
 * lists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class Candidate : MonoBehaviour
    {
        public Button onClickBtn;
        public Text username;
        public RawImage avatar;
        public Image avatarFrame;
        public Text rankTxt;
        public Text scoreTxt;
        public Text rankNumberTxt;
        string _id;
        public Image trophy;
        public Image bg;
        /// <summary>
        /// Each of these four objects may be left unassigned; SetF_B_List null-checks every one
        /// before toggling it.
        /// </summary>
        [Space,Header("friends and blocks"), SerializeField]  public GameObject addToFriendsGo, removeFromFriendsGo, addToBlockGo, removeFromBlockGo;
        /// <summary>
        /// Chooses the list used by the parameterless AddToList and Remove: true targets the friend
        /// list, false the block list.
        /// </summary>
        public bool whiteList = true;
        /// <summary>
        /// The id is stored before the request so the buttons already work before the profile
        /// arrives; Setup later overwrites it with the profile's own _id.
        /// </summary>
        public void SetCandidate(string id, bool white)
        {
            _id = id;
            whiteList = white;
            UserManager.GetProfile(id, Setup);
        }

        /// <summary>
        /// Shows exactly one button of each pair, for example an id in white but not black shows
        /// remove-from-friends and add-to-block. It is skipped for an empty id and for the current
        /// user's own id, leaving the buttons as they were.
        /// </summary>
        void SetF_B_List()
        {
            if (!string.IsNullOrEmpty(_id) && _id != UserManager.myInfo.userId) {
                bool tmp = UserManager.Instance.extra.white.Contains(_id);
                if (addToFriendsGo != null) addToFriendsGo.SetActive(!tmp);
                if (removeFromFriendsGo != null) removeFromFriendsGo.SetActive(tmp);

                tmp = UserManager.Instance.extra.black.Contains(_id);
                if (addToBlockGo != null) addToBlockGo.SetActive(!tmp);
                if (removeFromBlockGo != null) removeFromBlockGo.SetActive(tmp);
            }
        }

        public void AddToFriendList()
        {
            UserManager.Add2List(_id, true);
        }

        public void RemoveFromFriendList()
        {
            UserManager.RemoveFromList(_id, true);
        }

        public void AddToBlockList()
        {
            UserManager.Add2List(_id, false);
        }

        public void RemoveFromBlockList()
        {
            UserManager.RemoveFromList(_id, false);
        }


        /// <summary>
        /// Destroy is deferred to the end of the frame, so the chat with this user still opens
        /// afterwards.
        /// </summary>
        public void Write()
        {
            Destroy(gameObject);
            KnockKnock.ShowMessage(_id);
        }

        /// <summary>
        /// The avatar, name and list buttons are only set when an avatar is assigned. The Facebook
        /// picture is used only when icon is empty and fb_id is not; otherwise the server image is
        /// picked by icon and gender.
        /// </summary>
        public void Setup(ExtraInfo extra)
        {
            if (avatar != null)
            {
                _id = extra._id;
                if (string.IsNullOrEmpty(extra.icon) && !string.IsNullOrEmpty(extra.fb_id))
                {
                    avatar.texture = FBPPManager.getPP(extra.fb_id);

                }else
                    avatar.texture = GLOBAL.Instance.currentServer.GetImage(extra.icon, extra.gender);
                username.text = extra.displayName;

                SetF_B_List();
            }
            
            if (avatarFrame != null)
            {
                // The frame is hidden only when currentFrame equals the empty string; the sprite
                // is assigned either way.
                avatarFrame.enabled = extra.currentFrame != string.Empty;
                avatarFrame.sprite = UserManager.GetAvatarFrame(extra.currentFrame);

            }
            

        }

        /// <summary>
        /// Name, rank and score come straight from the entry, and only the avatar waits for the
        /// profile callback. A rank of -1 is shown as "-", and a rank of 5 is shown as "5".
        /// </summary>
        public void SetupLB(LeaderBoardEntry lbData)
        {
            _id = lbData._id;
            //로딩이미지 깜빡임 방지... 캐쉬 있으면 그냥 불러옴
            UserManager.GetProfile(_id, (ExtraInfo extra) => {

                if(string.IsNullOrEmpty(extra.icon) && !string.IsNullOrEmpty(extra.fb_id))
                {
                    avatar.texture = FBPPManager.getPP(extra.fb_id);                                                                                                                        
                }else
                 avatar.texture = GLOBAL.Instance.currentServer.GetImage(extra.icon, extra.gender);
            });
            username.text = lbData.displayName;
            if (rankTxt != null)
            {
                rankTxt.text = lbData.rank == -1 ? "-" : lbData.rank.ToString();
            }
            if (scoreTxt != null)
            {
                scoreTxt.text = lbData.score.ToString();
            }
        }

        /// <summary>
        /// Uses the whiteList field and then removes this row.
        /// </summary>
        public void AddToList()
        {
            UserManager.Add2List(_id, whiteList);
            Destroy(gameObject);
        }

        public void Remove()
        {
            UserManager.RemoveFromList(_id, whiteList);
            Destroy(gameObject);
        }

        /// <summary>
        /// These overloads take the list from the caller instead of the whiteList field.
        /// </summary>
        public void AddToList(bool curWhite)
        {
            UserManager.Add2List(_id, curWhite);
            Destroy(gameObject);
        }

        public void Remove(bool curWhite)
        {
            UserManager.RemoveFromList(_id, curWhite);
            Destroy(gameObject);
        }

        public void ShowPlayer()
        {
            UserProfile_view.ShowProfile(_id);
        }
    }
}
