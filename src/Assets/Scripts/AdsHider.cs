/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace Galranix
{
    public class AdsHider : MonoBehaviour
    {
    }
}
