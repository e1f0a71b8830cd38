namespace Ixsarix.Pegasus.Genesis3d
{
    /// <summary>
    /// Tags of the lumps in a GeBm file.
    /// </summary>
    public enum GeLump : byte
    {
        BitmapInfo = 1
    }
}
