/*
 * Bitmap header fields: version, width, height, depth code, content flags, and an offset and size.
 */
namespace Ixsarix.Pegasus.Media.Imaging.Bitmaps
{
    public struct PegasusBitmapHeader
    {
        public int Version;
        public int Width;
        public int Height;
        public PixelDepth Depth;
        public ContentFlags Flags;
        public int Offset;
        public int Size;
    }
}
