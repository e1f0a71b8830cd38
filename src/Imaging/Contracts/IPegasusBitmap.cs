/*
 * Contract for a disposable bitmap that reports its type, size and bits per pixel, and loads from
 * or saves to bytes, a file name or an IVirtualFileSystem.
 */
using System;
using System.Drawing.Imaging;

using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace Ixsarix.Pegasus.Media.Imaging.Contracts
{
    public interface IPegasusBitmap : IDisposable
    {
        PegasusBitmapType Type { get; }
        int Width { get; }
        int Height { get; }
        int BitPerPixel { get; }

        void Load(byte[] data);
        void Load(string fileName);
        void Load(IVirtualFileSystem virtualFileSystem, string fileName);

        /// <summary>
        /// Only the byte-array Save takes a format, and it defaults to Format24bppRgb.
        /// </summary>
        byte[] Save(PixelFormat format = PixelFormat.Format24bppRgb);
        void Save(string fileName);
        void Save(IVirtualFileSystem virtualFileSystem, string fileName);
    }
}
