using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Ixsarix.Pegasus.Media.Imaging;
using Ixsarix.Pegasus.Media.Imaging.Enums;

namespace ImageConvert
{
    /// <summary>
    /// Loads an image file of any format the library detects and writes it in one of the
    /// library's formats or in a standard one.
    /// </summary>
    public static class Program
    {
        private static readonly Dictionary<string, PegasusBitmapType> Types = new Dictionary<string, PegasusBitmapType>
        {
            { "Pegasus", PegasusBitmapType.Pegasus },
            { "Gdi", PegasusBitmapType.Gdi },
            { "Genesis", PegasusBitmapType.Genesis },
        };

        private static readonly Dictionary<string, ImageFormat> Formats = new Dictionary<string, ImageFormat>
        {
            { "png", ImageFormat.Png },
            { "jpeg", ImageFormat.Jpeg },
            { "bmp", ImageFormat.Bmp },
        };

        public static int Main(string[] args)
        {
            // The mode must match a key of Types or Formats exactly; these lookups are
            // case-sensitive, so "PNG" gets the usage text.
            if (args.Length != 3 || !(Types.ContainsKey(args[2]) || Formats.ContainsKey(args[2])))
            {
                Console.WriteLine("usage: ImageConvert <input> <output> <Pegasus|Gdi|Genesis|png|jpeg|bmp>");
                return 1;
            }

            var processor = new ImageProcessor();
            // The input format is found from the file's bytes, not from its extension.
            using (var bitmap = processor.Get(File.ReadAllBytes(args[0])))
            {
                // Library types are tried first; any other mode already passed the check above, so
                // Formats has it.
                if (Types.TryGetValue(args[2], out var type))
                    processor.Save(bitmap, args[1], type);
                else
                    processor.SaveAs(bitmap, args[1], Formats[args[2]]);
            }
            return 0;
        }
    }
}
