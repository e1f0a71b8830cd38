/*
 * Declares lookups of an item image by identifier, a tiled Bitmap by bitmap number, and an Item's
 * image from a given tiled Bitmap.
 */
using System.Drawing;

using uneX.Hurricane.Attributes;

namespace Ixsarix.Pegasus.Media.ItemImages
{
    using Data.DefinitionDatabase.DefinitionDtos;

    [DefaultImplementationIs(Type = typeof(ItemImageExtractor), InstanceType = InstanceType.Unity)]
    public interface IItemImageExtractor
    {
        Image GetImage(int identifier);
        Bitmap GetTiledBitmapByBitmapNumber(int bitmapNumber);
        Image GetImage(Item item, Bitmap tiledBitmap);
    }
}
