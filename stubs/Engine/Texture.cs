// Stand-in of the Unity engine's Texture, Texture2D (pixels kept as Color[], images decoded with
// StbImageSharp) and Sprite.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Pixels go row by row from the bottom-left corner, as Unity's.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void Apply(bool updateMipmaps = true) { }
        public void Compress(bool highQuality) { }

        /// <summary>Replaces size and pixels with the decoded PNG or JPG; false (texture unchanged)
        /// when the bytes are not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image == null || image.Width <= 0 || image.Height <= 0) return false;

            width = image.Width;
            height = image.Height;
            pixels = new Color[width * height];
            byte[] bytes = image.Data;
            for (int y = 0; y < height; y++)
            {
                int from = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++)
                {
                    int i = from + x * 4;
                    pixels[y * width + x] = new Color(bytes[i] / 255f, bytes[i + 1] / 255f, bytes[i + 2] / 255f, bytes[i + 3] / 255f);
                }
            }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's corner, as Unity's.</summary>
        public Vector2 pivot { get; private set; }

        /// <summary>The pivot is given normalized (0.5, 0.5 is the centre); the sprite takes the
        /// texture's name.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(rect.width * pivot.x, rect.height * pivot.y),
                name = texture.name,
            };
        }
    }
}
