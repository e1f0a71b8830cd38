/*
 * A generic processor that builds a TPegasusBitmap from bytes, from a System.Drawing.Bitmap or
 * from another IPegasusBitmap. The explicit non-generic interface methods forward to the typed
 * ones, so callers that hold only IPegasusBitmapProcessor get the same behavior.
 */
using System;
using Ixsarix.Pegasus.Media.Imaging.Contracts;
using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace Ixsarix.Pegasus.Media.Imaging.Processors
{
    public abstract class PegasusBitmapProcessorBase<TPegasusBitmap> : IPegasusBitmapProcessor<TPegasusBitmap>, IPegasusBitmapProcessor where TPegasusBitmap : IPegasusBitmap, new()
    {

        public PegasusBitmapType Type { get; protected set; }

        IPegasusBitmap IPegasusBitmapProcessor.Get(IPegasusBitmap bitmap)
        {
            return Get(bitmap);
        }        

        IPegasusBitmap IPegasusBitmapProcessor.Get(System.Drawing.Bitmap bitmap)
        {
            return Get(bitmap);
        }

        IPegasusBitmap IPegasusBitmapProcessor.Get(byte[] data)
        {
            return Get(data);
        }


        public TPegasusBitmap Get(byte[] data)
        {
            // The new() constraint allows an empty instance to be created here; Load then decodes
            // the bytes into it.
            var bitmap = new TPegasusBitmap();
            bitmap.Load(data);
            return bitmap;
        }


        /// <summary>
        /// Returns null for inputs that do not derive from PegasusBitmapBase. Otherwise the inner
        /// Bitmap is passed unchanged to the subclass's Get.
        /// </summary>
        public TPegasusBitmap Get(IPegasusBitmap bitmap)
        {
            var baseBitmap = bitmap as Bitmaps.PegasusBitmapBase;
            if (baseBitmap == null)
                return default(TPegasusBitmap);
            return Get(baseBitmap.Bitmap);
        }

        public abstract TPegasusBitmap Get(System.Drawing.Bitmap bitmap);
    }
}
