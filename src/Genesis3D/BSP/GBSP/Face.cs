/*
 * One face as a vertex range, plane, texture info and light-map fields; LTypes marshals as four
 * inline bytes and is null by default.
 */
using System.Runtime.InteropServices;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct Face
    {
        #region Declarations

        public int FirstVert;
        public int NumVerts;
        public int PlaneNum;
        public int PlaneSide;
        public int TexInfo;
        public int LightOfs;
        public int LWidth;
        public int LHeight;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] LTypes;
        #endregion Declarations
    }
}
