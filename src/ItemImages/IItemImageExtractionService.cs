using System.Drawing;

using uneX.Hurricane.Attributes;

namespace Ixsarix.Pegasus.Media.ItemImages
{
    /// <summary>
    /// Dispose is declared as a plain method, not through IDisposable, so the interface cannot be
    /// used directly in a using statement.
    /// </summary>
    [DefaultImplementationIs(Type = typeof(ItemImageExtractionService), InstanceType = InstanceType.LifeTimeScope)]
    public interface IItemImageExtractionService
    {
        /// <summary>
        /// Get Item Image from Identifier
        /// </summary>
        /// <param name="itemIdentifier">ItemIdentifier</param>
        /// <returns>BitMap</returns>
        Bitmap GetImage(int itemIdentifier);
        
        /// <summary>
        /// Force Dispose
        /// </summary>
        void Dispose();

        /// <summary>
        /// Force Preload all Items Task
        /// </summary>
        void DoPreLoadAllImages();

        /// <summary>
        /// Force Update
        /// </summary>
        /// <param name="itemIdentifier"></param>
        void ForceUpdate(int itemIdentifier);
    }
}
