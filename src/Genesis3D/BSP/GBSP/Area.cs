/*
 * Plain pair of ints: a count of area portals and the index of the first one.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct Area
    {
        #region Declarations

        public int NumAreaPortals;
        public int FirstAreaPortal;

        #endregion Declarations
    }
}
