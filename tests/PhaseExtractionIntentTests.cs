/*
 * Runs PhaseExtractionIntent on small synthetic BGRA images and checks single pixels of the
 * returned Mat against opaque green or fully transparent black. The helpers Tree, Phase, Objects
 * and InView build the parameter tree, the phase model and the source images. Tree builds a nested
 * Args tree, Phase carries the green phase colour and any earlier mask, and Objects and InView lay
 * out known red objects. The tests cover whole-image extraction, single extraction from a seed
 * point, the field-of-view variants and the contour deletion helpers.
 */
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using PaintDotNet.Base;
using Xunit;
using E = PaintDotNet.Base.Enum;

namespace PaintDotNet.Adjust.Tests
{
    public class PhaseExtractionIntentTests
    {
        /// <summary>
        /// Green in BGRA order is the ARGB colour that Phase sets, and None is the value of an
        /// unmarked result pixel.
        /// </summary>
        private static readonly Vec4b Green = new Vec4b(0, 255, 0, 255);
        private static readonly Vec4b None = new Vec4b(0, 0, 0, 0);

        /// <summary>
        /// Puts the child nodes in Lists in the given order, so each argument's position in the
        /// call is the position the tree reader sees.
        /// </summary>
        private static Args A(object value, params Args[] lists)
        {
            return new Args { Value = value, Lists = lists.ToList() };
        }

        // The tree ImagePhaseExtraction reads: lists[0].choiseList = { whole, single, view }; the
        // colour range selects red (R 150-255, G and B 0-50).
        private static List<Args> Tree(bool whole, bool single, E.FieldOfViewParameters view = E.FieldOfViewParameters.selectOut,
            E.StyleParameters style = E.StyleParameters.fill, bool rgb = true, bool clean = false, int deviation = 0)
        {
            // The first defineObject choice is on with two zero children, and the second choice is
            // off and carries minRect.
            Args define = new Args { Key = "defineObject", choiseList = new List<Args> { A(true, A(0), A(0)), A(false, A(E.ContourParameters.minRect)) } };
            Args colour = new Args { choiseList = new List<Args> { A(rgb, A(new List<double> { 150, 255 }), A(new List<double> { 0, 50 }), A(new List<double> { 0, 50 })) } };
            // The children are, in order: define, style, processing, three copies of clean, the
            // list {0, 5} and the colour range. The clean test switches all three flags together.
            Args wholeArg = A(whole, define, A(style), A(E.ProcessingParameters.extraction), A(clean), A(clean), A(clean), A(new List<double> { 0, 5 }), colour);
            // The single choice carries the deviation as its only child, and the view mode comes
            // third.
            return new List<Args> { new Args { choiseList = new List<Args> { wholeArg, A(single, A(deviation)), A(view) } } };
        }

        private static FunctionModel.PhaseModel Phase(Mat mat = null)
        {
            // A null mat means there is no earlier phase. The single-extraction tests pass a Mat
            // here to show that its marks survive.
            return new FunctionModel.PhaseModel { mat = mat, color = System.Drawing.Color.FromArgb(255, 0, 255, 0).ToArgb() };
        }

        // Opaque black 30x30 with red objects: a ring (3..10, hole 6..7), a square touching the top
        // edge (rows 0..4, cols 22..27), a 2x2 dot at (20, 20); plus a blue square out of range.
        private static Mat Objects()
        {
            // The opaque black background is out of range because its R is 0, below 150. Red (B 0,
            // G 0, R 200) is in range, and the blue square (B 200) fails the B limit of 0 to 50.
            Mat src = new Mat(30, 30, MatType.CV_8UC4, new Scalar(0, 0, 0, 255));
            Scalar red = new Scalar(0, 0, 200, 255);
            // The filled 8x8 at (3, 3) covers rows and columns 3..10. The black 2x2 drawn next
            // cuts a hole at 6..7, so the ring's contour gets a child.
            Cv2.Rectangle(src, new Rect(3, 3, 8, 8), red, -1);
            Cv2.Rectangle(src, new Rect(6, 6, 2, 2), new Scalar(0, 0, 0, 255), -1);
            // Rect(22, 0, 6, 5) covers columns 22..27 and rows 0..4, so it touches the top edge.
            Cv2.Rectangle(src, new Rect(22, 0, 6, 5), red, -1);
            Cv2.Rectangle(src, new Rect(20, 20, 2, 2), red, -1);
            Cv2.Rectangle(src, new Rect(3, 20, 6, 6), new Scalar(200, 0, 0, 255), -1);
            return src;
        }

