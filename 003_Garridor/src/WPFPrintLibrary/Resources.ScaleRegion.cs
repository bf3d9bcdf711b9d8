/*
 * Pairs a value range with the position range it maps to, which GetInterpolatedPosition reads for
 * linear scaling.
 */
namespace WPFPrintLibrary
{
    public static partial class Resources
    {
        public class ScaleRegion
        {
            public double Start { get; set; }
            public double End { get; set; }
            public double ValueStart { get; set; }
            public double ValueEnd { get; set; }
        }

    }
}
