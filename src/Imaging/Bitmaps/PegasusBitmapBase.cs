/*
 * Holds a System.Drawing.Bitmap together with its cached size and pixel format, and leaves
 * decoding and encoding to subclasses. Load reads bytes from an array, a file or a virtual file
 * system, passes them to Decode and stores the result. Save calls Encode and writes out the bytes.
 * Every assignment to Bitmap refreshes the cached Width, Height, PixelFormat and BitPerPixel, and
 * Dispose disposes the held bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Ixsarix.Pegasus.Media.Imaging.Contracts;
using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace Ixsarix.Pegasus.Media.Imaging.Bitmaps
{
    public abstract class PegasusBitmapBase : IPegasusBitmap, IDisposable
    {
        /// <summary>
        /// This field is set only through the Bitmap property, which keeps the cached properties in
        /// step with it.
        /// </summary>
        private Bitmap _bitmap;
        /// <summary>
        /// Implementations may return null, as PegasusBitmap does for invalid data, and the held
        /// Bitmap then becomes null.
        /// </summary>
        protected abstract Bitmap Decode(byte[] data);
        protected abstract byte[] Encode(Bitmap bitmap, PixelFormat format);
        
        public PegasusBitmapType Type { get; protected set; }    
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public int BitPerPixel { get; protected set; }
        public PixelFormat PixelFormat { get; protected set; }
        

        protected PegasusBitmapBase()
        {            
        }

        protected PegasusBitmapBase(Bitmap bitmap)
        {
            Bitmap = bitmap;
            LoadProperties();
        }

        public void Load(byte[] data)
        {
            Bitmap = Decode(data);
            LoadProperties();
        }

        public void Load(string fileName)
        {
            Bitmap = Decode(File.ReadAllBytes(fileName));
            LoadProperties();
        }        

        public void Load(IVirtualFileSystem virtualFileSystem, string fileName)
        {
            var data = virtualFileSystem.Get(fileName);
            Bitmap = Decode(data);
            LoadProperties();
        }

        /// <summary>
        /// When Bitmap is null, the cached properties keep their previous values, for example those
        /// from an earlier successful load.
        /// </summary>
        private void LoadProperties()
        {
            if (Bitmap == null)
                return;

            Width = Bitmap.Width;
            Height = Bitmap.Height;
            PixelFormat = Bitmap.PixelFormat;
            // GetPixelFormatSize returns bits rather than bytes, for example 24 for
            // Format24bppRgb.
            BitPerPixel = Image.GetPixelFormatSize(PixelFormat);
        }

        public byte[] Save(PixelFormat format = PixelFormat.Format24bppRgb)
        {
            return Encode(Bitmap, format);
        }

        public void Save(string fileName)
        {
            File.WriteAllBytes(fileName, Save(PixelFormat.Format24bppRgb));
        }

        public void Save(IVirtualFileSystem virtualFileSystem, string fileName)
        {
            virtualFileSystem.Set(fileName, Save(PixelFormat.Format24bppRgb));
        }

        /// <summary>
        /// The property is internal so that processors and extensions can reach the raw bitmap. Its
        /// setter recalculates the cached properties.
        /// </summary>
        internal Bitmap Bitmap
        {
            get { return _bitmap; }
            set
            {
                _bitmap = value;
                LoadProperties();
            }
        }

        public void Dispose()
        {
            Bitmap?.Dispose();
        }

        /// <summary>
        /// Only 8, 16, 24 and 32 bits are mapped; any other value returns Undefined.
        /// </summary>
        protected PixelFormat GetPixelFormat(int bitPerPixel)
        {
            switch (bitPerPixel)
            {
                case 8:
                    return PixelFormat.Format8bppIndexed;
                case 16:
                    return PixelFormat.Format16bppRgb565;
                case 24:
                    return PixelFormat.Format24bppRgb;
                case 32:
                    return PixelFormat.Format32bppArgb;
                default:
                    return PixelFormat.Undefined;
            }
        }

        /// <summary>
        /// Returns null when no bitmap is held. Indexed targets get a default 32bpp ARGB bitmap,
        /// because GDI+ cannot create a Graphics on an indexed image; other formats are drawn into
        /// a new bitmap of that format. The caller owns the copy.
        /// </summary>
        internal Bitmap GetBitmapCopy(PixelFormat format)
        {
            if (Bitmap == null)
                return Bitmap;

            var bitmap = IsIndexed(format) ? new Bitmap(Bitmap.Width, Bitmap.Height) : new Bitmap(Bitmap.Width, Bitmap.Height, format);
            using (var g = Graphics.FromImage(bitmap))
            {                
                g.DrawImage(Bitmap, new Rectangle(0, 0, Bitmap.Width, Bitmap.Height));
                return bitmap;
            }
        }

        protected bool IsIndexed(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.Format1bppIndexed:
                case PixelFormat.Format4bppIndexed:
                case PixelFormat.Format8bppIndexed:
                // The Indexed flag value on its own also counts as indexed.
                case PixelFormat.Indexed:
                    return true;
            }

            return false;
        }
    }
}
