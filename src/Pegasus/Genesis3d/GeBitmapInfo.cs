using System.Collections.Generic;

namespace Ixsarix.Pegasus.Genesis3d
{
    /// <summary>
    /// What a GeBm file says of its bitmap; Completed is set once every mip level was read.
    /// </summary>
    public class GeBitmapInfo
    {
        public GeInfoFlags flags;
        public GePixelFormat Format;
        public int MaximumMip;
        public int Width;
        public int Height;
        public int Stride;
        public bool HasColorKey;
        public byte[] ColorKey;
        public GePalette Palette = new GePalette();
        public Dictionary<int, byte[]> Data;
        public bool Completed;
    }

    public class GePalette
    {
        public GePixelFormat Format;
        public int Size;
        public int RefCount;
        public int LockCount;
        public bool HasColorKey;
        public byte[] Data;
    }
}
