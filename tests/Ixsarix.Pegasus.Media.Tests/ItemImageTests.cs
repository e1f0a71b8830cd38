using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Ixsarix.Pegasus.Media.ItemImages;
using uneX.Hurricane.Attributes;
using Xunit;

namespace Ixsarix.Pegasus.Media.Tests
{
    /// <summary>
    /// The definitions the program that uses the library supplies, found through IoC.
    /// </summary>
    [DefaultImplementationOf(Type = typeof(IDefinitionPoolService), InstanceType = InstanceType.LifeTimeScope)]
    public class TestDefinitionPool : IDefinitionPoolService
    {
        /// <summary>
        /// Static because IoC, not the tests, creates the pool; the test constructor refills both
        /// lists.
        /// </summary>
        public static List<Item> Items = new List<Item>();
        public static List<TextureSetting> Textures = new List<TextureSetting>();

        public IEnumerable<T> GetEntries<T>(IVirtualFileSystem virtualFileSystem)
        {
            return GetEntries(typeof(T), virtualFileSystem).Cast<T>();
        }

        public IEnumerable GetEntries(Type type, IVirtualFileSystem virtualFileSystem)
        {
            return type == typeof(Item) ? (IEnumerable)Items : Textures;
        }
    }

    public class ItemImageTests
    {
        private readonly MemoryFileSystem _files = new MemoryFileSystem();

        /// <summary>
        /// xUnit creates an instance per test, so this resets the shared lists even after a test
        /// that empties them.
        /// </summary>
        public ItemImageTests()
        {
            _files.Set("items.png", Sheet(2, 2, 0));
            // 32 x 32 DXT1 is 64 blocks, each with colour 0 red and every code 0, so all pixels
            // are pure red.
            _files.Set("items.dds", TestData.Dds(32, 32, "DXT1", Enumerable.Range(0, 64).SelectMany(_ => new ushort[] { 0xF800, 0, 0, 0 }).ToArray()));
            _files.Set("wide.png", Sheet(3, 2, 0));
            _files.Set("empty.png", new byte[0]);
            // Identifier 1 appears twice and only the active entry's file exists. Identifier 4 is
            // a MAP sheet, 5 an empty file.
            TestDefinitionPool.Textures = new List<TextureSetting>
            {
                new TextureSetting { Identifier = 1, IsActive = false, File0 = "missing.png", Section = "ITEM" },
                new TextureSetting { Identifier = 1, IsActive = true, File0 = "items.png", Section = "ITEM" },
                new TextureSetting { Identifier = 2, IsActive = true, File0 = "items.dds", Section = "ITEM" },
                new TextureSetting { Identifier = 3, IsActive = true, File0 = "wide.png", Section = "ITEM" },
                new TextureSetting { Identifier = 4, IsActive = true, File0 = "items.png", Section = "MAP" },
                new TextureSetting { Identifier = 5, IsActive = true, File0 = "empty.png", Section = "ITEM" },
            };
            // Item 13 has width 0; 17 repeats 10's sheet, index and size.
            TestDefinitionPool.Items = new List<Item>
            {
                new Item { Identifier = 10, BitmapNumber = 1, BitmapIndex = 3, SizeX = 1, SizeY = 1 },
                new Item { Identifier = 11, BitmapNumber = 1, BitmapIndex = 2, SizeX = 2, SizeY = 1 },
                new Item { Identifier = 12, BitmapNumber = 2, BitmapIndex = 0, SizeX = 1, SizeY = 1 },
                new Item { Identifier = 13, BitmapNumber = 1, BitmapIndex = 0, SizeX = 0, SizeY = 1 },
                new Item { Identifier = 14, BitmapNumber = 4, BitmapIndex = 0, SizeX = 1, SizeY = 1 },
                new Item { Identifier = 15, BitmapNumber = 5, BitmapIndex = 0, SizeX = 1, SizeY = 1 },
                new Item { Identifier = 16, BitmapNumber = 3, BitmapIndex = 4, SizeX = 1, SizeY = 1 },
                new Item { Identifier = 17, BitmapNumber = 1, BitmapIndex = 3, SizeX = 1, SizeY = 1 },
            };
        }

        /// <summary>
        /// A sheet of 32-pixel tiles, each of its own colour; the top left pixel of each is black.
        /// </summary>
        private static byte[] Sheet(int tilesX, int tilesY, int shade)
        {
            using (var sheet = new Bitmap(32 * tilesX, 32 * tilesY))
            {
                using (var graphics = Graphics.FromImage(sheet))
                    for (var y = 0; y < tilesY; y++)
                        for (var x = 0; x < tilesX; x++)
                            using (var brush = new SolidBrush(TileColor(x, y, shade)))
                                graphics.FillRectangle(brush, 32 * x, 32 * y, 32, 32);
                // After the fill, so the black markers aren't painted over.
                for (var y = 0; y < tilesY; y++)
                    for (var x = 0; x < tilesX; x++)
                        sheet.SetPixel(32 * x, 32 * y, Color.Black);
                return TestData.Encode(sheet, ImageFormat.Png);
            }
        }

        private static Color TileColor(int x, int y, int shade)
        {
            // Tile (1, 1) at shade 0 is (40, 80, 40); the shade moves only blue.
            return Color.FromArgb(20 + 20 * x, 20 + 60 * y, 40 + shade);
        }

