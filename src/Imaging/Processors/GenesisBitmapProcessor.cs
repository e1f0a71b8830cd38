/*
 * Creates GenesisBitmap wrappers for the Genesis bitmap type. Byte decoding and IPegasusBitmap
 * conversion come from PegasusBitmapProcessorBase; this class supplies only the
 * Bitmap-to-GenesisBitmap step.
 */
using System;
using Ixsarix.Pegasus.Media.Imaging.Bitmaps;
using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace Ixsarix.Pegasus.Media.Imaging.Processors
{
    public class GenesisBitmapProcessor : PegasusBitmapProcessorBase<GenesisBitmap>
    {
        public GenesisBitmapProcessor()
        {
            Type = PegasusBitmapType.Genesis;
        }

        public override GenesisBitmap Get(System.Drawing.Bitmap bitmap)
        {
            return new GenesisBitmap(bitmap);
        }     
    }
}
