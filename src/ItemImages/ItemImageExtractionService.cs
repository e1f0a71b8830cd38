/*
 * Caches item icons cut from tiled texture sheets and hands the loading and cropping to an
 * ItemImageExtractor built on the same virtual file system. Items are looked up in the definition
 * pool. Each cache key combines the fields that decide the crop, so items with the same sheet,
 * tile index and size share one Bitmap. DoPreLoadAllImages fills the cache sheet by sheet,
 * GetImage fills it on demand, ForceUpdate drops and re-extracts one entry, and Dispose disposes
 * the cached bitmaps.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using uneX.Hurricane;

namespace Ixsarix.Pegasus.Media.ItemImages
{
    public class ItemImageExtractionService : IDisposable, IItemImageExtractionService
    {
        /// <summary>
        /// GetImage hands out the cached instances themselves rather than copies, so a caller that
        /// disposes one also disposes the cache entry's bitmap.
        /// </summary>
        private readonly ConcurrentDictionary<string, ItemImageExtractionServiceCacheItem> _cache = new ConcurrentDictionary<string, ItemImageExtractionServiceCacheItem>();

        private readonly IItemImageExtractor _itemImageExtractor;
        private IVirtualFileSystem _virtualFileSystem;

        public ItemImageExtractionService(IVirtualFileSystem virtualFileSystem)
        {
            _virtualFileSystem = virtualFileSystem;
            _itemImageExtractor = new ItemImageExtractor(virtualFileSystem);
        }

        public void DoPreLoadAllImages()
        {
            // Starts from an empty dictionary, then loads each distinct sheet once, in ascending
            // bitmap number order, and crops all of that sheet's items from it.
            _cache.Clear();

            var items = IoC.Get<IDefinitionPoolService>().GetEntries<Item>(_virtualFileSystem).ToArray();

            foreach (var bitmapNumber in items.AsParallel().OrderBy(x => x.BitmapNumber).Select(x => x.BitmapNumber).Distinct().ToList())
            {
                var localItems = items.AsParallel().Where(x => x.BitmapNumber == bitmapNumber).ToList();
                using (var tiledBitmap = _itemImageExtractor.GetTiledBitmapByBitmapNumber(bitmapNumber))
                {
                    foreach (var item in localItems)
                    {
                        var cacheKey = GenerateKey(item);
                        // An item whose sheet, index and size match an earlier item reuses that
                        // entry instead of being cropped again.
                        if (_cache.ContainsKey(cacheKey))
                        {
                            continue;
                        }

                        var image = _itemImageExtractor.GetImage(item, tiledBitmap);
                        // A failed crop stores a null Bitmap, so later lookups return null from
                        // the cache without retrying.
                        var cacheItem = new ItemImageExtractionServiceCacheItem { Bitmap = (Bitmap)image };
                        _cache[cacheKey] = cacheItem;
                    }
                }
            }
        }

        public Bitmap GetImage(int itemIdentifier)
        {
            // GetItem returns null for an unknown identifier, which has no image.
            var item = GetItem(itemIdentifier);
            if (item == null)
            {
                return null;
            }

            var cacheKey = GenerateKey(item);
            if (_cache.ContainsKey(cacheKey))
            {
                return _cache[cacheKey].Bitmap;
            }

            // On a miss the extractor looks the item up again and reloads its whole sheet; the
            // result is cached even when it is null.
            var cacheItem = new ItemImageExtractionServiceCacheItem { Bitmap = (Bitmap)_itemImageExtractor.GetImage(itemIdentifier) };
            _cache[cacheKey] = cacheItem;
            return cacheItem.Bitmap;
        }

        /// <summary>
        /// Unknown identifiers are ignored; otherwise the entry is removed and GetImage extracts
        /// and caches a fresh image.
        /// </summary>
        public void ForceUpdate(int itemIdentifier)
        {
            var item = GetItem(itemIdentifier);
            if (item == null)
            {
                return;
            }

            var cacheKey = GenerateKey(item);
            if (_cache.ContainsKey(cacheKey))
            {
                _cache.TryRemove(cacheKey, out ItemImageExtractionServiceCacheItem cacheItem);
            }

            GetImage(itemIdentifier);
        }

        private static string GenerateKey(Item item)
        {
            // Example: BitmapNumber 3, BitmapIndex 37 and size 1 by 2 give the key "3-37-1-2".
            return $"{item.BitmapNumber}-{item.BitmapIndex}-{item.SizeX}-{item.SizeY}";
        }

        private Item GetItem(int itemIdentifier)
        {
            // Reads the whole item list from the definition pool on every call and returns the
            // first match, or null.
            return IoC.Get<IDefinitionPoolService>().GetEntries<Item>(_virtualFileSystem).ToArray().AsParallel().FirstOrDefault(entry => entry.Identifier == itemIdentifier);
        }

        public void Dispose()
        {
            // Disposes each cached entry's bitmap in parallel, so bitmaps already handed out by
            // GetImage become unusable.
            Parallel.ForEach(_cache, item =>
            {
                item.Value.Dispose();
            });
        }
    }

    /// <summary>
    /// Holds one cached Bitmap and disposes it; Dispose accepts a null Bitmap, which is what a
    /// failed extraction stores.
    /// </summary>
    internal class ItemImageExtractionServiceCacheItem : IDisposable
    {
        public Bitmap Bitmap { get; set; }

        #region IDisposable Support

        public void Dispose()
        {
            Bitmap?.Dispose();
        }

        #endregion
    }
}
