/*
 * Exercises InterImageIntent: operations that take a second Mat from the Src2 Arg, plus an
 * optional Factor, and combine it pixel by pixel into src; tone curves on one image; and a
 * rotation. Each table row lists the src value, the second value, the factor and the expected
 * result. The loop also checks that the result is src itself and stays CV_8UC4 with alpha 255.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using PaintDotNet.Base;
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class InterImageIntentTests
    {
        private static Mat Bgra(int rows, int cols, byte v)
        {
            return new Mat(rows, cols, MatType.CV_8UC4, new Scalar(v, v, v, 255));
        }

        private static List<Args> Second(Mat src2, object factor = null)
        {
            List<Args> lists = new List<Args> { new Args { Key = "Src2", Value = src2 } };
            // A null factor leaves the Factor key out altogether instead of storing a null value.
            if (factor != null)
                lists.Add(new Args { Key = "Factor", Value = factor });
            return lists;
        }

        [Fact]
        public void TwoImageJobsCombineEachPixelAndWriteIntoSrc()
        {
            // Factor works as a divisor on the result: ShadingMultiply gives 100 * 50 / 100 = 50,
            // and ShadingDivide gives 100 / 50 / 1 = 2.
            var cases = new List<Tuple<Func<Mat, List<Args>, Mat>, byte, byte, object, byte>>
            {
                Tuple.Create<Func<Mat, List<Args>, Mat>, byte, byte, object, byte>(InterImageIntent.ImageMin, 100, 50, null, 50),
                Tuple.Create<Func<Mat, List<Args>, Mat>, byte, byte, object, byte>(InterImageIntent.ImageMax, 100, 50, null, 100),
                Tuple.Create<Func<Mat, List<Args>, Mat>, byte, byte, object, byte>(InterImageIntent.ImageAverage, 100, 200, null, 151),
                Tuple.Create<Func<Mat, List<Args>, Mat>, byte, byte, object, byte>(InterImageIntent.ShadingDivide, 100, 50, 1, 2),
                Tuple.Create<Func<Mat, List<Args>, Mat>, byte, byte, object, byte>(InterImageIntent.ShadingMultiply, 100, 50, 100, 50),
                Tuple.Create<Func<Mat, List<Args>, Mat>, byte, byte, object, byte>(InterImageIntent.ShadingSubtract, 100, 30, null, 70),
                Tuple.Create<Func<Mat, List<Args>, Mat>, byte, byte, object, byte>(InterImageIntent.ShadingAdd, 100, 30, null, 130),
            };
            foreach (var c in cases)
            {
                Mat src = Bgra(2, 2, c.Item2);
                Mat result = c.Item1(src, Second(Bgra(2, 2, c.Item3), c.Item4));
                Assert.Same(src, result);
                Assert.Equal(MatType.CV_8UC4, src.Type());
                Assert.Equal(new Vec4b(c.Item5, c.Item5, c.Item5, 255), src.At<Vec4b>(1, 1));
            }
        }

        [Fact]
        public void FactorIsInvertedZeroFactorCountsAsOneAndMissingSrc2LeavesSrc()
        {
            Mat third = new Mat(1, 1, MatType.CV_8UC3, Scalar.All(200));
            // Factor may be text. With "4", the quotient 200 / 50 = 4 is divided by 4, giving 1.
            InterImageIntent.ShadingDivide(third, Second(new Mat(1, 1, MatType.CV_8UC3, Scalar.All(50)), "4"));
            Assert.Equal(new Vec3b(1, 1, 1), third.At<Vec3b>(0, 0));
            Mat whole = new Mat(1, 1, MatType.CV_8UC3, Scalar.All(200));
            InterImageIntent.ShadingDivide(whole, Second(new Mat(1, 1, MatType.CV_8UC3, Scalar.All(50)), "0"));
            // A factor of 0 is treated as 1, so the plain quotient 4 comes back.
            Assert.Equal(new Vec3b(4, 4, 4), whole.At<Vec3b>(0, 0));
            // Text that does not parse counts as 1 too.
            Mat unread = new Mat(1, 1, MatType.CV_8UC3, Scalar.All(200));
            InterImageIntent.ShadingDivide(unread, Second(new Mat(1, 1, MatType.CV_8UC3, Scalar.All(50)), ""));
            Assert.Equal(new Vec3b(4, 4, 4), unread.At<Vec3b>(0, 0));
            Mat product = new Mat(1, 1, MatType.CV_8UC3, Scalar.All(10));
            InterImageIntent.ShadingMultiply(product, Second(new Mat(1, 1, MatType.CV_8UC3, Scalar.All(5)), ""));
            // The empty-text factor also counts as 1 for ShadingMultiply: 10 * 5 = 50.
            Assert.Equal(new Vec3b(50, 50, 50), product.At<Vec3b>(0, 0));

            Mat alone = Bgra(2, 2, 100);
            InterImageIntent.ImageMin(alone, new List<Args>());
            // Without a Src2 entry, src is left as it was.
            Assert.Equal(new Vec4b(100, 100, 100, 255), alone.At<Vec4b>(0, 0));
        }

        [Fact]
        public void ASmallerSecondImageCoversOnlyTheTopLeftOverlap()
        {
            Mat min = InterImageIntent.ImageMin(Bgra(2, 3, 100), Second(Bgra(2, 2, 50)));
            Assert.Equal(new Vec4b(50, 50, 50, 255), min.At<Vec4b>(1, 1));
            // Outside the 2x2 overlap, min turns column 2 into (0, 0, 0, 0), while max and add
            // leave the src value 100 there.
            Assert.Equal(new Vec4b(0, 0, 0, 0), min.At<Vec4b>(1, 2));
            Mat max = InterImageIntent.ImageMax(Bgra(2, 3, 100), Second(Bgra(2, 2, 150)));
            Assert.Equal(new Vec4b(150, 150, 150, 255), max.At<Vec4b>(1, 1));
            Assert.Equal(new Vec4b(100, 100, 100, 255), max.At<Vec4b>(1, 2));
            Mat add = InterImageIntent.ShadingAdd(Bgra(2, 3, 100), Second(Bgra(2, 2, 50)));
            Assert.Equal(new Vec4b(150, 150, 150, 255), add.At<Vec4b>(1, 1));
            Assert.Equal(new Vec4b(100, 100, 100, 255), add.At<Vec4b>(1, 2));
        }

        [Fact]
        public void ToneCurvesMapAGreyRampAndKeepAlphaOpaque()
        {
            var cases = new List<Tuple<Func<Mat, Mat>, byte[]>>
            {
                Tuple.Create<Func<Mat, Mat>, byte[]>(InterImageIntent.ImageIndex, new byte[] { 1, 1, 7, 255 }),
                Tuple.Create<Func<Mat, Mat>, byte[]>(InterImageIntent.ImageLogarithm, new byte[] { 1, 193, 224, 255 }),
                Tuple.Create<Func<Mat, Mat>, byte[]>(InterImageIntent.ImageSquareBoot, new byte[] { 1, 129, 181, 255 }),
                Tuple.Create<Func<Mat, Mat>, byte[]>(InterImageIntent.ImageSquare, new byte[] { 1, 17, 65, 255 }),
            };
            // Every curve maps 0 to 1 and 255 to 255; the middle two values show each curve's
            // shape.
            byte[] ramp = { 0, 64, 128, 255 };
            foreach (var c in cases)
            {
                Mat bgr = new Mat(1, 4, MatType.CV_8UC3);
                for (int x = 0; x < 4; x++)
                    bgr.Set(0, x, new Vec3b(ramp[x], ramp[x], ramp[x]));
                // The BGRA copy is made before the curve changes bgr, so both start from the same
                // ramp. BGR2BGRA gives the copy alpha 255.
                Mat bgra = bgr.CvtColor(ColorConversionCodes.BGR2BGRA);
                Assert.Same(bgr, c.Item1(bgr));
                c.Item1(bgra);
                Assert.Equal(MatType.CV_8UC4, bgra.Type());
                for (int x = 0; x < 4; x++)
                {
                    byte v = c.Item2[x];
                    Assert.Equal(new Vec3b(v, v, v), bgr.At<Vec3b>(0, x));
                    Assert.Equal(new Vec4b(v, v, v, 255), bgra.At<Vec4b>(0, x));
                }
            }
        }

        [Fact]
        public void RotateTurnsClockwiseOntoAGrownCanvas()
        {
            Mat src = Mat.FromPixelData(2, 3, MatType.CV_8UC1, new byte[] { 1, 2, 3, 4, 5, 6 });
            Mat dst = new Mat();
            // 90 degrees with nearest-neighbour sampling gives the same grown canvas as
            // GeometryIntent, 3 wide and 5 high, with the clockwise turn centred in zero padding.
            InterImageIntent.ImageRotate(src, dst, 90, InterpolationFlags.Nearest);
            Assert.Equal(new Size(3, 5), dst.Size());
            byte[,] expected = { { 0, 0, 0 }, { 0, 4, 1 }, { 0, 5, 2 }, { 0, 6, 3 }, { 0, 0, 0 } };
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 3; x++)
                    Assert.Equal(expected[y, x], dst.At<byte>(y, x));
        }
    }
}
