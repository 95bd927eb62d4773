/*
 * Keeps a list of chat dialogs in step with ChatMsgManager. It builds one Dialog_View per
 * companion id at Start and rebuilds the whole list whenever onChanged fires while the component
 * is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galranix
{
    public class MenuChat_View : MonoBehaviour
    {
        public Dialog_View prefab;
        public RectTransform dialogParent;
        
        void Start()
        {
            createDialogs();
        }

        void OnEnable()
        {
            ChatMsgManager.onChanged += createDialogs;
        }

        void OnDisable()
        {
            ChatMsgManager.onChanged -= createDialogs;
        }

        void Update()
        {

        }

        /// <summary>
        /// Old rows are scheduled for removal before the new ones are added, so a rebuild never
        /// leaves duplicate rows behind.
        /// </summary>
        public void createDialogs()
        {
            ClearDialogs();

            ChatMsgManager chatManager = ChatMsgManager.Instance;
            List<string> userIDs = chatManager.GetCompanionsId();
            
            foreach (string userID in userIDs)
            {
                Dialog_View dialog = Instantiate(prefab, dialogParent);
                dialog.Init(userID);
            }
        }
        
        private void ClearDialogs()
        {
            // Destroy takes effect only at the end of the frame, so childCount stays fixed and a
            // forward index reaches every child.
            for (int i = 0; i < dialogParent.childCount; i++)
            {
                Destroy(dialogParent.GetChild(i).gameObject);
            }
        }
    }
}
