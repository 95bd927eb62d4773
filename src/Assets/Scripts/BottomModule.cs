/*
 * Base class for bottom panels that temporarily replace parts of the scene. Init hides the given
 * scene objects. Close destroys the panel and its separate bottom part, then shows those objects
 * again. Clear empties a container.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galranix
{
    public class BottomModule : MonoBehaviour
    {
        public Transform bottompart;
        List<GameObject> gos;
        /// <summary>
        /// A null list is allowed. In that case nothing is hidden or restored.
        /// </summary>
        public virtual void Init(List<GameObject> sceneGos)
        {
            gos = sceneGos;
            if (gos != null)
            {
                for (int i = 0; i < gos.Count; i++)
                {
                    gos[i].SetActive(false);
                }
            }
        }

        public virtual void Close()
        {
            if (bottompart != null)
                Destroy(bottompart.gameObject);
            Destroy(gameObject);
            if (gos != null)
            {
                for (int i = 0; i < gos.Count; i++)
                {
                    gos[i].SetActive(true);
                }
            }
        }

        /// <summary>
        /// Works because Destroy only takes effect at the end of the frame, so the children are not
        /// reindexed during the loop.
        /// </summary>
        public void Clear(Transform parent)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Destroy(parent.GetChild(i).gameObject);
            }
        }

    }
}
