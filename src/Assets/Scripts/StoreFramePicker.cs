/*
 * Store screen for buying avatar frames. Start subscribes InitFramePicker to OnFrameBought and
 * calls it once. InitFramePicker sets the avatar, collects the frame products the player does not
 * have yet, records which of the 14 and 28 day durations each offers, and shows the first one.
 * SetCurrentFrame draws the chosen frame, its price and the duration toggles from
 * currentFrameIndex and currentActiveToggle, which the arrows and toggles change. BuyFrame asks
 * the purchase manager for the product those two values name. If no frame is left to sell, the
 * screen destroys itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Galranix;
using UnityEngine.Purchasing;
using Facebook.Unity;

public class StoreFramePicker : MonoBehaviour
{
    #region Fields

    public static StoreFramePicker Instance;
    private List<PurchaseManager.SparkProducts> availableFrames;

    [Serializable]
    public class Frame
    {
        public string Name;
        public List<int> DurationsAvailable;

        public Frame(string name)
        {
            Name = name;
            DurationsAvailable = new List<int>();
        }
    }

    /// <summary>
    /// Distinct frame names, one per frame type, rebuilt on every call to InitFramePicker.
    /// </summary>
    public List<Frame> uiFames;

    private int currentFrameIndex;
    [SerializeField]
    private RawImage _playerAvatar;
    [SerializeField]
    private Image _frameImage;
    [SerializeField]
    private Text _framePrice;
    [SerializeField]
    private Toggle _toggle14;
    [SerializeField]
    private Toggle _toggle28;

    /// <summary>
    /// Selected duration in days, 14 or 28; SetCurrentFrame replaces it when the frame on screen
    /// does not offer it.
    /// </summary>
    private int currentActiveToggle = 14;

    /// <summary>
    /// Both callbacks start as empty lambdas, so invoking them never hits null even when nothing
    /// has subscribed.
    /// </summary>
    public System.Action OnDisableFramePicker = () => { };
    public System.Action OnFrameBought = () => { };

    #endregion Fields

    #region Methods

    private void OnDisable()
    {
        OnDisableFramePicker();
    }

    private void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    private void Start()
    {
        availableFrames = new List<PurchaseManager.SparkProducts>();
        // Each purchase rebuilds the list, which runs the ownership check again.
        OnFrameBought += () =>
            {
                InitFramePicker();
            };
        InitFramePicker();
    }

    // Update is called once per frame
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
        }
    }

    public void InitFramePicker()
    {
        // The server image is used when an icon is set or there is no Facebook id; only a player
        // with a Facebook id and no icon gets the Facebook picture.
        if (!string.IsNullOrEmpty(UserManager.Instance.extra.icon) || string.IsNullOrEmpty(UserManager.Instance.extra.fb_id))
        {
            _playerAvatar.texture = GLOBAL.Instance.currentServer.GetImage(UserManager.Instance.extra.icon, UserManager.Instance.extra.gender);
        }
        else
        {
            _playerAvatar.texture = FBPPManager.getPP(UserManager.Instance.extra.fb_id);
        }

        availableFrames = PurchaseManager.PurchaseManager.GetProducts().FindAll(product => product.category == "frame");

        uiFames.Clear();

        string tmpFrameName = string.Empty;
        foreach (PurchaseManager.SparkProducts frame in availableFrames)
        {
            // The frame name is the second part of the id: "frame_gold_14" gives "gold".
            tmpFrameName = frame._id.Split('_')[1];
            // Each name is added once, and only when the player lacks the "frame_<name>"
            // advantage.
            if (uiFames.Find(_frame => _frame.Name == tmpFrameName) == null && !UserManager.myInfo.CheckAdvantage("frame_" + tmpFrameName))
            {
                uiFames.Add(new Frame(tmpFrameName));
            }
        }

        //if no more frames on store -> close store 
        if (uiFames.Count == 0)
        {
            // Destroy only takes effect later, so the return is needed; without it SetCurrentFrame
            // would index the empty list.
            Close();
            return;
        }

        foreach (Frame frame in uiFames)
        {
            // Durations come from which full ids exist, frame_<name>_14 and frame_<name>_28.
            if (availableFrames.Find(product => product._id == "frame_" + frame.Name + "_14") != null)
            {
                frame.DurationsAvailable.Add(14);
            }
            if (availableFrames.Find(product => product._id == "frame_" + frame.Name + "_28") != null)
            {
                frame.DurationsAvailable.Add(28);
            }
        }
        currentFrameIndex = 0;

        SetCurrentFrame();
    }

    public void OnToggleClick(int toggleNumber)
    {
        currentActiveToggle = toggleNumber;
        SetCurrentFrame();
    }

    public void NextFrame()
    {
        // Wraps from the last frame back to 0; PreviousFrame wraps from 0 to the last frame.
        if (++currentFrameIndex >= uiFames.Count)
        {
            currentFrameIndex = 0;
        }
        SetCurrentFrame();
    }

    public void PreviousFrame()
    {
        if (--currentFrameIndex < 0)
        {
            currentFrameIndex = uiFames.Count - 1;
        }
        SetCurrentFrame();
    }

    public void SetCurrentFrame()
    {
        Frame currentFrame = uiFames[currentFrameIndex];
        _frameImage.sprite = Resources.Load<Sprite>("Iap/frames/" + currentFrame.Name);
        if (!currentFrame.DurationsAvailable.Contains(currentActiveToggle))
        {
            // Falls back to the first listed duration: with 14 selected and only 28 offered, 28
            // becomes selected.
            currentActiveToggle = currentFrame.DurationsAvailable[0];
        }

        var sparkProduct = availableFrames.Find(product => product._id == "frame_" + currentFrame.Name + "_" + currentActiveToggle);
        _framePrice.text = sparkProduct.uProduct.metadata.localizedPriceString;

        _toggle14.gameObject.SetActive(currentFrame.DurationsAvailable.Contains(14));
        _toggle28.gameObject.SetActive(currentFrame.DurationsAvailable.Contains(28));
    }

    public void BuyFrame()
    {
        string frameToBuyName = "frame_" + uiFames[currentFrameIndex].Name + "_" + currentActiveToggle;
        var sparkFrame = availableFrames.Find(frame => frame._id == frameToBuyName);
        // The purchase is made with the product's googleKey, not its _id.
        PurchaseManager.PurchaseManager.instance.BuyProductID(sparkFrame.googleKey);
    }

    public void Close()
    {
        Destroy(gameObject);
    }
    #endregion Methods
}
