/*
 * Two ints pairing a model number with an area number.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct AreaPortal
    {
        #region Declarations

        public int ModelNum;
        public int Area;

        #endregion Declarations
    }
}
