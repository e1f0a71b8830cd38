using System;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    /// <summary>
    /// Bit flags. NO_LIGHTMAP is bit 15 (32768); the values from 128 to 16384 are unassigned.
    /// </summary>
    [Flags]
    public enum TexInfoFlags
    {
        None = 0,
        MIRROR = 1, //bmps with reflections
        FULLBRIGHT = 2,
        SKY = 4, // sky polytgons without visplanes
        LIGHT = 8,
        TRANS = 16, // transparency textures, combined with timers to animate crystals etc.
        GOURAUD = 32,
        FLAT = 64,
        NO_LIGHTMAP = 32768
    }
}
