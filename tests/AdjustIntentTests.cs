using System;
using System.Drawing;
using System.Globalization;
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
            // Each colour channel becomes 255 minus itself (10 → 245, 20 → 235, 30 → 225), and
            // alpha 128 comes out 255.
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

            // The right 0.3 of 100 columns is a 30-px strip from column 70. Its first pixel has
            // red 70 × 2 = 140, and its last (column 99, row 39) has red 198 and green 195.
            Bitmap right = AdjustIntent.Cut(bitmap, 0.3, AdjustIntent.Side.Right);

            Assert.Equal(new System.Drawing.Size(30, 40), right.Size);
            Assert.Equal(Color.FromArgb(140, 0, 7).ToArgb(), right.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(198, 195, 7).ToArgb(), right.GetPixel(29, 39).ToArgb());
        }

        [Fact]
        public void MatchByAccordDotNetMeasuresAShiftAndFailsOnABlankPair()
        {
            Mat texture = new Mat(120, 160, MatType.CV_8UC3);
            // A random texture gives every offset different content, but the uniform blank pair
            // below has nothing to match, which must set errorFlag.
            Cv2.Randu(texture, Scalar.All(0), Scalar.All(255));
            Cv2.GaussianBlur(texture, texture, new OpenCvSharp.Size(5, 5), 1.5);
            // The second strip sees the scene moved 7 px left and 4 px up.
            Mat a = new Mat(texture, new Rect(20, 20, 100, 80)).Clone();
            // Content at (x, y) in a lies at (x - 7, y - 4) in b.
            Mat b = new Mat(texture, new Rect(27, 24, 100, 80)).Clone();

            System.Drawing.Point shift = AdjustIntent.MatchByAccordDotNet(a, b, out bool errorFlag);
            Assert.False(errorFlag);
            Assert.Equal(new System.Drawing.Point(7, 4), shift);

            Mat blank = new Mat(80, 100, MatType.CV_8UC3, Scalar.All(90));
            AdjustIntent.MatchByAccordDotNet(blank, blank.Clone(), out errorFlag);
            Assert.True(errorFlag);
        }

        // A 4-px blocky BGRA texture (no black pixels) that gives the matcher plenty of corners.
        private static Mat Texture(int width, int height)
        {
            // Seed 1 makes the texture the same on every run.
            Random random = new Random(1);
            // Width and height should be multiples of 4, or the cell grid is cut short before it
            // is resized to the full size.
            byte[] cells = new byte[(width / 4) * (height / 4)];
            for (int i = 0; i < cells.Length; i++)
                cells[i] = (byte)random.Next(20, 236);
            Mat small = new Mat(height / 4, width / 4, MatType.CV_8UC1);
            small.SetArray(cells);
            Mat g = small.Resize(new OpenCvSharp.Size(width, height));
            Mat bgra = new Mat();
            // Blue is 255 - g and green and red are g, so the channels differ and none is 0 (g is
            // 20..235). The fourth plane is an opaque alpha.
            Cv2.Merge(new[] { (~g).ToMat(), g, g, new Mat(height, width, MatType.CV_8UC1, Scalar.All(255)) }, bgra);
            return bgra;
        }

        private static Mat Part(Mat mat, int x, int y, int width, int height)
        {
            return new Mat(mat, new Rect(x, y, width, height)).Clone();
        }

        private static bool Same(Mat a, Mat b)
        {
            // The size check runs first, so Norm only compares Mats of equal size. An INF norm of
            // 0 means no element differs.
            return a.Size() == b.Size() && Cv2.Norm(a, b, NormTypes.INF) == 0;
        }

        [Fact]
        public void Bgr2GrayGivesOneChannelFromThreeOrFour()
        {
            Mat bgr = new Mat(1, 1, MatType.CV_8UC3, new Scalar(10, 20, 30));
            Mat bgra = new Mat(1, 1, MatType.CV_8UC4, new Scalar(10, 20, 30, 255));
            foreach (Mat src in new[] { bgr, bgra })
            {
                Mat gray = AdjustIntent.Bgr2GrayFunction(src);
                Assert.Equal(MatType.CV_8UC1, gray.Type());
                // With the usual weights 0.114 B + 0.587 G + 0.299 R: 1.14 + 11.74 + 8.97 = 21.85,
                // rounded to 22. The alpha channel plays no part.
                Assert.Equal(22, gray.At<byte>(0, 0));
            }
        }

        // 25 pixels in a row: blue and green 10, 15, ..., 130, red one higher, alpha 255.
        private static Mat Levels(bool gray)
        {
            Mat src = new Mat(1, 25, MatType.CV_8UC4);
            for (int i = 0; i < 25; i++)
                src.Set(0, i, new Vec4b((byte)(10 + 5 * i), (byte)(10 + 5 * i), (byte)(gray ? 10 + 5 * i : 11 + 5 * i), 255));
            return src;
        }

        [Fact]
        public void MaxMinStretchesEachChannelAndGrayGivesOneChannel()
        {
            // CurrentCulture is per thread; pinning it keeps the results independent of the
            // machine's settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Span 10..131 gives "2.12" and "-0.28", i.e. levels clipped to 11..131.
            Mat dst = AdjustIntent.MaxMinButtonMethod(Levels(false));
            Assert.Equal(new Vec4b(0, 0, 0, 255), dst.At<Vec4b>(0, 0));
            // Column 12 holds 70, 70, 71. The one-level gap in red becomes two output levels,
            // about the 2.12 gain.
            Assert.Equal(new Vec4b(126, 126, 128, 255), dst.At<Vec4b>(0, 12));
            Assert.Equal(new Vec4b(255, 255, 255, 255), dst.At<Vec4b>(0, 24));
            // MaxMin has to stay equal to CalHistMethod mode 2, so changing one without the other
            // fails here.
            Assert.True(Same(dst, AdjustIntent.CalHistMethod(Levels(false), 2, false)));

            Mat gray = AdjustIntent.MaxMinButtonMethod(Levels(true));
            Assert.Equal(MatType.CV_8UC1, gray.Type());
            // All three channels are equal, so the result has one channel. Column 12 (level 70)
            // maps to 130.
            Assert.Equal(new byte[] { 0, 130, 255 }, new[] { gray.At<byte>(0, 0), gray.At<byte>(0, 12), gray.At<byte>(0, 24) });
        }

        [Fact]
        public void BestClipsTenPercentAtEachEnd()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // 10 % of 25 pixels: levels 20..121 ("2.53", "-0.28") are stretched to 0..255.
            Mat dst = AdjustIntent.BestButtonMethod(Levels(false));
            Assert.Equal(0, dst.At<Vec4b>(0, 2).Item0);
            // Column 3 holds 25: (25 - 20) × 2.53 = 12.65, rounded to 13. Columns 0..2 lie below
            // 20 and clip to 0.
            Assert.Equal(13, dst.At<Vec4b>(0, 3).Item0);
            Assert.Equal(new Vec4b(126, 126, 129, 255), dst.At<Vec4b>(0, 12));
            Assert.Equal(252, dst.At<Vec4b>(0, 22).Item0);
            Assert.Equal(255, dst.At<Vec4b>(0, 23).Item0);
            // Best has to stay equal to CalHistMethod mode 1.
            Assert.True(Same(dst, AdjustIntent.CalHistMethod(Levels(false), 1, false)));
        }

        [Fact]
        public void Gamma45BrightensMidTones()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Mat src = new Mat(1, 3, MatType.CV_8UC4);
            src.Set(0, 0, new Vec4b(0, 0, 0, 255));
            src.Set(0, 1, new Vec4b(128, 128, 64, 255));
            src.Set(0, 2, new Vec4b(255, 255, 255, 255));
            Mat dst = AdjustIntent.Gamma45ButtonMethod(src);
            Assert.Equal(new Vec4b(0, 0, 0, 255), dst.At<Vec4b>(0, 0));
            // With exponent 0.45, 128 gives 255 × (128 / 255)^0.45 ≈ 187 and 64 gives ≈ 137. 0 and
            // 255 stay fixed.
            Assert.Equal(new Vec4b(187, 187, 137, 255), dst.At<Vec4b>(0, 1));
            Assert.Equal(new Vec4b(255, 255, 255, 255), dst.At<Vec4b>(0, 2));
            // Gamma45 has to stay equal to CalHistMethod mode 0 with the last flag set.
            Assert.True(Same(dst, AdjustIntent.CalHistMethod(src, 0, true)));

            // A decimal comma in the current culture changes neither the fixed nor the computed
            // labels.
            Mat maxMin = AdjustIntent.MaxMinButtonMethod(src);
            // de-DE writes decimals with a comma, yet the results have to match those made under
            // the invariant culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(Same(dst, AdjustIntent.Gamma45ButtonMethod(src)));
                Assert.True(Same(maxMin, AdjustIntent.MaxMinButtonMethod(src)));
            }
            finally
            {
                // Restored so later tests on this thread see the invariant culture again.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            }
        }

        [Fact]
        public void MatchPicBySiftJoinsTwoOverlappingImagesIntoOneCanvas()
        {
            Mat texture = Texture(900, 400);
            Mat left = Part(texture, 0, 0, 500, 400);
            // The two parts share texture columns 400..499, so the joined canvas should be about
            // 900 px wide.
            Mat right = Part(texture, 400, 0, 500, 400);

            Mat canvas = AdjustIntent.MatchPicBySift(left, right);
            AssertJoined(canvas, left, right);
            // Blurred, the right image keeps only two matches, too few for a homography.
            Mat blurred = right.GaussianBlur(new OpenCvSharp.Size(0, 0), 2);
            AssertJoined(AdjustIntent.MatchPicBySift(left, blurred), left, blurred);

            // Null caches make the call compute key points and descriptors and hand them back
            // through the ref parameters.
            KeyPoint[] keySrc = null, keyTo = null;
            Mat descSrc = null, descTo = null;
            canvas = AdjustIntent.MatchPicBySift(left, right, out bool errorFlag, ref keySrc, ref descSrc, ref keyTo, ref descTo, 8);
            Assert.False(errorFlag);
            AssertJoined(canvas, left, right);
            // The cached key points of the right image are used again, so even a blank image is
            // placed where the right one was.
            Mat blank = new Mat(400, 500, MatType.CV_8UC4, Scalar.All(90));
            canvas = AdjustIntent.MatchPicBySift(left, blank, out errorFlag, ref keySrc, ref descSrc, ref keyTo, ref descTo, 8);
            AssertJoined(canvas, left, blank);

            // With keyTo cleared, the blank image is analysed afresh and yields no matches.
            // errorFlag is set and the canvas is empty, while the short overload gives left back
            // unchanged.
            keyTo = null;
            canvas = AdjustIntent.MatchPicBySift(left, blank, out errorFlag, ref keySrc, ref descSrc, ref keyTo, ref descTo, 8);
            Assert.True(errorFlag);
            Assert.True(canvas.Empty());
            Assert.True(Same(AdjustIntent.MatchPicBySift(left, blank), left));

            // Descriptors are bit strings: each true partner (400 px left) differs in one high
            // bit, each false one (300 px left, 50 px up) in the low bit of 16 bytes.
            byte[] bitsSrc = new byte[3 * 32], bitsTo = new byte[6 * 32];
            keySrc = new KeyPoint[3];
            keyTo = new KeyPoint[6];
            for (int i = 0; i < 3; i++)
            {
                // True partners sit 400 px left, the offset between left and right.
                keySrc[i] = new KeyPoint(420 + 30 * i, 60 + 100 * i * i, 31);
                keyTo[2 * i] = new KeyPoint(keySrc[i].Pt.X - 400, keySrc[i].Pt.Y, 31);
                keyTo[2 * i + 1] = new KeyPoint(keySrc[i].Pt.X - 300, keySrc[i].Pt.Y - 50, 31);
                for (int j = 0; j < 32; j++)
                    bitsSrc[32 * i + j] = bitsTo[64 * i + j] = bitsTo[64 * i + 32 + j] = (byte)(0x55 * i);
                // The flipped top bit leaves each true partner one bit away.
                bitsTo[64 * i] ^= 0x80;
                for (int j = 0; j < 16; j++)
                    bitsTo[64 * i + 32 + j] ^= 1;
            }
            descSrc = new Mat(3, 32, MatType.CV_8UC1);
            descSrc.SetArray(bitsSrc);
            descTo = new Mat(6, 32, MatType.CV_8UC1);
            descTo.SetArray(bitsTo);
            canvas = AdjustIntent.MatchPicBySift(left, right, out errorFlag, ref keySrc, ref descSrc, ref keyTo, ref descTo, 8);
            Assert.False(errorFlag);
            AssertJoined(canvas, left, right);

            // The second image may hold the first one, which lies 100 px right in it.
            Mat middle = Part(texture, 100, 0, 500, 400);
            // middle lies at column 100 of texture, so the whole texture is the canvas.
            Assert.True(Same(AdjustIntent.MatchPicBySift(middle, texture), texture));
            keySrc = keyTo = null;
            canvas = AdjustIntent.MatchPicBySift(middle, texture, out errorFlag, ref keySrc, ref descSrc, ref keyTo, ref descTo, 8);
            Assert.False(errorFlag);
            Assert.True(Same(canvas, texture));
        }

        private static void AssertJoined(Mat canvas, Mat left, Mat right)
        {
            // Width may be off by one either way. Column 399, the last before right begins, is
            // left out of the comparison with left.
            Assert.Equal(400, canvas.Height);
            Assert.InRange(canvas.Width, 899, 901);
            Assert.True(Same(Part(canvas, 0, 0, 399, 400), Part(left, 0, 0, 399, 400)));
            // right must appear unchanged in the last 500 columns.
            Assert.True(Same(Part(canvas, canvas.Width - 500, 0, 500, 400), right));
        }

        [Fact]
        public void MosaicGrowsFrameByFrameAndSurvivesABlankFrame()
        {
            Mat texture = Texture(560, 400);
            Mat blank = new Mat(200, 300, MatType.CV_8UC4, Scalar.All(90));
            // The mosaic keeps state between calls, so it is reset here so that earlier tests do
            // not carry in.
            AdjustIntent.InitMatchPicOneByOne();
            Mat first = Part(texture, 100, 100, 300, 200);
            Mat canvas = AdjustIntent.MatchPicOneByOne(first, null);
            Assert.True(Same(canvas, first));

            // The second frame sees the scene 120 px further right and 30 px further down. It is
            // drawn first, so the old canvas stays whole and the frame shows beyond it.
            Mat frame = Part(texture, 220, 130, 300, 200);
            canvas = AdjustIntent.MatchPicOneByOne(frame, canvas);
            int width = canvas.Width;
            Assert.InRange(width, 419, 421);
            // Offset (120, 30) gives a canvas of 300 + 120 = 420 by 200 + 30 = 230.
            Assert.InRange(canvas.Height, 229, 231);
            Assert.True(Same(Part(canvas, 0, 0, 300, 200), first));
            int beyond = width - 300;
            Assert.True(Same(Part(canvas, 300, canvas.Height - 200, beyond, 200), Part(frame, 300 - beyond, 0, beyond, 200)));
            // Corners that neither image covers stay transparent zero.
            Assert.Equal(new Vec4b(0, 0, 0, 0), canvas.At<Vec4b>(canvas.Height - 1, 0));
            Assert.Equal(new Vec4b(0, 0, 0, 0), canvas.At<Vec4b>(0, width - 1));

            // This frame lies (60, 60) from the first. It stays inside the width (60 + 300 < 420)
            // but reaches 30 px below, so only the height grows, to 260.
            canvas = AdjustIntent.MatchPicRealtime(Part(texture, 160, 160, 300, 200), canvas, out bool errorFlag, out Rect rect);
            Assert.False(errorFlag);
            Assert.InRange(rect.X, 58, 61);
            Assert.InRange(rect.Y, 59, 61);
            Assert.Equal(width, canvas.Width);
            int height = canvas.Height;
            Assert.InRange(height, 259, 261);

            Mat failed = AdjustIntent.MatchPicRealtime(blank, canvas, out errorFlag, out rect);
            Assert.True(errorFlag);
            Assert.True(Same(failed, blank));

            // The blank frame was dropped, so this shift (-120, -10) is measured from the third
            // frame. It reaches 60 px left of the canvas, which grows on the left.
            canvas = AdjustIntent.MatchPicRealtime(Part(texture, 40, 150, 300, 200), canvas, out errorFlag, out rect);
            Assert.False(errorFlag);
            // Relative to the first frame, x is -60. After the canvas grows left, the frame starts
            // at column 0 and the first frame at column 60. y = 150 - 100 = 50 fits in the 260
            // rows.
            Assert.Equal(0, rect.X);
            Assert.InRange(rect.Y, 49, 51);
            Assert.InRange(canvas.Width - width, 59, 61);
            Assert.Equal(height, canvas.Height);
            Assert.True(Same(Part(canvas, canvas.Width - width, 0, 300, 200), first));

            // A frame without any match starts a new canvas, and later frames are placed in it.
            Assert.True(Same(AdjustIntent.MatchPicOneByOne(blank, canvas), blank));
            canvas = AdjustIntent.MatchPicOneByOne(first, blank);
            canvas = AdjustIntent.MatchPicOneByOne(frame, canvas);
            Assert.InRange(canvas.Width, 419, 421);
            Assert.InRange(canvas.Height, 229, 231);

            // So does a frame whose matches agree on no shift.
            SplitPair(out Mat a, out Mat b);
            AdjustIntent.InitMatchPicOneByOne();
            canvas = AdjustIntent.MatchPicOneByOne(a, null);
            // The split pair yields no shift, so b becomes the new canvas.
            canvas = AdjustIntent.MatchPicRealtime(b, canvas, out errorFlag, out rect);
            Assert.True(Same(canvas, b));
            Mat c = new Mat(b.Size(), b.Type(), Scalar.All(90));
            // c shows b's content from (30, 20), so it must be placed at (30, 20) in the canvas.
            Part(b, 30, 20, 470, 280).CopyTo(new Mat(c, new Rect(0, 0, 470, 280)));
            AdjustIntent.MatchPicRealtime(c, canvas, out errorFlag, out rect);
            Assert.False(errorFlag);
            Assert.InRange(rect.X, 29, 31);
            Assert.InRange(rect.Y, 19, 21);
        }

        // Three patches on a gray ground move by (0, 40), (0, -40) and (40, 0). The modal x shift
        // comes from the first two and the modal y shift from the third, so no match has both.
        private static void SplitPair(out Mat a, out Mat b)
        {
            Mat texture = Texture(160, 300);
            a = new Mat(300, 500, MatType.CV_8UC4, Scalar.All(90));
            b = a.Clone();
            int[][] moves = { new[] { 20, 20, 100, 0, 40 }, new[] { 150, 100, 100, 0, -40 }, new[] { 280, 180, 150, 40, 0 } };
            for (int i = 0; i < 3; i++)
            {
                // Each row holds x, y, width, dx and dy of one 100-px-high patch, taken from
                // texture rows 0, 100 and 200.
                int[] m = moves[i];
                Mat patch = Part(texture, 0, 100 * i, m[2], 100);
                patch.CopyTo(new Mat(a, new Rect(m[0], m[1], m[2], 100)));
                patch.CopyTo(new Mat(b, new Rect(m[0] + m[3], m[1] + m[4], m[2], 100)));
            }
        }

        [Fact]
        public void MatchPicMeasuresTheShiftBetweenTwoBitmaps()
        {
            Mat texture = Texture(500, 400);
            Bitmap first = Part(texture, 0, 0, 300, 200).ToBitmap();
            // second shows the scene 120 px right and 30 px down, so the shift is about (-120,
            // -30), allowing one step toward zero.
            Bitmap second = Part(texture, 120, 30, 300, 200).ToBitmap();

            System.Drawing.Point shift = AdjustIntent.MatchPic(first, second);
            Assert.InRange(shift.X, -120, -119);
            Assert.InRange(shift.Y, -30, -29);

            Assert.Equal(shift, AdjustIntent.MatchPicOneByOne(first, second, out bool errorFlag));
            Assert.False(errorFlag);
            Bitmap blank = new Mat(200, 300, MatType.CV_8UC4, Scalar.All(90)).ToBitmap();
            // With no matches the result is (0, 0) with errorFlag set. Matches that agree on no
            // shift give the same, below.
            Assert.Equal(new System.Drawing.Point(0, 0), AdjustIntent.MatchPicOneByOne(first, blank, out errorFlag));
            Assert.True(errorFlag);
            SplitPair(out Mat a, out Mat b);
            Assert.Equal(new System.Drawing.Point(0, 0), AdjustIntent.MatchPicOneByOne(a.ToBitmap(), b.ToBitmap(), out errorFlag));
            Assert.True(errorFlag);
        }

        [Fact]
        public void MatchOneBySiftCorrectsTheNominalShiftAndFallsBackOnSmoothImages()
        {
            Mat texture = Texture(920, 740);
            Mat src = Part(texture, 0, 0, 500, 400);
            // Nominal shift for 20 % overlap on the right: 400; the real one is (403, 2).
            Mat to = Part(texture, 403, 2, 500, 400);
            // The mean shift is truncated, so 1.98 counts as 1.
            AssertNear(403, 2, AdjustIntent.MatchOneBySift(src, to, out bool errorFlag, 1, 0.2, 1));
            Assert.False(errorFlag);
            AssertNear(403, 2, AdjustIntent.MatchOneBySift(src, to, out errorFlag, 1, 0, 0, false));
            // Blurred, the second image still gives the shift.
            AssertNear(403, 2, AdjustIntent.MatchOneBySift(src, to.GaussianBlur(new OpenCvSharp.Size(0, 0), 2), out errorFlag, 1, 0, 0, false));
            // Direction 3: the second image lies to the left; direction 2: below.
            AssertNear(-403, -2, AdjustIntent.MatchOneBySift(to, src, out errorFlag, 1, 0.2, 3));
            Assert.False(errorFlag);
            // Direction 2 takes the overlap from the height: 400 × 0.8 = 320, corrected to (2,
            // 323).
            AssertNear(2, 323, AdjustIntent.MatchOneBySift(src, Part(texture, 2, 323, 500, 400), out errorFlag, 1, 0.2, 2));
            Assert.False(errorFlag);

            // Without corners the matcher finds nothing, and phase correlation measures the shift.
            Mat smooth = texture.GaussianBlur(new OpenCvSharp.Size(0, 0), 8);
            System.Drawing.Point shift = AdjustIntent.MatchOneBySift(Part(smooth, 0, 0, 500, 400), Part(smooth, 403, 2, 500, 400), out errorFlag, 1, 0.2, 1);
            Assert.False(errorFlag);
            Assert.Equal(new System.Drawing.Point(403, 2), shift);

            // When both fail, the nominal shift comes back and no error is reported.
            Mat blank = new Mat(400, 500, MatType.CV_8UC4, Scalar.All(90));
            Assert.Equal(new System.Drawing.Point(400, 0), AdjustIntent.MatchOneBySift(blank, blank, out errorFlag, 1, 0.2, 1));
            Assert.False(errorFlag);
            // A direction other than 1, 2 or 3 gives no strips to match.
            Assert.Equal(new System.Drawing.Point(-1, -1), AdjustIntent.MatchOneBySift(src, to, out errorFlag, 1, 0.2, 4));
            Assert.True(errorFlag);
        }

        private static void AssertNear(int x, int y, System.Drawing.Point shift)
        {
            // Accepts the value or one step toward zero: 403 allows 402..403, -2 allows -2..-1,
            // and 0 allows only 0.
            Assert.InRange(shift.X, Math.Min(x, x - Math.Sign(x)), Math.Max(x, x - Math.Sign(x)));
            Assert.InRange(shift.Y, Math.Min(y, y - Math.Sign(y)), Math.Max(y, y - Math.Sign(y)));
        }

        [Fact]
        public void CutTakesARectangleAndTheBottomPart()
        {
            Bitmap bitmap = new Bitmap(40, 40, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int x = 0; x < 40; x++)
                for (int y = 0; y < 40; y++)
                    bitmap.SetPixel(x, y, Color.FromArgb(255, x * 5, y * 5, 7));

            // The part starts at (5, 10), so its first pixel is 25, 50. Its last pixel, at (24,
            // 24), is 120, 120.
            Bitmap part = AdjustIntent.Cut(bitmap, 5, 10, 20, 15);
            Assert.Equal(new System.Drawing.Size(20, 15), part.Size);
            Assert.Equal(Color.FromArgb(255, 25, 50, 7).ToArgb(), part.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(255, 120, 120, 7).ToArgb(), part.GetPixel(19, 14).ToArgb());

            // A quarter of 40 rows is rows 30..39, so the first pixel has green 30 × 5 = 150.
            Bitmap bottom = AdjustIntent.Cut(bitmap, 0.25, AdjustIntent.Side.Buttom);
            Assert.Equal(new System.Drawing.Size(40, 10), bottom.Size);
            Assert.Equal(Color.FromArgb(255, 0, 150, 7).ToArgb(), bottom.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void MaximaOfAFloatMapComeAscendingAndMakeBmpInvertsTheScale()
        {
            Mat map = new Mat(3, 4, MatType.CV_32FC1, Scalar.All(0));
            map.Set(0, 0, 1f);
            map.Set(1, 2, 5f);
            BitMap2d bitmap = new BitMap2d(map);

            var maxima = new MaximunFinder(bitmap).FindMaxima();
            // O is the offset y × width + x: (0, 0) gives 0, and (1, 2) gives 1 × 4 + 2 = 6.
            // Maxima come in ascending value.
            Assert.Equal(new[] { 0, 6 }, maxima.ConvertAll(m => m.O));
            Assert.Equal(new[] { 1f, 5f }, maxima.ConvertAll(m => m.V));

            Bitmap bmp = bitmap.MakeBmp();
            // MakeBmp maps 0..max onto 255..0. Value 1 of max 5 gives 255 - 51 = 204, 5 gives 0,
            // and a zero gives 255.
            Assert.Equal(204, bmp.GetPixel(0, 0).R);
            Assert.Equal(0, bmp.GetPixel(2, 1).R);
            Assert.Equal(255, bmp.GetPixel(3, 2).R);
        }
    }
}
