/*
 * Wraps images that GDI+ can read and write. It decodes with Image.FromStream and encodes by
 * saving a format-converted copy of the held bitmap in a chosen ImageFormat, BMP by default.
 * Indexed images are converted to 32bpp ARGB on load.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace Ixsarix.Pegasus.Media.Imaging.Bitmaps
{
    public class WindowsGdiBitmap : PegasusBitmapBase
    {
        public WindowsGdiBitmap()
        {
            Type = PegasusBitmapType.Gdi;
        }
        public WindowsGdiBitmap(Bitmap bitmap) : base(bitmap)
        {
            Type = PegasusBitmapType.Gdi;
        }

        protected override Bitmap Decode(byte[] data)
        {
            // GDI+ requires the source stream to stay open for the image's life, so it is not
            // disposed here.
            var stream = new MemoryStream(data);
            var result = (Bitmap)Image.FromStream(stream);
            // Indexed images are redrawn into 32bpp ARGB, so the held bitmap is never indexed. The
            // using block disposes the original indexed image once it has been copied.
            if (IsIndexed(result.PixelFormat))
                using(result)
                {
                    var convert = new Bitmap(result.Width, result.Height, PixelFormat.Format32bppArgb);
                    using (var g = Graphics.FromImage(convert))
                    {
                        g.DrawImage(result, new Rectangle(0, 0, result.Width, result.Height));
                        return convert;
                    }
                }

            return result;
        }

        protected override byte[] Encode(Bitmap bitmap, PixelFormat format)
        {
            return DoEncode(bitmap, format, ImageFormat.Bmp);
        }

        private byte[] DoEncode(Bitmap bitmap, PixelFormat format, ImageFormat imageFormat)
        {
            // The copy is converted to the requested pixel format, saved to the stream and then
            // disposed; only the encoded bytes leave this method.
            using (var encodedBitmap = GetBitmapCopy(format))
            using (var stream = new MemoryStream())
            {
                encodedBitmap.Save(stream, imageFormat);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Callers choose the container format here, for example ImageFormat.Png, whereas the base
        /// Save always goes through Encode and so produces BMP.
        /// </summary>
        public byte[] Save(ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            return DoEncode(Bitmap, pixelFormat, imageFormat);
        }

        public void Save(string fileName, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            File.WriteAllBytes(fileName, Save(imageFormat, pixelFormat));
        }

        public void Save(Ixsarix.Pegasus.IO.VirtualFileSystem.IVirtualFileSystem virtualFileSystem, string fileName, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            virtualFileSystem.Set(fileName, Save(imageFormat, pixelFormat));
        }
    }
}
