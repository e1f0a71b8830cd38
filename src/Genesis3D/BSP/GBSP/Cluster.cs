/*
 * Holds a single int offset, VisOfs, for one cluster.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct Cluster
    {
        #region Declarations

        public int VisOfs;

        #endregion Declarations
    }
}
