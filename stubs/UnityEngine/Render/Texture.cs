// Stand-in for UnityEngine.Sprite, Texture and Texture2D (Unity engine): a Texture2D holds a real pixel array.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        internal Sprite() { }
    }

    public class Texture : Object
    {
        internal int _width, _height;
        public int width { get { return _width; } }
        public int height { get { return _height; } }
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _height = height;
            format = textureFormat;
            _pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < _width && y < _height) _pixels[y * _width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            x = x < 0 ? 0 : (x >= _width ? _width - 1 : x);
            y = y < 0 ? 0 : (y >= _height ? _height - 1 : y);
            return _pixels[y * _width + x];
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[_pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = _pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < _pixels.Length && i < colors.Length; i++) _pixels[i] = colors[i];
        }

        /// <summary>
        /// Does nothing here, as nothing is drawn; Unity's uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }
}
