/*
 * Formats a byte count with a 1024-based unit prefix and the localized bytes word.
 */
using System;
using Acquisition.Resources;

namespace Acquisition.Helpers
{
    public static class Utilities
    {
        static readonly string[] SizeSuffixes =
                   { "", "K", "M", "G", "T", "P", "E", "Z", "Y" };

        public static string SizeSuffix(long value, int decimalPlaces = 1)
        {
            if (value < 0) { return "-" + SizeSuffix(-value, decimalPlaces); }
            if (value == 0) { return "0.0 " + Resources.Resources.BYTES; }

            // mag is the whole power of 1024. For example, 1536 gives mag 1 and 1.5, printed as
            // "1.5 K" plus the bytes word.
            int mag = (int)Math.Log(value, 1024);
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));

            // make adjustment when the value is large enough that
            // it would round up to 1000 or more
            if (Math.Round(adjustedSize, decimalPlaces) >= 1000)
            {
                // For example, 1,048,525 bytes is 1023.95 K, which rounds to 1024.0, so it is
                // shown as 1.0 M instead.
                mag += 1;
                adjustedSize /= 1024;
            }

            return string.Format("{0:n" +decimalPlaces +"} {1}",
                adjustedSize,
                SizeSuffixes[mag]+ Resources.Resources.BYTES);
        }
    }
}