        /// <summary>
        /// Pixel (1, 1) by default, clear of each tile's black marker.
        /// </summary>
        private static void AssertTile(Color expected, Image image, int x = 1, int y = 1)
        {
            Assert.Equal(expected.ToArgb(), ((Bitmap)image).GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void GetImage_crops_the_item_from_its_active_sheet()
        {
            var extractor = new ItemImageExtractor(_files);

            // Row by row on a sheet two tiles wide, index 3 is tile (3 % 2, 3 / 2) = (1, 1).
            var image = (Bitmap)extractor.GetImage(10);
            Assert.Equal(new Size(32, 32), image.Size);
            AssertTile(TileColor(1, 1, 0), image);
            // Black on the sheet, transparent in the crop.
            Assert.Equal(0, image.GetPixel(0, 0).A);

            // Two tiles from index 2: (0, 1) and (1, 1); x = 33 lies in the second.
            var wide = extractor.GetImage(11);
            Assert.Equal(new Size(64, 32), wide.Size);
            AssertTile(TileColor(0, 1, 0), wide);
            AssertTile(TileColor(1, 1, 0), wide, 33);

            AssertTile(Color.FromArgb(255, 0, 0), extractor.GetImage(12));
        }

        [Fact]
        public void Tiles_are_counted_row_by_row()
        {
            // Three tiles across, index 4 is (1, 1); counting two across would give (0, 2).
            AssertTile(TileColor(1, 1, 0), new ItemImageExtractor(_files).GetImage(16));
        }

        [Fact]
        public void GetImage_without_an_item_a_size_an_active_sheet_or_sheet_data()
        {
            var extractor = new ItemImageExtractor(_files);

            Assert.Null(extractor.GetImage(99));
            // Zero width gives a blank, transparent 32 x 32 image, not null.
            var blank = (Bitmap)extractor.GetImage(13);
            Assert.Equal(new Size(32, 32), blank.Size);
            Assert.Equal(0, blank.GetPixel(5, 5).A);
            // Item 14's sheet is in the MAP section and 15's data is empty: both give null.
            Assert.Null(extractor.GetImage(14));
            Assert.Null(extractor.GetImage(15));
        }

        [Fact]
        public void The_preload_path_crops_from_a_sheet_loaded_once()
        {
            var extractor = new ItemImageExtractor(_files);

            // The whole sheet comes back uncropped: 2 x 2 tiles of 32 pixels.
            using (var sheet = extractor.GetTiledBitmapByBitmapNumber(1))
            {
                Assert.Equal(new Size(64, 64), sheet.Size);
                AssertTile(TileColor(1, 1, 0), extractor.GetImage(TestDefinitionPool.Items[0], sheet));
            }
        }

        [Fact]
        public void The_extractor_needs_items_and_textures()
        {
            var items = TestDefinitionPool.Items;
            TestDefinitionPool.Items = new List<Item>();
            Assert.Throws<InvalidOperationException>(() => new ItemImageExtractor(_files));

            // Restored, so only the empty texture list can cause the second throw.
            TestDefinitionPool.Items = items;
            TestDefinitionPool.Textures = new List<TextureSetting>();
            Assert.Throws<InvalidOperationException>(() => new ItemImageExtractor(_files));
        }

        [Fact]
        public void The_service_caches_by_sheet_index_and_size()
        {
            var service = new ItemImageExtractionService(_files);

            var first = service.GetImage(10);
            AssertTile(TileColor(1, 1, 0), first);
            var reads = _files.Reads;
            // Item 17 shares 10's sheet, index and size: the same object comes back with no read.
            Assert.Same(first, service.GetImage(17));
            Assert.Equal(reads, _files.Reads);
            Assert.Null(service.GetImage(99));
        }

        [Fact]
        public void Preloading_reads_each_sheet_once_and_fills_the_cache()
        {
            var service = new ItemImageExtractionService(_files);

            service.DoPreLoadAllImages();

            // Items name sheets 1 to 5; 4 is a MAP sheet, so four files, each read once though
            // four items use sheet 1.
            Assert.Equal(4, _files.Reads);
            AssertTile(TileColor(0, 1, 0), service.GetImage(11));
            AssertTile(TileColor(1, 1, 0), service.GetImage(16));
            Assert.Equal(4, _files.Reads);
        }

        [Fact]
        public void ForceUpdate_reloads_an_icon_and_Dispose_frees_the_cache()
        {
            var service = new ItemImageExtractionService(_files);
            var old = service.GetImage(10);

            _files.Set("items.png", Sheet(2, 2, 100));
            service.ForceUpdate(10);
            // An unknown identifier is ignored.
            service.ForceUpdate(99);
            var updated = service.GetImage(10);

            // The old image stays valid with its old colour; it is replaced, not disposed.
            AssertTile(TileColor(1, 1, 0), old);
            AssertTile(TileColor(1, 1, 100), updated);
            service.Dispose();
            // A disposed System.Drawing image throws ArgumentException on Width, so Dispose freed
            // the cached image.
            Assert.Throws<ArgumentException>(() => updated.Width);
        }
    }
}
