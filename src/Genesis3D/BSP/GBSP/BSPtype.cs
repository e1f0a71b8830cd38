/*
 * File variant marker; Unknown is zero, so an unset value reads as Unknown.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public enum BSPtype
    {
        Unknown = 0,
        G3 = 1,
        KK = 2
    }
}
