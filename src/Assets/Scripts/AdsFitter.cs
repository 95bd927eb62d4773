/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace Galranix
{
    public class AdsFitter : MonoBehaviour
    {

    }
}
