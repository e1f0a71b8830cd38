/*
 * Node with two child indices, a face range, a plane index and a Mins/Maxs box; Children marshals
 * as two inline ints.
 */
using System.Runtime.InteropServices;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct Node
    {
        #region Declarations

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public int[] Children;

        public int NumFaces;
        public int FirstFace;
        public int PlaneNum;

        public geVec3d Mins;
        public geVec3d Maxs;

        #endregion Declarations
    }
}