        [Fact]
        public void WholeExtractMarksTheColourRangeAndCleansUp()
        {
            // Uses the default tree: whole image, selectOut, fill, rgb on, no cleaning. At takes
            // (row, column).
            Mat plain = PhaseExtractionIntent.ImagePhaseExtraction(Objects(), Phase(), new System.Drawing.Point(), Tree(true, false));
            Assert.Equal(Green, plain.At<Vec4b>(4, 4));
            // (6, 6) lies in the ring's hole, which stays empty without the clean flags.
            Assert.Equal(None, plain.At<Vec4b>(6, 6));
            Assert.Equal(Green, plain.At<Vec4b>(2, 24));
            Assert.Equal(Green, plain.At<Vec4b>(20, 20));
            // Row 22, column 5 is inside the blue square, which the R range 150..255 rejects.
            Assert.Equal(None, plain.At<Vec4b>(22, 5));

            // Three-channel source: border object and debris dropped, the ring's hole filled.
            Mat clean = PhaseExtractionIntent.ImagePhaseExtraction(Objects().CvtColor(ColorConversionCodes.BGRA2BGR), Phase(), new System.Drawing.Point(), Tree(true, false, rgb: false, clean: true));
            // With the clean flags on, the hole at (6, 6) turns green. The top-edge square at (2,
            // 24) and the 2x2 dot at (20, 20) are cleared.
            Assert.Equal(Green, clean.At<Vec4b>(4, 4));
            Assert.Equal(Green, clean.At<Vec4b>(6, 6));
            Assert.Equal(None, clean.At<Vec4b>(2, 24));
            Assert.Equal(None, clean.At<Vec4b>(20, 20));

            // drawLine marks the ring's boundary at row 3 but leaves (4, 4), one pixel inside it,
            // empty.
            Mat outline = PhaseExtractionIntent.ImagePhaseExtraction(Objects(), Phase(), new System.Drawing.Point(), Tree(true, false, style: E.StyleParameters.drawLine));
            Assert.Equal(Green, outline.At<Vec4b>(3, 5));
            Assert.Equal(None, outline.At<Vec4b>(4, 4));
        }

        [Fact]
        public void SingleExtractAddsTheClickedRegionToThePhase()
        {
            // Grey steps 100 | 108 | 117 side by side: with deviation 10 measured from the seed,
            // the click on 100 takes 108 but not 117.
            Mat src = new Mat(20, 20, MatType.CV_8UC4, new Scalar(0, 0, 0, 255));
            // Columns 2..7 hold grey 100, columns 8..11 hold 108 and columns 12..15 hold 117, all
            // on rows 2..7. 108 is 8 from the seed value and 117 is 17 from it. 117 is only 9 from
            // 108, so stopping there shows that the deviation is measured from the seed and not
            // from the neighbouring pixel.
            Cv2.Rectangle(src, new Rect(2, 2, 6, 6), new Scalar(100, 100, 100, 255), -1);
            Cv2.Rectangle(src, new Rect(8, 2, 4, 6), new Scalar(108, 108, 108, 255), -1);
            Cv2.Rectangle(src, new Rect(12, 2, 4, 6), new Scalar(117, 117, 117, 255), -1);
            // The single green pixel at (15, 15) is kept in the result, so the new region is added
            // to the earlier phase rather than replacing it.
            Mat earlier = new Mat(20, 20, MatType.CV_8UC4, Scalar.All(0));
            earlier.Set(15, 15, Green);

            // The Point is (x, y). Here both are 4, inside the grey 100 block. This result is kept
            // and checked again after the second call.
            Mat outline = PhaseExtractionIntent.ImagePhaseExtraction(src, Phase(), new System.Drawing.Point(4, 4), Tree(false, true, style: E.StyleParameters.drawLine, deviation: 10));
            Mat marked = PhaseExtractionIntent.ImagePhaseExtraction(src, Phase(earlier), new System.Drawing.Point(4, 4), Tree(false, true, deviation: 10));
            Assert.Equal(Green, marked.At<Vec4b>(4, 4));
            Assert.Equal(Green, marked.At<Vec4b>(4, 9));
            Assert.Equal(None, marked.At<Vec4b>(4, 13));
            Assert.Equal(Green, marked.At<Vec4b>(15, 15));
            // (18, 18) is black background that the earlier mask did not mark, so it stays empty.
            Assert.Equal(None, marked.At<Vec4b>(18, 18));

            // The outline from the first call is its own Mat, untouched by the second call.
            Assert.Equal(Green, outline.At<Vec4b>(2, 2));
            // Column 11 is the right edge of the 108 block, so the outline encloses 100 and 108 as
            // one region, and its interior (4, 4) stays empty.
            Assert.Equal(Green, outline.At<Vec4b>(4, 11));
            Assert.Equal(None, outline.At<Vec4b>(4, 4));
        }

