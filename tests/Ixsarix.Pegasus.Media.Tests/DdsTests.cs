using System;
using System.Drawing;
using System.IO;
using Ixsarix.Pegasus.Media.DirectDrawSurface;
using Ixsarix.Pegasus.Media.Imaging;
using Ixsarix.Pegasus.Media.Imaging.Bitmaps;
using Xunit;

namespace Ixsarix.Pegasus.Media.Tests
{
    public class DdsTests
    {
        private const ushort Red = 0xF800;
        private const ushort Blue = 0x001F;
        // The first row's pixels take the colour codes 0, 1, 2 and 3; the other rows code 0.
        private const ushort FirstRowCodes = 0x00E4;

        private static Color[] FirstRow(byte[] dds)
        {
            using (var bitmap = new ImageProcessor().GetBitmap(new ImageProcessor().Get(dds)))
                return new[] { bitmap.GetPixel(0, 0), bitmap.GetPixel(1, 0), bitmap.GetPixel(2, 0), bitmap.GetPixel(3, 0) };
        }

        [Fact]
        public void Dxt1_blocks_decode_in_four_and_three_colour_mode()
        {
            // Colour 0 above colour 1 gives four colours; codes 2 and 3 blend in thirds: 255 * 2 /
            // 3 = 170, 255 / 3 = 85.
            Assert.Equal(new[] { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 0, 255), Color.FromArgb(170, 0, 85), Color.FromArgb(85, 0, 170) },
                FirstRow(TestData.Dds(4, 4, "DXT1", Red, Blue, FirstRowCodes, 0)));
            // Colour 0 below colour 1 gives three colours: code 2 is the mean, 255 / 2 = 127, and
            // code 3 is black.
            Assert.Equal(new[] { Color.FromArgb(0, 0, 255), Color.FromArgb(255, 0, 0), Color.FromArgb(127, 0, 127), Color.FromArgb(0, 0, 0) },
                FirstRow(TestData.Dds(4, 4, "DXT1", Blue, Red, FirstRowCodes, 0)));
        }

        [Fact]
        public void Dxt3_blocks_decode_colours_and_alpha()
        {
            // Alpha is four bits a pixel, lowest nibble first, times 17: 0xF, 0x8, 0x0 give 255,
            // 136, 0. DXT3 colours blend in thirds whatever their order.
            var data = TestData.Dds(4, 4, "DXT3", 0x008F, 0, 0, 0, Blue, Red, FirstRowCodes, 0);

            using (var image = new DdsImage(data))
            {
                Assert.Equal(new byte[] { 255, 136, 0 }, new[] { image.AlphaChannel[0], image.AlphaChannel[1], image.AlphaChannel[2] });
                Assert.Equal(new byte[] { 0, 255, 85, 170 }, new[] { image.RedChannel[0], image.RedChannel[1], image.RedChannel[2], image.RedChannel[3] });
            }
        }

        [Fact]
        public void Block_data_shorter_than_the_header_declares_or_an_unsupported_format_throws()
        {
            Assert.Throws<NotSupportedException>(() => new ImageProcessor().Get(TestData.Dds(4, 4, "DXT5", new ushort[8])));
            // One 4 x 4 DXT1 block needs four words; only two are given.
            Assert.Throws<EndOfStreamException>(() => new DdsImage(TestData.Dds(4, 4, "DXT1", Red, Blue)));
            // An 8 x 4 DXT3 image needs two 16-byte blocks; eight words fill only one.
            Assert.Throws<EndOfStreamException>(() => new DirectDrawBitmap().Load(TestData.Dds(8, 4, "DXT3", new ushort[8])));
        }
    }
}
