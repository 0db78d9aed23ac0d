/*
 * Aligns two overlapping images by ORB feature matching, then either stitches them onto one canvas
 * or returns their relative shift. Both matching methods detect ORB keypoints, pair binary
 * descriptors with a brute-force Hamming two-nearest search and a 0.90 ratio test, and find the
 * most frequent whole-pixel offset on each axis. They keep the matches within 5 pixels of those
 * offsets on both axes and average them into one shift. MatchPicBySift pastes both images onto a
 * canvas using that shift. MatchOneBySift returns the shift as a point, can match only the
 * expected overlap strips, and falls back to MatchByAccordDotNet, which hands bitmap copies to the
 * VisualMath library. The Cut overloads crop a bitmap by rectangle or by a fraction of one side.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using VisualMath;

namespace PaintDotNet.Adjust
{
    public partial class AdjustIntent
    {
        /// <summary>
        /// 图形ORB特征匹配并拼接
        /// </summary>
        /// <param name="matSrc">原始图形</param>
        /// <param name="matTo">查找的图形</param>
        public static Mat MatchPicBySift(Mat matSrc, Mat matTo, out bool errorFlag, ref KeyPoint[] keyPointsSrc, ref Mat matSrcRet, ref KeyPoint[] keyPointsTo, ref Mat matToRet, int orbCount1)
        {
            // Stays an empty Mat when matching fails before the canvas is built, so callers must
            // check errorFlag rather than the returned Mat alone.
            Mat result = new Mat();
            errorFlag = false;
            try
            {
                // orbCount1 scales the keypoint cap, so 3 allows at most 300 keypoints. The other
                // arguments are scale factor 1.2, 8 pyramid levels, edge threshold 31, first level
                // 0, WTA_K 2 and Harris scoring. The descriptors are binary, which is why the
                // matcher below uses the Hamming norm.
                using (ORB orb = ORB.Create(orbCount1 * 100, 1.2f, 8, 31, 0, 2, ORBScoreType.Harris))
                {
                    // Detection runs only when the caller passes null, and the results are written
                    // back through ref, so repeated calls on the same image can reuse them.
                    // Keypoints and descriptors must come from the same call, because QueryIdx and
                    // TrainIdx index the keypoint arrays by descriptor row.
                    if (keyPointsSrc == null || matSrcRet == null)
                    {
                        matSrcRet = new Mat();
                        orb.DetectAndCompute(matSrc, null, out keyPointsSrc, matSrcRet);
                    }

                    if (keyPointsTo == null || matToRet == null)
                    {
                        matToRet = new Mat();
                        orb.DetectAndCompute(matTo, null, out keyPointsTo, matToRet);
                    }
                }
                // Cross-checking is off so that KnnMatch can return two candidates for each query.
                using (BFMatcher matcher = new BFMatcher(NormTypes.Hamming, false))
                {
                    // Each row holds the two nearest target descriptors for one source descriptor.
                    // A row can hold fewer than two when the target has too few descriptors, and
                    // the Where filters below skip such rows.
                    DMatch[][] matches = matcher.KnnMatch(matSrcRet, matToRet, 2);

                    List<Point2f> list = new List<Point2f>();
                    List<Point2f> list2 = new List<Point2f>();
                    List<DMatch> list3 = new List<DMatch>();
                    List<int> XList = new List<int>();
                    List<int> YList = new List<int>();

                    // A match is kept only if the best distance is below 0.90 times the second
                    // best. With a second best of 50, a best of 40 passes (40 < 45) and a best of
                    // 46 fails.
                    double ratio = 0.90;
                    float sumX = 0;
                    float sumY = 0;
                    int Xcount = 0;
                    foreach (var item in matches.Where(x => x.Length > 1))
                    {
                        if (item[0].Distance < ratio * item[1].Distance)
                        {
                            // The offset is the source position minus the target position. A
                            // feature at x 820 in the source and x 20 in the target gives 800.
                            var tt_distance_x = keyPointsSrc[item[0].QueryIdx].Pt.X - keyPointsTo[item[0].TrainIdx].Pt.X;
                            var tt_distance_y = keyPointsSrc[item[0].QueryIdx].Pt.Y - keyPointsTo[item[0].TrainIdx].Pt.Y;

                            // Truncating to int buckets nearby offsets together for the mode
                            // count. Truncation goes toward zero, so 3.7 becomes 3 and -0.5
                            // becomes 0.
                            XList.Add((int)tt_distance_x);
                            YList.Add((int)tt_distance_y);
                        }
                    }
                    var xArray = XList.ToArray();
                    var yArray = YList.ToArray();
                    Array.Sort(xArray);
                    Array.Sort(yArray);

                    // Reading element 0 throws when no match passed the ratio test. The catch then
                    // sets errorFlag and the empty result is returned.
                    int runValueX = xArray[0];
                    int modeX = 0;
                    int runLengthX = 1, modeCountX = 0;

                    // Finds the mode of the truncated X offsets by run-length counting over the
                    // sorted array. A tie keeps the earlier, smaller value because the comparison
                    // is strict. For example, {-3,-3,7,7,7} gives modeX 7 with modeCountX 3.
                    for (int i = 1; i < xArray.Length; i++)
                    {
                        if (xArray[i] == runValueX) runLengthX++;
                        else
                        {
                            if (runLengthX > modeCountX)
                            {
                                modeX = runValueX;
                                modeCountX = runLengthX;
                            }
                            runValueX = xArray[i];
                            runLengthX = 1;
                        }
                    }
                    if (runLengthX > modeCountX)
                    {
                        modeX = runValueX;
                        modeCountX = runLengthX;
                    }

                    // The Y mode is found independently of the X mode, so the two modes may come
                    // from different matches.
                    int runValueY = yArray[0];
                    int modeY = 0;
                    int runLengthY = 1, modeCountY = 0;
                    for (int i = 1; i < yArray.Length; i++)
                    {
                        if (yArray[i] == runValueY) runLengthY++;
                        else
                        {
                            if (runLengthY > modeCountY)
                            {
                                modeY = runValueY;
                                modeCountY = runLengthY;
                            }
                            runValueY = yArray[i];
                            runLengthY = 1;
                        }
                    }
                    if (runLengthY > modeCountY)
                    {
                        modeY = runValueY;
                        modeCountY = runLengthY;
                    }

                    // This second pass recomputes the float offsets and keeps a match only if both
                    // offsets lie within 5 pixels of the modes. With modeX 800, dx values from
                    // 795.0 to 805.0 are accepted.
                    foreach (var item in matches.Where(x => x.Length > 1))
                    {
                        if (item[0].Distance < ratio * item[1].Distance)
                        {
                            var tt_distance_x = keyPointsSrc[item[0].QueryIdx].Pt.X - keyPointsTo[item[0].TrainIdx].Pt.X;
                            var tt_distance_y = keyPointsSrc[item[0].QueryIdx].Pt.Y - keyPointsTo[item[0].TrainIdx].Pt.Y;
                            if (modeX >= (tt_distance_x - 5) && modeX <= (tt_distance_x + 5)
                                && modeY >= (tt_distance_y - 5) && modeY <= (tt_distance_y + 5))
                            {
                                Console.WriteLine(string.Format("横向距离差：{0} 纵向距离差：{1}", tt_distance_x, tt_distance_y));
                                list.Add(keyPointsSrc[item[0].QueryIdx].Pt);
                                list2.Add(keyPointsTo[item[0].TrainIdx].Pt);
                                list3.Add(item[0]);
                                Xcount++;
                                sumX += tt_distance_x;
                                sumY += tt_distance_y;
                            }
                            else
                            {
                                Console.WriteLine(string.Format("横向距离差：{0} 纵向距离差：{1} 舍弃", tt_distance_x, tt_distance_y));
                            }
                        }
                    }
                    // Averages the inlier float offsets. If no match fits both windows, Xcount is
                    // 0 and these become NaN, but the empty point lists then send control to the
                    // clone branch below.
                    var modx = sumX / Xcount;
                    var mody = sumY / Xcount;
                    Console.WriteLine(string.Format("平均横向距离差：{0}  平均纵向距离差：{1}", modx, mody));

                    var m_points1 = list.ConvertAll(z => new Point2d(z.X, z.Y));
                    var m_points2 = list2.ConvertAll(z => new Point2d(z.X, z.Y));
                    Mat output = new Mat();
                    if (m_points1.Count() > 0 && m_points2.Count() > 0)
                    {
                        int tempX = 0;
                        int tempY = 0;
                        int tempToX = 0;
                        int tempToY = 0;
                        // The estimated homography goes to output and is not used afterwards.
                        // Placement relies only on the mean shift modx and mody. It needs four
                        // points, so with fewer inliers it is skipped.
                        if (m_points1.Count() >= 4)
                            Cv2.FindHomography(m_points1, m_points2, HomographyMethods.Ransac, 3, output);
                        var videoWidth = matSrc.Width;
                        var videoHeight = matSrc.Height;
                        // The offset is src minus to. A non-positive modx means the target sits to
                        // the right, so the canvas widens by -modx and the source is drawn at
                        // tempX. For example, width 1000 and modx -300 give a canvas 1300 wide
                        // with the source at x 300, or as wide as the target if that is wider.
                        if (modx <= 0)
                        {
                            videoWidth = (int)Math.Max(videoWidth - modx, matTo.Width);
                            tempX = (int)-modx;
                        }
                        else
                        {
                            for (var j = 0; j < m_points2.Count(); j++)
                            {
                                m_points2[j] = new Point2d(m_points1[j].X, m_points2[j].Y);
                            }
                            // With a positive modx the source stays at x 0 and the target is drawn
                            // at x modx. A target feature at x_t then lands at x_t + modx, which
                            // equals its source x_s. With modx 800 and a target 1000 wide, the
                            // canvas becomes 1800 wide.
                            tempToX = (int)(modx);
                            if ((matTo.Width + modx) > videoWidth)
                                videoWidth = (int)(matTo.Width + modx);
                        }
                        // The vertical placement mirrors the horizontal one, using mody, tempY and
                        // tempToY.
                        if (mody <= 0)
                        {
                            videoHeight = (int)Math.Max(videoHeight - mody, matTo.Height);
                            tempY = (int)-mody;
                        }
                        else
                        {
                            for (var j = 0; j < m_points2.Count(); j++)
                            {
                                m_points2[j] = new Point2d(m_points2[j].X, m_points1[j].Y);
                            }
                            tempToY = (int)mody;
                            if ((matTo.Height + mody) > videoHeight)
                                videoHeight = (int)(matTo.Height + mody);
                        }
                        // The canvas starts black and takes the source's type. The target must
                        // have the same type for its CopyTo into the canvas.
                        result = new Mat(new OpenCvSharp.Size(videoWidth, videoHeight), matSrc.Type(), Scalar.All(0));
                        var ModelRect = new Rect(0, 0, matSrc.Width, matSrc.Height);
                        var ModelPhoto = matSrc.Clone(ModelRect);
                        // The gray image serves as the copy mask, so only pixels whose gray value
                        // is nonzero are copied and black pixels never overwrite the canvas.
                        // RGBA2GRAY needs four-channel input; any other input makes CvtColor
                        // throw, which ends in the catch.
                        var ModelPhotoClip = ModelPhoto.CvtColor(ColorConversionCodes.RGBA2GRAY);
                        // This sub-Mat shares memory with result, so CopyTo into it draws directly
                        // onto the canvas.
                        Mat module = new Mat(result, new Rect(tempX, tempY, matSrc.Width, matSrc.Height));
                        ModelPhoto.CopyTo(module, ModelPhotoClip);
                        var ModelRect2 = new Rect(0, 0, matTo.Width, matTo.Height);
                        var ModelPhoto2 = matTo.Clone(ModelRect2);
                        var ModelPhotoClip2 = ModelPhoto2.CvtColor(ColorConversionCodes.RGBA2GRAY);
                        // The target is pasted second, so in the overlap its non-black pixels
                        // overwrite the source's.
                        Mat module2 = new Mat(result, new Rect(tempToX, tempToY, matTo.Width, matTo.Height));
                        ModelPhoto2.CopyTo(module2, ModelPhotoClip2);
                        return result;
                    }
                    else
                    {
                        // When there are no inliers, an unchanged copy of the source is returned
                        // and errorFlag stays false.
                        result = matSrc.Clone();
                    }
                }
            }
            catch (Exception)
            {
                // result is then the empty Mat, or the black canvas if the failure came while
                // pasting.
                errorFlag = true;
            }

            return result;
        }

        /// <summary>
        /// 图形ORB特征匹配，计算两幅图形的偏移量
        /// </summary>
        /// <param name="matSrc00">原始图形</param>
        /// <param name="matTo00">查找的图形</param>
        public static System.Drawing.Point MatchOneBySift(Mat matSrc00, Mat matTo00, out bool errorFlag,
            int orbCount1, double percent, int directionRect, bool usePercent = true)
        {
            System.Drawing.Point result = new System.Drawing.Point(-1, -1);

            Mat matSrc = null;
            Mat matTo = null;

            // Without percent, the whole images are matched and result starts at 0,0, so the
            // returned point is the measured offset itself.
            if (!usePercent)
            {
                result.X = 0;
                result.Y = 0;
                matSrc = matSrc00;
                matTo = matTo00;
            }
            else
            {
                // With percent, only the expected overlap strips are matched and result starts
                // from the nominal shift. In case 1 the target lies to the right: width 1000 and
                // percent 0.2 match source x 800–1000 against target x 0–200, with result X
                // starting at 800. Case 2 is the same vertically. Case 3 mirrors case 1 to the
                // left, with X starting at -800. Any other directionRect leaves matSrc null, and
                // matching then fails into the catch, which returns -1,-1 with errorFlag set.
                switch (directionRect)
                {
                    case 1:
                        result.X = matSrc00.Width - (int)(matSrc00.Width * percent * 1);
                        result.Y = 0;
                        // Both strips take their size from the source, so the target must be at
                        // least as large as each strip. Otherwise this constructor throws, and
                        // because that happens before the try, the exception reaches the caller.
                        matSrc = new Mat(matSrc00, new Rect(result.X, 0, (int)(matSrc00.Width * percent * 1), matSrc00.Height));
                        matTo = new Mat(matTo00, new Rect(0, 0, (int)(matSrc00.Width * percent * 1), matSrc00.Height));
                        break;
                    case 2:
                        result.X = 0;
                        result.Y = matSrc00.Height - (int)(matSrc00.Height * percent * 1);
                        matSrc = new Mat(matSrc00, new Rect(0, result.Y, matSrc00.Width, (int)(matSrc00.Height * percent * 1)));
                        matTo = new Mat(matTo00, new Rect(0, 0, matSrc00.Width, (int)(matSrc00.Height * percent * 1)));
                        break;
                    case 3:
                        result.X = (int)(matSrc00.Width * percent * 1) - matSrc00.Width;
                        result.Y = 0;
                        matSrc = new Mat(matSrc00, new Rect(0, 0, (int)(matSrc00.Width * percent * 1), matSrc00.Height));
                        // The target strip starts at -result.X, which is 800 for a source 1000
                        // wide with percent 0.2, so it covers the target's right edge.
                        matTo = new Mat(matTo00, new Rect(-result.X, 0, (int)(matSrc00.Width * percent * 1), matSrc00.Height));
                        break;
                }
            }
            errorFlag = false;
            Mat matSrcRet = null;
            Mat matToRet = null;
            try
            {
                KeyPoint[] keyPointsSrc;
                KeyPoint[] keyPointsTo;
                // The keypoint cap here is orbCount1 × 1000, ten times MatchPicBySift's.
                using (ORB orb = ORB.Create(orbCount1 * 1000, 1.2f, 8, 31, 0, 2, ORBScoreType.Harris))
                {
                    // Unlike MatchPicBySift, descriptors are recomputed on every call and freed in
                    // the finally block.
                    matSrcRet = new Mat();
                    orb.DetectAndCompute(matSrc, null, out keyPointsSrc, matSrcRet);
                    matToRet = new Mat();
                    orb.DetectAndCompute(matTo, null, out keyPointsTo, matToRet);
                }
                using (BFMatcher matcher = new BFMatcher(NormTypes.Hamming, false))
                {
                    DMatch[][] matches = matcher.KnnMatch(matSrcRet, matToRet, 2);
                    List<Point2f> list = new List<Point2f>();
                    List<Point2f> list2 = new List<Point2f>();
                    List<DMatch> list3 = new List<DMatch>();
                    List<int> XList = new List<int>();
                    List<int> YList = new List<int>();

                    double ratio = 0.90;
                    float sumX = 0;
                    float sumY = 0;
                    int Xcount = 0;
                    foreach (var item in matches.Where(x => x.Length > 1))
                    {
                        if (item[0].Distance < ratio * item[1].Distance)
                        {
                            var tt_distance_x = keyPointsSrc[item[0].QueryIdx].Pt.X - keyPointsTo[item[0].TrainIdx].Pt.X;
                            var tt_distance_y = keyPointsSrc[item[0].QueryIdx].Pt.Y - keyPointsTo[item[0].TrainIdx].Pt.Y;

                            XList.Add((int)tt_distance_x);
                            YList.Add((int)tt_distance_y);
                        }
                    }
                    var xArray = XList.ToArray();
                    var yArray = YList.ToArray();
                    Array.Sort(xArray);
                    Array.Sort(yArray);

                    int runValueX = xArray[0];
                    int modeX = 0;
                    int runLengthX = 1, modeCountX = 0;

                    for (int i = 1; i < xArray.Length; i++)
                    {
                        if (xArray[i] == runValueX) runLengthX++;
                        else
                        {
                            if (runLengthX > modeCountX)
                            {
                                modeX = runValueX;
                                modeCountX = runLengthX;
                            }
                            runValueX = xArray[i];
                            runLengthX = 1;
                        }
                    }
                    if (runLengthX > modeCountX)
                    {
                        modeX = runValueX;
                        modeCountX = runLengthX;
                    }

                    int runValueY = yArray[0];
                    int modeY = 0;
                    int runLengthY = 1, modeCountY = 0;
                    for (int i = 1; i < yArray.Length; i++)
                    {
                        if (yArray[i] == runValueY) runLengthY++;
                        else
                        {
                            if (runLengthY > modeCountY)
                            {
                                modeY = runValueY;
                                modeCountY = runLengthY;
                            }
                            runValueY = yArray[i];
                            runLengthY = 1;
                        }
                    }
                    if (runLengthY > modeCountY)
                    {
                        modeY = runValueY;
                        modeCountY = runLengthY;
                    }

                    foreach (var item in matches.Where(x => x.Length > 1))
                    {
                        if (item[0].Distance < ratio * item[1].Distance)
                        {
                            var tt_distance_x = keyPointsSrc[item[0].QueryIdx].Pt.X - keyPointsTo[item[0].TrainIdx].Pt.X;
                            var tt_distance_y = keyPointsSrc[item[0].QueryIdx].Pt.Y - keyPointsTo[item[0].TrainIdx].Pt.Y;
                            // The same 5-pixel window as in MatchPicBySift applies, but rejected
                            // matches are not logged here.
                            if (modeX >= (tt_distance_x - 5) && modeX <= (tt_distance_x + 5)
                                && modeY >= (tt_distance_y - 5) && modeY <= (tt_distance_y + 5))
                            {
                                Console.WriteLine(string.Format("横向距离差：{0} 纵向距离差：{1}", tt_distance_x, tt_distance_y));
                                list.Add(keyPointsSrc[item[0].QueryIdx].Pt);
                                list2.Add(keyPointsTo[item[0].TrainIdx].Pt);
                                list3.Add(item[0]);
                                Xcount++;
                                sumX += tt_distance_x;
                                sumY += tt_distance_y;
                            }
                        }
                    }
                    var modx = sumX / Xcount;
                    var mody = sumY / Xcount;
                    Console.WriteLine(string.Format("平均横向距离差：{0}  平均纵向距离差：{1}", modx, mody));



                    // The measured correction must be under 15% of the nominal shift on each axis,
                    // or under 15 pixels where the nominal is 0. For nominal 800,0, modx 60 and
                    // mody -7 pass (60 < 120, 7 < 15). A mody of 20 fails and sets errorFlag.
                    if (usePercent && Xcount > 0 && (Math.Abs(result.X) > 0 ? Math.Abs(modx) < Math.Abs(result.X) * 0.15 : Math.Abs(modx) < 15)
                    && (Math.Abs(result.Y) > 0 ? Math.Abs(mody) < Math.Abs(result.Y) * 0.15 : Math.Abs(mody) < 15))
                    {
                        result.X += (int)modx;
                        result.Y += (int)mody;
                    }
                    else if (!usePercent && Xcount > 0)
                    {
                        // Without percent, any inlier mean is accepted with no size check.
                        result.X += (int)modx;
                        result.Y += (int)mody;
                    }
                    else
                    {
                        // Either the gate failed or there were no inliers. result keeps the
                        // nominal shift, and the fallback below runs.
                        errorFlag = true;
                    }
                }
            }
            catch (Exception)
            {
                // result keeps whatever it held, normally the nominal shift or the -1,-1 start.
                errorFlag = true;
            }
            finally
            {
                // Descriptor Mats are freed whether matching succeeded or threw. GC.Collect then
                // runs a full collection on every call.
                if (matSrcRet != null) matSrcRet.Dispose();
                if (matToRet != null) matToRet.Dispose();
                GC.Collect();
            }


            // Fallback to the VisualMath matcher on the same strips, with a looser 25% gate. The
            // correction is applied only within 10% (or 15 pixels), and the strips are then
            // written to disk. errorFlag is then always cleared, so a rejected fallback still
            // returns the nominal shift with no error reported. Without strips there is no fallback.
            if (errorFlag && matSrc != null)
            {
                // The fallback's correction is relative to the strips, just like modx. Its
                // errorFlag overwrites the outer flag until the flag is cleared below.
                var ret = MatchByAccordDotNet(matSrc, matTo, out errorFlag);
                if (!errorFlag
                    && (Math.Abs(result.X) > 0 ? Math.Abs(ret.X) < Math.Abs(result.X) * 0.25 : Math.Abs(ret.X) < 15)
                    && (Math.Abs(result.Y) > 0 ? Math.Abs(ret.Y) < Math.Abs(result.Y) * 0.25 : Math.Abs(ret.Y) < 15))
                {

                    // Strips are saved only when the correction passes the tighter 10% gate. The
                    // file names carry the nominal shift before the correction is added.
                    string path = @"C:\Users\user01\Desktop\工作目录\企业解决方案_显微镜图像处理及分析系统\bin\Debug\test\";
                    // A correction between 10% and 25% is discarded. With nominal X 800, ret.X 100
                    // passes the 25% gate (under 200) but fails the 10% gate (over 80), so 800 is
                    // returned unchanged.
                    if ((Math.Abs(result.X) > 0 ? Math.Abs(ret.X) < Math.Abs(result.X) * 0.1 : Math.Abs(ret.X) < 15)
                    && (Math.Abs(result.Y) > 0 ? Math.Abs(ret.Y) < Math.Abs(result.Y) * 0.1 : Math.Abs(ret.Y) < 15))
                    {
                        Cv2.ImWrite(path + "matSrc" + result.X.ToString() + "_" + result.Y.ToString() + ".jpg", matSrc);
                        Cv2.ImWrite(path + "matTo" + result.X.ToString() + "_" + result.Y.ToString() + ".jpg", matTo);
                        result.X += ret.X;
                        result.Y += ret.Y;
                    }
                }
                errorFlag = false;
            }



            return result;
        }


        /// <summary>
        /// 截取图片指定坐标点的指定大小图形，从左往右，从上到下
        /// </summary>
        public static Bitmap Cut(Bitmap src, int x, int y, int width, int height)
        {
            // The Rect must lie inside the bitmap, or constructing the sub-Mat throws. The sub-Mat
            // shares memory with whole until ToBitmap copies it out.
            using (Mat whole = BitmapConverter.ToMat(src))
            using (Mat piece = new Mat(whole, new Rect(x, y, width, height)))
            {
                return BitmapConverter.ToBitmap(piece);
            }
        }
        /// <summary>
        /// rate is the kept fraction of the chosen side and must lie between 0 and 1. Otherwise the
        /// rectangle falls outside the bitmap and the rectangle overload throws.
        /// </summary>
        public static Bitmap Cut(Bitmap src, double rate, Side side)
        {
            int x = 0;
            int y = 0;
            int width = src.Width;
            int height = src.Height;
            // For Right, x is computed from the full width before width is overwritten, so width
            // 1000 and rate 0.2 give x 800 and width 200. Any value matching no case returns a
            // full-size copy.
            switch (side)
            {
                case Side.Top:
                    height = (int)(height * rate);
                    break;
                case Side.Left:
                    width = (int)(width * rate);
                    break;
                case Side.Right:
                    x = (int)(width * (1 - rate));
                    width = (int)(width * rate);
                    break;
                case Side.Buttom:
                    y = (int)(height * (1 - rate));
                    height = (int)(height * rate);
                    break;
            }
            return Cut(src, x, y, width, height);
        }
        /// <summary>
        /// The values are powers of two, but Cut compares each one exactly, so a combination such
        /// as Top | Left matches no case and crops nothing.
        /// </summary>
        public enum Side
        {
            Top = 1,
            Left = 2,
            Right = 4,
            Buttom = 8,
        }

        private static Point2d Point2fToPoint2d(Point2f input)
        {
            return new Point2d(input.X, input.Y);
        }


        /// <summary>
        /// Converts both Mats to bitmaps for the VisualMath matcher and disposes the bitmaps after
        /// the call. errorFlag starts true and stays set unless that call clears it through ref.
        /// MatchOneBySift adds the returned point to its nominal shift as a correction.
        /// </summary>
        public static System.Drawing.Point MatchByAccordDotNet(Mat matSrc, Mat matTo, out bool errorFlag)
        {
            errorFlag = true;
            System.Drawing.Point result = new System.Drawing.Point(-1, -1);
            System.Drawing.Bitmap bitmap = BitmapConverter.ToBitmap(matSrc);
            System.Drawing.Bitmap bitmap2 = BitmapConverter.ToBitmap(matTo);
            var shift = VisualMath.Tools.MatchByAccordDotNet(bitmap, bitmap2, ref errorFlag);
            bitmap.Dispose();
            bitmap2.Dispose();
            return shift;
        }


    }


}
