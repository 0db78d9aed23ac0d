/*
 * Tests MorphologyIntent's mask and phase operations. These are skeleton, thinning and thickening;
 * erosion, dilation, opening and closing with Structure kernels; inpainting of smudges and
 * scratches; watershed; debris and hole removal by area, aspect or perimeter; hole filling; and
 * grain segmentation. A phase is a CV_8UC4 image whose opaque pixels belong to it, and most
 * results repaint those pixels in Colour, which Painted gives in BGRA order. L builds Args from
 * alternating keys and values, Block draws a white square on black, and Regions counts connected
 * regions. The tests therefore check counts and single pixels instead of whole images.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using PaintDotNet.Base;
using Xunit;
using static PaintDotNet.Base.Enum;

namespace PaintDotNet.Adjust.Tests
{
    public class MorphologyIntentTests
    {
        /// <summary>
        /// ARGB (255, 10, 20, 30) has red 10 and blue 30, so it reads back from a BGRA Mat as (30,
        /// 20, 10, 255).
        /// </summary>
        private static readonly int Colour = System.Drawing.Color.FromArgb(255, 10, 20, 30).ToArgb();
        private static readonly Vec4b Painted = new Vec4b(30, 20, 10, 255);

        /// <summary>
        /// Arguments alternate key and value. Each key must be a string, and values keep their own
        /// type, so tests can pass numbers, text, enums or lists.
        /// </summary>
        private static List<Args> L(params object[] keysAndValues)
        {
            List<Args> lists = new List<Args>();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                lists.Add(new Args { Key = (string)keysAndValues[i], Value = keysAndValues[i + 1] });
            return lists;
        }

        private static Mat Block(int size, Rect rect)
        {
            Mat mat = new Mat(size, size, MatType.CV_8UC1, Scalar.All(0));
            Cv2.Rectangle(mat, rect, Scalar.All(255), -1);
            return mat;
        }

        /// <summary>
        /// Number of 8-connected regions of 255 in a single-channel mask.
        /// </summary>
        private static int Regions(Mat mask)
        {
            // ConnectedComponents also labels the background as 0, hence the minus one.
            return Cv2.ConnectedComponents(mask, new Mat()) - 1;
        }

        [Fact]
        public void SkeletonOfABarIsAOnePixelLineInTheColour()
        {
            // The bar covers rows 5..9 and columns 3..26, so its middle line is row 7. The
            // skeleton comes back as BGRA, with only that row painted in column 15 and nothing at
            // column 1, which is outside the bar.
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

        [Fact]
        public void SkeletonOfAGreyBarAcrossTheImageStaysOnItsMiddleRow()
        {
            // Grey (not 0/255) on three channels, touching the left and right edges: the framed
            // branch and the shrink back to the image size.
            Mat bar = new Mat(11, 20, MatType.CV_8UC3, Scalar.All(0));
            // Rows 3..7 span the whole width, so the line should sit on row 5. Columns 3..15 are
            // checked, and the result must keep the 20x11 input size.
            Cv2.Rectangle(bar, new Rect(0, 3, 20, 5), Scalar.All(100), -1);

            Mat skeleton = new MorphologyIntent().ImageSkeleton(bar, L(), Colour);

            Assert.Equal(new OpenCvSharp.Size(20, 11), skeleton.Size());
            for (int x = 3; x < 16; x++)
            {
                Assert.Equal(Painted, skeleton.At<Vec4b>(5, x));
                Assert.Equal(0, skeleton.At<Vec4b>(4, x).Item3 + skeleton.At<Vec4b>(6, x).Item3);
            }
        }

        [Fact]
        public void ErosionKeepsWhatTheKernelFitsIn()
        {
            // The 3x3 square occupies rows and columns 1..3. Only its middle column survives the
            // Line kernel, so the kernel reaches across the square horizontally.
            Mat line = MorphologyIntent.ImageErosion(Block(5, new Rect(1, 1, 3, 3)), L("Structures", Structure.Line));
            Assert.Equal(3, Cv2.CountNonZero(line));
            Assert.Equal(3, Cv2.CountNonZero(line.Col(2)));

            // Count may be text. Two passes strip one layer each from the 5x5 square, 5 to 3 to 1,
            // leaving only the centre (3, 3).
            Mat auto = MorphologyIntent.ImageErosion(Block(7, new Rect(1, 1, 5, 5)), L("Structures", Structure.Auto, "Count", "2"));
            Assert.Equal(1, Cv2.CountNonZero(auto));
            Assert.Equal(255, auto.At<byte>(3, 3));

            Mat disc = MorphologyIntent.ImageErosion(Block(9, new Rect(1, 1, 7, 7)), L("Structures", Structure.Ellipse));
            Assert.Equal(1, Cv2.CountNonZero(disc));
        }

        [Fact]
        public void DilationGrowsAPointIntoTheKernel()
        {
            Mat cross = new Mat(7, 7, MatType.CV_8UC1, Scalar.All(0));
            cross.Set(3, 3, (byte)255);
            Mat vertical = cross.Clone();

            // Cross turns the point into itself plus its four neighbours, 5 pixels. Vertical with
            // Count 2 grows one pixel up and down per pass, 1 to 3 to 5, all in column 3.
            MorphologyIntent.ImageDilation(cross, L("Structures", Structure.Cross));
            MorphologyIntent.ImageDilation(vertical, L("Structures", Structure.Vertical, "Count", 2));

            Assert.Equal(5, Cv2.CountNonZero(cross));
            Assert.Equal(255, cross.At<byte>(2, 3));
            Assert.Equal(255, cross.At<byte>(3, 2));
            Assert.Equal(5, Cv2.CountNonZero(vertical));
            Assert.Equal(5, Cv2.CountNonZero(vertical.Col(3)));
        }

        [Fact]
        public void OpeningRemovesASpeckAndKeepsTheBlock()
        {
            Mat mat = Block(9, new Rect(1, 1, 3, 3));
            mat.Set(6, 6, (byte)255);

            // The 3x3 square survives opening whole at 9 pixels, while the lone pixel at (6, 6) is
            // too small for the kernel and is removed.
            MorphologyIntent.ImageOpen(mat, L("Structures", Structure.Rectangle));

            Assert.Equal(9, Cv2.CountNonZero(mat));
            Assert.Equal(0, mat.At<byte>(6, 6));
        }

        [Fact]
        public void ClosingWithALineBridgesAOnePixelGap()
        {
            // The squares occupy columns 2..4 and 6..8 with column 5 empty. Closing with Line
            // fills that column on rows 2..4, giving 9 + 9 + 3 = 21 pixels.
            Mat mat = Block(11, new Rect(2, 2, 3, 3));
            Cv2.Rectangle(mat, new Rect(6, 2, 3, 3), Scalar.All(255), -1);

            MorphologyIntent.ImageClose(mat, L("Structures", Structure.Line));

            Assert.Equal(21, Cv2.CountNonZero(mat));
            Assert.Equal(255, mat.At<byte>(3, 5));
        }

        [Fact]
        public void ThinningLeavesTheMiddleLineOfABarAndCountLimitsThePasses()
        {
            Mat phase = new Mat(9, 14, MatType.CV_8UC4, Scalar.All(0));
            Cv2.Rectangle(phase, new Rect(2, 2, 10, 5), new Scalar(1, 2, 3, 255), -1);

            // The 10x5 bar on rows 2..6 is drawn in (1, 2, 3, 255), not Colour, so Painted in the
            // output shows repainting. With no Count, thinning runs to an 8-pixel line on middle
            // row 4. With Count 1, the corner (2, 2) is already gone.
            Mat line = MorphologyIntent.Thinning(phase.Clone(), L(), Colour);
            Mat once = MorphologyIntent.Thinning(phase.Clone(), L("Count", 1), Colour);

            Assert.Equal(Painted, line.At<Vec4b>(4, 6));
            Assert.Equal(8, Cv2.CountNonZero(line.ExtractChannel(3)));
            Assert.Equal(8, Cv2.CountNonZero(line.ExtractChannel(3).Row(4)));
            // One pass peels one layer from every side: 8 x 3 are left.
            Assert.Equal(24, Cv2.CountNonZero(once.ExtractChannel(3)));
            Assert.Equal(new Vec4b(0, 0, 0, 0), once.At<Vec4b>(2, 2));
        }

        [Fact]
        public void ThickeningOnceGrowsThePhaseByOnePixel()
        {
            Mat phase = new Mat(9, 14, MatType.CV_8UC4, Scalar.All(0));
            Cv2.Rectangle(phase, new Rect(4, 3, 6, 3), new Scalar(1, 2, 3, 255), -1);

            // The 6x3 block covers columns 4..9 and rows 3..5. One pass adds a one-pixel frame
            // that includes the diagonal corners, 8 x 5 = 40 pixels, so (2, 3) is painted and (1,
            // 2), two out, is not.
            Mat thick = MorphologyIntent.Thickening(phase, L("Count", 1), Colour);

            Assert.Equal(Painted, thick.At<Vec4b>(2, 3));
            Assert.Equal(Painted, thick.At<Vec4b>(4, 6));
            Assert.Equal(8 * 5, Cv2.CountNonZero(thick.ExtractChannel(3)));
            Assert.Equal(new Vec4b(0, 0, 0, 0), thick.At<Vec4b>(1, 2));
        }

        [Fact]
        public void SmudgeTreatmentPaintsTheMaskFromItsSurroundings()
        {
            Mat mat = new Mat(9, 9, MatType.CV_8UC3, Scalar.All(100));
            Cv2.Rectangle(mat, new Rect(3, 3, 3, 3), Scalar.All(250), -1);
            Mat mask = new Mat(9, 9, MatType.CV_8UC1, Scalar.All(0));
            Cv2.Rectangle(mask, new Rect(3, 3, 3, 3), Scalar.All(255), -1);

            // The radius may be text. The 250 square under the mask is repainted from the 100
            // surround, so after Reshape(1) flattens the channels every value lies near 100, and
            // the type stays CV_8UC3.
            Mat result = MorphologyIntent.SmudgeTreatment(mat, L("InpaintRadius", "3"), mask);

            Assert.Equal(MatType.CV_8UC3, result.Type());
            Cv2.MinMaxLoc(result.Reshape(1), out double min, out double max);
            Assert.InRange(min, 95, 100);
            Assert.InRange(max, 100, 105);
        }

        [Fact]
        public void ScratchTreatmentOfABgraImageGivesBackBgra()
        {
            Mat mat = new Mat(9, 9, MatType.CV_8UC4, new Scalar(100, 100, 100, 50));
            Cv2.Line(mat, new Point(0, 4), new Point(8, 4), Scalar.All(250));
            Mat mask = new Mat(9, 9, MatType.CV_8UC1, Scalar.All(0));
            Cv2.Line(mask, new Point(0, 4), new Point(8, 4), Scalar.All(255));

            // Input alpha is 50, and 250 on the scratch line. Even so, the result is BGRA with
            // alpha 255 along row 4 and grey near 100 where the line was.
            Mat result = MorphologyIntent.ScratchTreatment(mat, L(), mask);

            Assert.Equal(MatType.CV_8UC4, result.Type());
            for (int x = 0; x < 9; x++)
            {
                Vec4b pixel = result.At<Vec4b>(4, x);
                Assert.InRange(pixel.Item0, 95, 105);
                Assert.Equal(255, pixel.Item3);
            }
        }

        [Fact]
        public void WatershedOfAPhaseSplitsTwoOverlappingDiscs()
        {
            // The discs touch the top, bottom and right edges of the image.
            Mat phase = new Mat(17, 35, MatType.CV_8UC4, Scalar.All(0));
            Cv2.Circle(phase, new Point(13, 8), 8, new Scalar(30, 20, 10, 255), -1);
            Cv2.Circle(phase, new Point(26, 8), 8, new Scalar(30, 20, 10, 255), -1);
            // The radius-8 discs are 13 px apart and merge into one phase region. The model
            // carries the phase and Colour, and the call gets a clone, so model.mat and the input
            // are separate buffers.
            FunctionModel.PhaseModel model = new FunctionModel.PhaseModel { mat = phase, color = Colour };

            Mat result = MorphologyIntent.WatershedSegment(phase.Clone(), model, L());

            Assert.Equal(MatType.CV_8UC4, result.Type());
            Assert.Equal(2, Regions(result.ExtractChannel(3)));
            // Only a thin cut is taken from the 378 phase pixels.
            Assert.InRange(Cv2.CountNonZero(result.ExtractChannel(3)), 350, 377);
            Assert.Equal(Painted, result.At<Vec4b>(8, 13));
            Assert.Equal(Painted, result.At<Vec4b>(8, 26));
            Assert.Equal(new Vec4b(0, 0, 0, 0), result.At<Vec4b>(2, 2));
        }

        [Fact]
        public void WatershedOfAnImageColoursTwoTouchingDiscsApart()
        {
            Mat mat = new Mat(48, 86, MatType.CV_8UC4, new Scalar(0, 0, 0, 255));
            Cv2.Circle(mat, new Point(24, 24), 20, Scalar.All(255), -1);
            Cv2.Circle(mat, new Point(62, 24), 20, Scalar.All(255), -1);

            // Two radius-20 white discs 38 px apart sit on opaque black, and this overload returns
            // BGR. Both centres get the same light colour, and thresholding the grey result gives
            // two regions, so a dark boundary splits them while the background stays black.
            Mat result = MorphologyIntent.WatershedSegment(mat, L());

            Assert.Equal(MatType.CV_8UC3, result.Type());
            Assert.Equal(2, Regions(result.CvtColor(ColorConversionCodes.BGR2GRAY).Threshold(0, 255, ThresholdTypes.Binary)));
            Vec3b left = result.At<Vec3b>(24, 24);
            Assert.Equal(left, result.At<Vec3b>(24, 62));
            Assert.InRange(Math.Min(left.Item0, Math.Min(left.Item1, left.Item2)), 100, 254);
            Assert.Equal(new Vec3b(0, 0, 0), result.At<Vec3b>(1, 1));
        }

        [Fact]
        public void DebrisRemovesParticlesOutsideTheAreaScopeInPixelsOrCm()
        {
            Mat phase = new Mat(20, 30, MatType.CV_8UC4, Scalar.All(0));
            Cv2.Rectangle(phase, new Rect(2, 2, 3, 3), new Scalar(30, 20, 10, 255), -1);
            Cv2.Rectangle(phase, new Rect(10, 5, 10, 10), new Scalar(30, 20, 10, 255), -1);

            // Contour areas are 4 and 81 px, or 0.04 and 0.81 cm at 0.1 cm per pixel.
            Mat pixels = MorphologyIntent.Debris(phase.Clone(), L("FilterParameters", FilterParameters.Area, "Scope", new List<double> { 10, 100 }), Colour, 1);
            Mat cm = MorphologyIntent.Debris(phase.Clone(), L("FilterParameters", FilterParameters.Area, "Scope", new List<double> { 0.1, 1 }, "UnitParameters", MeasurementUnit.CM), Colour, 0.1);

            foreach (Mat result in new[] { pixels, cm })
            {
                Assert.Equal(Painted, result.At<Vec4b>(10, 15));
                Assert.Equal(0, result.At<Vec4b>(3, 3).Item3);
                // Counting channel 0 as well as alpha shows that removed particles are zeroed in
                // every channel. Only the 10x10 square, in scope in both units, remains.
                Assert.Equal(100, Cv2.CountNonZero(result.ExtractChannel(3)));
                Assert.Equal(100, Cv2.CountNonZero(result.ExtractChannel(0)));
            }
        }

        [Fact]
        public void DebrisDropsEdgeParticlesUnlessKeptAndIncludeClearsThoseInScope()
        {
            Mat phase = new Mat(20, 30, MatType.CV_8UC4, Scalar.All(0));
            Cv2.Rectangle(phase, new Rect(0, 8, 3, 3), new Scalar(30, 20, 10, 255), -1);
            Cv2.Rectangle(phase, new Rect(10, 5, 10, 10), new Scalar(30, 20, 10, 255), -1);
            List<double> all = new List<double> { 1, 1000 };

            // The 3x3 particle at column 0 touches the left edge; with every size in scope it is
            // still dropped by default, leaving the square's 100 pixels. BoundaryPreservation
            // keeps it: 100 + 9 = 109. With IncludeConditions, the in-scope square (area 81,
            // within 50..100) is removed instead, and only the 9 edge pixels remain.
            Mat dropped = MorphologyIntent.Debris(phase.Clone(), L("Scope", all), Colour, 1);
            Mat kept = MorphologyIntent.Debris(phase.Clone(), L("Scope", all, "BoundaryPreservation", true), Colour, 1);
            Mat included = MorphologyIntent.Debris(phase.Clone(), L("Scope", new List<double> { 50, 100 }, "FunctionParameters", FunctionParameters.IncludeConditions, "BoundaryPreservation", true), Colour, 1);

            Assert.Equal(100, Cv2.CountNonZero(dropped.ExtractChannel(3)));
            Assert.Equal(Painted, dropped.At<Vec4b>(10, 15));
            Assert.Equal(109, Cv2.CountNonZero(kept.ExtractChannel(3)));
            Assert.Equal(Painted, kept.At<Vec4b>(9, 0));
            Assert.Equal(9, Cv2.CountNonZero(included.ExtractChannel(3)));
            Assert.Equal(new Vec4b(0, 0, 0, 0), included.At<Vec4b>(10, 15));
        }

        [Fact]
        public void DebrisMeasuresAspectAndPerimeter()
        {
            Mat phase = new Mat(20, 30, MatType.CV_8UC4, Scalar.All(0));
            Scalar paint = new Scalar(30, 20, 10, 255);
            phase.Set(3, 3, Painted);
            phase.Set(3, 6, Painted);
            phase.Set(3, 7, Painted);
            Cv2.Rectangle(phase, new Rect(2, 8, 3, 6), paint, -1);
            Cv2.Rectangle(phase, new Rect(10, 5, 2, 8), paint, -1);
            Cv2.Rectangle(phase, new Rect(16, 5, 10, 10), paint, -1);

            // Aspect ratios: 1 for the one- and two-pixel dots, 5 / 2 and 7 / 1 for the bars.
            Mat aspect = MorphologyIntent.Debris(phase.Clone(), L("FilterParameters", FilterParameters.Aspect, "Scope", new List<double> { 0.5, 3 }), Colour, 1);
            // Perimeters: 14 for the 3 x 6 bar, 16 for the 2 x 8 bar and 36 for the square.
            Mat perimeter = MorphologyIntent.Debris(phase.Clone(), L("FilterParameters", FilterParameters.Perimeter, "Scope", new List<double> { 15, 40 }), Colour, 1);

            // Aspect scope 0.5..3 keeps the dots, the 3x6 bar and the square, and drops the 2x8
            // bar whose ratio is 7.
            Assert.Equal(Painted, aspect.At<Vec4b>(3, 3));
            Assert.Equal(Painted, aspect.At<Vec4b>(3, 7));
            Assert.Equal(Painted, aspect.At<Vec4b>(10, 3));
            Assert.Equal(0, aspect.At<Vec4b>(8, 10).Item3);
            Assert.Equal(Painted, aspect.At<Vec4b>(10, 20));
            // Perimeter scope 15..40 drops the 3x6 bar and keeps the 2x8 bar and the square.
            Assert.Equal(0, perimeter.At<Vec4b>(10, 3).Item3);
            Assert.Equal(Painted, perimeter.At<Vec4b>(8, 10));
            Assert.Equal(Painted, perimeter.At<Vec4b>(10, 20));
        }

        [Fact]
        public void HoleRemovalFillsHolesInScopeWithThePhaseAndOthersWithTheHoleColour()
        {
            Mat phase = new Mat(16, 24, MatType.CV_8UC4, Scalar.All(0));
            Cv2.Rectangle(phase, new Rect(1, 1, 22, 14), new Scalar(30, 20, 10, 255), -1);
            Cv2.Rectangle(phase, new Rect(3, 3, 2, 2), Scalar.All(0), -1);
            Cv2.Rectangle(phase, new Rect(8, 3, 10, 8), Scalar.All(0), -1);
            int hole = System.Drawing.Color.FromArgb(255, 200, 100, 50).ToArgb();

            // The hole contours run on the phase pixels round them: areas 7 and 97, perimeters
            // 4 + 4 * sqrt(2) and 32 + 4 * sqrt(2).
            Mat area = MorphologyIntent.HoleRemoval(phase.Clone(), L("Scope", new List<double> { 0, 10 }, "HoleColor", hole), Colour, 1, out double areaMin, out double areaMax);
            Mat perimeter = MorphologyIntent.HoleRemoval(phase.Clone(), L("FilterParameters", FilterParameters.Perimeter, "Scope", new List<double> { 0, 10 }, "HoleColor", hole), Colour, 1, out double lengthMin, out double lengthMax);

            foreach (Mat result in new[] { area, perimeter })
            {
                // Scope 0..10 holds the small hole by both measures, so it is filled with the
                // phase and painted at (3, 3). The large hole gets HoleColor, which reads (50,
                // 100, 200, 255) as BGRA. (13, 12) is phase outside both holes.
                Assert.Equal(Painted, result.At<Vec4b>(3, 3));
                Assert.Equal(new Vec4b(50, 100, 200, 255), result.At<Vec4b>(6, 12));
                Assert.Equal(Painted, result.At<Vec4b>(13, 12));
            }
            // The out values report the smallest and largest measure found among the holes, for
            // whichever parameter is chosen.
            Assert.Equal(7, areaMin);
            Assert.Equal(97, areaMax);
            Assert.Equal(9.65, lengthMin, 2);
            Assert.Equal(37.66, lengthMax, 2);
        }

        [Fact]
        public void HolesFillFillsOnlyTheHolesOfTheGivenColour()
        {
            Mat mat = new Mat(12, 24, MatType.CV_8UC4, Scalar.All(0));
            Cv2.Rectangle(mat, new Rect(1, 1, 9, 9), new Scalar(30, 20, 10, 255), -1);
            Cv2.Rectangle(mat, new Rect(13, 1, 9, 9), new Scalar(90, 80, 70, 255), -1);
            Cv2.Rectangle(mat, new Rect(4, 4, 3, 3), Scalar.All(0), -1);
            Cv2.Rectangle(mat, new Rect(16, 4, 3, 3), Scalar.All(0), -1);

            // Only the square in Colour's BGRA has its 3x3 hole filled; the other square's hole at
            // (5, 17) stays empty. That gives 81 + (81 - 9) = 153 opaque pixels.
            Mat result = MorphologyIntent.HolesFill(mat, Colour);

            Assert.Equal(Painted, result.At<Vec4b>(5, 5));
            Assert.Equal(new Vec4b(0, 0, 0, 0), result.At<Vec4b>(5, 17));
            Assert.Equal(81 + 72, Cv2.CountNonZero(result.ExtractChannel(3)));
        }

        [Fact]
        public void MorphologySegmentCutsTwoMergedGrainsApartInThePhaseColour()
        {
            // The phase is the boundary network (opaque); the grains are the transparent discs.
            Mat phase = new Mat(30, 40, MatType.CV_8UC4, new Scalar(30, 20, 10, 255));
            Cv2.Circle(phase, new Point(13, 15), 8, Scalar.All(0), -1);
            Cv2.Circle(phase, new Point(26, 15), 8, Scalar.All(0), -1);
            // Separate clones let both runs start from the same picture without sharing a buffer.
            // The discs, 13 px apart, overlap into one grain.
            FunctionModel.PhaseModel model = new FunctionModel.PhaseModel { mat = phase.Clone(), color = Colour };
            FunctionModel.PhaseModel early = new FunctionModel.PhaseModel { mat = phase.Clone(), color = Colour };

            Mat result = MorphologyIntent.MorphologySegment(null, model, L());
            // Count 1 stops after two erosions, while the neck still joins the grains.
            Mat uncut = MorphologyIntent.MorphologySegment(null, early, L("Count", 1));

            Vec4b white = new Vec4b(255, 255, 255, 255);
            // Grains come back opaque white, and the boundary network keeps Colour. With default
            // settings, the white area splits into two regions.
            Assert.Equal(white, result.At<Vec4b>(15, 13));
            Assert.Equal(white, result.At<Vec4b>(15, 26));
            Assert.Equal(Painted, result.At<Vec4b>(2, 2));
            Assert.Equal(2, Regions(result.InRange(white, white)));
            Assert.Equal(1, Regions(uncut.InRange(white, white)));
        }
    }
}
