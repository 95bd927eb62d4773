using UnityEngine;
using System;
using System.Collections.Generic;

namespace Galranix
{
	public class ChatMsgManager : SingltonManager<ChatMsgManager>
	{
		/// <summary>
        /// Key - ид товарища, value- ник товарища
        /// </summary>
        public Dictionary<string, string> Companions;

        /// <summary>Messages or a companion's name arrived</summary>
        public static Action onChanged;

		private List<ChatMessage> allMessages = new List<ChatMessage> ();


		public override void Init()
		{
			Companions = new Dictionary<string, string> ();
			LoadMessages ();
		}

		public void LoadMessages()
		{
			GLOBAL.Instance.currentServer.GetChatMessages (ReciveMsg, null);
		}

		private void ReciveMsg(List<ChatMessage> list)
		{
            
			allMessages = list;
			foreach (string id in GetCompanionsId()) 
			{
				LoadCompanionName (id);
			}
			if (onChanged != null) onChanged();
		}

        public void LoadFakeMessages()
        {
            ChatMessage fakeMsg = new ChatMessage();
            fakeMsg.cm_to = "5a152392e8a7928d52acab90";
            fakeMsg.cm_text = "test text msg";
            fakeMsg.cm_from= "5a152392e8a7928d52acab90";
            fakeMsg._id = "1234";
            allMessages.Add(fakeMsg);
        }

		public void LoadCompanionName(string id)
		{
			GLOBAL.Instance.currentServer.GetExtra (id, (ExtraInfo ei) => 
				{
					Companions[id] = ei.displayName;
					if (onChanged != null) onChanged();
				});
		}

		public List<string> GetCompanionsId()
		{
			List<string> list = new List<string>();
			foreach (ChatMessage item in allMessages) {
				string companionId = item.GetCompanionId ();
				if (!list.Contains (companionId)) 
				{
					list.Add (companionId);
				}
			}
			return list;
		}

		public ChatMessage GetLastMessage(string companionId)
		{
			ChatMessage result = null;
			foreach (ChatMessage item in allMessages) {
				if (item.cm_to == companionId || item.cm_from == companionId) {
					if (result == null || result.cm_time < item.cm_time) {
						result = item;
					}
				}
			}
			return result;
		}

		public List<ChatMessage> GetMsgsByCompanion(string companionId)
		{
			List<ChatMessage> result = new List<ChatMessage> ();
			foreach (ChatMessage item in allMessages) {
				if (item.cm_to == companionId || item.cm_from == companionId) {
					result.Add (item);
				}
			}
			result.Sort ();
			return result;
		}

		public int GetAmountNewMsg(string companionId)
		{
			int countNewMsg = 0;
			List<ChatMessage> list = GetMsgsByCompanion (companionId);
			foreach (ChatMessage msg in list) {
				if (!msg.cm_readed)
					countNewMsg++;
			}
			return countNewMsg;
		}
	}
}
