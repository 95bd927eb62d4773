/*
 * Holds one serializable chat message between the local user and a companion. Messages are ordered
 * by timestamp and printed using the companion names kept by ChatMsgManager.
 */
using UnityEngine;
using System;

namespace Galranix
{
    [Serializable]
    public class ChatMessage : IComparable<ChatMessage>
    {
        public string _id;
        public ChatMesageType cm_type;
        public string cm_to;
        public string cm_from;
        public string cm_text;
        public long cm_time; // milliseconds, as knocky.time
        public bool cm_readed;

        public ChatMessage()
        {
        }

        /// <summary>
        /// Ascending by cm_time, so sorting puts the oldest message first; equal times compare as
        /// 0.
        /// </summary>
        public int CompareTo(ChatMessage other)
        {
            if (cm_time < other.cm_time)
            {
                return -1;
            }
            else if (cm_time == other.cm_time)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// If cm_to is not the local user it is returned; otherwise the message was sent to us and
        /// the sender is the companion.
        /// </summary>
        public string GetCompanionId()
        {
            string myId = UserManager.myInfo.userId;

            if (cm_to != myId)
            {
                return cm_to;
            }

            return cm_from;
        }

        public override string ToString()
        {
            var companionId = GetCompanionId();
            string companionName;

            // An unknown companion leaves companionName null, which string.Format prints as empty.
            SingltonManager<ChatMsgManager>.Instance.Companions.TryGetValue(companionId, out companionName);

            return string.Format("{0} [{1}] {2} : {3}", cm_type, cm_time, companionName, cm_text);
        }
    }
}
