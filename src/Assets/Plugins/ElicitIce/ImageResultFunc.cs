/*
 * Delegate type for callbacks that receive the path to an image.
 */
using UnityEngine;

namespace ElicitIce
{
    public delegate void ImageResultFunc(string pathToImg);
}
