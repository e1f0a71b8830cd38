/*
 * Builds a DirectDrawBitmap from a GDI+ Bitmap; its Type is DirectDraw, the key under which
 * ImageProcessor registers it and to which it routes DDS data.
 */
using System.Drawing;
using Ixsarix.Pegasus.Media.Imaging.Bitmaps;
using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace Ixsarix.Pegasus.Media.Imaging.Processors
{
    public class DirectDrawBitmapProcessor : PegasusBitmapProcessorBase<Ixsarix.Pegasus.Media.Imaging.Bitmaps.DirectDrawBitmap>
    {
        public DirectDrawBitmapProcessor()
        {
            Type = PegasusBitmapType.DirectDraw;
        }

        public override Ixsarix.Pegasus.Media.Imaging.Bitmaps.DirectDrawBitmap Get(Bitmap bitmap)
        {
            return new Ixsarix.Pegasus.Media.Imaging.Bitmaps.DirectDrawBitmap(bitmap);
        }
    }
}
