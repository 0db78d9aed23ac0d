using System.Collections.Generic;
using OpenCvSharp;
using PaintDotNet.Base;
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class BinaryExtractionIntentTests
    {
        // A grey ring (outer radius 12, inner 5) on black, selected by the grey range 100-255.
        private static Mat Ring()
        {
            Mat grey = new Mat(40, 40, MatType.CV_8UC1, Scalar.All(0));
            Cv2.Circle(grey, new Point(20, 20), 12, Scalar.All(200), -1);
            Cv2.Circle(grey, new Point(20, 20), 5, Scalar.All(0), -1);
            return grey;
        }

        private static List<Args> Range(params Args[] more)
        {
            List<Args> lists = new List<Args>
            {
                new Args { Key = "colorInterval", Value = 1 },
                new Args { Key = "scope1", Value = new List<double> { 100, 255 } },
                new Args { Key = "phaseColor", Value = System.Drawing.Color.FromArgb(255, 0, 255, 0).ToArgb() },
            };
            lists.AddRange(more);
            return lists;
        }

        [Fact]
        public void HoleFillingFillsTheRingInThePhaseColour()
        {
            Mat plain = BinaryExtractionIntent.ImageBinaryExtraction(Ring(), Range());
            Assert.Equal(new Vec4b(0, 0, 0, 0), plain.At<Vec4b>(20, 20));
            Assert.Equal(new Vec4b(0, 255, 0, 255), plain.At<Vec4b>(20, 30));

            Mat filled = BinaryExtractionIntent.ImageBinaryExtraction(Ring(), Range(new Args { Key = "holeFilling", Value = true }));
            Assert.Equal(new Vec4b(0, 255, 0, 255), filled.At<Vec4b>(20, 20));
            Assert.Equal(new Vec4b(0, 0, 0, 0), filled.At<Vec4b>(2, 2));
        }

        [Fact]
        public void OutlineStyleKeepsOnlyTheRims()
        {
            Mat outline = BinaryExtractionIntent.ImageBinaryExtraction(Ring(), Range(new Args { Key = "binaryStyle", Value = 2 }));
            Assert.Equal(new Vec4b(0, 255, 0, 255), outline.At<Vec4b>(20, 32));
            Assert.Equal(new Vec4b(0, 0, 0, 0), outline.At<Vec4b>(20, 29));
            Assert.Equal(new Vec4b(0, 255, 0, 255), outline.At<Vec4b>(20, 26));
            Assert.Equal(new Vec4b(0, 0, 0, 0), outline.At<Vec4b>(20, 20));
        }
    }
}
