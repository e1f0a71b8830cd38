using System;

namespace Ixsarix.Pegasus.Genesis3d
{
    /// <summary>
    /// The flags byte of a GeBm bitmap info lump.
    /// </summary>
    [Flags]
    public enum GeInfoFlags : byte
    {
        None = 0,
        HasColorKey = 1,
        HasLogWidth = 2,
        Bytes = 4,
        CreateWithPalette = 8
    }
}
