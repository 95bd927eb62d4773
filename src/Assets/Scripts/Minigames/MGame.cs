/*
 * Declares a MonoBehaviour whose Start and Update methods are empty.
 */
using UnityEngine;

namespace Galranix
{
    public class MGame : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }

}
