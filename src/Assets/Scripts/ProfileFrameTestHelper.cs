using UnityEngine;
using UnityEngine.UI;

public class ProfileFrameTestHelper : MonoBehaviour
{
    public Image image;
    #region Methods

    /// <summary>
    /// Registered only while enabled. ProfileFrameTest.Instance must already be set by its Awake.
    /// </summary>
    private void OnEnable()
    {
        ProfileFrameTest.Instance.AddImage(image);
    }

    private void OnDisable()
    {
        ProfileFrameTest.Instance.RemoveImage(image);
    }

    private void Awake()
    {
    }

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    #endregion Methods
}
