/*
 * Stitches images by estimating a pure translation between them from ORB feature matches, then
 * pasting both onto a larger black canvas. Each matching method takes the same steps: detect key
 * points, keep nearest-neighbour matches that pass a ratio test, find the most frequent truncated
 * shift on each axis, keep the matches within 5 px of it on both axes, and average their shifts.
 * MatchPicBySift works on one pair and touches no static field, and MatchPic only returns the
 * shift. The Mat overloads of MatchPicOneByOne and MatchPicRealtime grow one canvas frame by frame
 * through the shared LastMat, LastX, LastY and LastRect. InitMatchPicOneByOne resets that state,
 * so the next frame starts a fresh canvas.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PaintDotNet.Adjust
{
    public partial class AdjustIntent
    {

        /// <summary>
        /// Pastes matTo onto a copy of matSrc, offset by the averaged inlier shift, or returns a
        /// copy of matSrc alone when no match survives. The shift is the matSrc position minus the
        /// matTo position: a feature at x 300 in matSrc and at x 100 in matTo gives 200, so matTo
        /// lands 200 px right of matSrc's origin. It reads and writes none of the shared static
        /// fields.
        /// </summary>
        public static Mat MatchPicBySift(Mat matSrc, Mat matTo)
        {
            using (Mat descriptors1 = new Mat(), descriptors2 = new Mat())
            {
                KeyPoint[] keyPoints1, keyPoints2;
                // 800 features, scale factor 1.2 over 8 levels, WTA_K 2 and Harris scoring. With
                // WTA_K 2 the binary descriptors are compared by plain Hamming distance, which the
                // matcher below matches with NormTypes.Hamming.
                using (ORB orb = ORB.Create(800, 1.2f, 8, 31, 0, 2, ORBScoreType.Harris, 31))
                {
                    orb.DetectAndCompute(matSrc, null, out keyPoints1, descriptors1, useProvidedKeypoints: false);
                    orb.DetectAndCompute(matTo, null, out keyPoints2, descriptors2, useProvidedKeypoints: false);
                }

                using (BFMatcher bfm = new BFMatcher(NormTypes.Hamming, false))
                {
                    // An image without key points has no descriptors, which KnnMatch rejects,
                    // so it matches nothing.
                    var knn_matches = descriptors2.Empty() ? new DMatch[0][] : bfm.KnnMatch(descriptors1, descriptors2, 2);
                    List<Point2f> srcKps = new List<Point2f>();
                    List<Point2f> dstKps = new List<Point2f>();
                    List<DMatch> good_matches = new List<DMatch>();

                    List<int> deltas_x = new List<int>();
                    List<int> deltas_y = new List<int>();
                    float sum_delta_x = 0f;
                    float sum_delta_y = 0f;
                    int goodMatches = 0;
                    // First pass: each row holds the two nearest matTo descriptors for one matSrc
                    // descriptor, and rows with fewer than two are skipped because the ratio test
                    // needs both. Shifts are truncated toward zero, so 2.7 and -2.7 become 2 and
                    // -2, and everything in (-1, 1) falls into bucket 0.
                    foreach (var m in knn_matches.Where(x => x.Length > 1))
                    {
                        var m0 = m[0];
                        var m1 = m[1];

                        // Ratio test: the best distance must be under half the runner-up's. 20
                        // against 50 passes (20 < 25) and 30 against 50 fails, which drops key
                        // points that match two places about equally well.
                        if (m0.Distance < 0.5 * m1.Distance)
                        {

                            float delta_x = keyPoints1[m0.QueryIdx].Pt.X - keyPoints2[m0.TrainIdx].Pt.X;
                            float delta_y = keyPoints1[m0.QueryIdx].Pt.Y - keyPoints2[m0.TrainIdx].Pt.Y;
                            deltas_x.Add((int)delta_x);
                            deltas_y.Add((int)delta_y);
                        }
                    }
                    // Sorting puts equal shifts next to each other, so the loops below can count
                    // runs in one pass.
                    int[] deltas_x_arr = deltas_x.ToArray();
                    int[] deltas_y_arr = deltas_y.ToArray();
                    Array.Sort(deltas_x_arr);
                    Array.Sort(deltas_y_arr);

                    // Finds the x mode by run length. Sorted [-3, -3, 2, 2, 2, 7] gives runs of 2,
                    // 3 and 1, so target_delta_x becomes 2. The comparison is strict, so a tie
                    // keeps the earlier, smaller value, and [1, 1, 4, 4] yields 1. With no shifts
                    // the peak starts at 0 and the mode stays 0.
                    int target_delta_x = 0;
                    int target_delta_count_x = 0;
                    int be_compared_delta_count_x = 1;
                    int target_delta_x_peak = deltas_x_arr.Length > 0 ? deltas_x_arr[0] : 0;
                    for (int i = 1; i < deltas_x_arr.Length; i++)
                    {
                        if (deltas_x_arr[i] == target_delta_x_peak)
                        {
                            be_compared_delta_count_x++;
                        }
                        else
                        {
                            if (be_compared_delta_count_x > target_delta_count_x)
                            {
                                target_delta_x = target_delta_x_peak;
                                target_delta_count_x = be_compared_delta_count_x;
                            }
                            target_delta_x_peak = deltas_x_arr[i];
                            be_compared_delta_count_x = 1;
                        }
                    }
                    // No later value change closes the last run inside the loop, so it is compared
                    // here. Without this step, [1, 4, 4] would yield 1 instead of 4.
                    if (be_compared_delta_count_x > target_delta_count_x)
                    {
                        target_delta_x = target_delta_x_peak;
                        target_delta_count_x = be_compared_delta_count_x;
                    }


                    // The y mode is found apart from the x mode, so the pair need not come from
                    // any one match. Shifts (0, 100), (0, 200) and (50, 0) give x mode 0 and, with
                    // all y counts tied at 1, y mode 0, which no match has, so no match passes the
                    // filter below.
                    int target_delta_y = 0;
                    int target_delta_count_y = 0;
                    int be_compared_delta_count_y = 1;
                    int target_delta_y_peak = deltas_y_arr.Length > 0 ? deltas_y_arr[0] : 0;
                    for (int i = 1; i < deltas_y_arr.Length; i++)
                    {
                        if (deltas_y_arr[i] == target_delta_y_peak)
                        {
                            be_compared_delta_count_y++;
                        }
                        else
                        {
                            if (be_compared_delta_count_y > target_delta_count_y)
                            {
                                target_delta_y = target_delta_y_peak;
                                target_delta_count_y = be_compared_delta_count_y;
                            }
                            target_delta_y_peak = deltas_y_arr[i];
                            be_compared_delta_count_y = 1;
                        }
                    }
                    if (be_compared_delta_count_y > target_delta_count_y)
                    {
                        target_delta_y = target_delta_y_peak;
                        target_delta_count_y = be_compared_delta_count_y;
                    }



                    // Second pass: repeats the ratio test on the same matches and keeps those
                    // whose untruncated shift lies within 5 px of the mode on both axes. Only
                    // these feed the sums and point lists. Both branches log the two shift values
                    // to the console, and the rejected branch adds a marker.
                    foreach (var m in knn_matches.Where(x => x.Length > 1))
                    {
                        var m0 = m[0];
                        var m1 = m[1];

                        if (m0.Distance < 0.5 * m1.Distance)
                        {

                            float delta_x = keyPoints1[m0.QueryIdx].Pt.X - keyPoints2[m0.TrainIdx].Pt.X;
                            float delta_y = keyPoints1[m0.QueryIdx].Pt.Y - keyPoints2[m0.TrainIdx].Pt.Y;
                            // The window is inclusive. With target_delta_x 2, a shift of 6.5
                            // passes (2 >= 1.5) but 7.5 fails (2 < 2.5).
                            if (target_delta_x >= (delta_x - 5) && target_delta_x <= (delta_x + 5) && target_delta_y >= (delta_y - 5) && target_delta_y <= (delta_y + 5))
                            {
                                Console.WriteLine("横向距离差：{0} 纵向距离差：{1}", delta_x, delta_y);
                                srcKps.Add(keyPoints1[m0.QueryIdx].Pt);
                                dstKps.Add(keyPoints2[m0.TrainIdx].Pt);
                                good_matches.Add(m0);
                                goodMatches++;
                                sum_delta_x += delta_x;
                                sum_delta_y += delta_y;
                            }
                            else
                            {
                                Console.WriteLine("横向距离差：{0} 纵向距离差：{1} 舍弃", delta_x, delta_y);
                            }

                        }

                    }



                    // If nothing passed, goodMatches is 0 and both averages are NaN (float 0/0).
                    // srcPoints is then empty, so the else branch returns before the averages are
                    // used.
                    float avg_delta_x = sum_delta_x / goodMatches;
                    float avg_delta_y = sum_delta_y / goodMatches;
                    Console.WriteLine("平均横向距离差：{0}  平均纵向距离差：{1}", avg_delta_x, avg_delta_y);

                    

                    Mat h = new Mat();
                    var srcPoints = srcKps.ConvertAll(new Converter<Point2f, Point2d>(Point2fToPoint2d));
                    var dstPoints = dstKps.ConvertAll(new Converter<Point2f, Point2d>(Point2fToPoint2d));
                    Mat img2revised_mat = new Mat();
                    // srcPoints and dstPoints are built in step and have equal counts, so this
                    // holds exactly when at least one match passed the 5 px filter.
                    if (srcPoints.Count > 0 && dstPoints.Count > 0)
                    {
                        int matSrc_offset_x = 0, matSrc_offset_y = 0, matTo_offset_x = 0, matTo_offset_y = 0;
                        // The result h is never used afterwards. The output depends only on
                        // avg_delta_x and avg_delta_y. A homography needs four points, so with
                        // fewer inliers it is skipped.
                        if (srcPoints.Count >= 4)
                            Cv2.FindHomography(srcPoints, dstPoints, HomographyMethods.Ransac, 3, h);
                        int new_width = matSrc.Width, new_height = matSrc.Height;
                        // A shift of zero or less widens the canvas to the left of matSrc, and
                        // matTo at the origin may widen it further. Otherwise matTo is placed at
                        // the shift, and the canvas grows only if matTo extends past matSrc's
                        // width.
                        if (avg_delta_x <= 0)
                        {
                            // Example: avg_delta_x -50, matSrc 400 wide and matTo 300 wide give a
                            // canvas of max(450, 300) = 450 with matSrc starting at x 50. A matSrc
                            // feature at 100 and its matTo partner at 150 then both land on 150.
                            new_width = (int)Math.Max(new_width - avg_delta_x, matTo.Width);
                            matSrc_offset_x = (int)-avg_delta_x;
                        }
                        else
                        {
                            int n = 0;
                            for (; n < dstPoints.Count; n++)
                            {
                                dstPoints[n] = new Point2d(srcPoints[n].X, dstPoints[n].Y);
                            }
                            // Example: avg_delta_x 200.7 puts a 300-wide matTo at x 200 and widens
                            // a 400-wide matSrc canvas to (int)500.7 = 500.
                            matTo_offset_x = (int)avg_delta_x;
                            if ((matTo.Width + avg_delta_x) > new_width)
                                new_width = (int)(matTo.Width + avg_delta_x);
                        }
                        if (avg_delta_y <= 0)
                        {
                            // Same rule on y: a non-positive shift moves matSrc down by its size,
                            // and matTo stays at the top.
                            new_height = (int)Math.Max(new_height - avg_delta_y, matTo.Height);
                            matSrc_offset_y = (int)-avg_delta_y;
                        }
                        else
                        {
                            int n = 0;
                            for (; n < dstPoints.Count; n++)
                            {
                                dstPoints[n] = new Point2d(dstPoints[n].X, srcPoints[n].Y);
                            }
                            matTo_offset_y = (int)avg_delta_y;
                            if ((matTo.Height + avg_delta_y) > new_height)
                                new_height = (int)(matTo.Height + avg_delta_y);
                        }
                        // The canvas has matSrc's type and starts all black, so any area neither
                        // image covers stays black.
                        img2revised_mat = new Mat(new OpenCvSharp.Size(new_width, new_height), matSrc.Type(), Scalar.All(0));
                        Rect img2rect = new Rect(0, 0, matSrc.Width, matSrc.Height);
                        // A clone over the full-size rect is a plain copy of matSrc.
                        Mat img2revised_mcl = matSrc.Clone(img2rect);
                        // RGBA2GRAY needs four-channel input, so both images must have four
                        // channels. The gray image serves as the copy mask: pixels whose gray
                        // value is 0 are not copied, so pure black pixels leave what is already on
                        // the canvas.
                        Mat img2revised_gray = img2revised_mcl.CvtColor(ColorConversionCodes.RGBA2GRAY);
                        // This header shares the canvas memory, so CopyTo into it writes straight
                        // onto img2revised_mat.
                        Mat img2revised_dst = new Mat(img2revised_mat, new Rect(matSrc_offset_x, matSrc_offset_y, matSrc.Width, matSrc.Height));
                        img2revised_mcl.CopyTo(img2revised_dst, img2revised_gray);

                        Rect img3rect = new Rect(0, 0, matTo.Width, matTo.Height);
                        Mat img3revised_mcl = matTo.Clone(img3rect);
                        Mat img3revised_gray = img3revised_mcl.CvtColor(ColorConversionCodes.RGBA2GRAY);
                        // matTo is copied second, so where both images have non-black pixels,
                        // matTo's pixels win in the overlap.
                        Mat img3dst = new Mat(img2revised_mat, new Rect(matTo_offset_x, matTo_offset_y, matTo.Width, matTo.Height));
                        img3revised_mcl.CopyTo(img3dst, img3revised_gray);
                        return img2revised_mat;
                    }
                    else
                    {
                        // No inliers: the result is a copy of matSrc alone, and matTo is dropped.
                        img2revised_mat = matSrc.Clone();
                        return img2revised_mat;
                    }
                }
            }

        }

        /// <summary>
        /// Clears the state shared by MatchPic, MatchPicOneByOne(Mat, Mat) and MatchPicRealtime.
        /// With LastMat null, the next Mat call takes its frame as a fresh canvas, and LastX and
        /// LastY at 0 place that frame at the canvas origin. LastRect keeps its value.
        /// </summary>
        public static void InitMatchPicOneByOne()
        {
            LastMat = null;
            LastX = 0.0;
            LastY = 0.0;

        }

        

        /// <summary>
        /// Runs MatchPic and turns any exception, such as an image without usable matches, into
        /// errorFlag true and a (0, 0) result. Aligned images can also return (0, 0), so callers
        /// must check errorFlag, not the point.
        /// </summary>
        public static System.Drawing.Point MatchPicOneByOne(Bitmap img0, Bitmap img1, out bool errorFlag)
        {
            errorFlag = false;
            try
            {
                return MatchPic(img0, img1);
            }
            catch(Exception)
            {
                errorFlag = true;
            }
            return new System.Drawing.Point(0, 0);
        }

        /// <summary>
        /// Returns the average inlier shift from img1 to img0, measured as the img1 position minus
        /// the img0 position and truncated to int. It also sets LastMat to img0's Mat, which
        /// changes state shared with the stitching methods. It throws when no match gives a shift.
        /// </summary>
        public static System.Drawing.Point MatchPic(Bitmap img0, Bitmap img1)
        {
            // Both bitmaps are turned into new Mats with ToMat from OpenCvSharp.Extensions.
            Mat matTo = img0.ToMat();
            // LastMat holds img1 only long enough to compute keyPoints1, so each shift below is an
            // img1 position minus an img0 position.
            LastMat = img1.ToMat();
            using (Mat descriptors1 = new Mat(), descriptors2 = new Mat())
            {
                KeyPoint[] keyPoints1, keyPoints2;
                using (ORB orb = ORB.Create(800, 1.2f, 8, 31, 0, 2, ORBScoreType.Harris, 31))
                {
                    orb.DetectAndCompute(LastMat, null, out keyPoints1, descriptors1, useProvidedKeypoints: false);
                    orb.DetectAndCompute(matTo, null, out keyPoints2, descriptors2, useProvidedKeypoints: false);
                    // From here LastMat is img0's Mat, so a following MatchPicOneByOne(Mat, Mat)
                    // or MatchPicRealtime call matches its frame against img0.
                    LastMat = matTo;
                }

                using (BFMatcher bfm = new BFMatcher(NormTypes.Hamming, false))
                {
                    // No check for empty descriptors here. An image without key points is rejected
                    // by KnnMatch, as noted in MatchPicBySift, and the exception goes to the
                    // caller.
                    var knn_matches = bfm.KnnMatch(descriptors1, descriptors2, 2);
                    List<Point2f> srcKps = new List<Point2f>();
                    List<Point2f> dstKps = new List<Point2f>();
                    List<DMatch> good_matches = new List<DMatch>();

                    List<int> deltas_x = new List<int>();
                    List<int> deltas_y = new List<int>();
                    float sum_delta_x = 0f;
                    float sum_delta_y = 0f;
                    int goodMatches = 0;
                    foreach (var m in knn_matches.Where(x => x.Length > 1))
                    {
                        var m0 = m[0];
                        var m1 = m[1];

                        if (m0.Distance < 0.5 * m1.Distance)
                        {

                            float delta_x = keyPoints1[m0.QueryIdx].Pt.X - keyPoints2[m0.TrainIdx].Pt.X;
                            float delta_y = keyPoints1[m0.QueryIdx].Pt.Y - keyPoints2[m0.TrainIdx].Pt.Y;
                            deltas_x.Add((int)delta_x);
                            deltas_y.Add((int)delta_y);
                        }
                        
                    }
                    int[] deltas_x_arr = deltas_x.ToArray();
                    int[] deltas_y_arr = deltas_y.ToArray();
                    Array.Sort(deltas_x_arr);
                    Array.Sort(deltas_y_arr);

                    int target_delta_x = 0;
                    int target_delta_count_x = 0;
                    int be_compared_delta_count_x = 1;
                    // Index 0 throws IndexOutOfRangeException when no match passed the ratio test,
                    // so this method fails where MatchPicBySift would use a mode of 0.
                    int target_delta_x_peak = deltas_x_arr[0];
                    for (int i = 1; i < deltas_x_arr.Length; i++)
                    {
                        if (deltas_x_arr[i] == target_delta_x_peak)
                        {
                            be_compared_delta_count_x++;
                        }
                        else
                        {
                            if (be_compared_delta_count_x > target_delta_count_x)
                            {
                                target_delta_x = target_delta_x_peak;
                                target_delta_count_x = be_compared_delta_count_x;
                            }
                            target_delta_x_peak = deltas_x_arr[i];
                            be_compared_delta_count_x = 1;
                        }
                    }
                    if (be_compared_delta_count_x > target_delta_count_x)
                    {
                        target_delta_x = target_delta_x_peak;
                        target_delta_count_x = be_compared_delta_count_x;
                    }


                    int target_delta_y = 0;
                    int target_delta_count_y = 0;
                    int be_compared_delta_count_y = 1;
                    int target_delta_y_peak = deltas_y_arr[0];
                    for (int i = 1; i < deltas_y_arr.Length; i++)
                    {
                        if (deltas_y_arr[i] == target_delta_y_peak)
                        {
                            be_compared_delta_count_y++;
                        }
                        else
                        {
                            if (be_compared_delta_count_y > target_delta_count_y)
                            {
                                target_delta_y = target_delta_y_peak;
                                target_delta_count_y = be_compared_delta_count_y;
                            }
                            target_delta_y_peak = deltas_y_arr[i];
                            be_compared_delta_count_y = 1;
                        }
                    }
                    if (be_compared_delta_count_y > target_delta_count_y)
                    {
                        target_delta_y = target_delta_y_peak;
                        target_delta_count_y = be_compared_delta_count_y;
                    }



                    foreach (var m in knn_matches.Where(x => x.Length > 1))
                    {
                        var m0 = m[0];
                        var m1 = m[1];

                        if (m0.Distance < 0.5 * m1.Distance)
                        {

                            float delta_x = keyPoints1[m0.QueryIdx].Pt.X - keyPoints2[m0.TrainIdx].Pt.X;
                            float delta_y = keyPoints1[m0.QueryIdx].Pt.Y - keyPoints2[m0.TrainIdx].Pt.Y;
                            // The same inclusive 5 px window on both axes as in MatchPicBySift.
                            if (target_delta_x >= (delta_x - 5) && target_delta_x <= (delta_x + 5) && target_delta_y >= (delta_y - 5) && target_delta_y <= (delta_y + 5))
                            {
                                Console.WriteLine("横向距离差：{0} 纵向距离差：{1}", delta_x, delta_y);
                                srcKps.Add(keyPoints1[m0.QueryIdx].Pt);
                                dstKps.Add(keyPoints2[m0.TrainIdx].Pt);
                                good_matches.Add(m0);
                                goodMatches++;
                                sum_delta_x += delta_x;
                                sum_delta_y += delta_y;
                            }
                            else
                            {
                                Console.WriteLine("横向距离差：{0} 纵向距离差：{1} 舍弃", delta_x, delta_y);
                            }
                            
                        }

                    }
                    
                    
                    // With zero inliers there is no shift, so this throws, as an empty match list
                    // does above, and MatchPicOneByOne reports it through errorFlag.
                    if (goodMatches == 0)
                        throw new InvalidOperationException("No match agrees with the modal shift.");
                    // The casts truncate toward zero: averages of 12.8 and -3.6 return (12, -3).
                    return new System.Drawing.Point((int)(sum_delta_x / goodMatches), (int)(sum_delta_y / goodMatches));
                }
            }

        }

        /// <summary>
        /// Same stitching as MatchPicRealtime(Mat, Mat), but without recording LastRect and without
        /// rollback on errors. A frame that matches nothing starts a new canvas here, where
        /// MatchPicRealtime throws.
        /// </summary>
        public static Mat MatchPicOneByOne(Mat matNew, Mat matBig)
        {
            // First frame of a sequence: it becomes the reference for the next call and, as a
            // copy, the first canvas. The next call assumes this frame sits at 0, 0, which is
            // where InitMatchPicOneByOne leaves LastX and LastY.
            if (LastMat == null)
            {
                LastMat = matNew;
                return matNew.Clone();
            }
            
            using (Mat descriptors1 = new Mat(), descriptors2 = new Mat())
            {
                KeyPoint[] keyPoints1, keyPoints2;
                using (ORB orb = ORB.Create(800, 1.2f, 8, 31, 0, 2, ORBScoreType.Harris, 31))
                {
                    // keyPoints1 come from the previous frame and keyPoints2 from matNew, so each
                    // shift is the previous position minus the new position.
                    orb.DetectAndCompute(LastMat, null, out keyPoints1, descriptors1, useProvidedKeypoints: false);
                    orb.DetectAndCompute(matNew, null, out keyPoints2, descriptors2, useProvidedKeypoints: false);
                    // LastMat now points to the caller's matNew object, not a copy, so it must
                    // stay valid until the next call matches against it. It is set before
                    // matching, so a later exception still moves the reference on.
                    LastMat = matNew;
                }
                
                using (BFMatcher bfm = new BFMatcher(NormTypes.Hamming, false))
                {
                    // An image without key points has no descriptors, which KnnMatch rejects,
                    // so it matches nothing.
                    var knn_matches = descriptors2.Empty() ? new DMatch[0][] : bfm.KnnMatch(descriptors1, descriptors2, 2);
                    List<Point2f> srcKps = new List<Point2f>();
                    List<Point2f> dstKps = new List<Point2f>();
                    List<DMatch> good_matches = new List<DMatch>();

                    List<int> deltas_x = new List<int>();
                    List<int> deltas_y = new List<int>();
                    float sum_delta_x = 0f;
                    float sum_delta_y = 0f;
                    int goodMatches = 0;
                    foreach (var m in knn_matches.Where(x => x.Length > 1))
                    {
                        var m0 = m[0];
                        var m1 = m[1];

                        if (m0.Distance < 0.5 * m1.Distance)
                        {

                            float delta_x = keyPoints1[m0.QueryIdx].Pt.X - keyPoints2[m0.TrainIdx].Pt.X;
                            float delta_y = keyPoints1[m0.QueryIdx].Pt.Y - keyPoints2[m0.TrainIdx].Pt.Y;
                            deltas_x.Add((int)delta_x);
                            deltas_y.Add((int)delta_y);
                        }

                    }
                    int[] deltas_x_arr = deltas_x.ToArray();
                    int[] deltas_y_arr = deltas_y.ToArray();
                    Array.Sort(deltas_x_arr);
                    Array.Sort(deltas_y_arr);

                    int target_delta_x = 0;
                    int target_delta_count_x = 0;
                    int be_compared_delta_count_x = 1;
                    int target_delta_x_peak = deltas_x_arr.Length > 0 ? deltas_x_arr[0] : 0;
                    for (int i = 1; i < deltas_x_arr.Length; i++)
                    {
                        if (deltas_x_arr[i] == target_delta_x_peak)
                        {
                            be_compared_delta_count_x++;
                        }
                        else
                        {
                            if (be_compared_delta_count_x > target_delta_count_x)
                            {
                                target_delta_x = target_delta_x_peak;
                                target_delta_count_x = be_compared_delta_count_x;
                            }
                            target_delta_x_peak = deltas_x_arr[i];
                            be_compared_delta_count_x = 1;
                        }
                    }
                    if (be_compared_delta_count_x > target_delta_count_x)
                    {
                        target_delta_x = target_delta_x_peak;
                        target_delta_count_x = be_compared_delta_count_x;
                    }


                    int target_delta_y = 0;
                    int target_delta_count_y = 0;
                    int be_compared_delta_count_y = 1;
                    int target_delta_y_peak = deltas_y_arr.Length > 0 ? deltas_y_arr[0] : 0;
                    for (int i = 1; i < deltas_y_arr.Length; i++)
                    {
                        if (deltas_y_arr[i] == target_delta_y_peak)
                        {
                            be_compared_delta_count_y++;
                        }
                        else
                        {
                            if (be_compared_delta_count_y > target_delta_count_y)
                            {
                                target_delta_y = target_delta_y_peak;
                                target_delta_count_y = be_compared_delta_count_y;
                            }
                            target_delta_y_peak = deltas_y_arr[i];
                            be_compared_delta_count_y = 1;
                        }
                    }
                    if (be_compared_delta_count_y > target_delta_count_y)
                    {
                        target_delta_y = target_delta_y_peak;
                        target_delta_count_y = be_compared_delta_count_y;
                    }



                    foreach (var m in knn_matches.Where(x => x.Length > 1))
                    {
                        var m0 = m[0];
                        var m1 = m[1];

                        if (m0.Distance < 0.5 * m1.Distance)
                        {

                            float delta_x = keyPoints1[m0.QueryIdx].Pt.X - keyPoints2[m0.TrainIdx].Pt.X;
                            float delta_y = keyPoints1[m0.QueryIdx].Pt.Y - keyPoints2[m0.TrainIdx].Pt.Y;
                            if (target_delta_x >= (delta_x - 5) && target_delta_x <= (delta_x + 5) && target_delta_y >= (delta_y - 5) && target_delta_y <= (delta_y + 5))
                            {
                                Console.WriteLine("横向距离差：{0} 纵向距离差：{1}", delta_x, delta_y);
                                srcKps.Add(keyPoints1[m0.QueryIdx].Pt);
                                dstKps.Add(keyPoints2[m0.TrainIdx].Pt);
                                good_matches.Add(m0);
                                goodMatches++;
                                sum_delta_x += delta_x;
                                sum_delta_y += delta_y;
                            }
                            else
                            {
                                Console.WriteLine("横向距离差：{0} 纵向距离差：{1} 舍弃", delta_x, delta_y);
                            }

                        }

                    }

                    // When no match survives the 5 px filter, the total restarts at 0. See the note
                    // in MatchPicRealtime.
                    LastX = goodMatches > 0 ? LastX + sum_delta_x / goodMatches : 0;
                    LastY = goodMatches > 0 ? LastY + sum_delta_y / goodMatches : 0;

                    // Only the counts of these lists are used below. The layout comes from LastX
                    // and LastY.
                    var srcPoints = srcKps.ConvertAll(new Converter<Point2f, Point2d>(Point2fToPoint2d));
                    var dstPoints = dstKps.ConvertAll(new Converter<Point2f, Point2d>(Point2fToPoint2d));
                    Mat img2revised_mat = new Mat();
                    if (srcPoints.Count > 0 && dstPoints.Count > 0)
                    {
                        int matSrc_offset_x = 0, matSrc_offset_y = 0, matTo_offset_x = 0, matTo_offset_y = 0;
                        // LastX and LastY hold where the newest frame sits on the canvas. Starting
                        // from matBig's size, each axis either grows the canvas toward a negative
                        // offset or places matNew inside the canvas or past its right or bottom
                        // edge.
                        int new_width = matBig.Width, new_height = matBig.Height;
                        // Negative offset: matNew would start left of the canvas, so the canvas
                        // widens by -LastX, matBig shifts right by that much, matNew goes to x 0,
                        // and LastX becomes 0 to match. With matBig 500 wide and LastX -30.4, the
                        // width is (int)530.4 = 530 and matBig starts at x 30.
                        if (LastX <= 0)
                        {
                            new_width = (int)(new_width - LastX);
                            matSrc_offset_x = (int)-LastX;
                            matTo_offset_x = 0;
                            LastX = 0;

                        }
                        else
                        {
                            // Positive offset: matBig stays at x 0 and matNew goes to x LastX, and
                            // the canvas widens only if the frame runs past matBig. LastX 250.6
                            // with a 400-wide frame on a 500-wide canvas gives max(650.6, 500),
                            // truncated to 650.
                            new_width = (int)Math.Max(LastX + matNew.Width, matBig.Width);
                            matTo_offset_x = (int)(LastX);
                        }
                        // The y axis follows the same two cases as x, keyed on LastY.
                        if (LastY <= 0)
                        {
                            new_height = (int)(new_height - LastY);
                            matSrc_offset_y = (int)-LastY;
                            matTo_offset_y = 0;
                            LastY = 0;
                        }
                        else
                        {
                            matTo_offset_y = (int)(LastY);
                            new_height = (int)Math.Max(matBig.Height, matNew.Height + LastY);
                        }
                        // The new black canvas has matNew's type and the size worked out above.
                        img2revised_mat = new Mat(new OpenCvSharp.Size(new_width, new_height), matNew.Type(), Scalar.All(0));
                        Mat img2revised_mcl = matNew.Clone();
                        Mat img2revised_gray = img2revised_mcl.CvtColor(ColorConversionCodes.RGBA2GRAY);
                        // matNew goes down first at its offset, and its gray mask skips pure black
                        // pixels.
                        Mat img2revised_dst = new Mat(img2revised_mat, new Rect(matTo_offset_x, matTo_offset_y, matNew.Width, matNew.Height));
                        img2revised_mcl.CopyTo(img2revised_dst, img2revised_gray);

                        // matBig is pasted after matNew, so in the overlap the existing canvas's
                        // non-black pixels cover the new frame. matNew shows only where matBig is
                        // black or absent.
                        Mat img3revised_mcl = matBig.Clone();
                        Mat img3revised_gray = img3revised_mcl.CvtColor(ColorConversionCodes.RGBA2GRAY);
                        Mat img3dst = new Mat(img2revised_mat, new Rect(matSrc_offset_x, matSrc_offset_y, matBig.Width, matBig.Height));
                        img3revised_mcl.CopyTo(img3dst, img3revised_gray);
                        return img2revised_mat;
                    }
                    else
                    {
                        // No inlier: matNew alone becomes the new canvas, and LastX and LastY,
                        // already set to 0 above, place it at the origin.
                        img2revised_mat = matNew.Clone();
                        return img2revised_mat;
                    }
                }
            }

        }

        /// <summary>
        /// Runs MatchPicRealtime(Mat, Mat) with matSrc as the new frame and matTo as the canvas. On
        /// success it returns the stitched canvas and frees the copy made up front. On any
        /// exception it restores LastMat, sets errorFlag and returns that copy of matSrc. rect is
        /// read from LastRect either way, so after a failure it holds a value from an earlier call.
        /// </summary>
        public static Mat MatchPicRealtime(Mat matSrc, Mat matTo, out bool errorFlag, out Rect rect)
        {
            errorFlag = false;
            // The fallback result is made before the attempt, so a failure still has something to
            // return.
            Mat mat = matSrc.Clone();
            try
            {
                // Only LastMat is saved, since the inner call replaces it before matching.
                BackupMat = LastMat;
                Mat stitched = MatchPicRealtime(matSrc, matTo);
                mat.Dispose();
                mat = stitched;
            }
            catch(Exception)
            {
                // With LastMat restored, the next frame is matched against the frame before the
                // failed one.
                LastMat = BackupMat;
                errorFlag = true;
            }
            rect = LastRect;
            return mat;
        }

        /// <summary>
        /// Grows matBig by one frame and records in LastRect where the frame lands. It throws when
        /// either frame has no descriptors or no match passes the ratio test, and the wrapper above
        /// catches this.
        /// </summary>
        public static Mat MatchPicRealtime(Mat matNew, Mat matBig)
        {
            if (LastMat == null)
            {
                LastMat = matNew;
                // First frame: LastRect is not recorded for it.
                return matNew.Clone();
            }

            using (Mat descriptors1 = new Mat(), descriptors2 = new Mat())
            {
                KeyPoint[] keyPoints1, keyPoints2;
                using (ORB orb = ORB.Create(800, 1.2f, 8, 31, 0, 2, ORBScoreType.Harris, 31))
                {
                    orb.DetectAndCompute(LastMat, null, out keyPoints1, descriptors1, useProvidedKeypoints: false);
                    orb.DetectAndCompute(matNew, null, out keyPoints2, descriptors2, useProvidedKeypoints: false);
                    // LastMat is replaced before any matching, which is why the wrapper keeps
                    // BackupMat.
                    LastMat = matNew;
                }

                using (BFMatcher bfm = new BFMatcher(NormTypes.Hamming, false))
                {
                    // Without an empty check, a frame with no key points makes this call fail,
                    // which the wrapper reports as an error.
                    var knn_matches = bfm.KnnMatch(descriptors1, descriptors2, 2);
                    List<Point2f> srcKps = new List<Point2f>();
                    List<Point2f> dstKps = new List<Point2f>();
                    List<DMatch> good_matches = new List<DMatch>();

                    List<int> deltas_x = new List<int>();
                    List<int> deltas_y = new List<int>();
                    float sum_delta_x = 0f;
                    float sum_delta_y = 0f;
                    int goodMatches = 0;
                    foreach (var m in knn_matches.Where(x => x.Length > 1))
                    {
                        var m0 = m[0];
                        var m1 = m[1];

                        if (m0.Distance < 0.5 * m1.Distance)
                        {

                            float delta_x = keyPoints1[m0.QueryIdx].Pt.X - keyPoints2[m0.TrainIdx].Pt.X;
                            float delta_y = keyPoints1[m0.QueryIdx].Pt.Y - keyPoints2[m0.TrainIdx].Pt.Y;
                            deltas_x.Add((int)delta_x);
                            deltas_y.Add((int)delta_y);
                        }

                    }
                    int[] deltas_x_arr = deltas_x.ToArray();
                    int[] deltas_y_arr = deltas_y.ToArray();
                    Array.Sort(deltas_x_arr);
                    Array.Sort(deltas_y_arr);

                    int target_delta_x = 0;
                    int target_delta_count_x = 0;
                    int be_compared_delta_count_x = 1;
                    // Index 0 throws when no match passed the ratio test, so the frame fails
                    // through the wrapper instead of starting a new canvas.
                    int target_delta_x_peak = deltas_x_arr[0];
                    for (int i = 1; i < deltas_x_arr.Length; i++)
                    {
                        if (deltas_x_arr[i] == target_delta_x_peak)
                        {
                            be_compared_delta_count_x++;
                        }
                        else
                        {
                            if (be_compared_delta_count_x > target_delta_count_x)
                            {
                                target_delta_x = target_delta_x_peak;
                                target_delta_count_x = be_compared_delta_count_x;
                            }
                            target_delta_x_peak = deltas_x_arr[i];
                            be_compared_delta_count_x = 1;
                        }
                    }
                    if (be_compared_delta_count_x > target_delta_count_x)
                    {
                        target_delta_x = target_delta_x_peak;
                        target_delta_count_x = be_compared_delta_count_x;
                    }


                    int target_delta_y = 0;
                    int target_delta_count_y = 0;
                    int be_compared_delta_count_y = 1;
                    int target_delta_y_peak = deltas_y_arr[0];
                    for (int i = 1; i < deltas_y_arr.Length; i++)
                    {
                        if (deltas_y_arr[i] == target_delta_y_peak)
                        {
                            be_compared_delta_count_y++;
                        }
                        else
                        {
                            if (be_compared_delta_count_y > target_delta_count_y)
                            {
                                target_delta_y = target_delta_y_peak;
                                target_delta_count_y = be_compared_delta_count_y;
                            }
                            target_delta_y_peak = deltas_y_arr[i];
                            be_compared_delta_count_y = 1;
                        }
                    }
                    if (be_compared_delta_count_y > target_delta_count_y)
                    {
                        target_delta_y = target_delta_y_peak;
                        target_delta_count_y = be_compared_delta_count_y;
                    }



                    foreach (var m in knn_matches.Where(x => x.Length > 1))
                    {
                        var m0 = m[0];
                        var m1 = m[1];

                        if (m0.Distance < 0.5 * m1.Distance)
                        {

                            float delta_x = keyPoints1[m0.QueryIdx].Pt.X - keyPoints2[m0.TrainIdx].Pt.X;
                            float delta_y = keyPoints1[m0.QueryIdx].Pt.Y - keyPoints2[m0.TrainIdx].Pt.Y;
                            // Inliers lie within 5 px of both modes, as in the other methods.
                            if (target_delta_x >= (delta_x - 5) && target_delta_x <= (delta_x + 5) && target_delta_y >= (delta_y - 5) && target_delta_y <= (delta_y + 5))
                            {
                                Console.WriteLine("横向距离差：{0} 纵向距离差：{1}", delta_x, delta_y);
                                srcKps.Add(keyPoints1[m0.QueryIdx].Pt);
                                dstKps.Add(keyPoints2[m0.TrainIdx].Pt);
                                good_matches.Add(m0);
                                goodMatches++;
                                sum_delta_x += delta_x;
                                sum_delta_y += delta_y;
                            }
                            else
                            {
                                Console.WriteLine("横向距离差：{0} 纵向距离差：{1} 舍弃", delta_x, delta_y);
                            }

                        }

                    }

                    // LastX and LastY keep a running total of the average shift since the last
                    // reset. With goodMatches at 0 there is no shift, and the new frame is returned
                    // below as a canvas of its own, so the total restarts at 0, where that frame
                    // lies.
                    LastX = goodMatches > 0 ? LastX + sum_delta_x / goodMatches : 0;
                    LastY = goodMatches > 0 ? LastY + sum_delta_y / goodMatches : 0;

                    var srcPoints = srcKps.ConvertAll(new Converter<Point2f, Point2d>(Point2fToPoint2d));
                    var dstPoints = dstKps.ConvertAll(new Converter<Point2f, Point2d>(Point2fToPoint2d));
                    Mat img2revised_mat = new Mat();
                    if (srcPoints.Count > 0 && dstPoints.Count > 0)
                    {
                        int matSrc_offset_x = 0, matSrc_offset_y = 0, matTo_offset_x = 0, matTo_offset_y = 0;
                        int new_width = matBig.Width, new_height = matBig.Height;
                        // Same offset rules as MatchPicOneByOne(Mat, Mat). Afterwards LastX and
                        // LastY give the new frame's top-left corner on the returned canvas.
                        if (LastX <= 0)
                        {
                            new_width = (int)(new_width - LastX);
                            matSrc_offset_x = (int)-LastX;
                            matTo_offset_x = 0;
                            LastX = 0;

                        }
                        else
                        {
                            new_width = (int)Math.Max(LastX + matNew.Width, matBig.Width);
                            matTo_offset_x = (int)(LastX);
                        }
                        if (LastY <= 0)
                        {
                            new_height = (int)(new_height - LastY);
                            matSrc_offset_y = (int)-LastY;
                            matTo_offset_y = 0;
                            LastY = 0;
                        }
                        else
                        {
                            matTo_offset_y = (int)(LastY);
                            new_height = (int)Math.Max(matBig.Height, matNew.Height + LastY);
                        }
                        img2revised_mat = new Mat(new OpenCvSharp.Size(new_width, new_height), matNew.Type(), Scalar.All(0));
                        Mat img2revised_mcl = matNew.Clone();
                        Mat img2revised_gray = img2revised_mcl.CvtColor(ColorConversionCodes.RGBA2GRAY);
                        Mat img2revised_dst = new Mat(img2revised_mat, new Rect(matTo_offset_x, matTo_offset_y, matNew.Width, matNew.Height));
                        img2revised_mcl.CopyTo(img2revised_dst, img2revised_gray);

                        Mat img3revised_mcl = matBig.Clone();
                        Mat img3revised_gray = img3revised_mcl.CvtColor(ColorConversionCodes.RGBA2GRAY);
                        Mat img3dst = new Mat(img2revised_mat, new Rect(matSrc_offset_x, matSrc_offset_y, matBig.Width, matBig.Height));
                        // matBig is pasted second, so it covers the new frame where both are
                        // non-black.
                        img3revised_mcl.CopyTo(img3dst, img3revised_gray);
                        // This is the new frame's rectangle on the returned canvas. A 400 by 300
                        // frame at LastX 250.6 and LastY 0 gives (250, 0, 400, 300).
                        LastRect = new Rect(matTo_offset_x, matTo_offset_y, matNew.Width, matNew.Height);
                        return img2revised_mat;
                    }
                    else
                    {
                        // No inlier: matNew becomes the canvas alone, and LastRect keeps its
                        // earlier value.
                        img2revised_mat = matNew.Clone();
                        return img2revised_mat;
                    }
                }
            }

        }
    }
}
