/*
 * Decodes a DXT1 or DXT3 DirectDraw Surface into four separate per-pixel byte planes and can
 * render them as a GDI Bitmap. Parse reads the 128-byte header through the nested structs and
 * checks the dimensions and FourCC. It then loads the top-level block data as 16-bit words and
 * hands them to the matching decompressor. The decompressors walk 4x4 blocks and write each
 * decoded pixel through SetRGBA into the shared channel arrays, which are indexed x + y * width.
 * GetBitmap and GetPixel read those arrays back, so a Parse overload must have run first; Dispose
 * drops the arrays.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace Ixsarix.Pegasus.Media.DirectDrawSurface
{
    /// <summary>
    /// Owns the decoded planes; the public properties hand out the arrays themselves, so a caller
    /// writing into them changes this image.
    /// </summary>
    public class DdsImage : IDisposable
    {
        #region Structs

        /// <summary>
        /// Read field by field in file order: 32 little-endian uint values, or 128 bytes, including
        /// the leading magic value. Nothing here compares StructSize, the magic value or the
        /// reserved words against anything.
        /// </summary>
        public struct DDSHeader
        {
            public uint DDSMagic;      //DDSD (4 Bytes)
            public uint StructSize;    // Must be set to 124
            public uint Flags;         // Combination of DDSD
            public uint Height;        // in pixels (if pitch or linear size => this is the biggest mipmap)
            public uint Width;         // in pixels
            public uint PitchOrLinearSize;//The pitch or number of bytes per scan line in an uncompressed texture; the total number of
                                          //bytes in the top level texture for a compressed texture. For information about how to compute the pitch,
                                          //see the DDS_PITCH topic. (Used flags: LINEARSIZE | PITCH)
            public uint Depth;         // Depth of a volume texture (in pixels), (Used flags: DEPTH)
            public uint MipMapCount;   // Number of mipmaps in the main image (LEAVE 0 IF THERE ARE NO MIPMAPS!) (Used flags: MIPMAPCOUNT)
            public uint[] Reserved1;   // At this point (half-)clever people might code up a solution to store additional data

            public DDSPixelFormat PixelFormat;
            public DDSCaps Caps;

            public uint Reserved2;

            /// <summary>
            /// The read order below is the on-disk layout; moving one line shifts every later
            /// field.
            /// </summary>
            public DDSHeader(BinaryReader data)
            {
                DDSMagic = data.ReadUInt32();
                StructSize = data.ReadUInt32();
                Flags = data.ReadUInt32();
                Height = data.ReadUInt32();
                Width = data.ReadUInt32();
                PitchOrLinearSize = data.ReadUInt32();
                Depth = data.ReadUInt32();
                MipMapCount = data.ReadUInt32();
                // Eleven reserved words sit before the pixel format; if the count changes,
                // PixelFormat and Caps are read from the wrong offsets.
                Reserved1 = new uint[11];
                for (var i = 0; i < 11; i++)
                {
                    Reserved1[i] = data.ReadUInt32();
                }
                PixelFormat = new DDSPixelFormat(data);
                Caps = new DDSCaps(data);
                Reserved2 = data.ReadUInt32();//Should be zero
            }
        };

        /// <summary>
        /// Eight uint values, 32 bytes; Parse uses only FourCC from this struct.
        /// </summary>
        public struct DDSPixelFormat
        {
            public uint StructSize;
            public uint Flags;            // Has alpha channel | has alpha | is fourcc | contain uncompressed rgb data
            public uint FourCC;           // DXT1 DXT2 DXT3 DXT4 DXT5
            public uint RGBBitCount;
            public uint RBitMask;
            public uint GBitMask;
            public uint BBitMask;
            public uint RGBAlphaBitMask;

            public DDSPixelFormat(BinaryReader data)
            {
                StructSize = data.ReadUInt32();
                Flags = data.ReadUInt32();
                FourCC = data.ReadUInt32();
                RGBBitCount = data.ReadUInt32();
                RBitMask = data.ReadUInt32();
                GBitMask = data.ReadUInt32();
                BBitMask = data.ReadUInt32();
                RGBAlphaBitMask = data.ReadUInt32();
            }
        };

        /// <summary>
        /// Four uint values, 16 bytes; Parse reads them but does not look at any of them
        /// afterwards.
        /// </summary>
        public struct DDSCaps
        {
            public uint Caps1;          // 0x1000 = DDSCAPS_TEXTURE - 0x8 = DDSCAPS_COMPLEX - 0x400008 = DDSCAPS_COMPLEX | DDSCAPS_MIPMAP
            public uint Caps2;          // 0x200 = Cubemap facecount - 0xFC00 = Cubemap faces - 0x200000 = Flags
            public uint[] Reserved;

            public DDSCaps(BinaryReader data)
            {
                Caps1 = data.ReadUInt32();
                Caps2 = data.ReadUInt32();
                Reserved = new uint[2];
                Reserved[0] = data.ReadUInt32();
                Reserved[1] = data.ReadUInt32();
            }
        };

        #endregion Structs

        #region Declarations

        /// <summary>
        /// Filled by Parse; Width and Height here are the raw uint values as read, assigned before
        /// the range check runs.
        /// </summary>
        public DDSHeader Header;

        /// <summary>
        /// Holds the same fixed constant after any Parse, whatever the file contains, and zero
        /// before Parse.
        /// </summary>
        public int TextureIdentifier { get { return mTextureIdentifier; } }
        /// <summary>
        /// Each plane holds one byte per pixel, row-major, at index x + y * Width. All four have
        /// Width * Height entries after Parse and are null before any Parse and after Dispose.
        /// </summary>
        public byte[] RedChannel { get { return mRedChannel; } }
        public byte[] GreenChannel { get { return mGreenChannel; } }
        public byte[] BlueChannel { get { return mBlueChannel; } }
        public byte[] AlphaChannel { get { return mAlphaChannel; } }
        public int Width { get { return mWidth; } }
        public int Height { get { return mHeight; } }

        protected int mTextureIdentifier;
        protected byte[] mRedChannel;
        protected byte[] mGreenChannel;
        protected byte[] mBlueChannel;
        protected byte[] mAlphaChannel;
        protected int mWidth;
        protected int mHeight;

        #endregion

        #region Constructors

        /// <summary>
        /// Parses straight away, so any exception from Parse comes out of the constructor.
        /// </summary>
        public DdsImage(byte[] data)
        {
            using (var str = new MemoryStream(data))
            {
                Parse(str);
            }
        }
        /// <summary>
        /// Leaves every plane null and both sizes zero; Parse must be called before GetBitmap or
        /// reading the planes.
        /// </summary>
        public DdsImage()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Rewinds first, so the DDS must begin at position 0 of the stream. The BinaryReader is
        /// disposed afterwards, which by default also closes memoryStream, so the caller cannot
        /// reuse the stream.
        /// </summary>
        public void Parse(MemoryStream memoryStream)
        {
            memoryStream.Seek(0, SeekOrigin.Begin);
            using (var br = new BinaryReader(memoryStream))
            {
                Parse(br);
            }
        }
        /// <summary>
        /// Reads from the reader's current position with no seek, so the header must start there.
        /// If the FourCC or the data length is rejected, Header, Width and Height already hold the
        /// new values while the planes keep their previous contents.
        /// </summary>
        public void Parse(BinaryReader binaryReader)
        {
            // This fixed value is set no matter what the header contains.
            mTextureIdentifier = 0x20534444;
            Header = new DDSHeader(binaryReader);
            // Width * Height must fit in an int because each plane is a single array of that
            // length. For example, 65536 x 32768 gives 2^31 and is rejected, while 46340 x 46340
            // passes.
            if (Header.Width > int.MaxValue || Header.Height > int.MaxValue || (long)Header.Width * Header.Height > int.MaxValue)
            {
                throw new InvalidDataException("DDS dimensions are out of range.");
            }
            mWidth = (int)Header.Width;
            mHeight = (int)Header.Height;

            // Integer division means a 10 x 10 image gives 2 x 2 blocks. The decoders never write
            // the last width % 4 columns or height % 4 rows, so those pixels keep their zero
            // values.
            uint blockCountX = Header.Width / 4;
            uint blockCountY = Header.Height / 4;
            uint blocksInFile = 0;
            if (Header.PixelFormat.FourCC == 0x31545844)
            { //DXT1
                // Counts 16-bit words, not blocks: a DXT1 block is 8 bytes or 4 words, so 2 x 2
                // blocks need 16 words.
                blocksInFile = blockCountX * 4 * blockCountY;
            }
            else if (Header.PixelFormat.FourCC == 0x33545844)
            { //DXT3
                // A DXT3 block is 16 bytes or 8 words: 4 words of alpha followed by 4 of colour.
                blocksInFile = blockCountX * 8 * blockCountY;
            }
            else
            {
                // Any other FourCC value is refused here, before the block data is read.
                throw new NotSupportedException("Only DXT1 and DXT3 surfaces are supported.");
            }
            var baseStream = binaryReader.BaseStream;
            // Each word is 2 bytes, so the rest of the stream must cover blocksInFile * 2 bytes;
            // the long cast keeps the product from wrapping. A non-seekable stream skips this test
            // and fails later when ReadUInt16 runs out of data.
            if (baseStream.CanSeek && (long)blocksInFile * 2 > baseStream.Length - baseStream.Position)
            {
                throw new EndOfStreamException("DDS block data is shorter than the header declares.");
            }
            // Only the top-level surface is read; any data after it stays unread in the stream.
            ushort[] blockStorage = new ushort[blocksInFile];
            for (uint j = 0; j < blocksInFile; j++)
            {
                blockStorage[j] = binaryReader.ReadUInt16();
            }

            // New arrays start zeroed, and that zero is what uncovered edge pixels end up as.
            mRedChannel = new byte[mHeight * mWidth];
            mGreenChannel = new byte[mHeight * mWidth];
            mBlueChannel = new byte[mHeight * mWidth];
            mAlphaChannel = new byte[mHeight * mWidth];

            // Same FourCC test as above; no else branch is needed because any other value has
            // already thrown.
            if (Header.PixelFormat.FourCC == 0x31545844)
            { //DXT1
                DecompressDXT1(mWidth, mHeight, ref blockStorage);
            }
            else if (Header.PixelFormat.FourCC == 0x33545844)
            { //DXT3
                DecompressDXT3(mWidth, mHeight, ref blockStorage);
            }

            blockStorage = null;
        }

        /// <summary>
        /// Each DXT1 block is 4 words: two RGB565 endpoint colours, then 32 bits of 2-bit indices,
        /// one for each pixel of the 4x4 block. Blocks are consumed left to right, one block row at
        /// a time.
        /// </summary>
        private void DecompressDXT1(int width, int height, ref ushort[] blockStorage)
        {
            int blockCountX = width / 4;
            int blockCountY = height / 4;
            int blockIndex = 0;

            byte red0, red1;
            byte green0, green1;
            byte blue0, blue1;

            for (var j = 0; j < blockCountY; j++)
            { //block row
                for (var i = 0; i < blockCountX; i++)
                { //block
                    // The raw 16-bit values are kept because comparing them, not the expanded
                    // bytes, picks the block's mode below.
                    ushort color0 = blockStorage[blockIndex];
                    ushort color1 = blockStorage[blockIndex + 1];
                    int temp;

                    // Scales a 5-bit field to 0..255 with rounding. Red 16 gives temp 4096, then
                    // (128 + 4096) / 32 = 132, close to 16 * 255 / 31 = 131.6. A value of 31 maps
                    // to 255 and 0 maps to 0; green follows the same steps with 6 bits and 64.
                    temp = (color0 >> 11) * 255 + 16;
                    red0 = (byte)((temp / 32 + temp) / 32);
                    temp = ((color0 & 0x07E0) >> 5) * 255 + 32;
                    green0 = (byte)((temp / 64 + temp) / 64);
                    temp = (color0 & 0x001F) * 255 + 16;
                    blue0 = (byte)((temp / 32 + temp) / 32);

                    temp = (color1 >> 11) * 255 + 16;
                    red1 = (byte)((temp / 32 + temp) / 32);
                    temp = ((color1 & 0x07E0) >> 5) * 255 + 32;
                    green1 = (byte)((temp / 64 + temp) / 64);
                    temp = (color1 & 0x001F) * 255 + 16;
                    blue1 = (byte)((temp / 32 + temp) / 32);

                    // The low word holds the indices of pixels 0-7 and the high word those of
                    // pixels 8-15. The shift can set the int's sign bit, but the & 0x03 below
                    // masks that off.
                    int code = blockStorage[blockIndex + 2] | blockStorage[blockIndex + 3] << 16;
                    int x = i * 4;
                    int y = j * 4;
                    for (int k = 0; k < 4; k++)
                    {
                        for (int l = 0; l < 4; l++)
                        {
                            // Pixel (l, k) uses bits 2 * (4k + l), so rows are 8 bits apart; for k
                            // = 1, l = 2 the shift is 12.
                            byte control = (byte)((code >> 2 * (4 * k + l)) & 0x03);
                            if (x + l <= width)
                            {
                                // color0 > color1 selects four opaque colours; otherwise the block
                                // uses three colours plus black, and that black is still written
                                // with alpha 255 here.
                                if (color0 > color1)
                                {
                                    switch (control)
                                    {
                                        case 0:
                                            SetRGBA(x + l, y + k, red0, green0, blue0, 255);
                                            break;
                                        case 1:
                                            SetRGBA(x + l, y + k, red1, green1, blue1, 255);
                                            break;
                                        case 2:
                                            // Two-thirds/one-third blends with integer division:
                                            // red0 200 and red1 50 give (400 + 50) / 3 = 150 for
                                            // index 2 and (200 + 100) / 3 = 100 for index 3.
                                            SetRGBA(x + l, y + k, (byte)((2 * red0 + red1) / 3), (byte)((2 * green0 + green1) / 3), (byte)((2 * blue0 + blue1) / 3), 255);
                                            break;
                                        case 3:
                                            SetRGBA(x + l, y + k, (byte)((red0 + 2 * red1) / 3), (byte)((green0 + 2 * green1) / 3), (byte)((blue0 + 2 * blue1) / 3), 255);
                                            break;
                                    }
                                }
                                else
                                {
                                    switch (control)
                                    {
                                        case 0:
                                            SetRGBA(x + l, y + k, red0, green0, blue0, 255);
                                            break;
                                        case 1:
                                            SetRGBA(x + l, y + k, red1, green1, blue1, 255);
                                            break;
                                        case 2:
                                            // Midpoint in the three-colour mode: 200 and 50 give
                                            // 125.
                                            SetRGBA(x + l, y + k, (byte)((red0 + red1) / 2), (byte)((green0 + green1) / 2), (byte)((blue0 + blue1) / 2), 255);
                                            break;
                                        case 3:
                                            SetRGBA(x + l, y + k, 0, 0, 0, 255);
                                            break;
                                    }
                                }
                            }
                        }
                    }

                    // Moves past the 4 words this block used.
                    blockIndex += 4;
                }
            }
        }
        /// <summary>
        /// Each DXT3 block is 8 words: 64 bits of explicit 4-bit alpha, one value per pixel, then a
        /// colour half laid out as in DXT1. The colour half here always uses the four-colour table,
        /// whatever the order of color0 and color1.
        /// </summary>
        private void DecompressDXT3(int width, int height, ref ushort[] blockStorage)
        {
            int blockCountX = width / 4;
            int blockCountY = height / 4;
            int blockIndex = 0;

            for (int j = 0; j < blockCountY; j++)
            {
                for (int i = 0; i < blockCountX; i++)
                {
                    var alpha_bits_1to4 = blockStorage[blockIndex];
                    var alpha_bits_5to8 = blockStorage[blockIndex + 1];
                    var alpha_bits_9to12 = blockStorage[blockIndex + 2];
                    var alpha_bits_13to16 = blockStorage[blockIndex + 3];

                    // Packs the four alpha words into one 64-bit value with the first word lowest.
                    // Casting before the shifts keeps bits 32-63 from being lost to int
                    // arithmetic.
                    long alphas = alpha_bits_1to4 | (long)alpha_bits_5to8 << 16 | (long)alpha_bits_9to12 << 32 | (long)alpha_bits_13to16 << 48;

                    // blockIndex now points at the colour half; the second += 4 at the end moves
                    // on to the next block, 8 words in all.
                    blockIndex += 4;

                    ushort color0 = blockStorage[blockIndex];
                    ushort color1 = blockStorage[blockIndex + 1];

                    int temp;

                    temp = (color0 >> 11) * 255 + 16;
                    var red0 = (byte)((temp / 32 + temp) / 32);
                    temp = ((color0 & 0x07E0) >> 5) * 255 + 32;
                    var green0 = (byte)((temp / 64 + temp) / 64);
                    temp = (color0 & 0x001F) * 255 + 16;
                    var blue0 = (byte)((temp / 32 + temp) / 32);

                    temp = (color1 >> 11) * 255 + 16;
                    var red1 = (byte)((temp / 32 + temp) / 32);
                    temp = ((color1 & 0x07E0) >> 5) * 255 + 32;
                    var green1 = (byte)((temp / 64 + temp) / 64);
                    temp = (color1 & 0x001F) * 255 + 16;
                    var blue1 = (byte)((temp / 32 + temp) / 32);

                    var code = blockStorage[blockIndex + 2] | blockStorage[blockIndex + 3] << 16;
                    var x = i * 4;
                    var y = j * 4;
                    for (var k = 0; k < 4; k++)
                    {
                        for (var l = 0; l < 4; l++)
                        {
                            var control = (byte)((code >> 2 * (4 * k + l)) & 0x03);
                            // Pixel (l, k) takes the nibble at bit 4 * (4k + l). Multiplying by 17
                            // spreads 0..15 over 0..255, so 15 becomes 255 and 8 becomes 136.
                            var alpha = (byte)(((alphas >> 4 * ((4 * k) + l)) & 0x0F) * 17);
                            if (x + l <= width)
                            {
                                switch (control)
                                {
                                    case 0:
                                        SetRGBA(x + l, y + k, red0, green0, blue0, alpha);
                                        break;
                                    case 1:
                                        SetRGBA(x + l, y + k, red1, green1, blue1, alpha);
                                        break;
                                    case 2:
                                        SetRGBA(x + l, y + k, (byte)((2 * red0 + red1) / 3), (byte)((2 * green0 + green1) / 3), (byte)((2 * blue0 + blue1) / 3), alpha);
                                        break;
                                    case 3:
                                        SetRGBA(x + l, y + k, (byte)((red0 + 2 * red1) / 3), (byte)((green0 + 2 * green1) / 3), (byte)((blue0 + 2 * blue1) / 3), alpha);
                                        break;
                                }
                            }
                        }
                    }

                    blockIndex += 4;
                }
            }
        }

        /// <summary>
        /// Uses the same index x + y * Width in all four planes, so a pixel's components always
        /// stay aligned across them.
        /// </summary>
        private void SetRGBA(int x, int y, byte r, byte g, byte b, byte a)
        {
            mRedChannel[x + (y * mWidth)] = r;
            mGreenChannel[x + (y * mWidth)] = g;
            mBlueChannel[x + (y * mWidth)] = b;
            mAlphaChannel[x + (y * mWidth)] = a;
        }

        /// <summary>
        /// Builds a 24-bit copy of the planes; alpha is read through GetPixel but never written, so
        /// transparency is lost. Needs a prior Parse with a non-zero size, because new Bitmap
        /// rejects a zero width or height.
        /// </summary>
        public unsafe Bitmap GetBitmap()
        {
            Bitmap bitmap = new Bitmap(mWidth, mHeight);
            // Locking as Format24bppRgb gives a BGR byte layout whatever the bitmap's own format
            // is; UnlockBits writes the data back into the bitmap.
            var bitmapdata = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            var stride = bitmapdata.Stride;

            // Limits each column's Parallel.For to at most 8 concurrent workers.
            ParallelOptions tpOpts = new ParallelOptions
            {
                MaxDegreeOfParallelism = 8
            };

            byte* ptr = (byte*)bitmapdata.Scan0.ToPointer();
            // The outer loop runs sequentially over columns. Each Parallel.For fills one column,
            // and each iteration writes only its own three bytes.
            for (int x = 0; x < mWidth; ++x)
            {
                Parallel.For(0, mHeight, tpOpts, (y) =>
                {
                    Color pixel = GetPixel(x, y);
                    // Stride, not Width * 3, steps between rows because GDI+ pads each row; bytes
                    // are stored in B, G, R order.
                    ptr[(x * 3) + (y * stride) + 0] = pixel.B;
                    ptr[(x * 3) + (y * stride) + 1] = pixel.G;
                    ptr[(x * 3) + (y * stride) + 2] = pixel.R;
                });
            }
            // Must run before the Bitmap is used, and the pointer taken above is no longer valid
            // after this call.
            bitmap.UnlockBits(bitmapdata);
            return bitmap;
        }
        private Color GetPixel(int x, int y)
        {
            return Color.FromArgb(mAlphaChannel[x + (y * mWidth)], 
                                  mRedChannel[x + (y * mWidth)], 
                                  mGreenChannel[x + (y * mWidth)], 
                                  mBlueChannel[x + (y * mWidth)]);
        }
        /// <summary>
        /// Only drops the plane references; Width, Height and Header keep their values, and a later
        /// GetBitmap fails on the null planes.
        /// </summary>
        public void Dispose()
        {
            mRedChannel = null;
            mGreenChannel = null;
            mBlueChannel = null;
            mAlphaChannel = null;
        }

        #endregion
    }
}
