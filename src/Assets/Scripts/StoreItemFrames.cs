/*
 * Keeps a static handle to the first instance that starts and lets other code toggle that
 * instance's "already bought" overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreItemFrames : MonoBehaviour
{
    #region Fields

    private static StoreItemFrames _instance;

    public static StoreItemFrames Instance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private GameObject AlreadyBought;

    #endregion Fields

    #region Methods

    private void Start()
    {
        // A later instance does not replace the first; once the first is destroyed, Instance
        // compares equal to null in Unity and the next instance to start takes over.
        if (_instance == null)
        {
            _instance = this;
        }
    }

    public void SetAlreadyBought(bool newValue)
    {
        AlreadyBought.SetActive(newValue);
    }

    #endregion Methods
}
