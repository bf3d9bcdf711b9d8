/*
 * Extension methods that convert millimetres to pixels and back by multiplying or dividing by one
 * shared factor, with double, int and float overloads that all return double.
 */
namespace WPFPrintLibrary
{
    public static class ConversionHelper
    {

        /// <summary>
        /// For example, 10 mm becomes 37.795296 pixels, and dividing that by the same factor gives
        /// 10 again.
        /// </summary>
        private static double mmToPixel = 3.7795296;

        public static double FromMillimeterToPixel(this double input)
        {
            return input * mmToPixel;
        }

        public static double FromMillimeterToPixel(this int input)
        {
            return input * mmToPixel;
        }

        public static double FromMillimeterToPixel(this float input)
        {
            return input * mmToPixel;
        }


        public static double FromPixelToMillimeter(this double input)
        {
            return input / mmToPixel;
        }

        public static double FromPixelToMillimeter(this int input)
        {
            // The int is promoted to double before dividing, so 1 pixel gives a fraction rather
            // than 0.
            return input / mmToPixel;
        }

        public static double FromPixelToMillimeter(this float input)
        {
            return input / mmToPixel;
        }
    }
}
