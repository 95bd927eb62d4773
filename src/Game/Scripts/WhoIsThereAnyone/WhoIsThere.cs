using System;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
public class WhoIsThere : MonoBehaviour
{
	[Serializable]
	public enum MessageType
	{
		Text, Sticker
	}
    public GameObject Background;
    public GameObject BackgroundFrame;
    public Text messageTxt;
	public Text timeTxt;
	public Image messageImage;
	public RawImage avatar;
	private LayoutElement layoutElement;
	public bool initted;
	public float minWidth;
	public float prefWidth;
	public bool minAvatarSize=true;
	public bool borders=true;
	private Galranix.knocky info;
	public MessageType Type;
	public void Setup(Galranix.knocky data)
	{
		info = data;
		string possibleStickerName = data.msg.Trim ( new char[] {'(', ')'} );
		Type = IsSticker (possibleStickerName) ? MessageType.Sticker : MessageType.Text;
		if (Type.Equals(MessageType.Text))
			messageTxt.text = data.msg;
		else 
			messageImage.sprite = StickerController.Instance.Stickers.Find (x => x.Name.ToString ().Equals (possibleStickerName)).Image;
        Background.SetActive(Type.Equals(MessageType.Text));
        BackgroundFrame.SetActive(Type.Equals(MessageType.Text));
        messageTxt.gameObject.SetActive(Type.Equals(MessageType.Text));
        messageImage.gameObject.SetActive(Type.Equals(MessageType.Sticker));
		timeTxt.text = data.sendTimeString;
		layoutElement = GetComponent<LayoutElement> ();
		Galranix.UserManager.GetProfile (data.sender, (extra) => {
            if (avatar != null)
            {
                if (string.IsNullOrEmpty(extra.icon) && !string.IsNullOrEmpty(extra.fb_id))
                {
                    avatar.texture = FBPPManager.getPP(extra.fb_id);
                }
                else
                {
                    avatar.texture = GLOBAL.Instance.currentServer.GetImage(extra.icon, extra.gender);
                }
            }
		}, false);
		initted = true;
	}

	public void Start ()
	{
		if (Type.Equals (MessageType.Text)) {
			float minheight = 0;
			if (minAvatarSize) {
				minheight = avatar.rectTransform.sizeDelta.y;
			}
			float preferredHeight = messageTxt.preferredHeight;

			minWidth = messageTxt.minWidth;
			prefWidth = Mathf.Max (100, messageTxt.preferredWidth);
			if (borders) {
				preferredHeight-=messageTxt.rectTransform.sizeDelta.y;
				prefWidth-=messageTxt.rectTransform.sizeDelta.x;
			}

			preferredHeight = Mathf.Max (preferredHeight, minheight);
			layoutElement.preferredHeight = preferredHeight;

			RectTransform background = transform.GetChild (0).GetComponent<RectTransform> ();
			if (prefWidth < GetComponent<RectTransform> ().rect.width	&& preferredHeight <90) {
				background.anchorMin = new Vector2 (background.pivot.x, background.anchorMin.y);
				background.anchorMax = new Vector2 (background.pivot.x, background.anchorMax.y);
				background.sizeDelta = new Vector2 (prefWidth, background.sizeDelta.y);
			}
		} else if (Type.Equals (MessageType.Sticker)) {
			RectTransform background = transform.GetChild (0).GetComponent<RectTransform> ();
			if (messageImage.rectTransform.rect.width	< GetComponent<RectTransform> ().rect.width) {
				background.anchorMin = new Vector2 (background.pivot.x, background.anchorMin.y);
				background.anchorMax = new Vector2 (background.pivot.x, background.anchorMax.y);
				background.sizeDelta = new Vector2 (messageImage.rectTransform.rect.width, background.sizeDelta.y);
			}
		}
	}

	public void ShowPlayer()
	{
		UserProfile_view.ShowProfile(info.sender);
	}

	private bool IsSticker(string possibleStickerName)
	{
		foreach (var item in StickerController.Instance.Stickers)
		{
			if (possibleStickerName == item.Name.ToString())
			{
				return true;
			}
		}

		return false;
	}
}
}
