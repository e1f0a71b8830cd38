/*
 * Plane given by a normal, a distance and an integer type.
 */
using System;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct Plane
    {
        #region Declarations

        public geVec3d Normal;
        public float Dist;
        public int Type;

        #endregion Declarations
    }
}
