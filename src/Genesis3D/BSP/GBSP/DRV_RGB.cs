/*
 * Three colour bytes stored in r, g, b order.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct DRV_RGB
    {
        #region Declarations

        public byte r;
        public byte g;
        public byte b;

        #endregion Declarations
    }
}
