using UnityEngine;

namespace FullscreenPostEffect
{
    public static class DitherPatterns
    {
        // Order of the four quadrants in a 2x2 Bayer matrix, indexed by x + 2 * y.
        private static readonly int[] bayer2x2 = { 0, 2, 3, 1 };

        /// <summary>
        /// An n×n Bayer threshold texture with values (v + 0.5) / n², point filtered and repeating. None gives no
        /// texture.
        /// </summary>
        public static Texture2D GenerateDitherTexture(FullscreenPostSettings.DitherType ditherType)
        {
            if (ditherType == FullscreenPostSettings.DitherType.None)
                return null;

            int size = 1 << (int)ditherType;
            var texture = new Texture2D(size, size)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Repeat,
            };

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float threshold = (BayerValue(x, y, size) + 0.5f) / (size * size);
                    texture.SetPixel(x, y, new Color(threshold, threshold, threshold, 1.0f));
                }
            }

            texture.Apply();
            return texture;
        }

        private static int BayerValue(int x, int y, int size)
        {
            if (size == 1)
                return 0;

            int half = size / 2;
            return 4 * BayerValue(x % half, y % half, half) + bayer2x2[x / half + 2 * (y / half)];
        }
    }
}
