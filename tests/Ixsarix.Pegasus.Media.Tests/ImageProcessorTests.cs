using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ixsarix.Pegasus.Media.Imaging;
using Ixsarix.Pegasus.Media.Imaging.Bitmaps;
using Ixsarix.Pegasus.Media.Imaging.Contracts;
using Ixsarix.Pegasus.Media.Imaging.Enums;
using Ixsarix.Pegasus.Media.Imaging.Extensions;
using Xunit;

namespace Ixsarix.Pegasus.Media.Tests
{
    public class ImageProcessorTests
    {
        private readonly ImageProcessor _processor = new ImageProcessor();

        private IPegasusBitmap Load(ImageFormat format)
        {
            return _processor.Get(TestData.PatternFile(format));
        }

        [Fact]
        public void Png_saved_as_pegasus_loads_back_with_the_same_pixels()
        {
            // Save without a path returns the encoded bytes, and Get finds the Pegasus format in
            // them without being told.
            var pegasus = _processor.Get(_processor.Save(Load(ImageFormat.Png), PegasusBitmapType.Pegasus));

            Assert.IsType<PegasusBitmap>(pegasus);
            using (var copy = _processor.GetBitmap(pegasus))
                TestData.AssertPattern(copy);
        }

        [Fact]
        public void Get_detects_the_format_from_the_data()
        {
            Assert.IsType<WindowsGdiBitmap>(Load(ImageFormat.Png));
            // JPEG is lossy, so only the decoder type is checked here, never the pixels.
            Assert.IsType<WindowsGdiBitmap>(Load(ImageFormat.Jpeg));
            Assert.IsType<WindowsGdiBitmap>(Load(ImageFormat.Bmp));
            // Four zero words are exactly one 4 x 4 DXT1 block.
            Assert.IsType<DirectDrawBitmap>(_processor.Get(TestData.Dds(4, 4, "DXT1", 0, 0, 0, 0)));
            Assert.IsType<PegasusBitmap>(_processor.Get(_processor.Save(Load(ImageFormat.Bmp), PegasusBitmapType.Pegasus)));
        }

        [Fact]
        public void Get_with_a_given_type_uses_that_decoder()
        {
            var bitmap = _processor.Get(TestData.PatternFile(ImageFormat.Png), PegasusBitmapType.Gdi);

            Assert.IsType<WindowsGdiBitmap>(bitmap);
            Assert.Equal(3, bitmap.Width);
        }

        [Fact]
        public void Conversions_wrap_the_same_pixels_in_the_asked_type()
        {
            using (var source = TestData.Pattern())
            {
                var gdi = _processor.Get(source, PegasusBitmapType.Gdi);
                Assert.IsType<WindowsGdiBitmap>(gdi);
                Assert.IsType<GenesisBitmap>(_processor.Get(gdi, PegasusBitmapType.Genesis));
                Assert.IsType<DirectDrawBitmap>(_processor.Get<DirectDrawBitmap>(source));
                Assert.IsType<PegasusBitmap>(_processor.Get<PegasusBitmap>(gdi));
                Assert.IsType<PegasusBitmap>(source.ToPegasusBitmap<PegasusBitmap>(PegasusBitmapType.Pegasus));
                Assert.IsType<GenesisBitmap>(gdi.ConvertTo(PegasusBitmapType.Genesis));

                var converted = gdi.ConvertTo<PegasusBitmap>();
                Assert.IsType<PegasusBitmap>(converted);
                using (var copy = converted.ToBitmap())
                    TestData.AssertPattern(copy);
            }
        }

