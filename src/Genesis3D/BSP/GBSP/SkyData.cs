/*
 * Sky settings: an axis, Dpm, six texture indices marshalled inline, and a draw scale.
 */
using System.Runtime.InteropServices;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct SkyData
    {
        #region Declarations

        public geVec3d Axis;
        public float Dpm;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public int[] Textures;

        public float DrawScale;

        #endregion Declarations
    }
}
