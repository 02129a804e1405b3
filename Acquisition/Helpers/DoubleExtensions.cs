namespace Acquisition.Helpers
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Keeps value within min and max; when min is above max, min wins.
        /// </summary>
        public static double Clamp(this double value, double min, double max)
        {
            if (value > max)
                value = max;
            if (value < min)
                value = min;
            return value;
        }
    }
}