        [Fact]
        public void Pegasus_output_loads_back_from_bytes_files_and_the_file_system()
        {
            var source = Load(ImageFormat.Png);
            var fileSystem = new MemoryFileSystem();
            // GetTempFileName creates an empty file, which Save overwrites; finally removes it
            // even when an assertion fails.
            var fileName = Path.GetTempFileName();
            try
            {
                _processor.Save(source, fileName, PegasusBitmapType.Pegasus);
                _processor.Save(source, fileSystem, "a.pgbm", PegasusBitmapType.Pegasus);
                // Written uncompressed, so loading must handle both compressed and plain Pegasus
                // data.
                fileSystem.Set("raw.pgbm", new PegasusBitmap(TestData.Pattern()).Save(useCompression: false));

                var fromFile = new PegasusBitmap();
                fromFile.Load(fileName);
                var fromFileSystem = new PegasusBitmap();
                fromFileSystem.Load(fileSystem, "a.pgbm");
                var uncompressed = new PegasusBitmap();
                uncompressed.Load(fileSystem, "raw.pgbm");

                foreach (var loaded in new[] { fromFile, fromFileSystem, uncompressed })
                    using (var copy = loaded.ToBitmap())
                        TestData.AssertPattern(copy);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void Saving_in_the_library_formats_writes_each_format()
        {
            var source = _processor.Get(TestData.PatternFile(ImageFormat.Bmp));

            // The Gdi type saves as BMP, hence the "BM" tag.
            var bmp = _processor.Save(source, PegasusBitmapType.Gdi);
            Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
            TestData.AssertPattern(bmp);

            var genesis = _processor.Save(source, PegasusBitmapType.Genesis);
            Assert.Equal("GeBm", System.Text.Encoding.ASCII.GetString(genesis, 0, 4));
            Assert.Equal(10, genesis[6]);                        // 24-bit BGR
            Assert.Equal(3, BitConverter.ToUInt16(genesis, 8));  // width
            Assert.Equal(2, BitConverter.ToUInt16(genesis, 10)); // height
            // 13 header bytes, then 3 bytes per pixel with no row padding: 3 x 2 pixels make 18.
            Assert.Equal(13 + 3 * 6, genesis.Length);
            var last = TestData.Colors[5];
            // Pixel 5, the bottom right, starts at 13 + 5 * 3 = 28, blue first.
            Assert.Equal(new[] { last.B, last.G, last.R }, new[] { genesis[28], genesis[29], genesis[30] });

            // DirectDraw bitmaps can be read but not written.
            Assert.Throws<NotSupportedException>(() => _processor.Save(source, PegasusBitmapType.DirectDraw));
        }

        [Fact]
        public void Export_to_a_standard_format_decodes_to_the_same_pixels()
        {
            var source = Load(ImageFormat.Bmp);
            var fileSystem = new MemoryFileSystem();
            var fileName = Path.GetTempFileName();
            try
            {
                TestData.AssertPattern(_processor.SaveAs(source, ImageFormat.Png));
                _processor.SaveAs(source, fileName, ImageFormat.Bmp);
                TestData.AssertPattern(File.ReadAllBytes(fileName));
                source.SaveAs(fileSystem, "a.png", ImageFormat.Png);
                TestData.AssertPattern(fileSystem.Get("a.png"));
                TestData.AssertPattern(((WindowsGdiBitmap)source).Save(ImageFormat.Png));

                // A null file system must not throw; where the file goes is not checked.
                _processor.SaveAs(source, null, "b.png", ImageFormat.Png);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void A_gdi_copy_has_the_asked_format_and_indexed_falls_back_to_argb()
        {
            var source = Load(ImageFormat.Bmp);

            // Without a format, the copy keeps the bitmap's own pixel format.
            using (var own = source.GetBitmap())
                Assert.Equal(((PegasusBitmapBase)source).PixelFormat, own.PixelFormat);
            using (var argb = _processor.GetBitmap(source, PixelFormat.Format32bppArgb))
            {
                Assert.Equal(PixelFormat.Format32bppArgb, argb.PixelFormat);
                TestData.AssertPattern(argb);
            }
            // An indexed format is not honoured; the copy comes back as 32-bit ARGB.
            using (var indexed = source.ToBitmap(PixelFormat.Format8bppIndexed))
                Assert.Equal(PixelFormat.Format32bppArgb, indexed.PixelFormat);
        }

        [Fact]
        public void Pegasus_data_with_a_wrong_tag_or_a_size_past_the_end_loads_empty()
        {
            // BMP bytes forced through the Pegasus decoder fail its tag check and give a 0 x 0
            // bitmap; GetBitmap then gives null rather than throwing.
            var wrongTag = _processor.Get(TestData.PatternFile(ImageFormat.Bmp), PegasusBitmapType.Pegasus);
            Assert.Equal(0, wrongTag.Width);
            Assert.Null(_processor.GetBitmap(wrongTag));

            var data = _processor.Save(Load(ImageFormat.Bmp), PegasusBitmapType.Pegasus);
            // A Size of the whole data length can't fit after the header, so it runs past the end;
            // loading then gives an empty bitmap, not an exception.
            BitConverter.GetBytes(data.Length).CopyTo(data, 28); // header Size
            Assert.Equal(0, _processor.Get(data).Width);
        }

        [Fact]
        public void A_paletted_png_loads_as_32_bit_argb()
        {
            byte[] png;
            // GDI+ writes an indexed bitmap as a paletted PNG, which the loader must widen to
            // 32-bit ARGB.
            using (var indexed = new Bitmap(2, 2, PixelFormat.Format8bppIndexed))
                png = TestData.Encode(indexed, ImageFormat.Png);

            var bitmap = (PegasusBitmapBase)_processor.Get(png);

            Assert.Equal(PixelFormat.Format32bppArgb, bitmap.PixelFormat);
        }
    }
}
