/*
 * Wraps a GDI+ Bitmap in a new PegasusBitmap and reports its Type as Pegasus, the key under which
 * ImageProcessor registers it.
 */
using System.Drawing;
using Ixsarix.Pegasus.Media.Imaging.Bitmaps;
using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace Ixsarix.Pegasus.Media.Imaging.Processors
{
    public class PegasusBitmapProcessor : PegasusBitmapProcessorBase<PegasusBitmap>
    {
        public PegasusBitmapProcessor()
        {
            Type = PegasusBitmapType.Pegasus;
        }

        public override PegasusBitmap Get(Bitmap bitmap)
        {
            return new PegasusBitmap(bitmap);
        }
    }
}
