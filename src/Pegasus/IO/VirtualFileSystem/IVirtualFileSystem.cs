namespace Ixsarix.Pegasus.IO.VirtualFileSystem
{
    /// <summary>
    /// The caller's file store, handed in to the library.
    /// </summary>
    public interface IVirtualFileSystem
    {
        byte[] Get(string fileName);
        void Set(string fileName, byte[] data);
    }
}
