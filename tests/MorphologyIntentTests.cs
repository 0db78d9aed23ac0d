using System.Collections.Generic;
using OpenCvSharp;
using PaintDotNet.Base;
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class MorphologyIntentTests
    {
        [Fact]
        public void SkeletonOfABarIsAOnePixelLineInTheColour()
        {
            Mat bar = new Mat(15, 30, MatType.CV_8UC1, Scalar.All(0));
            Cv2.Rectangle(bar, new Rect(3, 5, 24, 5), Scalar.All(255), -1);
            int colour = System.Drawing.Color.FromArgb(255, 10, 20, 30).ToArgb();

            Mat skeleton = new MorphologyIntent().ImageSkeleton(bar, new List<Args>(), colour);

            Assert.Equal(MatType.CV_8UC4, skeleton.Type());
            Assert.Equal(new Vec4b(30, 20, 10, 255), skeleton.At<Vec4b>(7, 15));
            for (int y = 0; y < 15; y++)
            {
                if (y != 7)
                    Assert.Equal(0, skeleton.At<Vec4b>(y, 15).Item3);
            }
            Assert.Equal(0, skeleton.At<Vec4b>(7, 1).Item3);
        }
    }
}
