using System.Drawing;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class AdjustIntentTests
    {
        [Fact]
        public void ReverseColorInvertsColourAndMakesAlphaOpaque()
        {
            Mat src = new Mat(1, 1, MatType.CV_8UC4, new Scalar(10, 20, 30, 128));
            Mat dst = AdjustIntent.ReverseColorFunction(src);
            Assert.Equal(new Vec4b(245, 235, 225, 255), dst.At<Vec4b>(0, 0));
        }

        [Fact]
        public void CutKeepsTheRightPartWithItsPixels()
        {
            Bitmap bitmap = new Bitmap(100, 40, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            for (int x = 0; x < 100; x++)
                for (int y = 0; y < 40; y++)
                    bitmap.SetPixel(x, y, Color.FromArgb(x * 2, y * 5, 7));

            Bitmap right = AdjustIntent.Cut(bitmap, 0.3, AdjustIntent.Side.Right);

            Assert.Equal(new System.Drawing.Size(30, 40), right.Size);
            Assert.Equal(Color.FromArgb(140, 0, 7).ToArgb(), right.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(198, 195, 7).ToArgb(), right.GetPixel(29, 39).ToArgb());
        }

        [Fact]
        public void MatchByAccordDotNetMeasuresAShiftAndFailsOnABlankPair()
        {
            Mat texture = new Mat(120, 160, MatType.CV_8UC3);
            Cv2.Randu(texture, Scalar.All(0), Scalar.All(255));
            Cv2.GaussianBlur(texture, texture, new OpenCvSharp.Size(5, 5), 1.5);
            // The second strip sees the scene moved 7 px left and 4 px up.
            Mat a = new Mat(texture, new Rect(20, 20, 100, 80)).Clone();
            Mat b = new Mat(texture, new Rect(27, 24, 100, 80)).Clone();

            System.Drawing.Point shift = AdjustIntent.MatchByAccordDotNet(a, b, out bool errorFlag);
            Assert.False(errorFlag);
            Assert.Equal(new System.Drawing.Point(7, 4), shift);

            Mat blank = new Mat(80, 100, MatType.CV_8UC3, Scalar.All(90));
            AdjustIntent.MatchByAccordDotNet(blank, blank.Clone(), out errorFlag);
            Assert.True(errorFlag);
        }
    }
}
