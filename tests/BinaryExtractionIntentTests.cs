/*
 * Checks BinaryExtractionIntent.ImageBinaryExtraction, which turns a grey or BGRA image and a list
 * of Args options into a BGRA mask. Selected pixels take the phase colour at alpha 255, and the
 * rest stay (0, 0, 0, 0). Ring and Range give a fixed input and a one-range option list. Each test
 * appends options such as hole filling, outline style, extra ranges, border and debris removal or
 * field-of-view selection, then probes single pixels. Every call gets freshly built input, so the
 * cases share no state.
 */
using System.Collections.Generic;
using OpenCvSharp;
using PaintDotNet.Base;
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class BinaryExtractionIntentTests
    {
        // A grey ring (outer radius 12, inner 5) on black, selected by the grey range 100-255.
        private static Mat Ring()
        {
            // Thickness -1 fills each disc. The black inner disc must be drawn second to cut the
            // hole, which leaves a level-200 annulus between radii 5 and 12.
            Mat grey = new Mat(40, 40, MatType.CV_8UC1, Scalar.All(0));
            Cv2.Circle(grey, new Point(20, 20), 12, Scalar.All(200), -1);
            Cv2.Circle(grey, new Point(20, 20), 5, Scalar.All(0), -1);
            return grey;
        }

        private static List<Args> Range(params Args[] more)
        {
            List<Args> lists = new List<Args>
            {
                new Args { Key = "colorInterval", Value = 1 },
                new Args { Key = "scope1", Value = new List<double> { 100, 255 } },
                new Args { Key = "phaseColor", Value = System.Drawing.Color.FromArgb(255, 0, 255, 0).ToArgb() },
            };
            // The extras go after the three base entries, so index 2 is always phaseColor and
            // index 3 is the first extra option. The field-of-view test edits entries by these
            // positions.
            lists.AddRange(more);
            return lists;
        }

        [Fact]
        public void HoleFillingFillsTheRingInThePhaseColour()
        {
            Mat plain = BinaryExtractionIntent.ImageBinaryExtraction(Ring(), Range());
            Assert.Equal(new Vec4b(0, 0, 0, 0), plain.At<Vec4b>(20, 20));
            // At takes row then column and returns B, G, R, A, so the opaque green phase colour
            // reads (0, 255, 0, 255). (20, 30) lies 10 px from the centre, inside the ring, while
            // (20, 20) is the unselected hole.
            Assert.Equal(new Vec4b(0, 255, 0, 255), plain.At<Vec4b>(20, 30));

            Mat filled = BinaryExtractionIntent.ImageBinaryExtraction(Ring(), Range(new Args { Key = "holeFilling", Value = true }));
            Assert.Equal(new Vec4b(0, 255, 0, 255), filled.At<Vec4b>(20, 20));
            // Filling covers only the enclosed hole: the outer background at (2, 2) is also
            // unselected but stays transparent.
            Assert.Equal(new Vec4b(0, 0, 0, 0), filled.At<Vec4b>(2, 2));
        }

        [Fact]
        public void OutlineStyleKeepsOnlyTheRims()
        {
            Mat outline = BinaryExtractionIntent.ImageBinaryExtraction(Ring(), Range(new Args { Key = "binaryStyle", Value = 2 }));
            // Column 32 is 12 px out (outer rim), column 29 is mid-ring and column 26 is 6 px out
            // (inner rim). The outline therefore keeps both the outer boundary and the hole's
            // boundary and clears the band between them.
            Assert.Equal(new Vec4b(0, 255, 0, 255), outline.At<Vec4b>(20, 32));
            Assert.Equal(new Vec4b(0, 0, 0, 0), outline.At<Vec4b>(20, 29));
            Assert.Equal(new Vec4b(0, 255, 0, 255), outline.At<Vec4b>(20, 26));
            Assert.Equal(new Vec4b(0, 0, 0, 0), outline.At<Vec4b>(20, 20));
        }
        [Fact]
        public void TwoRangesWithBorderAndDebrisCleanUp()
        {
            // Level 60 square inside, level 200 square on the top edge, level 200 2x2 dot,
            // level 120 square outside both ranges.
            Mat grey = new Mat(30, 30, MatType.CV_8UC1, Scalar.All(0));
            Cv2.Rectangle(grey, new Rect(5, 5, 6, 6), Scalar.All(60), -1);
            Cv2.Rectangle(grey, new Rect(20, 0, 6, 6), Scalar.All(200), -1);
            Cv2.Rectangle(grey, new Rect(20, 20, 2, 2), Scalar.All(200), -1);
            Cv2.Rectangle(grey, new Rect(5, 15, 6, 6), Scalar.All(120), -1);
            Vec4b green = new Vec4b(0, 255, 0, 255);
            List<Args> ranges = new List<Args>
            {
                new Args { Key = "colorInterval", Value = true },
                new Args { Key = "scope2", Value = new List<double> { 50, 70 } },
                new Args { Key = "scope3", Value = new List<double> { 190, 210 } },
                new Args { Key = "phaseColor", Value = System.Drawing.Color.FromArgb(255, 0, 255, 0).ToArgb() },
            };

            // Without scope1 only the 50-70 and 190-210 ranges apply. The 60 square, the 200 edge
            // square at (2, 22) and the 200 dot are selected; the 120 square at (18, 8) is not.
            // colorInterval is given here as true, and as 1 in Range.
            Mat plain = BinaryExtractionIntent.ImageBinaryExtraction(grey, ranges);
            Assert.Equal(green, plain.At<Vec4b>(8, 8));
            Assert.Equal(green, plain.At<Vec4b>(2, 22));
            Assert.Equal(green, plain.At<Vec4b>(20, 20));
            Assert.Equal(new Vec4b(0, 0, 0, 0), plain.At<Vec4b>(18, 8));

            ranges.Add(new Args { Key = "deleteBoundaryObject", Value = true });
            ranges.Add(new Args { Key = "debrisRemoval", Value = true });
            ranges.Add(new Args { Key = "scope4", Value = new List<double> { 1, 10 } });
            Mat clean = BinaryExtractionIntent.ImageBinaryExtraction(grey, ranges);
            Assert.Equal(green, clean.At<Vec4b>(8, 8));
            // The edge square touches row 0 and goes with deleteBoundaryObject. The 2x2 dot, whose
            // size lies in scope4 1..10, goes with debrisRemoval, while the larger inner square
            // survives both.
            Assert.Equal(new Vec4b(0, 0, 0, 0), clean.At<Vec4b>(2, 22));
            Assert.Equal(new Vec4b(0, 0, 0, 0), clean.At<Vec4b>(20, 20));
        }

        [Fact]
        public void FieldOfViewKeepsInsideClippedOrTouchingObjects()
        {
            // Ring A (2..9, hole 5..6) and 2x2 dot C (rows 24..25) inside the view; square B
            // (rows 12..19, cols 10..19) cut by it. The view is alpha 255 on columns 0..14.
            Mat source = new Mat(30, 30, MatType.CV_8UC4, Scalar.All(0));
            Cv2.Rectangle(source, new Rect(2, 2, 8, 8), Scalar.All(200), -1);
            Cv2.Rectangle(source, new Rect(5, 5, 2, 2), Scalar.All(0), -1);
            Cv2.Rectangle(source, new Rect(10, 12, 10, 8), Scalar.All(200), -1);
            Cv2.Rectangle(source, new Rect(3, 24, 2, 2), Scalar.All(200), -1);
            // The image is edited plane by plane so that alpha, 255 only on columns 0..14, marks
            // the field of view apart from the grey of the shapes. Square B on columns 10..19 is
            // cut by the edge of the view.
            Mat[] planes = source.Split();
            planes[3].SetTo(Scalar.All(0));
            new Mat(planes[3], new Rect(0, 0, 15, 30)).SetTo(Scalar.All(255));
            Cv2.Merge(planes, source);
            Vec4b green = new Vec4b(0, 255, 0, 255);

            Mat clipped = BinaryExtractionIntent.ImageBinaryExtraction(source, null, Range(new Args { Key = "targetSelection", Value = 2 }));
            Assert.Equal(green, clipped.At<Vec4b>(3, 3));
            Assert.Equal(new Vec4b(0, 0, 0, 0), clipped.At<Vec4b>(5, 5));
            // Mode 2 keeps whole objects inside the view and the in-view part of cut ones, so B is
            // green at column 12 and cleared at column 17.
            Assert.Equal(green, clipped.At<Vec4b>(15, 12));
            Assert.Equal(new Vec4b(0, 0, 0, 0), clipped.At<Vec4b>(15, 17));
            Assert.Equal(green, clipped.At<Vec4b>(24, 3));

            Mat inside = BinaryExtractionIntent.ImageBinaryExtraction(source, null, Range(new Args { Key = "targetSelection", Value = 1 }));
            Assert.Equal(green, inside.At<Vec4b>(3, 3));
            // Mode 1 drops any object that crosses the view edge, so both halves of B lose alpha.
            Assert.Equal(0, inside.At<Vec4b>(15, 12).Item3);
            Assert.Equal(0, inside.At<Vec4b>(15, 17).Item3);

            Mat touching = BinaryExtractionIntent.ImageBinaryExtraction(source, null, Range(new Args { Key = "targetSelection", Value = 3 }));
            // Mode 3 keeps touching objects whole, including B's part outside the view, while
            // background outside the view stays empty.
            Assert.Equal(green, touching.At<Vec4b>(15, 12));
            Assert.Equal(green, touching.At<Vec4b>(15, 17));
            Assert.Equal(0, touching.At<Vec4b>(25, 25).Item3);

            // A black mask colour must not run the colour fill into the zero background.
            List<Args> black = Range(new Args { Key = "targetSelection", Value = 1 });
            black[2].Value = System.Drawing.Color.Black.ToArgb();
            Assert.Equal(255, BinaryExtractionIntent.ImageBinaryExtraction(source, null, black).At<Vec4b>(3, 3).Item3);
            // black[3] is the targetSelection entry appended by Range, so this switches the
            // black-colour case to mode 3.
            black[3].Value = 3;
            Assert.Equal(0, BinaryExtractionIntent.ImageBinaryExtraction(source, null, black).At<Vec4b>(25, 25).Item3);

            Mat cleaned = BinaryExtractionIntent.ImageBinaryExtraction(source, null, Range(new Args { Key = "targetSelection", Value = 2 },
                new Args { Key = "holeFilling", Value = true }, new Args { Key = "debrisRemoval", Value = true }, new Args { Key = "scope4", Value = new List<double> { 1, 10 } }));
            // The ring's hole is filled. Dot C falls in the debris range 1..10 and is removed,
            // while B's 5 by 8 in-view part is larger than the range and stays.
            Assert.Equal(green, cleaned.At<Vec4b>(5, 5));
            Assert.Equal(new Vec4b(0, 0, 0, 0), cleaned.At<Vec4b>(24, 3));
            Assert.Equal(green, cleaned.At<Vec4b>(15, 12));
        }
    }
}
