/*
 * Rebuilds a list of ChatMessage_View rows, one per companion id from ChatMsgManager. This happens
 * at Start and again on every onChanged event while the component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Galranix
{
    public class PersonChat_View : MonoBehaviour
    {
        public ChatMessage_View prefab;
        public RectTransform dialogParent;
        
        void Start()
        {
            createMessage();
        }

        void OnEnable()
        {
            ChatMsgManager.onChanged += createMessage;
        }

        void OnDisable()
        {
            ChatMsgManager.onChanged -= createMessage;
        }

        /// <summary>
        /// Clears and then recreates every row, so repeated change events never stack duplicate
        /// rows.
        /// </summary>
        public void createMessage()
        {
            ClearMessages();

            ChatMsgManager chatManager = ChatMsgManager.Instance;
            List<string> userIDs = chatManager.GetCompanionsId();
           
            foreach (string userID in userIDs)
            {
                ChatMessage_View message = Instantiate(prefab, dialogParent);
                message.Init(userID);
            }
        }
        
        private void ClearMessages()
        {
            // Removal is deferred to the end of the frame, so the loop index stays valid while the
            // loop runs.
            for (int i = 0; i < dialogParent.childCount; i++)
            {
                Destroy(dialogParent.GetChild(i).gameObject);
            }
        }
    }
}
