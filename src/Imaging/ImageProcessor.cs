/*
 * Converts images between the Pegasus bitmap types by handing each request to the processor
 * registered for that type. It also exports images as encoded bytes, files, virtual file system
 * entries, GDI+ bitmaps or WPF image sources. Every conversion goes through GetProcessor, which
 * looks up the processor the constructor stored for a PegasusBitmapType and throws when there is
 * none. Raw bytes are routed either by the type the caller states or by their leading signature
 * bytes. Export methods given a bitmap that does not derive from PegasusBitmapBase return null or
 * write nothing, because they need its GetBitmapCopy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ixsarix.Pegasus.Genesis3d;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Ixsarix.Pegasus.Media.Imaging.Bitmaps;
using Ixsarix.Pegasus.Media.Imaging.Contracts;
using Ixsarix.Pegasus.Media.Imaging.Enums;
using Ixsarix.Pegasus.Media.Imaging.Processors;
using uneX.Hurricane.Attributes;
using uneX.Hurricane.Xaml;

namespace Ixsarix.Pegasus.Media.Imaging
{
    [DefaultImplementationOf(Type = typeof(IImageProcessor), InstanceType = InstanceType.Transient)]
    public class ImageProcessor : IImageProcessor
    {
        /// <summary>
        /// Holds one processor per PegasusBitmapType and is filled once in the constructor; Unkown
        /// is never added, so asking for it always throws in GetProcessor.
        /// </summary>
        private readonly Dictionary<PegasusBitmapType, IPegasusBitmapProcessor> _map = new Dictionary<PegasusBitmapType, IPegasusBitmapProcessor>();

        public ImageProcessor()
        {
            // Dictionary.Add throws on a duplicate key, so each type can be registered only once
            // here.
            _map.Add(PegasusBitmapType.Genesis, new GenesisBitmapProcessor());
            _map.Add(PegasusBitmapType.Gdi, new WindowsGdiBitmapProcessor());
            _map.Add(PegasusBitmapType.DirectDraw, new DirectDrawBitmapProcessor());
            _map.Add(PegasusBitmapType.Pegasus, new PegasusBitmapProcessor());
        }

        public IPegasusBitmap Get(Bitmap bitmap, PegasusBitmapType targetType)
        {
            return GetProcessor(targetType).Get(bitmap);
        }

        public IPegasusBitmap Get(IPegasusBitmap bitmap, PegasusBitmapType targetType)
        {
            return GetProcessor(targetType).Get(bitmap);
        }

        /// <summary>
        /// T is created with its public parameterless constructor only to read its Type; the result
        /// is then cast to T, which throws InvalidCastException if the processor for that type
        /// returns another class.
        /// </summary>
        public T Get<T>(Bitmap bitmap) where T : IPegasusBitmap
        {
            // ReSharper disable once PossibleNullReferenceException
            var t = Activator.CreateInstance<T>();
            return (T)Get(bitmap, t.Type);
        }

        /// <summary>
        /// As in the Bitmap overload, a throwaway T supplies the target type, and the cast fails if
        /// the processor's result is not a T.
        /// </summary>
        public T Get<T>(IPegasusBitmap bitmap) where T : IPegasusBitmap
        {
            // ReSharper disable once PossibleNullReferenceException
            var t = Activator.CreateInstance<T>();
            return (T)Get(bitmap, t.Type);
        }

        public IPegasusBitmap Get(byte[] data, PegasusBitmapType dataContains = PegasusBitmapType.Unkown)
        {
            // The first four bytes are read before any check, so data must hold at least four
            // bytes even when dataContains is given.
            var headerRaw = BitConverter.ToInt32(data, 0);

            // An explicit type takes precedence over sniffing, and the bytes go to that processor
            // without any signature check.
            if (dataContains != PegasusBitmapType.Unkown)
            {
                return GetProcessor(dataContains).Get(data);
            }

            // Signatures are tried in this order and the first match decides; DDS data goes to the
            // DirectDraw processor.
            if (data[0] == 'D' && data[1] == 'D' && data[2] == 'S')
            {
                return GetProcessor(PegasusBitmapType.DirectDraw).Get(data);
            }

            // A PNG signature has its letters in bytes 1 to 3, after a non-ASCII first byte; PNG,
            // JPEG and BMP all go to the GDI processor.
            if (data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                return GetProcessor(PegasusBitmapType.Gdi).Get(data);
            }

            // JFIF JPEGs carry this marker at offset 6; every JPEG, JFIF or not, also starts with
            // 0xFF 0xD8, which the next check catches.
            if (data[6] == 'J' && data[7] == 'F' && data[8] == 'I' && data[9] == 'F')
            {
                return GetProcessor(PegasusBitmapType.Gdi).Get(data);
            }

            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                return GetProcessor(PegasusBitmapType.Gdi).Get(data);
            }

            // "BM" is the Windows BMP signature.
            if (data[0] == 'B' && data[1] == 'M')
            {
                return GetProcessor(PegasusBitmapType.Gdi).Get(data);
            }

            // Genesis data is recognized either by this integer tag or by the four-character check
            // further down.
            if (headerRaw == Genesis3dConstants.GEBM_TAG)
            {
                return GetProcessor(PegasusBitmapType.Genesis).Get(data);
            }

            // Pegasus data is recognized only by its integer header tag.
            if (headerRaw == PegasusBitmap.HEADER_TAG)
            {
                return GetProcessor(PegasusBitmapType.Pegasus).Get(data);
            }

            if (data[0] == 'G' && data[1] == 'e' && data[2] == 'B' && data[3] == 'm')
            {
                return GetProcessor(PegasusBitmapType.Genesis).Get(data);
            }

            // Unkown has no registered processor, so GetProcessor throws NotSupportedException.
            return GetProcessor(PegasusBitmapType.Unkown).Get(data);
        }

        /// <summary>
        /// Renders a copy through GetBitmapCopy (24-bit RGB by default), encodes it as imageFormat
        /// and returns the bytes; the copy is disposed once it has been written into the stream.
        /// </summary>
        public byte[] SaveAs(IPegasusBitmap bitmap, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            var pegasusBitmap = bitmap as PegasusBitmapBase;
            if (pegasusBitmap == null) return null;

            using (var ms = new MemoryStream())
            {
                using (var bmp = pegasusBitmap.GetBitmapCopy(pixelFormat))
                {
                    bmp.Save(ms, imageFormat);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Writes nothing, and creates no file, when the bitmap is not a PegasusBitmapBase.
        /// </summary>
        public void SaveAs(IPegasusBitmap bitmap, string filename, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            var data = SaveAs(bitmap, imageFormat, pixelFormat);
            if (data == null) return;

            File.WriteAllBytes(filename, data);
        }

        public void SaveAs(IPegasusBitmap bitmap, IVirtualFileSystem virtualFileSystem, string fileName, ImageFormat imageFormat, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            // A null file system or an unsupported bitmap makes this call do nothing.
            if (virtualFileSystem == null) return;

            var data = SaveAs(bitmap, imageFormat, pixelFormat);
            if (data == null) return;

            virtualFileSystem.Set(fileName, data);
        }

        /// <summary>
        /// Converts to the target type first and then lets that bitmap serialize itself; this byte
        /// overload always uses 24-bit RGB.
        /// </summary>
        public byte[] Save(IPegasusBitmap bitmap, PegasusBitmapType type)
        {
            return Get(bitmap, type).Save(PixelFormat.Format24bppRgb);
        }

        public void Save(IPegasusBitmap bitmap, string filename, PegasusBitmapType type)
        {
            Get(bitmap, type).Save(filename);
        }

        public void Save(IPegasusBitmap bitmap, IVirtualFileSystem virtualFileSystem, string fileName, PegasusBitmapType type)
        {
            Get(bitmap, type).Save(virtualFileSystem, fileName);
        }

        /// <summary>
        /// Keeps the bitmap's own pixel format; SaveAs and GetImageSource dispose what
        /// GetBitmapCopy returns, so the caller owns the Bitmap it gets here.
        /// </summary>
        public Bitmap GetBitmap(IPegasusBitmap bitmap)
        {
            var pegasusBitmapBase = bitmap as PegasusBitmapBase;
            if (pegasusBitmapBase == null) return null;

            return GetBitmap(bitmap, pegasusBitmapBase.PixelFormat);
        }

        public Bitmap GetBitmap(IPegasusBitmap bitmap, PixelFormat pixelFormat)
        {
            var pegasusBitmapBase = bitmap as PegasusBitmapBase;
            if (pegasusBitmapBase == null) return null;

            return pegasusBitmapBase.GetBitmapCopy(pixelFormat);
        }

        public System.Windows.Media.ImageSource GetImageSource(IPegasusBitmap bitmap)
        {
            var pegasusBitmapBase = bitmap as PegasusBitmapBase;
            if (pegasusBitmapBase == null) return null;

            return GetImageSource(bitmap, pegasusBitmapBase.PixelFormat);
        }

        /// <summary>
        /// The intermediate GDI+ bitmap is disposed as soon as ConvertFromGdiBitmap returns.
        /// </summary>
        public System.Windows.Media.ImageSource GetImageSource(IPegasusBitmap bitmap, PixelFormat pixelFormat)
        {
            using (var bmp = GetBitmap(bitmap, pixelFormat))
            {
                return ImageSourceHelper.ConvertFromGdiBitmap(bmp);
            }
        }

        /// <summary>
        /// This is the single lookup point for every conversion; an unregistered type, including
        /// Unkown, raises NotSupportedException naming the type.
        /// </summary>
        private IPegasusBitmapProcessor GetProcessor(PegasusBitmapType targetType)
        {
            IPegasusBitmapProcessor processor = null;
            if (!_map.TryGetValue(targetType, out processor))
                throw new NotSupportedException("No image processor handles " + targetType + " data.");
            return processor;
        }
    }
}
