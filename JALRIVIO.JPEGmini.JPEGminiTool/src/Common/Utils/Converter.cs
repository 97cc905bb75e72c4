/*
 * Converts seconds to whole milliseconds, truncating: 1.9999 gives 1999.
 */
namespace JALRIVIO.JPEGMini.Common.Utils
{
    public static class Converter
    {
        public static int ConvertSecondsToMilliseconds(double seconds)
        {
            return (int)(seconds * 1000);
        }
    }
}
