/*
 * Holds 256 DRV_RGB entries; the attribute fixes the marshalled size, but a default instance has a
 * null array.
 */
using System.Runtime.InteropServices;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct DRV_Palette
    {
        #region Declarations

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public DRV_RGB[] Palette;

        #endregion Declarations
    }
}
