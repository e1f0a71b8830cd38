/*
 * Converts the texture chunk entries of a parsed BSP into WPF bitmaps. Each texture's pixels are
 * read from the shared texture data starting at its Offset, either as 3-byte RGB values or as
 * 1-byte indices into the texture's palette. The pixels are written into a 24-bit BGR buffer that
 * becomes a frozen BitmapSource. TextureData carries that image with its name, size and, for
 * palette textures, the raw index bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.Textures
{
    /// <summary>
    /// Result holder for one decoded texture. X and Y are set to the texture's width and height.
    /// </summary>
    public class TextureData
    {
        public string Name { get; set; }
        public BitmapSource Image
        {
            get { return image; }
            set { image = value; }
        }

        public int X
        {
            get { return x; }
            set { x = value; }
        }

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Palette index bytes in pixel order for palette textures. True-colour textures leave this
        /// empty.
        /// </summary>
        public byte[] OldData { get; set; }

        private BitmapSource image;
        private int x, y;
    }

    public static class TextureReader
    {
        /// <summary>
        /// Builds one TextureData per texture entry in list order. An empty texture list gives an
        /// empty result.
        /// </summary>
        public static List<TextureData> ParseTextureData(this BSPdataHolder data)
        {
            List<TextureData> result=new List<TextureData>();
            TextureData toAdd;
            foreach (Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP.Texture bspTexture in data.Textures)
            {
                // Textures 512 or more pixels wide are read as 3-byte RGB pixels. Narrower ones
                // are read as 1-byte palette indices.
                bool trueColor = bspTexture.Width >= 512;
                int offset, textureOffset;
                // Rejects negative sizes and textures with more pixels than the texture data has
                // bytes.
                if (bspTexture.Width < 0 || bspTexture.Height < 0 ||
                    (long) bspTexture.Width * bspTexture.Height > data.TexData.Count)
                    throw new InvalidDataException("Texture size exceeds the texture data");
                // Three output bytes per pixel, matching Bgr24 with a stride of Width × 3.
                byte[] outData = new byte[bspTexture.Width * bspTexture.Height * 3];
                // Looked up for every texture, including true-colour ones; an index outside the
                // palette list throws ArgumentOutOfRangeException.
                DRV_Palette palette = data.Palette[bspTexture.PaletteIndex];
                offset = bspTexture.Offset;
                List<byte> oldData=new List<byte>();
                for (int i = 0; i < bspTexture.Height; i++)
                {
                    for (int j = 0; j < bspTexture.Width; j++)
                    {
                        // Output position of pixel (j, i). For width 4, pixel j=1 on row i=2 lands
                        // at 3 + 12 × 2 = 27.
                        textureOffset = j*3 + bspTexture.Width * 3 * i;
                        int position = textureOffset + offset;

                        // In true-colour mode the source position shares the output layout,
                        // shifted by Offset. The break ends only the current row, so pixels left
                        // unread stay black.
                        if (trueColor && (position < 0 || position + 2 >= data.TexData.Count))
                            break;

                        if (trueColor)
                        {
                            byte r = data.TexData[position];
                            byte g = data.TexData[position+1];
                            byte b = data.TexData[position+2];
                            // Source bytes are RGB and the bitmap is BGR, so red and blue swap
                            // places.
                            outData[textureOffset] = b;
                            outData[textureOffset + 1] = g;
                            outData[textureOffset + 2] = r;
                        }
                        else
                        {
                            // Once offset runs past the data, every later pixel also fails this
                            // check, so the rest of the image stays black.
                            if (offset < 0 || offset >= data.TexData.Count)
                                break;
                            // Palette mode advances its own offset by one byte per pixel and
                            // checks it above.
                            outData[textureOffset] = palette.Palette[data.TexData[offset]].b;
                            outData[textureOffset + 1] = palette.Palette[data.TexData[offset]].g;
                            outData[textureOffset + 2] = palette.Palette[data.TexData[offset]].r;
                            oldData.Add(data.TexData[offset]);
                            offset++;
                        }
                    }
                }
                toAdd= new TextureData();
                // 96 DPI and no bitmap palette, since the colours are already resolved into the
                // buffer.
                toAdd.Image = BitmapSource.Create(bspTexture.Width, bspTexture.Height, 96, 96, PixelFormats.Bgr24, null, outData, bspTexture.Width * 3);
                // Freezing makes the bitmap read-only so it can be used from threads other than
                // the one that made it.
                toAdd.Image.Freeze();
                toAdd.OldData = oldData.ToArray();
                toAdd.X = bspTexture.Width;
                toAdd.Y = bspTexture.Height;
                toAdd.Name = bspTexture.TextureName();
                result.Add(toAdd);
            }
            return result;
        }
    }
}
