/*
 * Lets callers pick a gallery image through the ElicitIce ImagePicker and get it back as a
 * center-cropped, optionally compressed Texture2D. Start must run before GetPicture, because
 * GetPicture writes the callback and size limits onto the static instance that Start records.
 * OpenPanel hands the picker a callback to CustomeReceiver, which starts the GetImage coroutine.
 * GetImage loads the file, crops it and passes the result to the stored callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElicitIce;
using UnityEngine;

namespace Galranix
{
    [Serializable]
    public class CustomSprite
    {
        public string Name;
        public Sprite Sprite;
    }

    public class ImageLoader : MonoBehaviour
    {
        /// <summary>
        /// Each GetPicture call overwrites this.
        /// </summary>
        private bool squareImage = true;

        private static ImageLoader instance;
        Action<Texture2D> response;
        int desirableHeight, desirableWidth;
        ImagePicker PickerInterface;
        ImagePickerData data = null;

        public bool compress = true;
        public TextureFormat format = TextureFormat.RGB24;
        
        public void Start()
        {
            instance = this;
            if (this.PickerInterface == null)
            {
                this.PickerInterface = base.GetComponent<ImagePicker>();
                if (this.PickerInterface == null)
                {
                    this.PickerInterface = base.gameObject.AddComponent<ImagePicker>();
                }
            }
        }

        /// <summary>
        /// All requests share one instance's fields, so a second call made before the first image
        /// arrives replaces the callback and limits used for both.
        /// </summary>
        public static void GetPicture(Action<Texture2D> success, int width, int height,bool squareImage= true)
        {
            instance.response = success;
            instance.desirableHeight = height;
            instance.desirableWidth = width;
            instance.squareImage = squareImage;

            instance.OpenPanel();
        }

        public void OpenPanel()
        {
            // The two branches differ only in the sixth argument, which follows squareImage.
            if (squareImage)
            {
                data = new ImagePickerData(null, null, "Gallery", desirableWidth, desirableHeight, true, false);
            }
            else
            {
                data = new ImagePickerData(null, null, "Gallery", desirableWidth, desirableHeight, false, false);
            }
            
            data.callback = new ImageResultFunc(this.CustomeReceiver);
            data.gameObject = base.gameObject.name;
            this.PickerInterface.StartImagePicker(data);
        }

        internal void CustomeReceiver(string result)
        {
            // Only the text before the first '|' is used as the path, so "a.png|x" gives "a.png".
            string[] parts = result.Split('|');
            string filePath = null;
            if (parts.Length > 0)
            {
                filePath = parts[0];
            }
            base.StartCoroutine(this.GetImage("file://" + filePath));
        }

        private IEnumerator GetImage(string path)
        {
            WWW www = new WWW(path);
            yield return www;
            Texture2D texture = www.texture;
            www.Dispose();

            int width = texture.width;
            int height = texture.height;
            int xSize = Mathf.Min(width, desirableWidth);
            // Example: a 1920x1080 image with 300x800 limits gives xSize 300 and ySize 800.
            int ySize = Mathf.Min(height, desirableHeight);

            if (squareImage)
            {
                // Square mode keeps the smaller side, so an 800x600 image with 1024x2048 limits
                // becomes 600x600.
                ySize = xSize = Mathf.Min(xSize, ySize);
            }

            // Offsets center the crop, using integer division that rounds down; for 600x600 from
            // 800x600 the origin is (100, 0).
            Color[] pixels = texture.GetPixels((width - xSize) / 2, (height - ySize) / 2, xSize, ySize);
            Destroy(texture);
            // The crop is rebuilt in the configured format without mipmaps, and Apply pushes the
            // pixels to the GPU.
            texture = new Texture2D(xSize, ySize, format, false);
            texture.SetPixels(pixels);
            texture.Apply();
            

            if (compress)
            {
                texture.Compress(true);
            }

            if (response != null)
            {
                // A null callback means the texture is built but never delivered.
                response(texture);
            }
        }
    }
}
