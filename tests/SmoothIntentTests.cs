/*
 * Runs SmoothIntent's filters on tiny uniform images with one bright centre pixel and checks exact
 * output values. Parameters are passed as a flat list of keyed Args, and an empty list makes the
 * filters use their defaults. The tests also pin down which filters write into the source and
 * return it, which return a new Mat, and which change the channel count.
 */
using System.Collections.Generic;
using OpenCvSharp;
using PaintDotNet.Base;
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class SmoothIntentTests
    {
        // A field of 10s with one bright pixel at (centre, centre).
        private static Mat Spot(int size, MatType type, byte spot)
        {
            Mat m = new Mat(size, size, type, new Scalar(10, 10, 10, 255));
            m.Set(size / 2, size / 2, new Vec3b(spot, spot, spot));
            return m;
        }

        /// <summary>
        /// The arguments alternate key and value, so each pair becomes one Args with that Key and
        /// Value.
        /// </summary>
        private static List<Args> Keys(params object[] pairs)
        {
            List<Args> lists = new List<Args>();
            for (int i = 0; i < pairs.Length; i += 2)
                lists.Add(new Args { Key = (string)pairs[i], Value = pairs[i + 1] });
            return lists;
        }

        [Fact]
        public void MedianFilteringWithKernelSizeArgsRemovesTheSpot()
        {
            Mat src = Spot(3, MatType.CV_8UC3, 250);
            // The 3x3 median at the centre sorts eight 10s and one 250, giving 10. The returned
            // Mat is the source itself.
            Mat result = SmoothIntent.MedianFiltering(src, Keys("KernelSize", 3));
            Assert.Same(src, result);
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 3; x++)
                    Assert.Equal(new Vec3b(10, 10, 10), src.At<Vec3b>(y, x));
        }

        [Fact]
        public void SigemaFunctionSmoothsASmallBumpButKeepsAStrongEdgeAndTheAlphaChannel()
        {
            // The centre 30 differs from its neighbours by 20 and is smoothed to 10. The step of
            // 190 at corner (0, 0) is kept.
            Mat src = Spot(5, MatType.CV_8UC3, 30);
            src.Set(0, 0, new Vec3b(200, 200, 200));
            Mat result = SmoothIntent.SigemaFunction(src, Keys("KernelSize", 1, "Sigma", 25.5));
            Assert.Equal(new Vec3b(10, 10, 10), result.At<Vec3b>(2, 2));
            Assert.Equal(new Vec3b(200, 200, 200), result.At<Vec3b>(0, 0));

            // With no keys, a four-channel source keeps its type and its alpha of 255.
            Mat bgra = SmoothIntent.SigemaFunction(Spot(5, MatType.CV_8UC4, 30), Keys());
            Assert.Equal(MatType.CV_8UC4, bgra.Type());
            Assert.Equal(new Vec4b(10, 10, 10, 255), bgra.At<Vec4b>(2, 2));
        }

        [Fact]
        public void GaussianJobsSpreadTheSpotByTheirSigmaOrKernel()
        {
            // SigmaY missing: it copies SigmaX, so the spread is the same both ways.
            Mat sigma = SmoothIntent.GaussianFiltering(Spot(5, MatType.CV_8UC3, 250), Keys("SigmaX", 1.0));
            Assert.Equal(48, sigma.At<Vec3b>(2, 2).Item0);
            Assert.Equal(34, sigma.At<Vec3b>(1, 2).Item0);
            Assert.Equal(34, sigma.At<Vec3b>(2, 1).Item0);
            // SigmaY 0.3 keeps the pixel above the centre at 10, while the pixel beside it still
            // gets 69.
            Mat narrow = SmoothIntent.GaussianFiltering(Spot(5, MatType.CV_8UC3, 250), Keys("SigmaX", 1.0, "SigmaY", 0.3));
            Assert.Equal(10, narrow.At<Vec3b>(1, 2).Item0);
            Assert.Equal(69, narrow.At<Vec3b>(2, 1).Item0);
            // SigmaX missing: its default gives OpenCV a kernel to derive.
            Mat plain = SmoothIntent.GaussianFiltering(Spot(5, MatType.CV_8UC3, 250), Keys());
            Assert.Equal(26, plain.At<Vec3b>(2, 2).Item0);

            // A 3x3 kernel spreads the spot only one pixel away: 70 at the centre, 40 next to it
            // and 10 two rows up.
            Mat kernel = SmoothIntent.GaussianBlur(Spot(5, MatType.CV_8UC3, 250), Keys("KernelSize", 3));
            Assert.Equal(70, kernel.At<Vec3b>(2, 2).Item0);
            Assert.Equal(40, kernel.At<Vec3b>(1, 2).Item0);
            Assert.Equal(10, kernel.At<Vec3b>(0, 2).Item0);
        }

        [Fact]
        public void LowPassFiltersACopyCountTimes()
        {
            Mat src = Spot(5, MatType.CV_8UC3, 250);
            Mat once = SmoothIntent.LowPassFiltering(src, Keys("KernelSizeX", 3, "KernelSizeY", 3, "Count", 1));
            // The source keeps its spot, so the filter worked on a copy.
            Assert.NotSame(src, once);
            Assert.Equal(new Vec3b(250, 250, 250), src.At<Vec3b>(2, 2));
            Assert.Equal(new Vec3b(39, 39, 39), once.At<Vec3b>(2, 2));
            Assert.Equal(new Vec3b(10, 10, 10), once.At<Vec3b>(0, 2));
            // With only Count given, a second pass spreads the spot up to row 0 (27). Count 0
            // returns the copy unchanged.
            Mat twice = SmoothIntent.LowPassFiltering(src, Keys("Count", 2));
            Assert.Equal(27, twice.At<Vec3b>(0, 2).Item0);
            Mat none = SmoothIntent.LowPassFiltering(src, Keys("Count", 0));
            Assert.Equal(new Vec3b(250, 250, 250), none.At<Vec3b>(2, 2));
        }

        [Fact]
        public void BilateralTurnsBgraIntoSmoothedBgrButKeepsAStrongEdge()
        {
            Mat src = Spot(5, MatType.CV_8UC4, 30);
            src.Set(0, 0, new Vec4b(250, 250, 250, 255));
            Mat dst = SmoothIntent.BilateralFiltering(src, Keys("Diameter", 3, "SigmaColor", 50, "SigmaSpace", 50));
            Assert.Equal(MatType.CV_8UC3, dst.Type());
            // The result has three channels. The 30 spot is softened to 17, and the 250 corner is
            // kept.
            Assert.Equal(new Vec3b(17, 17, 17), dst.At<Vec3b>(2, 2));
            Assert.Equal(new Vec3b(12, 12, 12), dst.At<Vec3b>(1, 2));
            Assert.Equal(new Vec3b(250, 250, 250), dst.At<Vec3b>(0, 0));
        }

        [Fact]
        public void WaveletDenoisingAveragesOverTheKernel()
        {
            Mat src = Spot(5, MatType.CV_8UC3, 250);
            // The 3x3 average at (1, 1) is (250 + 8 × 10) / 9 ≈ 36.7, which rounds to 37. Row 0's
            // windows do not reach row 2, so (0, 2) stays 10.
            Mat result = SmoothIntent.WaveletDenoising(src, Keys("KernelSize", 3));
            Assert.Same(src, result);
            Assert.Equal(new Vec3b(37, 37, 37), src.At<Vec3b>(1, 1));
            Assert.Equal(new Vec3b(37, 37, 37), src.At<Vec3b>(2, 3));
            Assert.Equal(new Vec3b(10, 10, 10), src.At<Vec3b>(0, 2));
        }
    }
}
