/*
 * Builds a grid of sticker buttons from the inspector list and opens or closes the panel that
 * holds them. Start sorts the stickers and creates one button for each; pressing a button sends
 * the sticker's name in parentheses to KnockKnock as text and closes the panel. Opening and
 * closing set the panel's pivot, a flag on KnockKnock and an animator trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Galranix;

public class StickerController : MonoBehaviour
{
    #region Fields

    private static StickerController _instanse;

    public static StickerController Instance
    {
        get
        {
            return _instanse;
        }
    }

    [Serializable]
    public enum StickerName
    {
        SmilingFaceWithHeartEyes,
        WinkingFace,
        AstonishedFace,
        CryingFace,
        WinkingFaceWithTongue,
        GrinningFaceWithSmilingEyes,
        PoutingFace,
        FaceWithTearsOfJoy,
        SmilingFaceWithSunglasses,
        SmilingFace,
        FaceBlowingAKiss,
        SlightlySmilingFace
    }

    [Serializable]
    public class Sticker
    {
        public StickerName Name;
        public Sprite Image;
        public int Order;
    }

    public List<Sticker> Stickers;

    public GameObject PanelStickers;
    public GameObject StickerPrefab;
    public GridLayoutGroup StickersGrid;
    /// <summary>
    /// Format for the text a sticker inserts: WinkingFace becomes "(WinkingFace)".
    /// </summary>
    public const string StickerShape = "({0})";
    public Animator myAnim;

    #endregion Fields

    #region Methods

    private void Awake()
    {
        _instanse = this;
    }

    private void Start()
    {
        InitStickers();
    }

    public void InitStickers()
    {
        // Buttons are created in ascending Order, so Order, not the position in the list, sets
        // where each sticker sits in the grid.
        Stickers = Stickers.OrderBy(x => x.Order).ToList();
        foreach (Sticker sticker in Stickers)
        {
            GameObject tmpBtn = Instantiate(StickerPrefab, StickersGrid.gameObject.transform);
            var btn = tmpBtn.AddComponent<Button>();

            // Each lambda captures its own loop item, so every button sends its own sticker.
            btn.onClick.AddListener(() =>
            {
                KnockKnock.Instance.TextModified(string.Format(StickerShape, sticker.Name.ToString()));
                CloseStickers();
            });

            tmpBtn.GetComponent<Image>().sprite = sticker.Image;
        }

        float availablePlace = PanelStickers.GetComponent<RectTransform>().rect.width;
        // Leftover width after the cells and side padding: a 600-wide panel with 4 columns of 100
        // and padding of 20 on each side leaves 160.
        availablePlace -= StickersGrid.constraintCount * StickersGrid.cellSize.x + StickersGrid.padding.left + StickersGrid.padding.right;

        // The leftover is split by the column count, here 160 / 4 = 40 horizontal spacing; the
        // vertical spacing is kept as it is.
        StickersGrid.spacing = new Vector2(availablePlace / StickersGrid.constraintCount, StickersGrid.spacing.y);
    }

    public void OpenStickers()
    {
        PanelStickers.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0f);
        KnockKnock.Instance.IsStickersOpened = true;
        myAnim.SetTrigger("Open");
        SoundManager.PlayOnce("mmenu_op_cls");
    }

    public void CloseStickers()
    {
        PanelStickers.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
        KnockKnock.Instance.IsStickersOpened = false;
        myAnim.SetTrigger("Close");
        SoundManager.PlayOnce("mmenu_op_cls");
    }

    #endregion Methods
}
