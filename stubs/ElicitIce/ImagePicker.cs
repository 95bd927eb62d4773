// Stand-in for ElicitIce's image picker (ElicitIce.ImagePicker, ImagePickerData): a device gallery stand-in that answers
// with the image file that the setting IMAGE_PICKER_FILE names.
using System;
using System.IO;
using UnityEngine;

namespace ElicitIce
{
    public class ImagePickerData
    {
        public string gameObject;
        // The game's own ElicitIce.ImageResultFunc(string path) lives in src, which this project can't name; it is called with the path.
        public Delegate callback;

        public ImagePickerData(string gameObject, Delegate callback, string title, int maxWidth, int maxHeight, bool square, bool useCamera)
        {
            this.gameObject = gameObject;
            this.callback = callback;
        }
    }

    public class ImagePicker : MonoBehaviour
    {
        public void StartImagePicker(ImagePickerData data)
        {
            var path = Environment.GetEnvironmentVariable("IMAGE_PICKER_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.Log("ImagePicker stand-in: no image file set in IMAGE_PICKER_FILE, nothing picked");
                return;
            }
            data.callback?.DynamicInvoke(Path.GetFullPath(path));
        }
    }
}
