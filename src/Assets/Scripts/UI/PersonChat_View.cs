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

        public void createMessage()
        {
            ClearSessionsField();

            ChatMsgManager chatManager = ChatMsgManager.Instance;
            List<string> userIDs = chatManager.GetСompanionsId();
           
            foreach (string userID in userIDs)
            {
                ChatMessage_View game = Instantiate(prefab, dialogParent);
                game.Init(userID);
            }
        }
        
        private void ClearSessionsField()
        {
            for (int i = 0; i < dialogParent.childCount; i++)
            {
                Destroy(dialogParent.GetChild(i).gameObject);
            }
        }
    }
}
