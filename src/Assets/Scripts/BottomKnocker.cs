/*
 * Bottom panel for knock conversations and for finding users to start one with. A static Instance
 * points at the last awakened panel. ShowDialogs rebuilds one KnockerView per conversation from
 * KnockModule.inst.knockList and reruns whenever KnockModule raises onKnocking. The name search
 * fills a results list whose rows switch the panel from search view to dialog view.
 */
using System;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class BottomKnocker : BottomModule
    {
        public static BottomKnocker Instance;
        /// <summary>
        /// Links a sticker name to the sprite used to draw it.
        /// </summary>
        [Serializable]
        public class Sticker
        {
            public StickerController.StickerName Name;
            public Sprite Image;
        }
        Knock currentKnock;
        [SerializeField] private Transform dialogParent;
        [SerializeField] private KnockerView dialogPrefab;
        [SerializeField] private Transform userSearchparent;
        [SerializeField] private Candidate knockCandidate;
        public GameObject searchGo;
        public GameObject dialogGo;
        public List<Sticker> Stickers;
        private void Awake()
        {
            Instance = this;
        }

        public override void Init(List<GameObject> sceneGos)
        {
            Debug.Log("Init");
            ShowDialogs();
            base.Init(sceneGos);
        }
        /// <summary>
        /// Virtual so subclasses can extend the subscriptions. OnDisable removes the same handlers.
        /// </summary>
        public virtual void OnEnable()
        {
            GLOBAL.Instance.AddDialogToList(Constants.Dialog_Messages);
            UserManager.onDetailsChanged += OnAccountUpdate;
            KnockModule.onKnocking += OnKnocking;
        }
        public void OnDisable()
        {
            GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_Messages);
            UserManager.onDetailsChanged -= OnAccountUpdate;
            KnockModule.onKnocking -= OnKnocking;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && GLOBAL.Instance.IsDialogLast(Constants.Dialog_Messages, true))
                Close();

        }

        /// <summary>
        /// Account updates are subscribed to but currently do nothing here.
        /// </summary>
        protected void OnAccountUpdate()
        {
        }
        private void OnKnocking(Knock kn)
        {
            Debug.Log("OnKnocking");
            ShowDialogs();
        }

        public void ShowDialogs()
        {
            Clear(dialogParent);
            foreach (var kn in KnockModule.inst.knockList)
            {
                // Skips conversations where no message lists the current user in visibleFor.
                if (kn.msgs.FindAll(x => x.visibleFor.Contains(UserManager.myInfo.userId)).Count == 0)
                {
                    continue;
                }
                var d = Instantiate(dialogPrefab, dialogParent);
                // Each unread conversation moves to the top as it is added. With unread A then
                // unread B, B ends up above A.
                if (kn.newAmount > 0)
                    d.transform.SetAsFirstSibling();
                d.SetKnock(kn);
            }
        }

        public void FindByNameChat(string value)
        {
            Clear(userSearchparent);
            // Same three-character minimum as the friends search.
            if (string.IsNullOrEmpty(value) || value.Length < 3)
            {
                return;
            }
            GLOBAL.Instance.currentServer.FindByName(value, (List<ExtraInfo> users) =>
            {
                ShowKnockResult(users);
            }, (string error) =>
            {
                Debug.Log(error);
                Clear(userSearchparent);
            });
        }

        public void ShowKnockResult(List<ExtraInfo> lst)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                var c = Instantiate(knockCandidate, userSearchparent);
                // Adds the view switch to each row's button, in addition to any listeners the row
                // already has.
                c.onClickBtn.onClick.AddListener(onClickBtn);
                c.Setup(lst[i]);
            }
        }

        public void onClickBtn()
        {
            Debug.Log("onClickBtn");
            dialogGo.SetActive(true);
            searchGo.SetActive(false);
        }


    }
}
