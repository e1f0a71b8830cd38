/*
 * Decodes the whole motion chunk as one ASCII string, keeping any NUL bytes.
 */
using System.Linq;
using Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.Motion
{
    public static class MotionReader
    {
        public static string ParseMotionData(this BSPdataHolder data)
        {
            return System.Text.Encoding.ASCII.GetString(data.Motion.ToArray());
        }
    }
}
