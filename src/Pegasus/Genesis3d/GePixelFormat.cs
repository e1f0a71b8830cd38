namespace Ixsarix.Pegasus.Genesis3d
{
    /// <summary>
    /// The pixel formats of Genesis3D bitmaps, as stored in the format byte of a GeBm file.
    /// </summary>
    public enum GePixelFormat : byte
    {
        PAL_NO_DATA = 0,
        PAL_8BIT = 1,
        PAL_8BIT_GRAY = 2,
        PAL_16BIT_555_RGB = 3,
        PAL_16BIT_555_BGR = 4,
        PAL_16BIT_565_RGB = 5,
        PAL_16BIT_565_BGR = 6,
        PAL_16BIT_4444_ARGB = 7,
        PAL_16BIT_1555_ARGB = 8,
        PAL_24BIT_RGB = 9,
        PAL_24BIT_BGR = 10,
        PAL_24BIT_GBR = 11,
        PAL_32BIT_RGBX = 12,
        PAL_32BIT_XRGB = 13,
        PAL_32BIT_BGRX = 14,
        PAL_32BIT_XBGR = 15,
        PAL_32BIT_RGBA = 16,
        PAL_32BIT_ARGB = 17,
        PAL_32BIT_BGRA = 18,
        PAL_32BIT_ABGR = 19,
        PAL_WAVELET = 20
    }
}
