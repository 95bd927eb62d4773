// Stand-in for Unity's Texture, Texture2D (real pixels), TextureFormat, ImageConversion and Sprite,
// handing on to StbImageSharp / StbImageWriteSharp (Unity is not rebuilt here).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
    }

    /// <summary>Pixels are kept bottom-up as in Unity: pixel (0,0) is the bottom-left one.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;
        int w, h;
        readonly TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        public override int width => w;
        public override int height => h;

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++) Array.Copy(pixels, (y + row) * w + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < colors.Length; i++) pixels[i] = format == TextureFormat.RGB24 ? new Color(colors[i].r, colors[i].g, colors[i].b) : colors[i];
        }

        /// <summary>
        /// Nothing is uploaded here, as there is no GPU copy; in Unity, Apply sends the changed
        /// pixels to the graphics card.
        /// </summary>
        public void Apply() { }
        /// <summary>Compression changes nothing that the game reads.</summary>
        public void Compress(bool highQuality) { }

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)MemberwiseClone();
            copy.pixels = (Color[])pixels.Clone();
            return copy;
        }

        /// <summary>Decodes PNG/JPEG bytes into this texture; bad data gives Unity's 8x8 error texture.</summary>
        internal bool Decode(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                w = image.Width;
                h = image.Height;
                pixels = new Color[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int i = ((h - 1 - y) * w + x) * 4;
                        pixels[y * w + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                    }
                return true;
            }
            catch (Exception)
            {
                w = h = 8;
                pixels = new Color[64];
                for (int i = 0; i < 64; i++) pixels[i] = new Color(1, 0, 1);
                return false;
            }
        }

        internal byte[] EncodePng()
        {
            var data = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = pixels[(h - 1 - y) * w + x];
                    int i = (y * w + x) * 4;
                    data[i] = Byte(c.r); data[i + 1] = Byte(c.g); data[i + 2] = Byte(c.b); data[i + 3] = Byte(c.a);
                }
            var stream = new MemoryStream();
            new ImageWriter().WritePng(data, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(Texture2D tex) => tex.EncodePng();
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is dropped here; Unity keeps it as the sprite's pivot, which this
        /// stub has no member for.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture.name };
    }
}
