/*
 * Shows a timed series of splash prefabs loaded from Resources, then loads level 1. Start shows
 * the first entry. Update counts that entry's duration down and, once it drops below zero, shows
 * the next entry or loads the level when none are left.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galranix {
public class SplashScene : MonoBehaviour {
	private float timer = 0f;
	private int nextSplash = 0;
    public List<SplashInstance> splashes = new List<SplashInstance>();
    private GameObject gocurrent = null;

	void Start () {
        if(splashes.Count == 0)
        {
            GLOBAL.LoadLevel(1);
            return;
        }
        Create();
	}
	
    void Create()
    {
        SplashInstance current = splashes[nextSplash];
        timer = current.duration;
        if (gocurrent != null)
            Destroy(gocurrent);
        // Video entries instantiate nothing and only hold the timer. A path that fails to load
        // leaves gocurrent null, so nothing is destroyed next time.
        if (current.splashType != SplashType.video)
        {
            gocurrent = Resources.Load<GameObject>(current.Path);
            if (gocurrent!=null)
                gocurrent = Instantiate(gocurrent);
        }
        nextSplash++;
    } 

	void Update () {
        timer -= Time.deltaTime;
		if (timer < 0f)
        {
            if(nextSplash<splashes.Count)
                Create();
            else
            GLOBAL.LoadLevel(1);
        }
	}
}


[System.Serializable]
public class SplashInstance
{
    public SplashType splashType;
    public float duration = 3f;
    public string Path = "Splashes/Default";
}
}
