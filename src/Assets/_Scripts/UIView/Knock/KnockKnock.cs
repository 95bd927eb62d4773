/*
 * A chat window for one Knock conversation, created on demand from a Resources prefab under the
 * scene's Canvas and reached through the static Instance. While enabled it registers itself as a
 * dialog and subscribes to KnockModule.onKnocking, so updates to the open conversation redraw it.
 * ShowMsgs rebuilds the whole message list: the title comes from the other participants' profiles,
 * then date separators and own or others' bubbles are added, the conversation is marked read and
 * the view scrolls to the bottom. Update follows the on-screen keyboard and handles Escape, and
 * the sticker methods resize a closing area above the sticker panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class KnockKnock : MonoBehaviour
    {
        [SerializeField] InputField inputF;
        [SerializeField] Text TopText;
        string currentText;
        static KnockKnock inst;
        [SerializeField] Transform msgParent;
        [SerializeField] WhoIsThere myMsg, notMyMsgs;
        [SerializeField] GameObject timeBetween;
        Knock currentKnock;
        public bool IsStickersOpened = false;
        public RectTransform StickerChatClose;
        float StickerChatCloseInitialHeight;
        float currentKeyboardHeightRatio;  

        /// <summary>
        /// After the instance is destroyed, Unity's null comparison makes inst null again, so the
        /// next access creates a new window. If the prefab fails to load, null is returned.
        /// </summary>
        public static KnockKnock Instance
        {
            get
            {
                if (inst == null)
                {
                    Canvas canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
                    inst = Resources.Load<KnockKnock>("Knocker/Knocker");
                    if (inst != null)
                        inst = Instantiate(inst, canvas.transform);
                }
                return inst;
            }
        }

        /// <summary>
        /// The dialog entry added here is what the Escape check in Update asks about; OnDisable
        /// undoes both steps so the subscription stays balanced.
        /// </summary>
        public void OnEnable()
        {
            GLOBAL.Instance.AddDialogToList(Constants.Dialog_Chat);
            KnockModule.onKnocking += OnKnocking;
        }

        public void OnDisable()
        {
            GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_Chat);
            KnockModule.onKnocking -= OnKnocking;
        }

        /// <summary>
        /// Only an update to the conversation currently open, matched by _id, is rendered; all
        /// others are ignored.
        /// </summary>
        void OnKnocking(Knock kn)
        {
            if(currentKnock!=null&&kn!=null && kn._id == currentKnock._id)
            {
                currentKnock = kn;
                ShowMessage(kn);
            }
        }

        public static void ShowMessage(Knock dialog)
        {
            if (dialog != null)
            {
                KnockModule.GetKnock(dialog._id);
                Instance.ShowMsgs(dialog);
            }
        }
        /// <summary>
        /// Each call with a non-empty value sends immediately.
        /// </summary>
        public void TextModified(string value)
        {
            currentText = value;
            Send();
        }

        /// <summary>
        /// Both the field and the cached text are cleared after sending, so a repeated call does
        /// not send again.
        /// </summary>
        public void Send()
        {
            if (String.IsNullOrEmpty(currentText)) return;
            KnockModule.SendKnock(currentKnock, currentText);
            inputF.text = currentText = string.Empty;
        }

        public static void ShowMessage(string id)
        {
            Instance.ShowMsgs( KnockModule.GetKnockWith(id));
        }

        /// <summary>
        /// currentKnock is set before the null check, so passing null clears the open conversation.
        /// Profiles arrive asynchronously, and the check against currentKnock stops a late reply
        /// for a previous conversation from changing the title; all callbacks share the captured
        /// names string.
        /// </summary>
        void ShowMsgs(Knock dialog)
        {
            currentKnock = dialog;
            if (dialog == null) return;
            var names = string.Empty;
            for(int i=0; i< dialog.ids.Count; i++)
            {
                if (dialog.ids[i] !=  UserManager.myInfo.userId)
                {
                    if (!string.IsNullOrEmpty(names)) names += ", ";
                    UserManager.GetProfile(dialog.ids[i], ( s)=> 
                    {
                        if(currentKnock == dialog && TopText != null) {
                            if (!string.IsNullOrEmpty(names)) names += ", ";
                            names += s.displayName;
                            TopText.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("Messages/DialogWith"), names);
                        }
                    });
                }
            }
            ClearUpMessages();
            // The list stays hidden while it is rebuilt; waitAndScrollDown is what activates it
            // again.
            msgParent.gameObject.SetActive(false);
            // It starts at the default DateTime, so the first visible message always gets a
            // separator. Messages dated the 3rd, 3rd and 4th produce two separators.
            DateTime oldend = new DateTime();
            foreach(var k in dialog.msgs)
            {

                /*
                 *  개인퀘스트 시스템 메시지는 상대방에게만 보이도록 한다.
                 */
                if (!k.visibleFor.Contains(UserManager.myInfo.userId))
                    continue;
                
                if (k.SendDate.ToLocalTime().Date > oldend.ToLocalTime().Date)
                {
                    GameObject go = Instantiate(timeBetween, msgParent);
                    go.GetComponentInChildren<Text>(true).text = k.SendDate.ToLocalTime().ToShortDateString();
                    oldend = k.SendDate;
                }
                if (k.isMine)
                    Instantiate(myMsg, msgParent).Setup(k);
                else
                    Instantiate(notMyMsgs, msgParent).Setup(k);
            }
            // The conversation is marked read only when it has unread messages and the current
            // user is the receiver.
            if(dialog.newAmount>0&& dialog.receiver == UserManager.myInfo.userId)
            {
                KnockModule.Read(dialog);
            }
            ScrollRect sc = msgParent.GetComponentInParent<ScrollRect>();
            if (sc != null)
                StartCoroutine(waitAndScrollDown(sc, 0));
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// It waits 0.1 s for layout, then each frame moves a share of 10*deltaTime of the
        /// remaining distance, about a sixth at 60 fps, until below 0.01, and then snaps to the
        /// bottom.
        /// </summary>
        public IEnumerator waitAndScrollDown(ScrollRect sc, float value)
        {
            msgParent.gameObject.SetActive(true);
            yield return new WaitForSeconds(.1f);
            while (sc.verticalNormalizedPosition > .01f)
            {
                sc.verticalNormalizedPosition = Mathf.Lerp(sc.verticalNormalizedPosition, 0, 10 * Time.deltaTime);
                yield return null;
            }
            sc.verticalNormalizedPosition = 0;
        }

        /// <summary>
        /// Destroy is deferred, so childCount stays constant during the loop and every child is
        /// removed.
        /// </summary>
        public void ClearUpMessages()
        {
            for(int i=0; i< msgParent.childCount; i++)
            {
                    Destroy(msgParent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Closing first dismisses the stickers if they are open, and only otherwise destroys the
        /// window.
        /// </summary>
        public void closeChat()
        {
            if (IsStickersOpened)
            {
                CloseStickers();
            }
            else
                Destroy(gameObject);
        }

        /// <summary>
        /// SetMin runs only when the keyboard ratio changes, and once more when the keyboard hides
        /// to reset it to 0.
        /// </summary>
        public void Update()
        {
            if (TouchScreenKeyboard.visible)
            {
                float heightRatio = GetKeyboardHeightRatio();
                if (currentKeyboardHeightRatio != heightRatio)
                {
                    currentKeyboardHeightRatio = heightRatio;
                    SetMin(currentKeyboardHeightRatio);                   
                }
            }else if (currentKeyboardHeightRatio != 0)
            {
                SetMin(0);
                currentKeyboardHeightRatio = 0;
            }

            // Escape acts only when the chat is the last dialog in GLOBAL's list.
            if ( Input.GetKeyDown( KeyCode.Escape ) && GLOBAL.Instance.IsDialogLast( Constants.Dialog_Chat, true ) )
            {
                closeChat();
            }
        }

        /// <summary>
        /// A stored height of zero means it has not been recorded yet. Later calls restore it
        /// first, so the subtraction does not build up: 800 minus a 300 panel gives 500 every time.
        /// </summary>
        public void OpenStickers()
        {
            StickerController.Instance.OpenStickers();
            float yOffset = StickerController.Instance.PanelStickers.GetComponent<RectTransform>().rect.height;
            if (StickerChatCloseInitialHeight == 0)
                StickerChatCloseInitialHeight = StickerChatClose.rect.height;
            else
                StickerChatClose.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StickerChatCloseInitialHeight);
            StickerChatClose.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StickerChatClose.rect.height - yOffset);
            StickerChatClose.gameObject.SetActive(true);
        }


        public void CloseStickers()
        {
            StickerController.Instance.CloseStickers();
            Debug.Log(StickerChatClose.gameObject.name);
            StickerChatClose.gameObject.SetActive(false);
        }

        /// <summary>
        /// Re-scrolls to the bottom after a keyboard change.
        /// </summary>
        void SetMin(float value)
        {
            ScrollRect sc = msgParent.GetComponentInParent<ScrollRect>();
            if (sc != null)
                StartCoroutine(waitAndScrollDown(sc, 0));
            Canvas.ForceUpdateCanvases();
        }
        /// <summary>
        /// The editor returns a fixed 0.4, and devices read the visible window frame through the
        /// Android Java bridge. With a screen of 1920, a visible frame of 1200 and a
        /// preferredHeight of 100, the result is (720+40)/1920, about 0.40.
        /// </summary>
        float GetKeyboardHeightRatio()
        {
            if (Application.isEditor)
                return .4f;
            // The using blocks release each Java reference when the measurement is done.
            using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject Activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (AndroidJavaObject Player = Activity.Get<AndroidJavaObject>("mUnityPlayer"))
                using (AndroidJavaObject View = Player.Call<AndroidJavaObject>("getView"))
                using (AndroidJavaObject Rct = new AndroidJavaObject("android.graphics.Rect"))
                {
                    View.Call("getWindowVisibleDisplayFrame", Rct);
                    float yOffsetKeyboard = 2*inputF.preferredHeight - 160; // consider this as a good value for detecting the virtual keyboard was triggered
                    return (Screen.height - Rct.Call<int>("height") + yOffsetKeyboard) / Screen.height;
                }
            }
        }
    }
}
