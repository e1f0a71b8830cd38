using System;

namespace Ixsarix.Pegasus.Genesis3d
{
    /// <summary>
    /// The high nibble of the byte that opens each mip level of a GeBm file.
    /// </summary>
    [Flags]
    public enum GeMipFlags
    {
        None = 0,
        Compressed = 1,
        PaethFilter = 2,
        Last = 4
    }
}