        // Red square A (rows/cols 2..7) inside the view and red square B (rows 12..19, cols
        // 10..19) cut by it; the view is alpha 255 on columns 0..14.
        private static Mat InView()
        {
            // Square A covers rows and columns 2..7. Square B covers columns 10..19 and rows
            // 12..19, so the view edge at column 14 cuts B in two.
            Mat src = new Mat(30, 30, MatType.CV_8UC4, new Scalar(0, 0, 0, 255));
            Cv2.Rectangle(src, new Rect(2, 2, 6, 6), new Scalar(0, 0, 200, 255), -1);
            Cv2.Rectangle(src, new Rect(10, 12, 10, 8), new Scalar(0, 0, 200, 255), -1);
            Mat[] planes = src.Split();
            planes[3].SetTo(Scalar.All(0));
            // A Mat built on an ROI shares the plane's buffer, so this SetTo writes alpha 255 into
            // columns 0..14 of planes[3] itself before the merge.
            new Mat(planes[3], new Rect(0, 0, 15, 30)).SetTo(Scalar.All(255));
            Cv2.Merge(planes, src);
            return src;
        }

        [Fact]
        public void ViewFormsKeepToTheFieldOfView()
        {
            Mat view = InView();
            // With insideFieldOfView, A at (4, 4) is kept. B is dropped both at (15, 12), which is
            // inside the view, and at (15, 17), which is outside it.
            Mat inside = PhaseExtractionIntent.ImagePhaseExtractionWithView(view, view, null, Phase(), new System.Drawing.Point(), Tree(true, false, E.FieldOfViewParameters.insideFieldOfView));
            Assert.Equal(Green, inside.At<Vec4b>(4, 4));
            Assert.Equal(None, inside.At<Vec4b>(15, 12));
            Assert.Equal(None, inside.At<Vec4b>(15, 17));
            // The default selectOut view mode with drawLine outlines A at its corner (2, 2) and
            // leaves its interior empty.
            Mat outline = PhaseExtractionIntent.ImagePhaseExtractionWithView(view, view, null, Phase(), new System.Drawing.Point(), Tree(true, false, style: E.StyleParameters.drawLine));
            Assert.Equal(Green, outline.At<Vec4b>(2, 2));
            Assert.Equal(None, outline.At<Vec4b>(4, 4));

            // deleteOut draws a cut object whole; the three-channel form reads colours from hls.
            Mat whole = PhaseExtractionIntent.ImagePhaseExtractionWithView(view.CvtColor(ColorConversionCodes.BGRA2BGR), view, null, Phase(), new System.Drawing.Point(), Tree(true, false, E.FieldOfViewParameters.deleteOut, rgb: false));
            Mat earlier = new Mat(30, 30, MatType.CV_8UC4, Scalar.All(0));
            earlier.Set(25, 2, Green);
            // The click (12, 15) lands on B inside the view. The region reaches (15, 12) but not
            // (15, 17) beyond column 14, and it adds to the earlier pixel at (25, 2).
            Mat single = PhaseExtractionIntent.ImagePhaseExtractionWithView(view, view, null, Phase(earlier), new System.Drawing.Point(12, 15), Tree(false, true));
            Assert.Equal(Green, whole.At<Vec4b>(4, 4));
            // (15, 17) is outside the view yet marked, because deleteOut draws B whole. (25, 25)
            // is background.
            Assert.Equal(Green, whole.At<Vec4b>(15, 17));
            Assert.Equal(None, whole.At<Vec4b>(25, 25));
            Assert.Equal(Green, single.At<Vec4b>(15, 12));
            Assert.Equal(Green, single.At<Vec4b>(25, 2));
            Assert.Equal(None, single.At<Vec4b>(15, 17));
            Assert.Equal(None, single.At<Vec4b>(4, 4));

            // With square A gone no object lies wholly inside the view, so nothing is drawn.
            Cv2.Rectangle(view, new Rect(2, 2, 6, 6), new Scalar(0, 0, 0, 255), -1);
            // A was painted black on view itself, and view is passed as both images. Only B is
            // left, and B is cut by the view.
            Mat empty = PhaseExtractionIntent.ImagePhaseExtractionWithView(view, view, null, Phase(), new System.Drawing.Point(), Tree(true, false, E.FieldOfViewParameters.insideFieldOfView));
            Assert.Equal(None, empty.At<Vec4b>(15, 12));
        }

