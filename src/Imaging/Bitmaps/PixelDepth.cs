/*
 * Depth codes, not bit counts: PixelDepth_24Bit is stored as 3, and 0 means unknown.
 */
namespace Ixsarix.Pegasus.Media.Imaging.Bitmaps
{
    public enum PixelDepth
    {
        Unkown = 0x00,
        PixelDepth_8Bit = 0x01,
        PixelDepth_16Bit = 0x02,
        PixelDepth_24Bit = 0x03,
        PixelDepth_32Bit = 0x04,
    }
}
