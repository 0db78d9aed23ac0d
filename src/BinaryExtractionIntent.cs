/*
 * Turns an image into a coloured binary mask: grey levels inside one inclusive range, or either of
 * two, become the phase colour on a transparent BGRA canvas, and every other pixel stays
 * (0,0,0,0). Both ImageBinaryExtraction overloads read an Args list into static fields and
 * binarize. They can then drop objects touching the border, drop objects by pixel area, fill
 * holes, and reduce the mask to a one-pixel outline. The view overload also treats the source
 * alpha channel as a field of view and, by target selection, drops or completes objects that cross
 * its edge. The per-pixel callbacks read and write the static fields, so both overloads reset them
 * first and each call overwrites the last call's intermediate state.
 */
using OpenCvSharp;

using System;
using System.Collections.Generic;


using OpenCvSharp.Extensions;
using OpenCvSharp.Flann;

using PaintDotNet.Adjust.BaseImage;


using PaintDotNet.Base;
using System.Drawing;
using Point = OpenCvSharp.Point;

namespace PaintDotNet.Adjust
{
    public class BinaryExtractionIntent
    {

        /// <summary>
        /// 1 selects the single range scope1; any other value makes the callbacks test scope2 and
        /// scope3 instead.
        /// </summary>
        public static int colorInterval;
        public static int colorOneStart;
        public static int colorOneEnd;
        public static int colorTwoStart = 0;
        public static int colorTwoEnd = 0;
        public static int colorThreeStart = 0;
        public static int colorThreeEnd = 0;
        public static int debrisAreaStart = 0;
        public static int debrisAreaEnd = 0;
        /// <summary>
        /// BGRA canvas that the binarization callbacks paint into. It is later reused as the
        /// erosion output when the outline style is chosen.
        /// </summary>
        public static Mat temp;
        /// <summary>
        /// Canvas that also keeps in-range pixels outside the field of view, with their alpha set
        /// to 0, so blobs can be traced past the view edge.
        /// </summary>
        public static Mat temp_view;
        /// <summary>
        /// Alpha channel of the current source in the view path, and later the working alpha in
        /// CalcContoursByTargetSelection_New.
        /// </summary>
        public static Mat alpha;

        /// <summary>
        /// Phase colour in OpenCV BGRA order; it is overwritten on every call before any callback
        /// reads it.
        /// </summary>
        public static Vec4b vec4B = new Vec4b(255, 0, 0, 255);

        public static Rect rect;

        public static List<Point> points;

        /// <summary>
        /// Set of connected-component labels to erase; only key membership is used, and the value
        /// is always 1.
        /// </summary>
        public static Dictionary<int, int> keyValuePairs = new Dictionary<int, int>();

        /// <summary>
        /// Colour and alpha planes that CommonForEachForInt32 clears for debris labels. They are
        /// static because the callback has no other way to reach them.
        /// </summary>
        public static Mat rgb_ap;
        public static Mat temp_ap;