        [Fact]
        public void DeleteContoursPicksBorderObjectsWithChildrenAndDebris()
        {
            // A ring touching the corner (its hole is a child), a one-pixel dot (area 0), a 4x4
            // square (area 9) and an 8x8 square (area 49).
            Mat mask = new Mat(20, 20, MatType.CV_8UC1, Scalar.All(0));
            // This ring touches the corner. Its contour area is 49, and the 2x2 hole cut next
            // becomes its child.
            Cv2.Rectangle(mask, new Rect(0, 0, 8, 8), Scalar.All(255), -1);
            Cv2.Rectangle(mask, new Rect(3, 3, 2, 2), Scalar.All(0), -1);
            mask.Set(15, 15, (byte)255);
            Cv2.Rectangle(mask, new Rect(14, 2, 4, 4), Scalar.All(255), -1);
            Cv2.Rectangle(mask, new Rect(2, 10, 8, 8), Scalar.All(255), -1);
            // Tree retrieval records the hole as the ring's child. ApproxNone keeps every boundary
            // point, so the single pixel yields a contour of length 1.
            Cv2.FindContours(mask, out Point[][] contours, out HierarchyIndex[] hierarchy, RetrievalModes.Tree, ContourApproximationModes.ApproxNone);
            List<Point[]> all = contours.ToList();
            // The indices are looked up by bounding box, parent and length rather than by assuming
            // the order FindContours returns.
            int ring = all.FindIndex(c => Cv2.BoundingRect(c) == new Rect(0, 0, 8, 8));
            int hole = System.Array.FindIndex(hierarchy, h => h.Parent == ring);
            int dot = all.FindIndex(c => c.Length == 1);
            int small = all.FindIndex(c => Cv2.BoundingRect(c) == new Rect(14, 2, 4, 4));

            List<int> deleted = new List<int>();
            // With both flags on and bounds 0 and 9, the border ring, its hole, the area-0 dot and
            // the area-9 square are deleted, while the area-49 square stays. Indices may be added
            // more than once, hence Distinct.
            PhaseExtractionIntent.DeleteContours(true, true, contours, hierarchy, 0, 9, deleted, mask);
            Assert.Equal(new[] { ring, hole, dot, small }.OrderBy(i => i), deleted.Distinct().OrderBy(i => i));

            // The view form's area bounds are strict: area 0 and area 9 stay.
            deleted.Clear();
            // The same inputs delete only the ring and its hole. The dot (area 0) and the small
            // square (area 9) survive because they sit on the bounds themselves.
            PhaseExtractionIntent.DeleteContoursWithView(true, true, contours, hierarchy, 0, 9, deleted, mask);
            Assert.Equal(new[] { ring, hole }.OrderBy(i => i), deleted.Distinct().OrderBy(i => i));
        }
    }
}
