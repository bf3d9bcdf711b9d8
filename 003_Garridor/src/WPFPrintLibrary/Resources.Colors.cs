using System.Windows.Media;

namespace WPFPrintLibrary
{
    public static partial class Resources
    {
        /// <summary>
        /// Shared colours for report drawing. The first FromArgb argument is alpha, where 255 is
        /// fully opaque and lower values let content behind show through.
        /// </summary>
        public static class GarridorColors
        {
            /// <summary>Main font color - Black</summary>
            public static readonly Color FontBlackColor = Color.FromArgb(255, 60, 60, 60);

            /// <summary>Dark text color - Darkest, for large font etc.</summary>
            public static readonly Color FontDarkColor = Color.FromArgb(255, 60, 60, 60);

            /// <summary>Normal text color</summary>
            public static readonly Color FontNormalColor = Color.FromArgb(255, 100, 100, 100);

            /// <summary>Light text color - Titles</summary>
            public static readonly Color FontLightColor = Color.FromArgb(255, 150, 150, 150);

            /// <summary>Back color for measurement chart</summary>
            public static readonly Color ChartBackColor = Color.FromArgb(127, 255, 255, 255);

            /// <summary>Key color for measurement chart</summary>
            public static readonly Color ChartPixelColor = Color.FromArgb(255, 60, 60, 60);

            /// <summary>Light gray color for measurement chart</summary>
            public static readonly Color ChartLightGrayColor = Color.FromArgb(255, 180, 180, 180);

            /// <summary>Dark gray color for measurement chart</summary>
            public static readonly Color ChartDarkGrayColor = Color.FromArgb(255, 120, 120, 120);

            /// <summary>Frame colors</summary>
            public static readonly Color FrameColor = Color.FromArgb(255, 199, 212, 205);

            /// <summary>Pure black</summary>
            public static readonly Color BlackColor = Colors.Black;

            /// <summary>LA Color</summary>
            public static readonly Color LeftArm = System.Windows.Media.Color.FromArgb(255, 254, 227, 73);

            /// <summary>RA Color</summary>
            public static readonly Color RightArm = System.Windows.Media.Color.FromArgb(255, 235, 28, 35);

            /// <summary>LL Color</summary>
            public static readonly Color LeftLeg = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);

            /// <summary>RL Color</summary>
            public static readonly Color RightLeg = System.Windows.Media.Color.FromArgb(255, 133, 197, 59);

            /// <summary>Result number colors</summary>
            public static readonly Color ResultNumberColor = System.Windows.Media.Color.FromArgb(255, 35,31, 32);



            /// <summary>Red color for critical BP</summary>
            public static readonly Color ColorBPCritical = System.Windows.Media.Color.FromArgb(255, 244, 67, 116);
            /// <summary>Green color for normal BP</summary>
            public static readonly Color ColorBpNormal = System.Windows.Media.Color.FromArgb(255, 180, 193, 125);
            /// <summary>Yellow color for warning value BP</summary>
            public static readonly Color ColorBpWarning = System.Windows.Media.Color.FromArgb(255, 255, 208, 112);


            /// <summary>
            /// Alpha 200 keeps the highlight partly transparent, so history content under it stays
            /// visible.
            /// </summary>
            public static readonly Color MeasurementHistryHighlightColor = Color.FromArgb(200, 230, 230, 230);
        }
    }
}