        public static Mat ImageBinaryExtraction(Mat src, List<Args> lists, bool findContours = false)
        {
            colorInterval = 1;
            colorOneStart = 0;
            colorOneEnd = 0;
            colorTwoStart = 0;
            colorTwoEnd = 0;
            colorThreeStart = 0;
            colorThreeEnd = 0;

            bool deleteBoundaryObject = false;     // 删除边界物体开关参数

            bool holeFilling = false;              // 填充空洞开关参数

            bool debrisRemoval = false;            // 去除杂质开关参数

            int binaryStyle = 0;                   //  二值化样式  0:default,1:transparent,2:zero

            debrisAreaStart = 0;
            debrisAreaEnd = 0;

            Color c = Color.Red;
            int targetSelection = 1;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "colorInterval":
                        if (args.Value is bool)
                        {
                            // A bool picks the mode: true gives 2 (two ranges), false gives 1
                            // (scope1).
                            colorInterval = (bool)args.Value ? 2 : 1;
                        }
                        else
                        {
                            colorInterval = (int)args.Value;
                        }
                        break;
                    case "scope1":
                        List<double> c1List = (List<double>)args.Value;
                        // The range ends arrive as doubles and are truncated, so [10.9, 200.6]
                        // becomes 10..200. Both ends are inclusive.
                        colorOneStart = (int)c1List[0];
                        colorOneEnd = (int)c1List[1];
                        break;
                    case "scope2":
                        List<double> c2List = (List<double>)args.Value;
                        colorTwoStart = (int)c2List[0];
                        colorTwoEnd = (int)c2List[1];
                        break;
                    case "scope3":
                        List<double> c3List = (List<double>)args.Value;
                        colorThreeStart = (int)c3List[0];
                        colorThreeEnd = (int)c3List[1];
                        break;
                    case "deleteBoundaryObject":
                        deleteBoundaryObject = (bool)args.Value;
                        break;
                    case "holeFilling":
                        holeFilling = (bool)args.Value;
                        break;
                    case "debrisRemoval":
                        debrisRemoval = (bool)args.Value;
                        break;
                    case "binaryStyle":
                        binaryStyle = (int)args.Value;
                        break;
                    case "phaseColor":
                        c = Color.FromArgb((int)args.Value);
                        break;
                    case "targetSelection":
                        targetSelection = (int)args.Value;
                        break;
                    case "scope4":
                        List<double> c4List = (List<double>)args.Value;
                        debrisAreaStart = (int)c4List[0];
                        debrisAreaEnd = (int)c4List[1];
                        findContours = true;
                        break;
                }
            }

            // Later steps find selected pixels by alpha > 0, so a fully transparent colour is
            // raised to alpha 1. For example, ARGB (0,255,0,0) becomes (1,255,0,0), and the
            // selection still shows up in the alpha plane.
            if (c.A < 1)
                c = Color.FromArgb(1, c.R, c.G, c.B);

            vec4B.Item0 = c.B;
            vec4B.Item1 = c.G;
            vec4B.Item2 = c.R;
            vec4B.Item3 = c.A;
            // Binarization has to run first: it builds the BGRA mask that every later step splits,
            // and it fills the static temp.
            src = Binarization(src);

            // Order matters: border objects go first, then debris by area, then holes are filled,
            // so filled holes never count toward debris areas.
            if (deleteBoundaryObject)
                src = DeleteContours_New(src);

            if (debrisRemoval && debrisAreaEnd > 0)
                src = DebrisRemoval_New(src);

            if (holeFilling)
                src = HoleFilling_New(src);

            if (binaryStyle==2)
            {
                // A null kernel erodes with a 3x3 square. Subtracting the eroded copy leaves only
                // the pixels that erosion removed, a band about one pixel wide along each blob
                // edge.
                Cv2.Erode(src, temp, null, null, 1);
                src = src - temp;
                src = BaseTools.MergeMatFromMatArr(src, vec4B);
            }

