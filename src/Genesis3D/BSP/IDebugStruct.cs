namespace Ixsarix.Pegasus.Media.Genesis3D.BSP
{
    /// <summary>
    /// Marks records that BSPReader logs as it reads them.
    /// </summary>
    public interface IDebugStruct
    {
    }
}
