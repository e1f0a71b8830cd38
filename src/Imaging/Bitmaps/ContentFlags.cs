/*
 * Bit flags; Compressed and Raw are separate bits and can be combined.
 */
namespace Ixsarix.Pegasus.Media.Imaging.Bitmaps
{
    using System;

    [Flags]
    public enum ContentFlags
    {
        None = 0,
        Compressed = 2,
        Raw = 4,
    }
}
