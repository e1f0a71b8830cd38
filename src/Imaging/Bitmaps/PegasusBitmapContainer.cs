/*
 * Bundles a tag with raw header and content byte arrays, both null by default.
 */
namespace Ixsarix.Pegasus.Media.Imaging.Bitmaps
{
    public struct PegasusBitmapContainer
    {
        public int Tag;
        public byte[] Header;
        public byte[] Content;
    }
}
