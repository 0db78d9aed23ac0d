/*
 * Runs each EdgeDetectionIntent operator on a 3x3 BGR step and expects a single-channel 8-bit edge
 * map written into the same Mat it was given. The step is vertical, so every output row should
 * match, and AssertRows compares all three rows with one 3-value pattern. ImageCanny also reads
 * its thresholds from Args.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using PaintDotNet.Base;
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class EdgeDetectionIntentTests
    {
        // 3x3 BGR whose columns are 0, 0, 255: a vertical step before the last column.
        private static Mat Step()
        {
            Mat m = new Mat(3, 3, MatType.CV_8UC3, Scalar.All(0));
            // Col(2) is a view of m, so SetTo writes the bright column into m itself.
            m.Col(2).SetTo(Scalar.All(255));
            return m;
        }

        private static void AssertRows(byte[] row, Mat m)
        {
            Assert.Equal(MatType.CV_8UC1, m.Type());
            Assert.Equal(new Size(3, 3), m.Size());
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 3; x++)
                    Assert.Equal(row[x], m.At<byte>(y, x));
        }

        [Fact]
        public void EachOperatorGivesItsEdgeMapAndWritesItIntoSrc()
        {
            List<Args> canny = new List<Args>
            {
                new Args { Key = "KernelSize1", Value = 20 },
                new Args { Key = "KernelSize2", Value = 100 },
                new Args { Key = "Sigma", Value = 1.5 },
            };
            // The patterns show where each operator puts the edge. Roberts marks only column 2,
            // Kirsch and Laplace mark both sides of the step, and LoG marks the two outer columns.
            var cases = new List<Tuple<Func<Mat, Mat>, byte[]>>
            {
                Tuple.Create<Func<Mat, Mat>, byte[]>(EdgeDetectionIntent.ImageLog, new byte[] { 255, 0, 255 }),
                Tuple.Create<Func<Mat, Mat>, byte[]>(m => EdgeDetectionIntent.ImageCanny(m, canny), new byte[] { 0, 255, 0 }),
                Tuple.Create<Func<Mat, Mat>, byte[]>(EdgeDetectionIntent.ImageSobel, new byte[] { 0, 255, 0 }),
                Tuple.Create<Func<Mat, Mat>, byte[]>(EdgeDetectionIntent.ImageKirsch, new byte[] { 0, 255, 255 }),
                Tuple.Create<Func<Mat, Mat>, byte[]>(EdgeDetectionIntent.ImagePrewitt, new byte[] { 0, 255, 0 }),
                Tuple.Create<Func<Mat, Mat>, byte[]>(EdgeDetectionIntent.ImageRoberts, new byte[] { 0, 0, 255 }),
                Tuple.Create<Func<Mat, Mat>, byte[]>(EdgeDetectionIntent.ImageLaplace, new byte[] { 0, 255, 255 }),
            };
            foreach (var c in cases)
            {
                // A fresh step is built per case, since each operator overwrites its input and
                // returns that same object.
                Mat src = Step();
                Mat result = c.Item1(src);
                Assert.Same(src, result);
                AssertRows(c.Item2, src);
            }
        }

        [Fact]
        public void CannyKeepsDefaultsForMissingKeysReadsThresholdsAndRejectsText()
        {
            // Empty Args keep the defaults and still find the edge in the middle column.
            AssertRows(new byte[] { 0, 255, 0 }, EdgeDetectionIntent.ImageCanny(Step(), new List<Args>()));
            List<Args> high = new List<Args>
            {
                new Args { Key = "KernelSize1", Value = 2000 },
                new Args { Key = "KernelSize2", Value = 2000 },
            };
            // Thresholds of 2000 lie above the step's response, so nothing is marked.
            AssertRows(new byte[] { 0, 0, 0 }, EdgeDetectionIntent.ImageCanny(Step(), high));
            List<Args> text = new List<Args> { new Args { Key = "KernelSize1", Value = "low" } };
            // A value that does not parse as a number throws FormatException instead of falling
            // back to a default.
            Assert.Throws<FormatException>(() => EdgeDetectionIntent.ImageCanny(Step(), text));
        }
    }
}
