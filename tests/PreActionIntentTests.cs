using System.Collections.Generic;
using System.Drawing;
using OpenCvSharp;
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class PreActionIntentTests
    {
        private static readonly int Colour = Color.FromArgb(255, 0, 0, 255).ToArgb();

        // Two opaque squares in a 40x40 phase: one at (5..14, 5..14), one at (25..34, 25..34).
        private static Mat TwoSquares()
        {
            Mat phase = new Mat(40, 40, MatType.CV_8UC4, Scalar.All(0));
            Cv2.Rectangle(phase, new Rect(5, 5, 10, 10), new Scalar(0, 255, 0, 255), -1);
            Cv2.Rectangle(phase, new Rect(25, 25, 10, 10), new Scalar(0, 255, 0, 255), -1);
            return phase;
        }

        [Fact]
        public void OvalAndPolygonPickOnlyWhatTheyEnclose()
        {
            Mat oval = PreActionIntent.SingleChoiseOval(TwoSquares(), Colour, new RectangleF(2, 2, 16, 16));
            Assert.Equal(new Vec4b(0, 255, 255, 255), oval.At<Vec4b>(10, 10));
            Assert.Equal(new Vec4b(0, 255, 0, 255), oval.At<Vec4b>(30, 30));

            List<PointF> triangle = new List<PointF> { new PointF(20, 20), new PointF(39, 20), new PointF(39, 39), new PointF(20, 39) };
            Mat polygon = PreActionIntent.SingleChoisePolygon(TwoSquares(), Colour, triangle);
            Assert.Equal(new Vec4b(0, 255, 255, 255), polygon.At<Vec4b>(30, 30));
            Assert.Equal(new Vec4b(0, 255, 0, 255), polygon.At<Vec4b>(10, 10));
        }

        [Fact]
        public void PolygonAddFillsThePolygon()
        {
            Mat phase = new Mat(20, 20, MatType.CV_8UC4, Scalar.All(0));
            List<PointF> square = new List<PointF> { new PointF(4, 4), new PointF(12, 4), new PointF(12, 12), new PointF(4, 12) };
            PreActionIntent.PolygonAdd(phase, Colour, square);
            Assert.Equal(new Vec4b(255, 0, 0, 255), phase.At<Vec4b>(8, 8));
            Assert.Equal(new Vec4b(0, 0, 0, 0), phase.At<Vec4b>(15, 15));
        }
    }
}
