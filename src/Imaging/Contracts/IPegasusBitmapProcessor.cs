/*
 * Declares a processor for one PegasusBitmapType that builds an IPegasusBitmap from another one, a
 * GDI Bitmap or bytes.
 */
using System.Drawing;

using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace Ixsarix.Pegasus.Media.Imaging.Contracts
{
    public interface IPegasusBitmapProcessor
    {
        PegasusBitmapType Type { get; }
        IPegasusBitmap Get(IPegasusBitmap bitmap);
        IPegasusBitmap Get(Bitmap bitmap);
        IPegasusBitmap Get(byte[] data);
    }

    /// <summary>
    /// Covariant typed variant whose Get members hide the base ones. An implementing class must
    /// also supply the base versions, usually explicitly, since only the return type differs.
    /// </summary>
    public interface IPegasusBitmapProcessor<out TBitmapType> : IPegasusBitmapProcessor where TBitmapType : IPegasusBitmap
    {
        new TBitmapType Get(IPegasusBitmap bitmap);
        new TBitmapType Get(Bitmap bitmap);
        new TBitmapType Get(byte[] data);
    }
}
