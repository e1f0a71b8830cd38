/*
 * Decodes bytes as ASCII and removes every NUL character anywhere in the result, so "ab\0\0"
 * becomes "ab".
 */
using System.Linq;
using System.Text;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP
{
    class Utils
    {
        public static string ToString(byte[] data)
        {
            return ASCIIEncoding.ASCII.GetString(data).Replace("\0", string.Empty);
        }

        public static string ToString(System.Collections.Generic.List<byte> data)
        {
            return ToString(data.ToArray());
        }
    }
}
