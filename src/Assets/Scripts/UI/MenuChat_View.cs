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

        public void createDialogs()
        {
            ClearSessionsField();

            ChatMsgManager chatManager = ChatMsgManager.Instance;
            List<string> userIDs = chatManager.GetСompanionsId();
            
            foreach (string userID in userIDs)
            {
                Dialog_View game = Instantiate(prefab, dialogParent);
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
