/*
 * Fills one chat message row for a companion id from ChatMsgManager: the companion's name if
 * known, the last message's text, and its send time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class ChatMessage_View : MonoBehaviour
    {
        [SerializeField]
        Text oponentName;
        [SerializeField]
        Text Msg;
        [SerializeField]
        RawImage oponentAvatar;
        [SerializeField]
        Text time;
        public void Init(string id)
        {
            ChatMsgManager CMM = SingltonManager<ChatMsgManager>.Instance;
            if (CMM.Companions.ContainsKey(id))
                oponentName.text = CMM.Companions[id];
            Msg.text = CMM.GetLastMessage(id).cm_text;
            // cm_time is taken as milliseconds since the Unix epoch in UTC and converted to local
            // time; for example, 0 shows as midnight UTC in the device's zone.
            time.text = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(CMM.GetLastMessage(id).cm_time).ToLocalTime().ToString("HH:mm");
        }
    }
}
