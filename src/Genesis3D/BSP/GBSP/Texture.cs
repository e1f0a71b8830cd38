/*
 * Describes one texture's name, size and position in the shared texture data. GetTexture turns
 * those pixels into a frozen 24-bit WPF BitmapSource. Textures at least 512 wide are read as 3
 * bytes per pixel; narrower ones are read as one index per pixel into the palette at PaletteIndex.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public struct Texture : IDebugStruct
    {
        #region Declarations

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Name;

        public uint Flags;
        public int Width;
        public int Height;
        public int Offset;
        public int PaletteIndex;

        #endregion Declarations

        #region Methods

        public string TextureName()
        {
            return Utils.ToString(Name);
        }

        public override string ToString()
        {
            return "Texture name " + TextureName().Trim() + " H " + Height + " W " + Width;
        }

        public BitmapSource GetTexture(List<DRV_Palette> palette, List<byte> texData)
        {
            // For example, a 256-wide texture at Offset 1000 reads one byte per pixel from 1000
            // onward. A 512-wide one reads row 1, column 2 at Offset + 6 + 1536.
            var isRGBTexture = Width >= 512;
            var bufferByte = new byte[Width*Height*3];
            var p = palette[PaletteIndex];
            var offset = Offset;
            for (var i = 0; i < Height; i++)
            {
                for (var j = 0; j < Width; j++)
                {
                    var textureOffset = j*3 + Width*3*i;

                    // Stops the row once the read position reaches texData.Count. The position
                    // only grows, so every later row stops at once too, and the remaining pixels
                    // stay black.
                    if ((isRGBTexture ? textureOffset + offset : offset) >= texData.Count) break;
                    if (isRGBTexture)
                    {
                        var red = texData[textureOffset + offset];
                        var green = texData[textureOffset + offset + 1];
                        var blue = texData[textureOffset + offset + 2];
                        // Source bytes come as R, G, B, while Bgr24 wants B first, so they are
                        // swapped.
                        bufferByte[textureOffset] = blue;
                        bufferByte[textureOffset + 1] = green;
                        bufferByte[textureOffset + 2] = red;
                    }
                    else
                    {
                        bufferByte[textureOffset] = p.Palette[texData[offset]].b;
                        bufferByte[textureOffset + 1] = p.Palette[texData[offset]].g;
                        bufferByte[textureOffset + 2] = p.Palette[texData[offset]].r;
                        offset++;
                    }
                }
            }
            var img = BitmapSource.Create(Width, Height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null, bufferByte, Width*3);
            // Freezing makes the bitmap read-only and usable from other threads.
            img.Freeze();
            return img;
        }

        #endregion Methods
    }
}
