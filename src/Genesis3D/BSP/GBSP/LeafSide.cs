/*
 * Two ints: a plane index and a side value.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct LeafSide
    {
        #region Declarations

        public int PlaneNum;
        public int PlaneSide;

        #endregion Declarations
    }
}
