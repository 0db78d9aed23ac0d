/*
 * Tests Battery.ImageBinaryExtraction across its imageType modes on small four-channel images
 * drawn with OpenCvSharp, checking the returned mask pixel by pixel and the per-particle rows in
 * its out data. The helpers build a blank image, an argument list that starts with a grey range of
 * 100–255 and a green phase colour, and point lists. Battery holds settings between calls, so the
 * tests share one collection and reset delPointFs for each test. Some tests first leave ring
 * settings behind on purpose. Selection calls ("SelPointFs") reuse the analysis of the call just
 * before them, so the order of calls inside a test matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using PaintDotNet.Base;
using Xunit;
using PointF = System.Drawing.PointF;

namespace PaintDotNet.Adjust.Tests
{
    // Battery keeps its settings in static fields, so its calls must not run side by side.
    [Collection("Battery")]
    public class BatteryTests
    {
        /// <summary>
        /// 200 lies inside the default 100–255 grey range, so shapes drawn in it count as
        /// particles, while the 0 or 30 background falls outside.
        /// </summary>
        private static readonly Scalar Grey = new Scalar(200, 200, 200, 255);
        /// <summary>
        /// The ARGB phase colour (A 255, R 0, G 255, B 0) as a BGRA pixel, which is how the mask
        /// pixels are compared.
        /// </summary>
        private static readonly Vec4b Green = new Vec4b(0, 255, 0, 255);

        public BatteryTests()
        {
            // Delete points stay in force until a call sends new ones; start each test without.
            Battery.delPointFs = new List<PointF>();
        }

        /// <summary>
        /// Mat takes rows before columns, so w becomes the column count and h the row count; alpha
        /// is 255, so every pixel starts opaque.
        /// </summary>
        private static Mat Img(int w, int h, int grey = 0)
        {
            return new Mat(h, w, MatType.CV_8UC4, new Scalar(grey, grey, grey, 255));
        }

        // Grey range 100-255 and a green phase colour, then the given key/value pairs.
        private static List<Args> L(params object[] kv)
        {
            // The defaults come first and the kv pairs are appended, so a key passed again (such
            // as phaseColor) appears twice in the list rather than being replaced.
            var lists = new List<Args>
            {
                new Args { Key = "scope1", Value = new List<double> { 100, 255 } },
                new Args { Key = "phaseColor", Value = System.Drawing.Color.FromArgb(255, 0, 255, 0).ToArgb() },
            };
            // kv must alternate a string key and a value; an odd count runs past the end of the
            // array.
            for (int i = 0; i < kv.Length; i += 2)
                lists.Add(new Args { Key = (string)kv[i], Value = kv[i + 1] });
            return lists;
        }

        private static List<PointF> P(params float[] xy)
        {
            var list = new List<PointF>();
            // Values are read as x,y pairs; P(14, 50) is the single point (14, 50).
            for (int i = 0; i < xy.Length; i += 2)
                list.Add(new PointF(xy[i], xy[i + 1]));
            return list;
        }

        // A ring run leaves its ring settings behind; a cracked-ball run on a mask then empties the ring counts.
        private static void LeaveRingSettings()
        {
            // A black 40×40 image has no particles, so this call only stores the ring count,
            // radius and centre.
            Battery.ImageBinaryExtraction(Img(40, 40), L("imageType", 1, "CircleCount", 2, "CircleR", 50, "Center", new Point(0, 0)), out _);
            Battery.ImageBinaryExtraction(Img(40, 40), Img(40, 40), L("imageType", 14), out _);
        }

        [Fact]
        public void OutlineMaskKeepsOneRimPerParticleAndDropsSpecks()
        {
            // The outline mask must come out the same even with these leftover ring settings in
            // place.
            LeaveRingSettings();
            Mat src = Img(60, 40);
            Cv2.Circle(src, new Point(15, 20), 8, Grey, -1);
            Cv2.Rectangle(src, new Rect(37, 15, 14, 11), Grey, -1);
            src.Set(20, 35, new Vec4b(200, 200, 200, 255));

            Mat rims = Battery.ImageBinaryExtraction(src, L());

            // The disc spans columns 7–23 on row 20, so column 7 is its rim; its centre at column
            // 15 stays transparent.
            Assert.Equal(Green, rims.At<Vec4b>(20, 7));
            Assert.Equal(0, rims.At<Vec4b>(20, 15).Item3);
            Assert.Equal(0, rims.At<Vec4b>(20, 35).Item3);
            // The rectangle covers columns 37–50 and rows 15–25, so (20,37) lies on its left edge,
            // (15,44) on its top edge and (20,44) inside it.
            Assert.Equal(Green, rims.At<Vec4b>(20, 37));
            Assert.Equal(Green, rims.At<Vec4b>(15, 44));
            Assert.Equal(0, rims.At<Vec4b>(20, 44).Item3);
        }

        [Fact]
        public void RingsCountPixelsPerRingAndSelectionPaintsTheParticle()
        {
            Mat disc = Img(100, 100);
            Cv2.Circle(disc, new Point(50, 50), 30, Grey, -1);
            Mat src = disc.Clone();
            // This ring of radius 35 is separate from the disc and is deleted below through the
            // point (14,50), which lies 36 pixels from the centre, on the ring.
            Cv2.Circle(src, new Point(50, 50), 35, Grey, 4);
            Cv2.Rectangle(src, new Rect(88, 2, 10, 10), Grey, -1);
            src.Set(5, 5, new Vec4b(200, 200, 200, 255));
            // Ring i holds the disc pixels whose rounded distance d from the centre is in (20i, 20i+20].
            int[] rings = new int[2];
            int size = 0;
            // d=0 only at the centre pixel, which is skipped; d 1–20 maps to index 0 and d 21–40
            // to index 1, and the disc radius of 30 keeps d at or below 30.
            for (int y = 0; y < 100; y++)
            {
                for (int x = 0; x < 100; x++)
                {
                    if (disc.At<Vec4b>(y, x).Item0 == 0)
                        continue;
                    size++;
                    int d = Convert.ToInt32(Math.Sqrt((x - 50) * (x - 50) + (y - 50) * (y - 50)));
                    if (d > 0)
                        rings[(d - 1) / 20]++;
                }
            }

            // Running the same call five times and expecting the same data each time shows that
            // the stored state does not pile up from one call to the next.
            for (int run = 0; run < 5; run++)
            {
                Mat mask = Battery.ImageBinaryExtraction(src.Clone(), L("imageType", 1, "CircleCount", 2, "CircleR", 20,
                    "Center", new Point(50, 50), "DelPointFs", P(14, 50)), out var data);
                // The total is disc plus square (size + 100); the deleted ring and the
                // single-pixel speck at (5,5) add nothing.
                Assert.Equal(new List<int> { rings[0], rings[1], size + 100, 0 }, data[0]);
                Assert.Equal(3, data.Count);
                Assert.Equal(new List<int> { 88, 2, 10, 10, 100 }, data[1].Take(5));
                Assert.Equal(new List<int> { 20, 20, 61, 61, size }, data[2].Take(5));
                // (40,50) is 10 pixels from the centre, so it lies in ring 0; (50,75) is 25 pixels
                // away, so it lies in ring 1; (50,85) is 35 pixels away, on the deleted ring.
                Assert.Equal(new Vec4b(0, 0, 255, 255), mask.At<Vec4b>(40, 50));
                Assert.Equal(new Vec4b(0, 255, 0, 255), mask.At<Vec4b>(50, 75));
                Assert.Equal(0, mask.At<Vec4b>(50, 85).Item3);
                Assert.Equal(0, mask.At<Vec4b>(5, 5).Item3);
            }

            // Element 5 of the disc row, the third row kept from the last run, is the key that a
            // selection call takes.
            int label = Battery.poList[2][5];
            // The blank image shows that the selection is drawn from the stored particles, not
            // from this input, and the returned data is empty.
            Mat sel = Battery.ImageBinaryExtraction(Img(100, 100), L("imageType", 1, "SelPointFs", label), out var none);
            Assert.Empty(none);
            Assert.Equal(new Vec4b(255, 255, 0, 255), sel.At<Vec4b>(40, 50));
            Assert.Equal(new Vec4b(255, 255, 0, 255), sel.At<Vec4b>(50, 75));
            // (5,90) lies in the square at 88–97 × 2–11, which is not selected and keeps the phase
            // colour.
            Assert.Equal(Green, sel.At<Vec4b>(5, 90));
        }

        [Fact]
        public void MineralMaskStopsAboveTheBottomBand()
        {
            LeaveRingSettings();
            Mat src = Img(60, 100);
            Cv2.Rectangle(src, new Rect(10, 5, 15, 15), Grey, -1);
            Cv2.Rectangle(src, new Rect(35, 10, 10, 40), Grey, -1);
            src.Set(25, 52, new Vec4b(200, 200, 200, 255));

            Mat mask = Battery.ImageBinaryExtraction(src, L("imageType", 5), out var data);

            Assert.Equal(3, data.Count);
            Assert.Equal(new List<int> { 10, 5, 15, 15, 225 }, data[0].Take(5));
            // The rectangle covers rows 10–49, but only rows 10–29 are kept, which gives height 20
            // and area 10 × 20 = 200.
            Assert.Equal(new List<int> { 35, 10, 10, 20, 200 }, data[1].Take(5));
            Assert.Empty(data[2]);
            Assert.Equal(Green, mask.At<Vec4b>(29, 40));
            Assert.Equal(0, mask.At<Vec4b>(30, 40).Item3);
            // The single-pixel speck is neither in the mask nor reported as a particle, and the
            // third row comes back empty.
            Assert.Equal(0, mask.At<Vec4b>(25, 52).Item3);
        }

        [Fact]
        public void CrystalsPassTheContourBorderAspectSizeAndAreaFilters()
        {
            Mat src = Img(130, 80);
            Cv2.Rectangle(src, new Rect(10, 10, 20, 20), Scalar.All(255), -1);   // kept
            Cv2.Rectangle(src, new Rect(40, 10, 30, 6), Scalar.All(255), -1);    // aspect 5
            Cv2.Rectangle(src, new Rect(80, 10, 4, 4), Scalar.All(255), -1);     // too small
            Cv2.Rectangle(src, new Rect(40, 40, 20, 20), Scalar.All(255), -1);   // hollow: area below 0.8 of its hull
            Cv2.Rectangle(src, new Rect(44, 44, 12, 12), Scalar.All(0), -1);
            Cv2.Rectangle(src, new Rect(70, 40, 20, 12), Scalar.All(255), -1);   // long/short 19/11 above 1.5
            Cv2.Rectangle(src, new Rect(105, 40, 15, 15), Scalar.All(255), -1);  // outside Contour
            Cv2.Rectangle(src, new Rect(0, 65, 10, 10), Scalar.All(255), -1);    // on the border
            // Filling this polygon covers the pixels 10–25 in both directions, both ends included,
            // which gives the 16 × 16 = 256 row expected below.
            var added = new List<List<Point>> { new List<Point> { new Point(10, 45), new Point(25, 45), new Point(25, 60), new Point(10, 60) } };
            var contour = new List<Point> { new Point(0, 0), new Point(100, 0), new Point(100, 79), new Point(0, 79) };

            Mat mask = Battery.ImageBinaryExtraction(src, L("imageType", 12, "AddPontins", added, "Contour", contour,
                "pointsize", 1.0, "Micron", 0.1, "border", 1, "HW", 1.5, "AreaRatio", 0.8), out var data);

            Assert.Equal(2, data.Count);
            Assert.Equal(new List<int> { 10, 10, 20, 20, 400 }, data[0].Take(5));
            // Elements 6 to 8 of the kept square's row; element 5 is left unchecked.
            Assert.Equal(new List<int> { 19, 19, 7853 }, data[0].Skip(6));
            Assert.Equal(new List<int> { 10, 45, 16, 16, 256 }, data[1].Take(5));
            Assert.Equal(Green, mask.At<Vec4b>(20, 20));
            Assert.Equal(Green, mask.At<Vec4b>(52, 17));
            // Each point lies inside one rejected shape, in the same order as the shapes above;
            // (50,41) sits on the hollow square's rim.
            foreach (var p in new[] { new Point(50, 12), new Point(81, 11), new Point(50, 41), new Point(80, 45), new Point(112, 47), new Point(5, 70) })
                Assert.Equal(0, mask.At<Vec4b>(p.Y, p.X).Item3);
        }

        [Fact]
        public void CrystalMaskKeepsTheInsideOfTheEdges()
        {
            // The background of 30 falls outside the grey range and the discs of 150 fall inside
            // it.
            Mat src = Img(120, 170, 30);
            Cv2.Circle(src, new Point(50, 45), 25, new Scalar(150, 150, 150, 255), -1);
            Cv2.Circle(src, new Point(50, 140), 20, new Scalar(150, 150, 150, 255), -1);

            Mat mask = Battery.ImageBinaryExtraction(src, L("imageType", 2), out var data);

            Assert.Empty(data);
            Assert.Equal(Green, mask.At<Vec4b>(45, 50));
            // The disc's own edge (column 25, inside the grey range) is cut away with the Canny edges.
            Assert.Equal(Green, mask.At<Vec4b>(45, 28));
            Assert.Equal(0, mask.At<Vec4b>(45, 25).Item3);
            Assert.Equal(0, mask.At<Vec4b>(45, 100).Item3);
            // The test expects the smaller disc at row 140 (radius 20) to be missing from the
            // mask, and no data rows to come back.
            Assert.Equal(0, mask.At<Vec4b>(140, 50).Item3);
        }

        [Fact]
        public void SpheresAreCountedPerQuadrant()
        {
            // The image is 240 wide and 310 tall. The disc at x 24 with radius 22 reaches x 2,
            // within a 10-pixel boundary strip; the 40 × 25 rectangle has an area of 1000.
            Mat src = Img(240, 310, 30);
            Cv2.Circle(src, new Point(60, 60), 30, Grey, -1);
            Cv2.Circle(src, new Point(180, 180), 30, Grey, -1);
            Cv2.Circle(src, new Point(24, 200), 22, Grey, -1);
            Cv2.Rectangle(src, new Rect(150, 30, 40, 25), Grey, -1);
            var none = new List<PointF>();
            // The same source is run with a boundary width, crystal points and ball points;
            // src.Clone() keeps the drawn image unchanged for later runs.
            Func<int, List<PointF>, List<PointF>, List<List<int>>> run = (boundary, crystals, balls) =>
            {
                Battery.ImageBinaryExtraction(src.Clone(), L("imageType", 3, "BlurSiaze", 5, "param2", 15, "minRadius", 20, "maxRadius", 40,
                    "boundary", boundary, "CrystalPointFs", crystals, "BallPointFs", balls, "CrystalLunkuo", new List<List<PointF>>()), out var data);
                return data.Select(r => r.ToList()).ToList();
            };

            var plain = run(0, none, none);
            Assert.Equal(new List<int> { 1, 1, 0, 1 }, plain[0]);
            Assert.Equal(new List<int> { 0, 0, 0 }, new[] { plain[1][0], plain[1][1], plain[1][3] });
            // Row 1, column 2 is close to the rectangle's 1000 pixels, and row 2, column 0 close
            // to a radius-30 disc's area of about 2827.
            Assert.InRange(plain[1][2], 950, 1100);
            Assert.InRange(plain[2][0], 2600, 3000);
            Assert.Equal(0, plain[2][2]);

            var strip = run(10, none, none);
            Assert.Equal(plain[2][0], strip[2][0]);
            Assert.Equal(plain[2][3], strip[2][3]);
            // A boundary of 10 changes only column 1 of row 2, lowering it by 150–400, which fits
            // the part of the edge disc that lies inside the strip.
            Assert.InRange(plain[2][1] - strip[2][1], 150, 400);

            var marked = run(0, P(60, 60), P(170, 42));
            // Marking (60,60) as a crystal moves that disc's area from row 2 to row 1, column 0.
            // Marking (170,42), inside the rectangle, splits the rectangle's area between rows 1
            // and 2 of column 2, and their sum stays within 1 of the plain run.
            Assert.Equal(new List<int> { 0, 1, 1, 1 }, marked[0]);
            Assert.InRange(marked[1][0], 2600, 3100);
            Assert.Equal(0, marked[2][0]);
            Assert.InRange(marked[1][2] + marked[2][2] - plain[1][2], -1, 1);
            Assert.InRange(marked[2][2], 300, 400);
        }

        [Fact]
        public void BallMaskIsTheSmoothedGreyRange()
        {
            Mat src = Img(60, 60);
            Cv2.Circle(src, new Point(30, 30), 20, Grey, -1);

            Mat mask = Battery.ImageBinaryExtraction(src, L("imageType", 4), out var data);

            Assert.Empty(data);
            Assert.Equal(Green, mask.At<Vec4b>(30, 30));
            Assert.Equal(0, mask.At<Vec4b>(2, 2).Item3);

            // The run lists no balls, so a selection gives the mask back unmarked.
            Mat sel = Battery.ImageBinaryExtraction(Img(60, 60), L("imageType", 4, "SelPointFs", 0), out _);
            Assert.Equal(0, Cv2.Norm(mask, sel, NormTypes.L1));
        }

        [Fact]
        public void CrackedBallsAreFoundInsideHoughCircles()
        {
            Mat src = Img(290, 300, 30);
            // The disc centres are 140 apart and each radius is 60, so the two balls stay
            // separate; the dark 3-pixel line crosses only the left disc, through its centre.
            Cv2.Circle(src, new Point(75, 75), 60, Grey, -1, LineTypes.AntiAlias);
            Cv2.Circle(src, new Point(215, 75), 60, Grey, -1, LineTypes.AntiAlias);
            Cv2.Line(src, new Point(60, 65), new Point(90, 85), new Scalar(20, 20, 20, 255), 3);

            Mat marked = Battery.ImageBinaryExtraction(src, L("imageType", 14), out var data);

            var rows = data.OrderBy(r => r[0]).ToList();
            Assert.Equal(2, rows.Count);
            // Sorted by x, each row starts with the circle centre x, y and the radius; the
            // detected centre y is 74, not 75.
            Assert.Equal(new List<int> { 75, 74, 60 }, rows[0].Take(3));
            Assert.Equal(1, rows[0][5]);
            Assert.True(rows[0][3] > 30 && rows[0][4] >= 1);
            Assert.Equal(new List<int> { 215, 74, 60, 0, 0, 0 }, rows[1]);
            Assert.Equal(new Vec4b(0, 255, 0, 255), marked.At<Vec4b>(74, 75));
            // The cracked ball is marked (0,255,0) at its centre and the intact one (0,0,255).
            Assert.Equal(new Vec4b(0, 0, 255, 255), marked.At<Vec4b>(74, 215));

            // Row 1's ball is key 1 of the selection; the call after it analyses afresh.
            var ball = data[0];
            var other = data[1];
            Mat sel = Battery.ImageBinaryExtraction(src, L("imageType", 14, "SelPointFs", 1), out _);
            // (y, x − r) is each ball's leftmost rim point; only the selected ball is painted, and
            // the other keeps its colour from the earlier call.
            Assert.Equal(new Vec4b(255, 160, 122, 255), sel.At<Vec4b>(ball[1], ball[0] - ball[2]));
            Assert.Equal(marked.At<Vec4b>(other[1], other[0] - other[2]), sel.At<Vec4b>(other[1], other[0] - other[2]));
            Battery.ImageBinaryExtraction(src, L("imageType", 14), out data);
            Assert.Equal(2, data.Count);
        }

        [Fact]
        public void CrackedParticlesOfAMaskAreJudgedOnTheSource()
        {
            // The mask decides where the particles are, and the source holds the dark crack that
            // judges them.
            Mat mask = new Mat(120, 300, MatType.CV_8UC4, Scalar.All(0));
            Mat source = Img(300, 120, 30);
            foreach (var x in new[] { 50, 150, 250 })
            {
                Cv2.Circle(mask, new Point(x, 55), 40, Scalar.All(255), -1);
                Cv2.Circle(source, new Point(x, 55), 40, Grey, -1);
            }
            Cv2.Line(source, new Point(35, 45), new Point(65, 65), new Scalar(20, 20, 20, 255), 3);
            var none = new List<PointF>();

            Mat marked = Battery.ImageBinaryExtraction(mask, source, L("imageType", 14, "CreackBallPointFs", none,
                "CreackBallPointFsK", none, "CreackBallPointFsP", none), out var data);

            var rows = data.OrderBy(r => r[0]).ToList();
            // Each disc has radius 40 around (x, 55), so its box starts at x − 40 and at 15, and
            // is 2·40+1 = 81 wide.
            Assert.Equal(new List<int> { 10, 15, 81 }, rows[0].Take(3));
            Assert.Equal(1, rows[0][5]);
            Assert.True(rows[0][3] > 30 && rows[0][4] >= 1);
            Assert.Equal(new List<int> { 110, 15, 81, 0, 0, 0 }, rows[1].Take(6));
            Assert.Equal(new List<int> { 210, 15, 81, 0, 0, 0 }, rows[2].Take(6));
            Assert.Equal(new Vec4b(0, 0, 255, 255), marked.At<Vec4b>(55, 10));
            Assert.Equal(new Vec4b(255, 0, 0, 255), marked.At<Vec4b>(55, 110));
            // (55,10) is the cracked disc's leftmost rim, (55,110) the rim of the next disc and
            // (55,50) a point on the crack line.
            Assert.Equal(new Vec4b(0, 255, 0, 255), marked.At<Vec4b>(55, 50));
            // Keys follow the fully judged particles in contour order; the last one is the cracked disc.
            Mat sel = Battery.ImageBinaryExtraction(mask, source, L("imageType", 14, "SelPointFs", 3), out _);
            Assert.Equal(new Vec4b(255, 160, 122, 255), sel.At<Vec4b>(55, 10));
            Assert.Equal(new Vec4b(255, 0, 0, 255), sel.At<Vec4b>(55, 110));

            // Points at 250, 150 and 50 fall in the third, second and first discs, one point for
            // each of the three lists.
            Battery.ImageBinaryExtraction(mask, source, L("imageType", 14, "CreackBallPointFs", P(250, 55),
                "CreackBallPointFsK", P(150, 55), "CreackBallPointFsP", P(50, 55)), out data);

            rows = data.OrderBy(r => r[0]).ToList();
            Assert.Equal(2, rows.Count);
            // The third disc is gone, the columns 3 and 4 come back as −1, and column 5 is 0 for
            // the disc marked through the …P list and 1 for the disc marked through the …K list.
            Assert.Equal(new List<int> { 10, 15, 81, -1, -1, 0 }, rows[0].Take(6));
            Assert.Equal(new List<int> { 110, 15, 81, -1, -1, 1 }, rows[1].Take(6));
        }

        [Fact]
        public void ViewAwareMaskFollowsTheTargetSelection()
        {
            LeaveRingSettings();
            Mat src = Img(80, 60);
            Cv2.Circle(src, new Point(20, 30), 8, Grey, -1);
            Cv2.Rectangle(src, new Rect(50, 25, 20, 10), Grey, -1);
            src.Set(10, 40, new Vec4b(200, 200, 200, 255));
            Mat[] planes = src.Split();
            // Clearing alpha in columns 60–79 cuts the rectangle (columns 50–69) in half and
            // leaves the disc and the speck at (10,40) fully opaque.
            planes[3].ColRange(60, 80).SetTo(Scalar.All(0));
            Cv2.Merge(planes, src);
            Func<int, Mat> run = t => Battery.ImageBinaryExtraction(src, new Mat(), L("targetSelection", t));

            // The three runs differ only in targetSelection: 1 drops the rectangle entirely, 2
            // keeps only its opaque half, and 3 also covers its transparent half.
            Mat drop = run(1), keep = run(2), grow = run(3);

            Assert.Equal(Green, drop.At<Vec4b>(30, 20));
            Assert.Equal(Green, drop.At<Vec4b>(10, 40));
            Assert.Equal(0, drop.At<Vec4b>(30, 55).Item3);
            Assert.Equal(Green, keep.At<Vec4b>(30, 55));
            Assert.Equal(0, keep.At<Vec4b>(30, 65).Item3);
            Assert.Equal(Green, grow.At<Vec4b>(30, 55));
            Assert.Equal(255, grow.At<Vec4b>(30, 65).Item3);
            // A black mask colour must not run the colour fill into the zero background.
            Assert.Equal(255, Battery.ImageBinaryExtraction(src, new Mat(), L("targetSelection", 1, "phaseColor", System.Drawing.Color.Black.ToArgb())).At<Vec4b>(30, 20).Item3);

            // With "debrisRemoval" and a scope4 range of 0–3, the one-pixel speck disappears;
            // binaryStyle 2 leaves the disc's centre empty and its left rim at column 12 green.
            Mat clean = Battery.ImageBinaryExtraction(src, new Mat(), L("debrisRemoval", true, "scope4", new List<double> { 0, 3 }, "binaryStyle", 2));
            Assert.Equal(0, clean.At<Vec4b>(10, 40).Item3);
            Assert.Equal(0, clean.At<Vec4b>(30, 20).Item3);
            Assert.Equal(Green, clean.At<Vec4b>(30, 12));
        }
    }
}
