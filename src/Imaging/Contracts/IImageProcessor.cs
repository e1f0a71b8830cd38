/*
 * Declares conversions into IPegasusBitmap from a GDI Bitmap, another IPegasusBitmap or raw bytes,
 * chosen by a PegasusBitmapType or a type argument. It also declares saving and rendering back to
 * GDI and WPF images. SaveAs takes an ImageFormat and Save takes a PegasusBitmapType, and each can
 * write to a byte array, a file name or an IVirtualFileSystem.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace Ixsarix.Pegasus.Media.Imaging.Contracts
{
    public interface IImageProcessor
    {
        IPegasusBitmap Get(Bitmap bitmap, PegasusBitmapType targetType);
        IPegasusBitmap Get(IPegasusBitmap bitmap, PegasusBitmapType targetType);
        T Get<T>(Bitmap bitmap) where T : IPegasusBitmap;
        T Get<T>(IPegasusBitmap bitmap) where T : IPegasusBitmap;
        /// <summary>
        /// dataContains defaults to Unkown when the caller gives no hint.
        /// </summary>
        IPegasusBitmap Get(byte[] data, PegasusBitmapType dataContains = PegasusBitmapType.Unkown);

        /// <summary>
        /// PixelFormat here is the System.Drawing.Imaging type through the alias above, not the WPF
        /// one; it defaults to Format24bppRgb in all three SaveAs overloads.
        /// </summary>
        byte[] SaveAs(IPegasusBitmap bitmap, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb);
        void SaveAs(IPegasusBitmap bitmap, string filename, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb);
        void SaveAs(IPegasusBitmap bitmap, IVirtualFileSystem virtualFileSystem, string fileName, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb);

        byte[] Save(IPegasusBitmap bitmap, PegasusBitmapType type);
        void Save(IPegasusBitmap bitmap, string filename, PegasusBitmapType type);
        void Save(IPegasusBitmap bitmap, IVirtualFileSystem virtualFileSystem, string fileName, PegasusBitmapType type);

        Bitmap GetBitmap(IPegasusBitmap bitmap);
        Bitmap GetBitmap(IPegasusBitmap bitmap, PixelFormat pixelFormat);
        ImageSource GetImageSource(IPegasusBitmap bitmap);
        ImageSource GetImageSource(IPegasusBitmap bitmap, PixelFormat pixelFormat);
    }
}
