/*
 * Reads DirectDraw surface data into a GDI+ bitmap through DdsImage, which is disposed once
 * GetBitmap has returned its result. Encode throws NotSupportedException, so every base-class Save
 * overload on this type throws.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Ixsarix.Pegasus.Media.DirectDrawSurface;
using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace Ixsarix.Pegasus.Media.Imaging.Bitmaps
{
    public class DirectDrawBitmap : PegasusBitmapBase
    {
        public DirectDrawBitmap()
        {
            Type = PegasusBitmapType.DirectDraw;
        }

        public DirectDrawBitmap(Bitmap bitmap) : base(bitmap)
        {
            Type = PegasusBitmapType.DirectDraw;
        }

        protected override Bitmap Decode(byte[] data)
        {
            using (var ddsImage = new DdsImage(data))
            {
                return ddsImage.GetBitmap();
            }            
        }

        protected override byte[] Encode(Bitmap bitmap, PixelFormat format)
        {
            throw new NotSupportedException();
        }
    }
}