            return src;
        }

        /// <summary>
        /// 将图像转为二值图像
        /// </summary>
        /// <param name="source">源图像</param>
        /// <returns></returns>
        private static unsafe Mat Binarization(Mat source)
        {
            // Colour input is reduced to one grey channel; single-channel input is used as is.
            Mat sourceMat;
            if (source.Type() == MatType.CV_8UC1)
            {
                sourceMat = source;
            }
            else
            {
                sourceMat = source.CvtColor(ColorConversionCodes.BGR2GRAY);
            }

            // The canvas starts fully transparent black, so out-of-range pixels need no write.
            temp = new Mat(source.Rows, source.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
            sourceMat.ForEachAsByte(GrayForEachAsByte);

            // A copy is returned so that a later Erode into temp cannot change the mask the caller
            // holds.
            return temp.Clone();
        }

        /// <summary>
        /// Called once per grey pixel. position holds (row, col), and an in-range pixel gets the
        /// whole BGRA phase colour.
        /// </summary>
        private static unsafe void GrayForEachAsByte(byte* value, int* position)
        {
            int row = *position;
            int col = *(position + 1);
            byte b = *value;

            if (colorInterval == 1)
            {
                if (b >= colorOneStart && b <= colorOneEnd)
                {  //第一个
                    temp.Set(row, col, vec4B);
                }
            }
            else
            {
                // Either range may match; a pixel with value 40 is kept for scope2 0..50 or for
                // scope3 100..150.
                if ((b >= colorTwoStart && b <= colorTwoEnd) || (b >= colorThreeStart && b <= colorThreeEnd))
                {
                    temp.Set(row, col, vec4B);
                }
            }

        }


        /// <summary>
        /// Removes every object that touches the image border. For each border pixel whose alpha is
        /// non-zero, it flood-fills, with 8-connectivity, from that point to 0 in both the colour
        /// image and the alpha plane.
        /// </summary>
        private static Mat DeleteContours_New(Mat src)
        {
            Mat[] dst_new = src.Split();
            Mat rgb_new = BaseTools.MergeMatFromMatArr(dst_new);
            // Alpha copy drives the border scan; once a blob is filled, its other border pixels
            // read 0 and are skipped.
            Mat temp_new = dst_new[3].Clone();

            // Scans the top row, then the bottom row, then the left and right columns; corner
            // pixels are visited twice but are already 0 by the second visit.
            for (int i = 0; i < temp_new.Width; i++)
            {
                byte b = temp_new.At<byte>(0, i);
                if (b > 0)
                {
                    // Both planes are filled so that colour and alpha stay in step. Without the
                    // colour fill, removed objects would stay coloured under a zero alpha.
                    Cv2.FloodFill(rgb_new, new Point(i, 0), new Scalar(0), out rect, null, null, FloodFillFlags.Link8);
                    Cv2.FloodFill(temp_new, new Point(i, 0), new Scalar(0), out rect, null, null, FloodFillFlags.Link8);
                }
            }

            for (int i = 0; i < temp_new.Width; i++)
            {
                byte b = temp_new.At<byte>(temp_new.Height - 1, i);
                if (b > 0)
                {
                    Cv2.FloodFill(rgb_new, new Point(i, temp_new.Height - 1), new Scalar(0), out rect, null, null, FloodFillFlags.Link8);
                    Cv2.FloodFill(temp_new, new Point(i, temp_new.Height - 1), new Scalar(0), out rect, null, null, FloodFillFlags.Link8);
                }
            }

            for (int i = 0; i < temp_new.Height; i++)
            {
                byte b = temp_new.At<byte>(i, 0);

                if (b > 0)
                {
                    Cv2.FloodFill(rgb_new, new Point(0, i), new Scalar(0), out rect, null, null, FloodFillFlags.Link8);
                    Cv2.FloodFill(temp_new, new Point(0, i), new Scalar(0), out rect, null, null, FloodFillFlags.Link8);
                }
            }

            for (int i = 0; i < temp_new.Height; i++)
            {
                byte b = temp_new.At<byte>(i, temp_new.Width - 1);
                if (b > 0)
                {
                    Cv2.FloodFill(rgb_new, new Point(temp_new.Width - 1, i), new Scalar(0), out rect, null, null, FloodFillFlags.Link8);
                    Cv2.FloodFill(temp_new, new Point(temp_new.Width - 1, i), new Scalar(0), out rect, null, null, FloodFillFlags.Link8);
                }
            }

            Mat[] rgb_array = rgb_new.Split();

            dst_new[0] = rgb_array[0];
            dst_new[1] = rgb_array[1];
            dst_new[2] = rgb_array[2];
            dst_new[3] = temp_new;


            // Writes the rebuilt channels back into src, so the Mat passed in is changed as well
            // as returned.
            Cv2.Merge(dst_new, src);

            return src;
        }

        /// <summary>
        /// Fills enclosed holes separately in the colour image and in the alpha plane, then
        /// recolours any pure-white result to the phase colour.
        /// </summary>
        private static unsafe Mat HoleFilling_New(Mat src)
        {
            Mat[] dst_new = src.Split();
            Mat alpha_new = dst_new[3];
            Mat rgb_new = src.CvtColor(ColorConversionCodes.BGRA2BGR);

            // The colour fill uses the per-channel complement of the phase colour; for red, BGR
            // (0,0,255) gives (255,255,0).
            rgb_new = BaseTools.FillHole(rgb_new, new Scalar(255 - vec4B.Item0, 255 - vec4B.Item1, 255 - vec4B.Item2));

            alpha_new = BaseTools.FillHole(alpha_new, new Scalar(255));

            // Any pixel that comes out exactly (255,255,255) is set to the phase colour, so holes
            // end up the same colour as their object.
            rgb_new.ForEachAsVec3b(RGBForEachAsByteForHoleFillingNew);
            Mat[] rgb_array = rgb_new.Split();
            dst_new[0] = rgb_array[0];
            dst_new[1] = rgb_array[1];
            dst_new[2] = rgb_array[2];
            dst_new[3] = alpha_new;

            Cv2.Merge(dst_new, src);
            return src;
        }

        private static unsafe void RGBForEachAsByteForHoleFillingNew(Vec3b* value, int* position)
        {
            if (value->Item0 == 255 && value->Item1 == 255 && value->Item2 == 255)
            {
                value->Item0 = vec4B.Item0;
                value->Item1 = vec4B.Item1;
                value->Item2 = vec4B.Item2;
            }
        }

        /// <summary>
        /// Removes objects whose pixel count lies in the inclusive range
        /// debrisAreaStart..debrisAreaEnd. It labels the alpha plane's connected components,
        /// collects the matching labels and clears their pixels.
        /// </summary>
        private static unsafe Mat DebrisRemoval_New(Mat src)
        {
            Mat[] dst = src.Split();
            rgb_ap = BaseTools.MergeMatFromMatArr(dst);
            temp_ap = dst[3].Clone();
            
            Mat labels = new Mat();
            Mat stats = new Mat();
            Mat centroids = new Mat();

            // labels receives one int label per pixel, with 0 for background; stats gets one row
            // per label, and centroids has the same row count.
            Cv2.ConnectedComponentsWithStats(temp_ap, labels, stats, centroids);
            keyValuePairs.Clear();

            // Starts at 1 to skip the background label. With range 0..50, a 30-pixel blob is
            // listed and an 80-pixel blob is kept.
            for (int j = 1; j < centroids.Height; j++)
            {
                // Column 4 of the stats row is the component's pixel area.
                int area = stats.At<int>(j, 4);
                if (debrisAreaStart <= area && area <= debrisAreaEnd)
                {
                    keyValuePairs.Add(j, 1);
                }
            }

            //将按键值对与图片的id进行匹配，找出图片中满足像素数量符合范围的段
            labels.ForEachAsInt32(CommonForEachForInt32);

            Mat[] rgb_array = rgb_ap.Split();

            dst[0] = rgb_array[0];
            dst[1] = rgb_array[1];
            dst[2] = rgb_array[2];
            dst[3] = temp_ap;

            // The rebuilt channels overwrite src in place, as in the other steps.
            Cv2.Merge(dst, src);

            return src;
        }

        /// <summary>
        /// Same option parsing as the first overload, but binarization is limited to the source's
        /// alpha field of view, and target selection decides what happens to blobs cut by the view
        /// edge. Selection 2 skips that step and keeps only in-view pixels.
        /// </summary>
        public static Mat ImageBinaryExtraction(Mat source, Mat mat, List<Args> lists, bool findContours = false)
        {
            colorInterval = 1;
            colorOneStart = 0;
            colorOneEnd = 0;
            colorTwoStart = 0;
            colorTwoEnd = 0;
            colorThreeStart = 0;
            colorThreeEnd = 0;

            bool deleteBoundaryObject = false;     // 删除边界物体开关参数

            bool holeFilling = false;              // 填充空洞开关参数

            bool debrisRemoval = false;            // 去除杂质开关参数

            int binaryStyle = 0;                   //  二值化样式  0:default,1:transparent,2:zero

            debrisAreaStart = 0;
            debrisAreaEnd = 0;

            Color c = Color.Red;
            int targetSelection = 1;
            Mat result;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "colorInterval":
                        if (args.Value is bool)
                        {
                            colorInterval = (bool)args.Value ? 2 : 1;
                        }
                        else
                        {
                            colorInterval = (int)args.Value;
                        }
                        break;
                    case "scope1":
                        List<double> c1List = (List<double>)args.Value;
                        colorOneStart = (int)c1List[0];
                        colorOneEnd = (int)c1List[1];
                        break;
                    case "scope2":
                        List<double> c2List = (List<double>)args.Value;
                        colorTwoStart = (int)c2List[0];
                        colorTwoEnd = (int)c2List[1];
                        break;
                    case "scope3":
                        List<double> c3List = (List<double>)args.Value;
                        colorThreeStart = (int)c3List[0];
                        colorThreeEnd = (int)c3List[1];
                        break;
                    case "deleteBoundaryObject":
                        deleteBoundaryObject = (bool)args.Value;
                        break;
                    case "holeFilling":
                        holeFilling = (bool)args.Value;
                        break;
                    case "debrisRemoval":
                        debrisRemoval = (bool)args.Value;
                        break;
                    case "binaryStyle":
                        binaryStyle = (int)args.Value;
                        break;
                    case "phaseColor":
                        c = Color.FromArgb((int)args.Value);
                        break;
                    case "targetSelection":
                        targetSelection = (int)args.Value;
                        break;
                    case "scope4":
                        List<double> c4List = (List<double>)args.Value;
                        debrisAreaStart = (int)c4List[0];
                        debrisAreaEnd = (int)c4List[1];
                        break;
                }
            }

            // Target selection 1 and 3 tell a blob from the zero background by its colour, so a
            // black mask colour is raised to the nearest colour that is not black.
            if (targetSelection != 2 && c.R == 0 && c.G == 0 && c.B == 0)
                c = Color.FromArgb(c.A, 0, 0, 1);

            vec4B.Item0 = c.B;
            vec4B.Item1 = c.G;
            vec4B.Item2 = c.R;
            vec4B.Item3 = c.A;
            // Returns the in-view mask and also leaves temp_view and alpha set; the next step
            // reads both.
            result = BinarizationWithView(source);

            // The result here is built from temp_view rather than the in-view mask, so the whole
            // view-aware mask replaces it.
            if (targetSelection != 2)
                result = CalcContoursByTargetSelection_New(temp_view, targetSelection, source);

            if (debrisRemoval && debrisAreaEnd > 0)
                result = DebrisRemoval_NewWithView(result);

            if (holeFilling)
                result = HoleFilling_NewWithView(result);

            if (binaryStyle == 2)
            {
                // Same outline step as the first overload: erosion into temp, then the difference.
                Cv2.Erode(result, temp, null, null, 1);
                result = result - temp;
                result = BaseTools.MergeMatFromMatArr(result, vec4B);
            }

            return result;
        }

        #region Steps that keep to a field of view (WithView)
        /// <summary>
        /// 将图像转为二值图像WithView
        /// </summary>
        /// <param name="source">源图像</param>
        /// <returns></returns>
        private static unsafe Mat BinarizationWithView(Mat source)
        {
            // Channel 3 is read as the field-of-view mask, so the source needs at least four
            // channels.
            Mat[] dst = source.Split();
            alpha = dst[3];

            Mat sourceMat;
            if (source.Type() == MatType.CV_8UC1)
            {
                sourceMat = source;
            }
            else
            {
                sourceMat = source.CvtColor(ColorConversionCodes.BGR2GRAY);
            }

            // temp gets in-view pixels only; temp_view gets every in-range pixel, with alpha 0
            // outside the view.
            temp_view = new Mat(source.Rows, source.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
            temp = new Mat(source.Rows, source.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
            sourceMat.ForEachAsByte(GrayForEachAsByteWithView);

            return temp.Clone();
        }

        private static unsafe void GrayForEachAsByteWithView(byte* value, int* position)
        {
            int row = *position;
            int col = *(position + 1);
            byte b = *value;

            if (colorInterval == 1)
            {
                if (b >= colorOneStart && b <= colorOneEnd)
                {  //第一个
                    // Inside the view (alpha > 0) the pixel is painted into both canvases.
                    if (alpha.At<byte>(row, col) > 0)
                    {
                        temp.Set(row, col, vec4B);
                        temp_view.Set(row, col, vec4B);
                    }
                    else
                    {
                        // Outside the view only temp_view is painted, in the phase colour with
                        // zero alpha, so a blob can later be traced by colour beyond the edge.
                        temp_view.Set(row, col, new Vec4b(vec4B.Item0, vec4B.Item1, vec4B.Item2, (byte)0));
                    }
                }

            }
            else
            {
                if ((b >= colorTwoStart && b <= colorTwoEnd) || (b >= colorThreeStart && b <= colorThreeEnd))
                {
                    if (alpha.At<byte>(row, col) > 0)
                    {
                        temp.Set(row, col, vec4B);
                        temp_view.Set(row, col, vec4B);
                    }
                    else
                    {
                        temp_view.Set(row, col, new Vec4b(vec4B.Item0, vec4B.Item1, vec4B.Item2, (byte)0));
                    }
                }
            }
        }

        /// <summary>
        /// Same area-range debris removal as DebrisRemoval_New, applied to the view-path result.
        /// </summary>
        private static unsafe Mat DebrisRemoval_NewWithView(Mat src)
        {
            Mat[] dst = src.Split();
            rgb_ap = BaseTools.MergeMatFromMatArr(dst);
            temp_ap = dst[3].Clone();

            Mat labels = new Mat();
            Mat stats = new Mat();
            Mat centroids = new Mat();

            Cv2.ConnectedComponentsWithStats(temp_ap, labels, stats, centroids);
            keyValuePairs.Clear();

            for (int j = 1; j < centroids.Height; j++)
            {
                int area = stats.At<int>(j, 4);
                if (debrisAreaStart <= area && area <= debrisAreaEnd)
                {
                    keyValuePairs.Add(j, 1);
                }
            }

            //将按键值对与图片的id进行匹配，找出图片中满足像素数量符合范围的段
            labels.ForEachAsInt32(CommonForEachForInt32);

            Mat[] rgb_array = rgb_ap.Split();

            dst[0] = rgb_array[0];
            dst[1] = rgb_array[1];
            dst[2] = rgb_array[2];
            dst[3] = temp_ap;

            Cv2.Merge(dst, src);

            return src;
        }

        /// <summary>
        /// Same hole filling and white-to-phase-colour recolouring as HoleFilling_New.
        /// </summary>
        private static unsafe Mat HoleFilling_NewWithView(Mat src)
        {
            Mat[] dst = src.Split();
            Mat alpha = dst[3];
            Mat rgb = src.CvtColor(ColorConversionCodes.BGRA2BGR);

            rgb = BaseTools.FillHole(rgb, new Scalar(255 - vec4B.Item0, 255 - vec4B.Item1, 255 - vec4B.Item2));

            alpha = BaseTools.FillHole(alpha, new Scalar(255));

            rgb.ForEachAsVec3b(RGBForEachAsByteForHoleFillingNewWithView);
            Mat[] rgb_array = rgb.Split();
            dst[0] = rgb_array[0];
            dst[1] = rgb_array[1];
            dst[2] = rgb_array[2];
            dst[3] = alpha;

            Cv2.Merge(dst, src);
            return src;
        }

        private static unsafe void RGBForEachAsByteForHoleFillingNewWithView(Vec3b* value, int* position)
        {
            if (value->Item0 == 255 && value->Item1 == 255 && value->Item2 == 255)
            {
                value->Item0 = vec4B.Item0;
                value->Item1 = vec4B.Item1;
                value->Item2 = vec4B.Item2;
            }
        }
        #endregion

        /// <summary>
        /// Finds blobs whose colour region in src extends beyond their alpha region, meaning they
        /// cross the view edge. Selection 1 clears such blobs from alpha, and selection 3 makes
        /// their full colour region opaque. The rebuilt result is written back into src.
        /// </summary>
        public static Mat CalcContoursByTargetSelection_New(Mat src, int targetSelection, Mat source)
        {
            #region  代码
            Mat[] dst = src.Split();

            // Kept for output; the separate gray copy below is consumed by the scan fills.
            alpha = dst[3].Clone();  //   gray
            Mat rgb = BaseTools.MergeMatFromMatArr(dst);    //   bgr

            Mat gray = dst[3].Clone();
            // FloodFill needs a mask two pixels larger than the image in each direction; it marks
            // filled pixels with 1.
            Mat mask = Mat.Zeros(rgb.Rows + 2, rgb.Cols + 2, MatType.CV_8UC1);
            Mat rgb_new = rgb.Clone();
            List<Point> points = new List<Point>();

            for (int row = 0; row < gray.Height; row++)
            {
                for (int col = 0; col < gray.Width; col++)
                {
                    int value = gray.At<byte>(row, col);
                    if (value > 0)
                    {
                        // Each blob is filled once in the alpha copy, which zeroes it so the scan
                        // does not revisit it, and once by colour in rgb_new. The returned values
                        // are the counts of pixels filled.
                        int grayFilled = Cv2.FloodFill(gray, new Point(col, row), new Scalar(0), out rect, null, null, FloodFillFlags.Link8);
                        int rgbFilled = Cv2.FloodFill(rgb_new, new Point(col, row), new Scalar(0, 0, 0), out rect, null, null, FloodFillFlags.Link8);
                        // Unequal counts mean the colour region holds pixels outside the view. For
                        // example, 120 alpha pixels against 150 coloured pixels records this seed.
                        if (grayFilled != rgbFilled)
                        {
                            points.Add(new Point(col, row));
                        }
                    }
                }
            }

            //修复环形洞洞难以修正的问题
            //针对边框带一圈像素的解决方法
            //1.在点数组中查找非色环点数组
            //2.对找到的点者按照色环的颜色进行修改
            //3.解决任意Alpha的问题

            if (points.Count > 0)
            {
                foreach (Point p in points)
                {
                    //选择方式蒙版
                    if (targetSelection == 1)
                    {
                        // Mask selection: the whole edge-crossing blob is removed from the output
                        // alpha.
                        Cv2.FloodFill(alpha, p, new Scalar(0), out rect, null, null, FloodFillFlags.Link8);
                    }

                    //选择方式对象
                    else if (targetSelection == 3)
                    {
                        // Object selection: fills the blob's colour region, including its
                        // out-of-view part, and records it in mask. Because those pixels are now
                        // marked in mask, a later seed in the same region fills nothing.
                        Cv2.FloodFill(rgb, mask, p, new Scalar(vec4B.Item0, vec4B.Item1, vec4B.Item2), out rect, null, null, FloodFillFlags.Link8);
                    }
                }
            }

            //选择方式对象
            if (targetSelection == 3)
            {
                Mat innerMask = new Mat(mask, new Rect(1, 1, rgb.Width, rgb.Height));
                // Mask value 1 times 255 is 255, and the saturating add clamps alpha to 255, so
                // every pixel of a completed object becomes opaque.
                alpha = alpha + innerMask * 255;
            }

            Mat[] rgb_array = rgb.Split();

            dst[0] = rgb_array[0];
            dst[1] = rgb_array[1];
            dst[2] = rgb_array[2];
            dst[3] = alpha;

            // The result overwrites src, which here is temp_view.
            Cv2.Merge(dst, src);
            #endregion
            return src;
        }

        /// <summary>
        /// Runs per label pixel; any pixel whose label is a listed key gets black colour and zero
        /// alpha in the shared planes.
        /// </summary>
        private static unsafe void CommonForEachForInt32(int* value, int* position)
        {
            int row = *position;
            int col = *(position + 1);
            int label = *value;
            if (label > 0 && keyValuePairs.ContainsKey(label))
            {
                rgb_ap.Set(row, col, new Vec3b(0, 0, 0));
                temp_ap.Set<byte>(row, col, 0);
            }

        }
    }
}
