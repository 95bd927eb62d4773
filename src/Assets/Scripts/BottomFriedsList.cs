/*
 * Bottom panel that lists the user's friends or blacklist and searches users by name. The friends
 * flag picks which list from UserManager.Instance.extra is rendered as Candidate rows. ShowFriends
 * switches tabs, and account-detail events rebuild the rows. Name search is asynchronous through
 * the current server and fills a separate results container.
 */
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class BottomFriedsList : BottomModule
    {

        [Space]
        [Header("FriendBlockList")]
        [SerializeField] Transform listParent;
        [SerializeField] Candidate candidate;
        [SerializeField] Candidate candidateSearch;
        [SerializeField] Button blackListTab;
        [SerializeField] Button friendListTab;
        [SerializeField] Transform searchListParent;
        /// <summary>
        /// Selects the white list when true and the black list when false. It is also passed to
        /// each row.
        /// </summary>
        bool friends = true;

        void Update()
        {
            // Escape closes only when this panel is the topmost dialog registered with GLOBAL.
            if (Input.GetKeyDown(KeyCode.Escape) && GLOBAL.Instance.IsDialogLast(Constants.Dialog_ShortLists, true))
                Close();

        }

        /// <summary>
        /// Builds the rows before the base class hides the scene objects.
        /// </summary>
        public override void Init(List<GameObject> sceneGos)
        {
            ShowF_B_list();
            base.Init(sceneGos);
        }
        void ShowList(List<string> ids)
        {
            // Destroy is deferred to the end of the frame, so childCount stays stable while this
            // loop runs.
            for (int i = 0; i < listParent.childCount; i++)
            {
                Destroy(listParent.GetChild(i).gameObject);
            }
            if (ids != null)
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    var c = Instantiate(candidate, listParent);
                    c.SetCandidate(ids[i], friends);
                }
            }
        }

        public void ShowF_B_list()
        {
            if (friends)
            {
                ShowList(UserManager.Instance.extra.white);
            }
            else
            {
                ShowList(UserManager.Instance.extra.black);
            }
        }

        /// <summary>
        /// The tab for the list being shown is made non-interactable, and the other tab stays
        /// clickable.
        /// </summary>
        public void ShowFriends(bool state)
        {
            friends = state;
            blackListTab.interactable = friends;
            friendListTab.interactable = !friends;
            ShowF_B_list();
        }

        public void SetListSearchName(string value)
        {
            FindByName(value);
        }
        private void FindByName(string value)
        {
            Clear(searchListParent);
            // Queries under three characters only clear the old results.
            if (string.IsNullOrEmpty(value) || value.Length < 3)
            {
                return;
            }
            // Results arrive through the callback and are appended to the cleared container. An
            // error clears it again.
            GLOBAL.Instance.currentServer.FindByName(value, (List<ExtraInfo> ss) =>
            {
                ShowResults(ss);
            }, (string s) =>
            {
                Debug.Log(s);
                Clear(searchListParent);
            });
        }

        public void ShowResults(List<ExtraInfo> lst)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                var c = Instantiate(candidateSearch, searchListParent);
                c.Setup(lst[i]);
            }
        }
        public void OnAccountUpdate()
        {
            ShowF_B_list();
        }

        /// <summary>
        /// Registers the dialog and subscribes to account changes. OnDisable undoes both in the
        /// same way.
        /// </summary>
        public void OnEnable()
        {
            GLOBAL.Instance.AddDialogToList(Constants.Dialog_ShortLists);
            UserManager.onDetailsChanged += OnAccountUpdate;
        }
        public void OnDisable()
        {
            GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_ShortLists);
            UserManager.onDetailsChanged -= OnAccountUpdate;
        }

    }
}
