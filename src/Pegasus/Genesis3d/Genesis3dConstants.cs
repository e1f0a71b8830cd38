namespace Ixsarix.Pegasus.Genesis3d
{
    public static class Genesis3dConstants
    {
        /// <summary>
        /// The "GeBm" file tag read as a little-endian value.
        /// </summary>
        public const uint GEBM_TAG = 0x6D426547;

        /// <summary>
        /// The byte after the tag; it opens the bitmap info lump, so it carries that lump's tag.
        /// </summary>
        public const byte GEBM_VERSION = (byte)GeLump.BitmapInfo;

        /// <summary>
        /// Indexed by (int)GePixelFormat. Channels are named from the lowest bits of the
        /// little-endian pel up: byte formats in memory order, 16-bit formats against their names.
        /// </summary>
        public static readonly PixelFormatOperations[] PixelFormatOperationsArrayDef =
        {
            new PixelFormatOperations(0, ""),                   // NO_DATA
            new PixelFormatOperations(1, "L", 8),               // 8BIT, read as gray without its palette
            new PixelFormatOperations(1, "L", 8),               // 8BIT_GRAY
            new PixelFormatOperations(2, "BGR", 5, 5, 5),       // 16BIT_555_RGB
            new PixelFormatOperations(2, "RGB", 5, 5, 5),       // 16BIT_555_BGR
            new PixelFormatOperations(2, "BGR", 5, 6, 5),       // 16BIT_565_RGB
            new PixelFormatOperations(2, "RGB", 5, 6, 5),       // 16BIT_565_BGR
            new PixelFormatOperations(2, "BGRA", 4, 4, 4, 4),   // 16BIT_4444_ARGB
            new PixelFormatOperations(2, "BGRA", 5, 5, 5, 1),   // 16BIT_1555_ARGB
            new PixelFormatOperations(3, "RGB", 8, 8, 8),       // 24BIT_RGB
            new PixelFormatOperations(3, "BGR", 8, 8, 8),       // 24BIT_BGR
            new PixelFormatOperations(3, "GBR", 8, 8, 8),       // 24BIT_GBR
            new PixelFormatOperations(4, "RGBX", 8, 8, 8, 8),   // 32BIT_RGBX
            new PixelFormatOperations(4, "XRGB", 8, 8, 8, 8),   // 32BIT_XRGB
            new PixelFormatOperations(4, "BGRX", 8, 8, 8, 8),   // 32BIT_BGRX
            new PixelFormatOperations(4, "XBGR", 8, 8, 8, 8),   // 32BIT_XBGR
            new PixelFormatOperations(4, "RGBA", 8, 8, 8, 8),   // 32BIT_RGBA
            new PixelFormatOperations(4, "ARGB", 8, 8, 8, 8),   // 32BIT_ARGB
            new PixelFormatOperations(4, "BGRA", 8, 8, 8, 8),   // 32BIT_BGRA
            new PixelFormatOperations(4, "ABGR", 8, 8, 8, 8),   // 32BIT_ABGR
            new PixelFormatOperations(0, ""),                   // PAL_WAVELET, not stored per pel
        };
    }
}
