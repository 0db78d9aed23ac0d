/*
 * Tests PreActionIntent's phase edits on 40x40 and 20x20 BGRA masks: picking by click, rectangle,
 * oval and polygon, confirming a pick, erasing, cutting and painting. Picked pixels turn to
 * Inverse. Confirming paints them in Colour and clears everything else. Many of these calls change
 * the Mat passed in, and later calls and checks in the same test read that changed Mat.
 */
using System.Collections.Generic;
using System.Drawing;
using OpenCvSharp;
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class PreActionIntentTests
    {
        /// <summary>
        /// ARGB opaque blue. It reads as the BGRA value Blue when it is painted into a Mat.
        /// </summary>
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
            // The oval spans 2..18 with centre (10, 10) and radius 8. The first square's corner
            // (5, 5) is about 7.07 from the centre, so the whole square lies inside.
            Mat oval = PreActionIntent.SingleChoiseOval(TwoSquares(), Colour, new RectangleF(2, 2, 16, 16));
            Assert.Equal(new Vec4b(0, 255, 255, 255), oval.At<Vec4b>(10, 10));
            Assert.Equal(new Vec4b(0, 255, 0, 255), oval.At<Vec4b>(30, 30));

            // The four points enclose 20..39 on both axes, so only the second square at 25..34
            // lies within them.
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
            // The result is not returned here; the polygon is filled into phase itself.
            PreActionIntent.PolygonAdd(phase, Colour, square);
            Assert.Equal(new Vec4b(255, 0, 0, 255), phase.At<Vec4b>(8, 8));
            Assert.Equal(new Vec4b(0, 0, 0, 0), phase.At<Vec4b>(15, 15));
        }
        /// <summary>
        /// Inverse is what the picking calls write on chosen pixels.
        /// </summary>
        private static readonly Vec4b Blue = new Vec4b(255, 0, 0, 255);
        private static readonly Vec4b Green = new Vec4b(0, 255, 0, 255);
        private static readonly Vec4b Inverse = new Vec4b(0, 255, 255, 255);
        private static readonly Vec4b None = new Vec4b(0, 0, 0, 0);

        [Fact]
        public void SingleExtractMarksTheClickedRegion()
        {
            Mat source = new Mat(20, 20, MatType.CV_8UC4, new Scalar(0, 0, 0, 255));
            Cv2.Rectangle(source, new Rect(2, 2, 5, 5), new Scalar(100, 100, 100, 255), -1);
            Cv2.Rectangle(source, new Rect(12, 12, 5, 5), new Scalar(100, 100, 100, 255), -1);

            // The click picks the grey region at (4, 4). The second square has the same grey but
            // is not connected to it, so it stays empty.
            Mat first = PreActionIntent.SingleExtract(source, null, new PointF(4, 4), Green);
            Assert.Equal(Green, first.At<Vec4b>(4, 4));
            Assert.Equal(None, first.At<Vec4b>(14, 14));
            Assert.Equal(None, first.At<Vec4b>(9, 9));

            // Passing first as the earlier phase keeps the first square and adds the second.
            Mat both = PreActionIntent.SingleExtract(source, first, new PointF(14, 14), Green);
            Assert.Equal(Green, both.At<Vec4b>(4, 4));
            Assert.Equal(Green, both.At<Vec4b>(14, 14));
            Assert.Equal(None, both.At<Vec4b>(9, 9));
        }

        [Fact]
        public void PickThenConfirmSwapsTheColours()
        {
            Mat phase = TwoSquares();
            phase.Set(0, 0, Blue);
            Mat picked = PreActionIntent.SingleChoise(phase, Colour, new System.Drawing.Point(10, 10));
            Assert.Equal(Inverse, picked.At<Vec4b>(10, 10));
            Assert.Equal(Green, picked.At<Vec4b>(30, 30));

            // A rectangle dragged right to left, around the second square.
            picked = PreActionIntent.SingleChoiseRectangle(picked, Colour, new RectangleF(36, 22, -14, 16));
            Assert.Equal(Inverse, picked.At<Vec4b>(30, 30));

            // Confirming paints the picked squares in Colour and clears the rest, including the
            // blue pixel set at (0, 0) before picking.
            Mat confirmed = PreActionIntent.BinaryActionAntiConfirm(picked, Colour);
            Assert.Equal(Blue, confirmed.At<Vec4b>(10, 10));
            Assert.Equal(Blue, confirmed.At<Vec4b>(30, 30));
            Assert.Equal(None, confirmed.At<Vec4b>(0, 0));
            Assert.Equal(None, confirmed.At<Vec4b>(20, 20));
        }

        [Fact]
        public void EraseJobsClearWhatTheyCover()
        {
            // The delete marker is a grey level, here the squares' blue channel 0.
            Mat single = PreActionIntent.SingleDelete(TwoSquares(), new System.Drawing.Point(10, 10), 0);
            Assert.Equal(None, single.At<Vec4b>(10, 10));
            Assert.Equal(Green, single.At<Vec4b>(30, 30));

            Mat phase = TwoSquares();
            // The rectangle spans 24..30 and clears (27, 27). The oval centred on (33, 33) clears
            // that pixel. (30, 30), a corner of both shapes, stays green.
            PreActionIntent.RectangleDelete(phase, new RectangleF(24, 24, 6, 6));
            PreActionIntent.OvalDelete(phase, new RectangleF(30, 30, 6, 6));
            // (6, 6) is inside the triangle. (13, 13) lies beyond the edge x + y = 20, so that
            // pixel remains.
            PreActionIntent.PolygonDelete(phase, new List<PointF> { new PointF(4, 4), new PointF(16, 4), new PointF(4, 16) });
            // A rectangle dragged upwards.
            PreActionIntent.RectangleDelete(phase, new RectangleF(25, 35, 3, -4));
            // The upward rectangle spans rows 31..35 and columns 25..28, so (33, 26) is cleared.
            Assert.Equal(None, phase.At<Vec4b>(33, 26));
            Assert.Equal(None, phase.At<Vec4b>(27, 27));
            Assert.Equal(None, phase.At<Vec4b>(33, 33));
            Assert.Equal(Green, phase.At<Vec4b>(30, 30));
            Assert.Equal(None, phase.At<Vec4b>(6, 6));
            Assert.Equal(Green, phase.At<Vec4b>(13, 13));
        }

        [Fact]
        public void DrawJobsCutAndPaint()
        {
            Mat cut = TwoSquares();
            // A one-pixel line along row 10 clears (10, 10), while (8, 10) two rows above it
            // stays.
            PreActionIntent.LineSplit(cut, new PointF(5, 10), new PointF(14, 10), 1);
            // The negative size gives an ellipse over 25..35 centred at (30, 30). Its outline
            // clears the top point (25, 30) but not the centre.
            PreActionIntent.EllipseSplit(cut, new RectangleF(35, 35, -10, -10), 1);
            Assert.Equal(None, cut.At<Vec4b>(10, 10));
            Assert.Equal(Green, cut.At<Vec4b>(8, 10));
            Assert.Equal(None, cut.At<Vec4b>(25, 30));
            Assert.Equal(Green, cut.At<Vec4b>(30, 30));

            Mat drawn = new Mat(40, 40, MatType.CV_8UC4, Scalar.All(0));
            PreActionIntent.LineConnection(drawn, Colour, new PointF(0, 2), new PointF(39, 2), 1);
            // The connection ellipse is an outline: its top (5, 10) is blue and its centre (10,
            // 10) is not. EllipseAdd fills, so (10, 25) is blue.
            PreActionIntent.EllipseConnection(drawn, Colour, new RectangleF(5, 5, 10, 10), 1);
            PreActionIntent.EllipseAdd(drawn, Colour, new RectangleF(20, 5, 10, 10));
            PreActionIntent.RectangleAdd(drawn, Colour, new RectangleF(5, 25, 4, 4));
            // A width of -4 from x 15 spans 11..15, so (27, 13) is painted. (30, 10) lies below
            // and between the two rectangles.
            PreActionIntent.RectangleAdd(drawn, Colour, new RectangleF(15, 25, -4, 4));
            Assert.Equal(Blue, drawn.At<Vec4b>(27, 13));
            Assert.Equal(Blue, drawn.At<Vec4b>(2, 20));
            Assert.Equal(Blue, drawn.At<Vec4b>(5, 10));
            Assert.Equal(None, drawn.At<Vec4b>(10, 10));
            Assert.Equal(Blue, drawn.At<Vec4b>(10, 25));
            Assert.Equal(Blue, drawn.At<Vec4b>(27, 6));
            Assert.Equal(None, drawn.At<Vec4b>(30, 10));
        }
    }
}
