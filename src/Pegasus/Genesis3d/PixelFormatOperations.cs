namespace Ixsarix.Pegasus.Genesis3d
{
    /// <summary>
    /// Reads one pel of a Genesis3D pixel format. Channels are R, G, B, A, L (gray) and X (unused),
    /// each with its width in bits, from the lowest bits of the little-endian pel up.
    /// </summary>
    public class PixelFormatOperations
    {
        private readonly string _channels;
        private readonly int[] _bits;

        public PixelFormatOperations(int bytesPerPel, string channels, params int[] bits)
        {
            BytesPerPel = bytesPerPel;
            _channels = channels;
            _bits = bits;
        }

        public int BytesPerPel { get; }

        /// <summary>
        /// Channels the format lacks read as 0, alpha as 255; narrow channels are scaled to 8 bits.
        /// </summary>
        public void GetRgba(byte[] data, int offset, out byte r, out byte g, out byte b, out byte a)
        {
            r = g = b = 0;
            a = 255;

            uint pel = 0;
            for (var i = 0; i < BytesPerPel; i++)
                pel |= (uint)data[offset + i] << (8 * i);

            for (var i = 0; i < _channels.Length; i++)
            {
                var max = (1u << _bits[i]) - 1;
                var value = (byte)((pel & max) * 255 / max);
                pel >>= _bits[i];

                switch (_channels[i])
                {
                    case 'R': r = value; break;
                    case 'G': g = value; break;
                    case 'B': b = value; break;
                    case 'A': a = value; break;
                    case 'L': r = g = b = value; break;
                }
            }
        }
    }
}
