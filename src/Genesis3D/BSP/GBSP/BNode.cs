/*
 * Two child indices and a plane index; Children marshals as two inline ints but is null in a
 * default instance.
 */
using System.Runtime.InteropServices;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct BNode
    {
        #region Declarations

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public int[] Children;

        public int PlaneNum;

        #endregion Declarations
    }
}
