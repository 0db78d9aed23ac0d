/*
 * Checks GeometryIntent. ImageRotate with a FlipMode turns by quarter or half turns into dst.
 * ImageRotate with an angle, and MatRotate, turn by any angle onto a canvas grown to hold the
 * whole result. ImageOffset shifts the image in place and fills the uncovered band with a colour
 * from Args. Small gives a 2x3 image of distinct values, so each output pixel traces back to one
 * source pixel.
 */
using System.Collections.Generic;
using System.Drawing;
using OpenCvSharp;
using PaintDotNet.Base;
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class GeometryIntentTests
    {
        // [[1,2,3],[4,5,6]]
        private static Mat Small()
        {
            // Clone gives the Mat its own buffer, independent of the byte array.
            return Mat.FromPixelData(2, 3, MatType.CV_8UC1, new byte[] { 1, 2, 3, 4, 5, 6 }).Clone();
        }

        private static void AssertPixels(byte[,] expected, Mat m)
        {
            // Size takes width first, so the expected array's column count (dimension 1) leads.
            Assert.Equal(new OpenCvSharp.Size(expected.GetLength(1), expected.GetLength(0)), m.Size());
            for (int y = 0; y < expected.GetLength(0); y++)
                for (int x = 0; x < expected.GetLength(1); x++)
                    Assert.Equal(expected[y, x], m.At<byte>(y, x));
        }

        [Fact]
        public void RightAngleTurnsFollowTheFlipMode()
        {
            Mat dst = new Mat();
            // Y is a clockwise quarter turn: output row 0 is source column 0 read upward, 4 then
            // 1. X turns the other way, and XY is a half turn.
            GeometryIntent.ImageRotate(Small(), dst, FlipMode.Y);
            AssertPixels(new byte[,] { { 4, 1 }, { 5, 2 }, { 6, 3 } }, dst);
            GeometryIntent.ImageRotate(Small(), dst, FlipMode.X);
            AssertPixels(new byte[,] { { 3, 6 }, { 2, 5 }, { 1, 4 } }, dst);
            GeometryIntent.ImageRotate(Small(), dst, FlipMode.XY);
            AssertPixels(new byte[,] { { 6, 5, 4 }, { 3, 2, 1 } }, dst);
        }

        [Fact]
        public void AnyAngleTurnsGrowTheCanvasAroundTheTurnedImage()
        {
            // OpenCV's bounding box of the turned 3x2 rectangle is 3 wide and 5 high.
            Mat dst = new Mat();
            GeometryIntent.ImageRotate(Small(), dst, 90, InterpolationFlags.Nearest);
            // The clockwise result sits in rows 1..3 and columns 1..2 with 0 padding round it.
            // MatRotate pads with its given scalar instead.
            AssertPixels(new byte[,] { { 0, 0, 0 }, { 0, 4, 1 }, { 0, 5, 2 }, { 0, 6, 3 }, { 0, 0, 0 } }, dst);

            Mat turned = GeometryIntent.MatRotate(Small(), 90, Scalar.All(9));
            AssertPixels(new byte[,] { { 9, 9, 9 }, { 9, 4, 1 }, { 9, 5, 2 }, { 9, 6, 3 }, { 9, 9, 9 } }, turned);

            Mat square = new Mat(4, 4, MatType.CV_8UC3, Scalar.All(100));
            Mat diamond = GeometryIntent.MatRotate(square, 45, new Scalar(1, 2, 3));
            // The 4x4 square turned 45 degrees needs a 7x7 canvas. Its centre keeps the image, and
            // the corners get the fill colour.
            Assert.Equal(new OpenCvSharp.Size(7, 7), diamond.Size());
            Assert.Equal(new Vec3b(100, 100, 100), diamond.At<Vec3b>(3, 3));
            Assert.Equal(new Vec3b(1, 2, 3), diamond.At<Vec3b>(0, 0));
            Assert.Equal(new Vec3b(1, 2, 3), diamond.At<Vec3b>(6, 6));
        }

        [Fact]
        public void OffsetShiftsRowsByVerticalColumnsByHorizalAndFillsTheRest()
        {
            Mat src = new Mat(4, 4, MatType.CV_8UC3, Scalar.All(100));
            src.Set(0, 0, new Vec3b(10, 20, 30));
            List<Args> lists = new List<Args>
            {
                new Args { Key = "Vertical", Value = 1 },
                new Args { Key = "Horizal", Value = 2 },
                new Args { Key = "FillColor", Value = Color.FromArgb(255, 1, 2, 3).ToArgb() },
            };
            Mat result = GeometryIntent.ImageOffset(src, lists);
            Assert.Same(src, result);
            Assert.Equal(new Vec3b(10, 20, 30), src.At<Vec3b>(1, 2));
            Assert.Equal(new Vec3b(100, 100, 100), src.At<Vec3b>(3, 3));
            // Vertical 1 and Horizal 2 move (0, 0) to row 1, column 2. Row 0 and columns 0..1 are
            // left uncovered and take FillColor; its red 1, green 2, blue 3 read (3, 2, 1) in BGR
            // order.
            Assert.Equal(new Vec3b(3, 2, 1), src.At<Vec3b>(0, 3));
            Assert.Equal(new Vec3b(3, 2, 1), src.At<Vec3b>(3, 1));
        }
    }
}
