using UnityEngine;

/// <summary>
/// Singlton for Unity managers
/// usage:
/// 1. create class Manager : SingltonManager<Manager>
/// 2. implement Init()
/// where Manager is any child of SinglonManager  
/// </summary>
public abstract class SingltonManager<T> : MonoBehaviour where T : SingltonManager<T>
{
    /// <summary>
    /// Name of a object that will contain all manager-objects
    /// </summary>
    public const string ROOT_GO_NAME = "Manager";
    private static T instance;
    private static GameObject rootGameObject;

    /// <summary>
    /// Gets an object that contains managers as children
    /// </summary>
    public static GameObject RootGameObject
    {
        get
        {
            // Unity's null check is also true after the root is destroyed, and then it is found or
            // created again.
            if (rootGameObject == null)
            {
                rootGameObject = GameObject.Find(ROOT_GO_NAME);
                if (rootGameObject == null)
                {
                    rootGameObject = new GameObject(ROOT_GO_NAME);
                }
                // Kept across scene loads so every manager parented under it survives too.
                DontDestroyOnLoad(rootGameObject);
            }

            return rootGameObject;
        }
    }
    /// <summary>
    /// Singlton for manager
    /// </summary>
    public static T Instance
    {
        get
        {
            // The first access creates or finds the manager.
            if (instance == null)
            {
                Initialize();
            }
            return instance;
        }
    }

    /// <summary>
    /// Finds the manager in the scene or creates it under the root object
    /// </summary>
    public static void Initialize()
    {
        // A manager already in the scene is reused without calling Init. Only a newly created one
        // gets Init.
        var obj = FindObjectOfType(typeof(T)) as MonoBehaviour;
        if (obj == null)
        {
            var objGo = new GameObject(typeof(T).ToString());
            objGo.AddComponent(typeof(T));
            // Created managers live under the root object so they persist with it.
            objGo.transform.parent = RootGameObject.transform;
            instance = objGo.GetComponent<T>();
            instance.Init();
        }
        else
        {
            instance = obj.GetComponent<T>();
        }
    }

    /// <summary>
    /// Use instead of Awake()
    /// </summary>
    public abstract void Init();
}
