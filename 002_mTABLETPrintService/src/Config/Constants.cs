/*
 * Shared conversion values: a default screen DPI and a centimetres-to-inches factor.
 */
namespace mTABLET_Print_Service.Config
{
    public static class Constants
    {
        public static int DefaultDPI = 96;
        public static double cm2inch = 0.393701;

    }
}
