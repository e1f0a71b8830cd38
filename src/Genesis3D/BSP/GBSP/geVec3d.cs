/*
 * Three floats, X, Y and Z.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct geVec3d
    {
        #region Declarations

        public float X;
        public float Y;
        public float Z;

        #endregion Declarations
    }
}
