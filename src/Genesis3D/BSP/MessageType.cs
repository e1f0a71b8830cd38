/*
 * Message severity levels, numbered upward from DEBUG 0 to ERROR 3.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP
{
    public enum MessageType
    {
        DEBUG = 0,
        INFO = 1,
        WARNING = 2,
        ERROR = 3
    }
}
