/*
 * Fills one dialog-list entry for a companion id from ChatMsgManager. It sets the companion's
 * name, the last message text, and a badge with the unread count that is shown only when there are
 * new messages.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class Dialog_View : MonoBehaviour
    {
        [SerializeField]
        Text oponentName;
        [SerializeField]
        Text lastMsg;
        [SerializeField]
        RawImage oponentAvatar;
        [SerializeField]
        Text amountNewMsg;

        public void Init(string id)
        {
            ChatMsgManager CMM = SingltonManager<ChatMsgManager>.Instance;
            // Unknown ids leave the name text as it was, so a reused entry can keep a previous
            // name.
            if (CMM.Companions.ContainsKey(id))
            {
                oponentName.text = CMM.Companions[id];
            }
            lastMsg.text = CMM.GetLastMessage(id).cm_text;
            var newAmount = CMM.GetAmountNewMsg(id);
            // The badge's parent object is toggled rather than the text, so the whole bubble
            // disappears when the count is zero or negative.
            if (newAmount > 0)
            {
                amountNewMsg.transform.parent.gameObject.SetActive(true);
                amountNewMsg.text = newAmount.ToString();
            }
            else
            {
                amountNewMsg.transform.parent.gameObject.SetActive(false);
            }
        }
    }
}
