using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFPrintLibrary
{
    public static partial class Resources
    {
        /// <summary>
        /// Converts a color to a solid color brush
        /// </summary>
        /// <param name="color">Color to convert</param>
        /// <returns>Solid color brush</returns>
        public static Brush AsBrush(this Color color)
        {
            // Each call creates a new brush, so elements never share a brush instance through this
            // method.
            return new SolidColorBrush(color);
        }

        /// <summary>
        /// Draws textblock on the canvas at the specified position
        /// </summary>
        /// <param name="Canvas">Canvas to write to</param>
        /// <param name="Text">Text to draw</param>
        /// <param name="PositionX">Text left position</param>
        /// <param name="PositionY">Text top position. Changes meaning with AlignBottom parameter</param>
        /// <param name="TextForeground">Foreground color of the text</param>
        /// <param name="FontSize">Size of the text font</param>
        /// <param name="FontWeight">Font weight</param>
        /// <param name="FontStyle">Font style</param>
        /// <param name="FontFamily">Font family</param>
        /// <param name="AlignBottom">If true, TextBlock draws up from the position</param>
        public static void DrawTextBlock(this Canvas canvas, string Text, double PositionX = 0, double PositionY = 0, Brush TextForeground = null, double FontSize = 10, FontWeight? FontWeight = null, FontStyle? FontStyle = null, FontFamily FontFamily = null, bool AlignBottom = false)
        {
            // Unset arguments fall back to black text in the default family, with normal weight
            // and style.
            TextForeground = TextForeground ?? Brushes.Black;
            FontWeight = FontWeight == null ? System.Windows.FontWeights.Normal : FontWeight;
            FontStyle = FontStyle == null ? System.Windows.FontStyles.Normal : FontStyle;
            FontFamily = FontFamily ?? new FontFamily();

            TextBlock textBlock = new TextBlock()
            {
                FontFamily = FontFamily,
                FontSize = FontSize,
                FontWeight = FontWeight.Value,
                FontStyle = FontStyle.Value,
                Text = Text,
                Foreground = TextForeground
            };

            Canvas.SetLeft(textBlock, PositionX);
            Canvas.SetTop(textBlock, PositionY);
            canvas.Children.Add(textBlock);
            // Layout is updated only after the block is in the canvas, so its size reflects the
            // applied font settings.
            canvas.UpdateLayout();
            textBlock.UpdateLayout();
            // Measuring against unbounded space gives the text's natural height, which bottom
            // alignment needs.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            if (AlignBottom)
            {
                // Shifting up by the measured height makes PositionY the bottom edge of the text
                // instead of its top.
                textBlock.RenderTransform = new TranslateTransform(0, -textBlock.DesiredSize.Height);
                textBlock.UpdateLayout();
            }
        }

        /// <summary>
        /// Gets position in Y axis for given input value in the interpolated graphs
        /// </summary>
        /// <param name="Input">Value in Y axis</param>
        /// <param name="Regions">Regions to interpolate</param>
        /// <returns>Percentage of target were the value is</returns>
        public static double GetInterpolatedPosition(double Input, List<ScaleRegion> Regions)
        {
            // A region covers values above ValueStart up to and including ValueEnd, so a value on
            // a shared boundary belongs to the lower region. If regions overlap, the first match
            // in list order wins.
            ScaleRegion region = Regions.FirstOrDefault(o => o.ValueStart < Input && o.ValueEnd >= Input);
            if (region == null)
            {
                // Values outside every region clamp to the start of the lowest region or the end
                // of the highest one. The list must not be empty, because First throws on an empty
                // sequence.
                ScaleRegion SearchMin = Regions.First(o => o.ValueStart == Regions.Min(e => e.ValueStart));
                ScaleRegion SearchMax = Regions.First(o => o.ValueEnd == Regions.Max(e => e.ValueEnd));

                if (Input <= SearchMin.ValueStart)
                    return SearchMin.Start;
                else if (Input >= SearchMax.ValueEnd)
                    return SearchMax.End;
                else
                {
                    // In a gap between regions, the gap maps linearly from the end of the region
                    // below it to the start of the region above it.
                    ScaleRegion below = Regions.Where(o => o.ValueEnd < Input).OrderBy(o => o.ValueEnd).Last();
                    ScaleRegion above = Regions.Where(o => o.ValueStart >= Input).OrderBy(o => o.ValueStart).First();
                    region = new ScaleRegion { ValueStart = below.ValueEnd, ValueEnd = above.ValueStart, Start = below.End, End = above.Start };
                    double pos = (Input - region.ValueStart) / (region.ValueEnd - region.ValueStart) * (region.End - region.Start) + region.Start;
                    return pos;
                }
            }
            else
            {
                // Linear mapping. With ValueStart 0, ValueEnd 100, Start 10 and End 50, input 25
                // gives 25/100*40+10 = 20.
                return (Input - region.ValueStart) / (region.ValueEnd - region.ValueStart) * (region.End - region.Start) + region.Start;
            }
        }
    }
}
