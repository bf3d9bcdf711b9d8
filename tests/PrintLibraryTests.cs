/*
 * Checks the millimetre–pixel extension methods and Resources.GetInterpolatedPosition, which maps
 * a value to a position through a list of scale regions.
 */
using System.Collections.Generic;
using WPFPrintLibrary;
using Xunit;

namespace Tests
{
    public class PrintLibraryTests
    {
        [Fact]
        public void MillimetresAndPixelsConvertBothWays()
        {
            // The int and double overloads agree, and the reverse conversion gives back 10 mm.
            Assert.Equal(37.795296, 10.FromMillimeterToPixel(), 6);
            Assert.Equal(37.795296, 10d.FromMillimeterToPixel(), 6);
            Assert.Equal(10, 37.795296.FromPixelToMillimeter(), 6);
        }

        [Fact]
        public void InterpolatedPositionIsLinearInsideAndAcrossGapsAndClampsOutside()
        {
            var regions = new List<Resources.ScaleRegion>
            {
                new Resources.ScaleRegion { ValueStart = 0, ValueEnd = 100, Start = 10, End = 50 },
                new Resources.ScaleRegion { ValueStart = 100, ValueEnd = 200, Start = 50, End = 60 },
            };

            // 25 is a quarter into 0–100, so 10 + 0.25 × 40 = 20; 150 is halfway into 100–200, so
            // 50 + 0.5 × 10 = 55.
            Assert.Equal(20, Resources.GetInterpolatedPosition(25, regions), 9);
            Assert.Equal(55, Resources.GetInterpolatedPosition(150, regions), 9);
            Assert.Equal(10, Resources.GetInterpolatedPosition(-5, regions));
            Assert.Equal(60, Resources.GetInterpolatedPosition(500, regions));

            // With a gap from 100 to 200, 150 is interpolated from 50 to 60 and is again 55.
            regions[1] = new Resources.ScaleRegion { ValueStart = 200, ValueEnd = 300, Start = 60, End = 70 };
            Assert.Equal(55, Resources.GetInterpolatedPosition(150, regions), 9);
        }
    }
}
