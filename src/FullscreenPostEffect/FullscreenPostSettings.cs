using System;

namespace FullscreenPostEffect
{
    [Serializable]
    public class FullscreenPostSettings
    {
        /// <summary>
        /// None must stay first (0): the pass caches the type starting from 0, so None needs no texture. Each Bayer
        /// size doubles the previous one.
        /// </summary>
        public enum DitherType
        {
            None,
            Bayer2x2,
            Bayer4x4,
            Bayer8x8,
        }

        public enum QuantizationMethod
        {
            PerChannel,
            Luminance,
        }

        public DitherType ditherType = DitherType.Bayer4x4;
        public float dithering = 1.0f;
        public float colorLevels = 8.0f;
        public QuantizationMethod quantizationMethod = QuantizationMethod.PerChannel;
    }
}
