/*
 * An origin point and a LeafTo leaf index.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct Portal
    {
        #region Declarations

        public geVec3d Origin;
        public int LeafTo;

        #endregion Declarations
    }
}
