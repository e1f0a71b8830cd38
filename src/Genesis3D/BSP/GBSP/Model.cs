/*
 * Per-model record of two root node indices, a bounding box and origin, first-index/count ranges
 * into faces, leafs and clusters, two area numbers and a Motion value. RootNode and Areas marshal
 * as two inline ints each.
 */
using System.Runtime.InteropServices;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct Model
    {
        #region Declarations

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public int[] RootNode;

        public geVec3d Mins;
        public geVec3d Maxs;
        public geVec3d Origin;

        public int FirstFace;
        public int NumFaces;

        public int FirstLeaf;
        public int NumLeafs;

        public int FirstCluster;
        public int NumClusters;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public int[] Areas;

        public int Motion;

        #endregion Declarations
    }
}
