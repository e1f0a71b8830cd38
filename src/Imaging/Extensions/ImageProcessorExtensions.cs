/*
 * Extension methods that add conversion, saving and display helpers to IPegasusBitmap and Bitmap.
 * All except ToBitmap resolve an IImageProcessor through IoC.Required on every call and forward
 * their arguments to it, so they depend on a processor being available there. ToBitmap instead
 * copies directly from a PegasusBitmapBase.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Ixsarix.Pegasus.Media.Imaging.Bitmaps;
using Ixsarix.Pegasus.Media.Imaging.Contracts;
using Ixsarix.Pegasus.Media.Imaging.Enums;
using uneX.Hurricane;

namespace Ixsarix.Pegasus.Media.Imaging.Extensions
{
    public static class ImageProcessorExtensions
    {
        /// <summary>
        /// The cast to T throws InvalidCastException if the processor returns a different bitmap
        /// type.
        /// </summary>
        public static T ToPegasusBitmap<T>(this Bitmap bitmap, PegasusBitmapType target) where T : IPegasusBitmap
        {
            var converter = IoC.Required<IImageProcessor>();
            return (T)converter.Get(bitmap, target);
        }

        /// <summary>
        /// PixelFormat here is the System.Drawing type; it is aliased at the top because
        /// System.Windows.Media has its own PixelFormat.
        /// </summary>
        public static Bitmap ToBitmap(this IPegasusBitmap bitmap, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            // Returns null for implementations that do not derive from PegasusBitmapBase or that
            // hold no bitmap. Otherwise the caller owns the new Bitmap copy.
            return (bitmap as PegasusBitmapBase)?.GetBitmapCopy(pixelFormat);
        }

        public static IPegasusBitmap ConvertTo(this IPegasusBitmap bitmap, PegasusBitmapType target)
        {
            var converter = IoC.Required<IImageProcessor>();
            return converter.Get(bitmap, target);
        }

        public static IPegasusBitmap ConvertTo<T>(this IPegasusBitmap bitmap) where T : IPegasusBitmap
        {
            // An instance of T is created only to read its Type, so T needs a public parameterless
            // constructor that sets Type, as the bitmap classes here do.
            var tmp = Activator.CreateInstance<T>();
            return (T)ConvertTo(bitmap, tmp.Type);
        }

        /// <summary>
        /// The ImageFormat overloads forward to the processor's SaveAs, while the PegasusBitmapType
        /// overloads below forward to its Save.
        /// </summary>
        public static byte[] SaveAs(this IPegasusBitmap bitmap, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            var converter = IoC.Required<IImageProcessor>();
            return converter.SaveAs(bitmap, imageFormat, pixelFormat);
        }

        public static void SaveAs(this IPegasusBitmap bitmap, string filename, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            var converter = IoC.Required<IImageProcessor>();
            converter.SaveAs(bitmap, filename, imageFormat, pixelFormat);
        }

        public static void SaveAs(this IPegasusBitmap bitmap, IVirtualFileSystem virtualFileSystem, string fileName, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            var converter = IoC.Required<IImageProcessor>();
            converter.SaveAs(bitmap, virtualFileSystem, fileName, imageFormat, pixelFormat);
        }

        public static byte[] SaveAs(this IPegasusBitmap bitmap, PegasusBitmapType type)
        {
            var converter = IoC.Required<IImageProcessor>();
            return converter.Save(bitmap, type);
        }

        public static void SaveAs(this IPegasusBitmap bitmap, string filename, PegasusBitmapType type)
        {
            var converter = IoC.Required<IImageProcessor>();
            converter.Save(bitmap, filename, type);
        }

        public static void SaveAs(this IPegasusBitmap bitmap, IVirtualFileSystem virtualFileSystem, string fileName, PegasusBitmapType type)
        {
            var converter = IoC.Required<IImageProcessor>();
            converter.Save(bitmap, virtualFileSystem, fileName, type);
        }        

        public static Bitmap GetBitmap(this IPegasusBitmap bitmap)
        {
            var converter = IoC.Required<IImageProcessor>();
            return converter.GetBitmap(bitmap);
        }

        public static Bitmap GetBitmap(this IPegasusBitmap bitmap, PixelFormat pixelFormat)
        {
            var converter = IoC.Required<IImageProcessor>();
            return converter.GetBitmap(bitmap, pixelFormat);
        }

        /// <summary>
        /// The result is a WPF ImageSource, built by the processor for display rather than for file
        /// output.
        /// </summary>
        public static ImageSource GetImageSource(this IPegasusBitmap bitmap)
        {
            var converter = IoC.Required<IImageProcessor>();
            return converter.GetImageSource(bitmap);
        }

        public static ImageSource GetImageSource(this IPegasusBitmap bitmap, PixelFormat pixelFormat)
        {
            var converter = IoC.Required<IImageProcessor>();
            return converter.GetImageSource(bitmap, pixelFormat);
        }
    }
}
