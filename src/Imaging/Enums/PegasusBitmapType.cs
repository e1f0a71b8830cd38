/*
 * Byte-sized bitmap kind codes; Unkown is zero, the default value.
 */
namespace Ixsarix.Pegasus.Media.Imaging.Enums
{
    public enum PegasusBitmapType : byte
    {
        Unkown = 0x00,
        Gdi = 0x01,
        DirectDraw = 0x02,
        Genesis = 0x03,
        Pegasus = 0x04,
    }
}
