/*
 * Per-leaf record: a contents value, a Mins/Maxs box, first-index/count pairs into faces, portals
 * and sides, and cluster and area numbers.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct Leaf
    {
        #region Declarations

        public int Contents;
        public geVec3d Mins;
        public geVec3d Maxs;

        public int FirstFace;
        public int NumFaces;

        public int FirstPortal;
        public int NumPortals;

        public int Cluster;
        public int Area;

        public int FirstSide;
        public int NumSides;

        #endregion Declarations
    }
}
