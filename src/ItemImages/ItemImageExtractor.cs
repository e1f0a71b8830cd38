/*
 * Cuts item icons out of tiled texture sheets stored in a virtual file system. On construction it
 * loads the item definitions and texture settings from the definition pool and keeps the ITEM
 * section entries, sorted by identifier. A sheet is found through an item's BitmapNumber and
 * decoded from DDS or any GDI+ format. The item's rectangle, measured in 32-pixel tiles, is then
 * copied into a new Bitmap with black made transparent. Failures while loading or cropping return
 * null rather than throwing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Ixsarix.Pegasus.Media.DirectDrawSurface;
using uneX.Hurricane;

namespace Ixsarix.Pegasus.Media.ItemImages
{
    public class ItemImageExtractor : IItemImageExtractor, IDisposable
    {
        public ItemImageExtractor(IVirtualFileSystem virtualFileSystem)
        {
            if (virtualFileSystem == null)
            {
                throw new ArgumentNullException(nameof(virtualFileSystem));
            }

            // Initialize reads from _virtualFileSystem, so the field must be set before that call.
            _virtualFileSystem = virtualFileSystem;

            Initialize();
        }

        private IVirtualFileSystem _virtualFileSystem;

        private void Initialize()
        {
            var definitionPool = IoC.Get<IDefinitionPoolService>();
            _items = definitionPool.GetEntries(typeof(Item), _virtualFileSystem).Cast<Item>().ToList();
            _gfxEntries = definitionPool.GetEntries(typeof(TextureSetting), _virtualFileSystem).Cast<TextureSetting>().ToList();

            // Construction fails with InvalidOperationException when either definition list comes
            // back empty.
            if (_items == null || !_items.Any()) throw new InvalidOperationException("Not able to retrieve item information");
            if (_gfxEntries == null || !_gfxEntries.Any()) throw new InvalidOperationException("Not able to retrieve graphics information");

            // Only ITEM section textures can back item images; inactive entries stay in this list
            // and are filtered out at lookup time.
            _itemGfxEntries = _gfxEntries.AsParallel().Where(x => x.Section == "ITEM").OrderBy(x => x.Identifier).ToList();
        }

        /// <summary>
        /// Edge length of one tile in pixels; BitmapIndex counts tiles, and SizeX and SizeY are
        /// given in tiles.
        /// </summary>
        private const int TileSize = 32;

        private System.Collections.Generic.IEnumerable<Item> _items;
        private System.Collections.Generic.IEnumerable<TextureSetting> _gfxEntries;
        private System.Collections.Generic.List<TextureSetting> _itemGfxEntries;

        public Bitmap GetTiledBitmapByBitmapNumber(int bitmapNumber)
        {
            try
            {
                // If no active entry matches, gfxEntry is null and the next line throws; the catch
                // below turns that, and any decode error, into null.
                var gfxEntry = _itemGfxEntries.Where(entry => entry.Identifier == bitmapNumber && entry.IsActive).FirstOrDefault();
                var dds = _virtualFileSystem.Get(gfxEntry.File0);
                if (dds == null || dds.Length == 0)
                {
                    return null;
                }

                // Only a .dds extension, matched in any letter case, goes to DdsImage; every other
                // file is decoded by GDI+.
                if (Path.GetExtension(gfxEntry.File0).ToLower() == ".dds")
                {
                    using (var ddsimg = new DdsImage(dds))
                    {
                        return ddsimg.GetBitmap();
                    }
                }
                else
                {
                    // GDI+ requires the stream to stay open for the bitmap's lifetime, so it is not
                    // disposed here.
                    return new Bitmap(new MemoryStream(dds));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads the item's sheet for this call only and disposes it after the crop; null means an
        /// unknown item, a missing sheet or a failed crop.
        /// </summary>
        public Image GetImage(int identifier)
        {
            var item = _items.AsParallel().Where(itemEntry => itemEntry.Identifier == identifier).FirstOrDefault();
            if (item != null)
            {
                using (var tiledBitmap = GetTiledBitmapByBitmapNumber(item.BitmapNumber))
                {
                    return GetImage(item, tiledBitmap);
                }
            }

            return null;
        }

        public Image GetImage(Item item, Bitmap tiledBitmap)
        {
            try
            {
                if (item == null || tiledBitmap == null)
                {
                    return null;
                }

                // An item sized zero in either dimension gets a blank, transparent 32-by-32 tile
                // instead of a crop.
                if (item.SizeX == 0 || item.SizeY == 0)
                {
                    return DefaultBitmap();
                }

                try
                {
                    // Tiles are numbered row by row. Example: a 512-pixel-wide sheet has 16 tiles
                    // per row; index 37 gives row 37/16 = 2 and column 37%16 = 5,
                    // i.e. point (160, 64).
                    var tilesPerRow = tiledBitmap.Width / TileSize;
                    // A sheet narrower than 32 pixels gives tilesPerRow 0, so the modulo throws
                    // DivideByZeroException and the catch returns null.
                    var pt = new Point(TileSize * (item.BitmapIndex % tilesPerRow), TileSize * (item.BitmapIndex / tilesPerRow));
                    // Continuing the example above, SizeX 1 and SizeY 2 at point (160, 64) give a
                    // 32-by-64 crop rectangle.
                    var size = new Size(item.SizeX * TileSize, item.SizeY * TileSize);
                    var cropRect = new Rectangle(pt, size);

                    // The crop is drawn into a new bitmap, so the result stays valid after the
                    // caller disposes the sheet.
                    var target = new Bitmap(cropRect.Width, cropRect.Height);
                    using (var g = Graphics.FromImage(target))
                    {
                        g.DrawImage(tiledBitmap, new Rectangle(0, 0, target.Width, target.Height), cropRect, GraphicsUnit.Pixel);
                    }

                    PostProcess(target);

                    return target;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Bitmap DefaultBitmap()
        {
            var defaultBitmap = new Bitmap(TileSize, TileSize);
            PostProcess(defaultBitmap);
            return defaultBitmap;
        }

        /// <summary>
        /// Every pure black pixel becomes transparent, including black inside the icon and not only
        /// the background.
        /// </summary>
        private static void PostProcess(Bitmap bitmap)
        {
            bitmap.MakeTransparent(Color.Black);
        }

        /// <summary>
        /// Only drops references; GetImage(int) cannot run afterwards because _items is null.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _virtualFileSystem = null;
                _items = null;
                _gfxEntries = null;
            }
            catch
            {
            }
        }
    }
}
