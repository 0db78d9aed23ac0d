/*
 * Runs morphology, thinning, inpainting, watershed and contour filters on OpenCvSharp Mats, and
 * most public entry points read their options from a List<Args> by Key. Erosion, dilation, opening
 * and closing build a structuring element from a Structure value and change the input Mat in
 * place. Thinning, thickening and skeletonizing reduce a binary mask by repeated neighbourhood
 * passes and repaint the result as opaque colour on a transparent BGRA image. The phase watershed
 * floods a distance map from its maxima using bit flags in a shared map, then repairs level
 * topology through processLevel and makeFateTable. Debris, hole removal and hole fill select
 * contours by area, roundness, aspect or perimeter. The skeleton path keeps its working state in
 * instance fields that ImageSkeleton must set before thin runs.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using PaintDotNet.Base;
using PaintDotNet.Base.CommTool;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static PaintDotNet.Base.Enum;
using Point = OpenCvSharp.Point;

namespace PaintDotNet.Adjust
{
    /// <summary>
    /// Most members are static. The instance fields serve only ImageSkeleton, hasEdgePixels and
    /// thin, and each ImageSkeleton call overwrites them.
    /// </summary>
    public class MorphologyIntent
    {
        /// <summary>
        /// Raw pointer into dst's pixel buffer. ImageSkeleton sets it and thin writes its output
        /// through it, so it is valid only while dst holds the same buffer.
        /// </summary>
        private unsafe byte* pixels;
        /// <summary>
        /// The value hasEdgePixels compares edge pixels against. ImageSkeleton sets it to 255
        /// before calling hasEdgePixels.
        /// </summary>
        private int foreground;
        private int width;
        private int height;
        /// <summary>
        /// xMin..xMax and yMin..yMax are inclusive scan bounds for thin, one pixel inside dst, so
        /// every 3x3 neighbour read stays inside the buffer.
        /// </summary>
        private int xMin;
        private int xMax;
        private int yMin;
        private int yMax;
        /// <summary>
        /// Working image for the skeleton, either a copy of the input or the input padded with one
        /// background pixel on each side.
        /// </summary>
        private Mat dst;

        /// <summary>
        /// These flags are separate bits so WatershedSegment can OR several of them into one byte
        /// of its outputMap: a seed peak, a pixel queued in the current flood, a pixel in a
        /// finished basin, a basin kept as a maximum area, and a pixel given its final level in the
        /// second flood.
        /// </summary>
        private static byte MAXIMUM = 1;
        private static byte LISTED = 2;
        private static byte PROCESSED = 4;
        private static byte MAX_AREA = 8;
        private static byte ELIMINATED = 64;

        /// <summary>
        /// 腐蚀
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static Mat ImageErosion(Mat mat, List<Args> lists)
        {
            // Defaults are one iteration with the horizontal line element. A later Args entry with
            // the same key overwrites an earlier one.
            int count = 1;
            Structure structure = Structure.Line;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "Count":
                        // The value goes through ToString and int.Parse, so a non-numeric value
                        // throws FormatException, and nothing here catches it.
                        count = int.Parse(args.Value.ToString());
                        break;
                    case "Structures":
                        // The value is unboxed directly, so it must be a boxed Structure or the
                        // cast throws InvalidCastException.
                        structure = (Structure)args.Value;
                        break;
                }
            }
            // Stays null for Structure.Auto, because no case below assigns it.
            Mat model = null;
            switch (structure)
            {
                case Structure.Line://水平
                    // A 1x3 row. OpenCV anchors the kernel at its centre when no anchor is given,
                    // so each pixel is compared with its left and right neighbours.
                    InputArray model1 = InputArray.Create(new int[,]
                    {
                        { 1, 1, 1}
                    });
                    // The kernel is built from ints, so the Mat is converted to CV_8UC1 just
                    // before Erode uses it.
                    model = model1.GetMat();
                    break;
                // The anti-diagonal of a 3x3 block: upper-right, centre and lower-left.
                case Structure.RightLine://顺时针旋转45度
                    InputArray model2 = InputArray.Create(new int[,]
                    {
                        { 0, 0, 1},
                        { 0, 1, 0},
                        { 1, 0, 0}
                    });
                    model = model2.GetMat();
                    break;
                // A 3x1 column, comparing each pixel with the ones above and below.
                case Structure.Vertical://垂直
                    InputArray model3 = InputArray.Create(new int[,]
                    {
                        { 1 },
                        { 1 },
                        { 1 }
                    });
                    model = model3.GetMat();
                    break;
                // The main diagonal: upper-left, centre and lower-right.
                case Structure.LeftLine://逆时针旋转45度
                    InputArray model4 = InputArray.Create(new int[,]
                    {
                        { 1, 0, 0},
                        { 0, 1, 0},
                        { 0, 0, 1}
                    });
                    model = model4.GetMat();
                    break;
                case Structure.Cross://十字形
                    // OpenCV's 3x3 cross holds the centre and its four edge neighbours, but not
                    // the corners.
                    model = Cv2.GetStructuringElement(MorphShapes.Cross, new OpenCvSharp.Size(3, 3));
                    break;
                case Structure.Rectangle://正方形
                    model = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(3, 3));
                    break;
                case Structure.Ellipse://圆形
                    // A 7x7 disc approximation. Each row has 3, 5, 7, 7, 7, 5, 3 set cells.
                    InputArray model5 = InputArray.Create(new int[,]
                      {
                            { 0, 0, 1, 1, 1, 0, 0},
                            { 0, 1, 1, 1, 1, 1, 0},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 0, 1, 1, 1, 1, 1, 0},
                            { 0, 0, 1, 1, 1, 0, 0}
                      });
                    model = model5.GetMat();
                    break;
            }
            // With a null kernel OpenCV uses its default 3x3 rectangle, so Auto behaves like a
            // square element.
            if (structure == Structure.Auto)
            {
                // Source and destination are the same Mat, so the caller's image is eroded in
                // place count times.
                Cv2.Erode(mat, mat, null, null, count);
            }
            else
            {
                // ConvertTo into itself changes the kernel type in place. This must happen before
                // Erode, which expects an 8-bit mask kernel.
                model.ConvertTo(model, MatType.CV_8UC1);
                Cv2.Erode(mat, mat, model, null, count);
                if (model != null) model.Dispose();
            }
            // Returns the same Mat instance the caller passed, now eroded.
            return mat;
        }

        /// <summary>
        /// 膨胀
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static Mat ImageDilation(Mat mat, List<Args> lists)
        {
            // Same option parsing as ImageErosion: one iteration and the Line element unless the
            // Args say otherwise.
            int count = 1;
            Structure structure = Structure.Line;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "Count":
                        count = int.Parse(args.Value.ToString());
                        break;
                    case "Structures":
                        structure = (Structure)args.Value;
                        break;
                }
            }
            Mat model = null;
            switch (structure)
            {
                // Kernels match ImageErosion case for case, so one Structure value gives the same
                // shape for both operations.
                case Structure.Line://水平
                    InputArray model1 = InputArray.Create(new int[,]
                    {
                        { 1, 1, 1}
                    });
                    model = model1.GetMat();
                    break;
                case Structure.RightLine://顺时针旋转45度
                          InputArray model2 = InputArray.Create(new int[,]
                    {
                        { 0, 0, 1},
                        { 0, 1, 0},
                        { 1, 0, 0}
                    });
                    model = model2.GetMat();
                    break;
                case Structure.Vertical://垂直
                    InputArray model3 = InputArray.Create(new int[,]
                    {
                        { 1 },
                        { 1 },
                        { 1 }
                    });
                    model = model3.GetMat();
                    break;
                case Structure.LeftLine://逆时针旋转45度
                    InputArray model4 = InputArray.Create(new int[,]
                    {
                        { 1, 0, 0},
                        { 0, 1, 0},
                        { 0, 0, 1}
                    });
                    model = model4.GetMat();
                    break;
                case Structure.Cross://十字形
                    model = Cv2.GetStructuringElement(MorphShapes.Cross, new OpenCvSharp.Size(3, 3));
                    break;
                case Structure.Rectangle://正方形
                    model = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(3, 3));
                    break;
                case Structure.Ellipse://圆形
                    InputArray model5 = InputArray.Create(new int[,]
                      {
                            { 0, 0, 1, 1, 1, 0, 0},
                            { 0, 1, 1, 1, 1, 1, 0},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 0, 1, 1, 1, 1, 1, 0},
                            { 0, 0, 1, 1, 1, 0, 0}
                      });
                    model = model5.GetMat();
                    break;
            }
            // Auto again falls back to OpenCV's default 3x3 rectangle through the null kernel.
            if (structure == Structure.Auto)
            {
                // Dilates in place count times. Each iteration grows bright regions by the
                // kernel's reach, for example one pixel sideways per pass with the Line kernel.
                Cv2.Dilate(mat, mat, null, null, count);
            }
            else
            {
                model.ConvertTo(model, MatType.CV_8UC1);
                // Dilates in place with the chosen kernel converted to CV_8UC1 just above.
                Cv2.Dilate(mat, mat, model, null, count);
                if (model != null) model.Dispose();
            }
            // The input Mat itself is returned after dilation.
            return mat;
        }

        /// <summary>
        /// 开
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static Mat ImageOpen(Mat mat, List<Args> lists)
        {
            // Options default to one iteration and the horizontal line, the same as the other
            // morphology entry points.
            int count = 1;
            Structure structure = Structure.Line;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "Count":
                        count = int.Parse(args.Value.ToString());
                        break;
                    case "Structures":
                        structure = (Structure)args.Value;
                        break;
                }
            }
            Mat model = null;
            switch (structure)
            {
                case Structure.Line://水平
                    InputArray model1 = InputArray.Create(new int[,]
                    {
                        { 1, 1, 1}
                    });
                    model = model1.GetMat();
                    break;
                case Structure.RightLine://顺时针旋转45度
                    InputArray model2 = InputArray.Create(new int[,]
                    {
                        { 0, 0, 1},
                        { 0, 1, 0},
                        { 1, 0, 0}
                    });
                    model = model2.GetMat();
                    break;
                case Structure.Vertical://垂直
                    InputArray model3 = InputArray.Create(new int[,]
                    {
                        { 1 },
                        { 1 },
                        { 1 }
                    });
                    model = model3.GetMat();
                    break;
                case Structure.LeftLine://逆时针旋转45度
                    InputArray model4 = InputArray.Create(new int[,]
                    {
                        { 1, 0, 0},
                        { 0, 1, 0},
                        { 0, 0, 1}
                    });
                    model = model4.GetMat();
                    break;
                case Structure.Cross://十字形
                    model = Cv2.GetStructuringElement(MorphShapes.Cross, new OpenCvSharp.Size(3, 3));
                    break;
                case Structure.Rectangle://正方形
                    model = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(3, 3));
                    break;
                case Structure.Ellipse://圆形
                    InputArray model5 = InputArray.Create(new int[,]
                      {
                            { 0, 0, 1, 1, 1, 0, 0},
                            { 0, 1, 1, 1, 1, 1, 0},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 0, 1, 1, 1, 1, 1, 0},
                            { 0, 0, 1, 1, 1, 0, 0}
                      });
                    model = model5.GetMat();
                    break;
            }
            // With MorphTypes.Open and iterations count, OpenCV erodes count times and then
            // dilates count times. Bright specks smaller than the eroded reach vanish.
            if (structure == Structure.Auto)
            {
                // Null kernel, so the default 3x3 rectangle is used.
                Cv2.MorphologyEx(mat, mat, MorphTypes.Open, null, null, count);
            }
            else
            {
                model.ConvertTo(model, MatType.CV_8UC1);
                // Opening with the selected kernel, in place on the caller's Mat.
                Cv2.MorphologyEx(mat, mat, MorphTypes.Open, model, null, count);
                if (model != null) model.Dispose();
            }
            // Returns the caller's Mat after opening.
            return mat;
        }

        /// <summary>
        /// 闭
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static Mat ImageClose(Mat mat, List<Args> lists)
        {
            // Parsed the same way as the other three morphology methods.
            int count = 1;
            Structure structure = Structure.Line;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "Count":
                        count = int.Parse(args.Value.ToString());
                        break;
                    case "Structures":
                        structure = (Structure)args.Value;
                        break;
                }
            }
            Mat model = null;
            switch (structure)
            {
                case Structure.Line://水平
                    InputArray model1 = InputArray.Create(new int[,]
                    {
                        { 1, 1, 1}
                    });
                    model = model1.GetMat();
                    break;
                case Structure.RightLine://顺时针旋转45度
                    InputArray model2 = InputArray.Create(new int[,]
                    {
                        { 0, 0, 1},
                        { 0, 1, 0},
                        { 1, 0, 0}
                    });
                    model = model2.GetMat();
                    break;
                case Structure.Vertical://垂直
                    InputArray model3 = InputArray.Create(new int[,]
                    {
                        { 1 },
                        { 1 },
                        { 1 }
                    });
                    model = model3.GetMat();
                    break;
                case Structure.LeftLine://逆时针旋转45度
                    InputArray model4 = InputArray.Create(new int[,]
                    {
                        { 1, 0, 0},
                        { 0, 1, 0},
                        { 0, 0, 1}
                    });
                    model = model4.GetMat();
                    break;
                case Structure.Cross://十字形
                    model = Cv2.GetStructuringElement(MorphShapes.Cross, new OpenCvSharp.Size(3, 3));
                    break;
                case Structure.Rectangle://正方形
                    model = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(3, 3));
                    break;
                case Structure.Ellipse://圆形
                    InputArray model5 = InputArray.Create(new int[,]
                      {
                            { 0, 0, 1, 1, 1, 0, 0},
                            { 0, 1, 1, 1, 1, 1, 0},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 1, 1, 1, 1, 1, 1, 1},
                            { 0, 1, 1, 1, 1, 1, 0},
                            { 0, 0, 1, 1, 1, 0, 0}
                      });
                    model = model5.GetMat();
                    break;
            }
            // Closing with MorphTypes.Close dilates count times and then erodes count times,
            // filling dark gaps narrower than the dilated reach.
            if (structure == Structure.Auto)
            {
                // Null kernel, so closing uses the default 3x3 rectangle.
                Cv2.MorphologyEx(mat, mat, MorphTypes.Close, null, null, count);
            }
            else
            {
                model.ConvertTo(model, MatType.CV_8UC1);
                Cv2.MorphologyEx(mat, mat, MorphTypes.Close, model, null, count);
                if (model != null) model.Dispose();
            }
            // Returns the caller's Mat after closing.
            return mat;
        }

        /// <summary>
        /// 获取形态学操作的次数
        /// </summary>
        /// <param name="lists"></param>
        /// <returns></returns>
        private static int GetArgCount(List<Args> lists)
        {
            // Scans in list order and stops at the first "Count" key, so a later duplicate is
            // ignored here, unlike the loops in the morphology methods.
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                if (args.Key == "Count")
                {
                    // A non-numeric value makes int.Parse throw.
                    return int.Parse(args.Value.ToString());
                }
            }
            // 0 when no "Count" is present. The private Thinning treats 0 as "repeat until nothing
            // changes".
            return 0;
        }

        /// <summary>
        /// 粗化
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static Mat Thickening(Mat mat, List<Args> lists, int color)
        {
            // color is a packed ARGB int. Only its B, G and R are used, and the painted alpha is
            // always 255.
            Color tColor = Color.FromArgb(color);
            Mat dstmat = null;
            Mat dstmat2 = null;
            Mat srcmat = null;
            try
            {
                // Single-channel mask the size of the input. The loop below fills it as the
                // inverse of the input's alpha.
                srcmat = new Mat(mat.Size(), MatType.CV_8UC1);
                for (int i = 0; i < srcmat.Height; i++)
                {
                    for (int j = 0; j < srcmat.Width; j++)
                    {
                        // mat is read as 8-bit 4-channel and Item3 is the fourth, alpha byte, so
                        // fully transparent pixels become 255 in the mask and all others 0.
                        byte val = mat.At<Vec4b>(i, j).Item3;
                        if (val == 0)
                        {
                            srcmat.Set(i, j, (byte)255);
                        }
                        else
                        {
                            srcmat.Set(i, j, (byte)0);
                        }

                    }
                }
                // Number of thinning rounds requested. 0 means run until a round removes nothing.
                int count = GetArgCount(lists);
                // Thins the inverted mask. dstmat comes back as a region of a larger padded Mat.
                Thinning(srcmat, out dstmat, count);

                // Output starts as a new BGRA image and every pixel is written below.
                dstmat2 = new Mat(mat.Size(), MatType.CV_8UC4);
                for (int i = 0; i < dstmat.Height; i++)
                {
                    for (int j = 0; j < dstmat.Width; j++)
                    {
                        byte val = dstmat.At<byte>(i, j);
                        // Pixels kept by the thinning become transparent. Every other pixel gets
                        // the colour, so the painted area is the complement of the thinned mask.
                        if (val > 0)
                        {
                            dstmat2.Set(i, j, new Vec4b(0, 0, 0, 0));
                        }
                        else
                        {
                            // Stored in B, G, R, A order to match the BGRA layout.
                            dstmat2.Set(i, j, new Vec4b(tColor.B, tColor.G, tColor.R, 255));
                        }

                    }
                }
                // Overwrites the caller's image with the painted result, so the input is changed
                // as well as returned.
                dstmat2.CopyTo(mat);
                return mat;
            }
            catch (Exception)
            {
                // Any exception returns mat. The overwrite above is the last step, so mat has not
                // been changed when this path is taken.
                return mat;
            }
            finally
            {

                if (dstmat != null && !dstmat.IsDisposed) dstmat.Dispose();
                if (srcmat != null && !srcmat.IsDisposed) srcmat.Dispose();
                if (dstmat2 != null && !dstmat2.IsDisposed) dstmat2.Dispose();
                // Forces a garbage collection after the native Mats are disposed.
                GC.Collect();
            }
        }

        /// <summary>
        /// 细化
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static Mat Thinning(Mat mat, List<Args> lists, int color)
        {
            // Only the colour's B, G and R are used. Painted pixels are always opaque.
            Color tColor = Color.FromArgb(color);
            Mat dstmat2 = null;
            Mat dstmat = null;
            Mat srcmat = null;
            try
            {

                // Builds a binary mask where any pixel with nonzero alpha is foreground (255) and
                // fully transparent pixels are 0.
                srcmat = new Mat(mat.Size(), MatType.CV_8UC1);
                for (int i = 0; i < srcmat.Height; i++)
                {
                    for (int j = 0; j < srcmat.Width; j++)
                    {
                        byte val = mat.At<Vec4b>(i, j).Item3;
                        // Uses alpha, Item3 of the 4-channel pixel, as the foreground test, so
                        // colour channels are ignored.
                        if (val > 0)
                        {
                            srcmat.Set(i, j, (byte)255);
                        }
                        else
                        {
                            srcmat.Set(i, j, (byte)0);
                        }

                    }
                }

                int count = GetArgCount(lists);
                // Thins the mask in place on a padded copy. dstmat is the unpadded view of that
                // copy.
                Thinning(srcmat, out dstmat, count);
                dstmat2 = new Mat(mat.Size(), MatType.CV_8UC4);
                // Loops use mat's size. dstmat has the same width and height because Thinning
                // crops back to the source size.
                for (int i = 0; i < mat.Height; i++)
                {
                    for (int j = 0; j < mat.Width; j++)
                    {
                        byte val = dstmat.At<byte>(i, j);
                        // Skeleton pixels get the colour at full alpha, and the rest become fully
                        // transparent.
                        if (val > 0)
                        {
                            dstmat2.Set(i, j, new Vec4b(tColor.B, tColor.G, tColor.R, 255));
                        }
                        else
                        {
                            dstmat2.Set(i, j, new Vec4b(0, 0, 0, 0));
                        }

                    }
                }

                // Replaces the caller's pixels with the painted skeleton.
                dstmat2.CopyTo(mat);
                return mat;
            }
            catch (Exception)
            {
                // On any exception the input is returned. It has not been overwritten yet at that
                // point.
                return mat;
            }
            finally
            {
                if (dstmat2 != null && !dstmat2.IsDisposed) dstmat2.Dispose();
                if (dstmat != null && !dstmat.IsDisposed) dstmat.Dispose();
                if (srcmat != null && !srcmat.IsDisposed) srcmat.Dispose();
            }
        }

        /// <summary>
        /// Peels foreground (nonzero) pixels off a binary mask one side at a time until it is thin,
        /// and returns how many rounds ran. Each round makes four directional passes: top, bottom,
        /// right, then left boundary pixels. times caps the number of rounds, and 0 means no cap.
        /// </summary>
        private static unsafe int Thinning(Mat src, out Mat dst, int times = 0)
        {
            // Make Border
            const int BORDER = 2;
            int timescount = 0;//腐蚀的次数

            // The bordered Mat is 2*BORDER wider and taller than src, so a 10x8 source becomes
            // 14x12.
            var border = new Mat(new OpenCvSharp.Size(src.Width + 2 * BORDER, src.Height + 2 * BORDER), MatType.CV_8UC1);
            // The padding is filled with 255, so the scan treats the area outside the image as
            // foreground.
            Cv2.CopyMakeBorder(src, border, BORDER, BORDER, BORDER, BORDER, BorderTypes.Constant, Scalar.All(255));
            // dst refers to the padded Mat. All deletions in the loop are written straight into
            // it.
            dst = border;

            // Denominations
            int stride = (int)dst.Step();
            // Offsets to the neighbour above, below, right and left. Pass d only considers pixels
            // whose neighbour in that direction is background, that is, pixels on that side's
            // boundary.
            int[] neighBorDELTAS ={
            -stride,   // T0
             stride,   // T1
             1,       // T2
             -1       // T3
         };
            // The loops below run from 1 to width-1 and height-1, keeping every 3x3 read inside
            // the padded buffer.
            int width = dst.Cols - 2;
            int height = dst.Rows - 2;
            // Voids iterate
            using (var processed = new Mat())
            {
                // Set when any pixel is deleted in a round. A round with no deletions ends the
                // loop.
                bool anyRemoved;
                do
                {
                    // Counts full rounds of four passes, and is compared against times at the end
                    // of each round.
                    timescount++;

                    anyRemoved = false;
                    // The four directions run in a fixed order, so a round removes at most one
                    // layer from each side.
                    for (int d = 0; d < 4; ++d)  // traversal direction
                    {
                        // Snapshot of the image before this direction's pass. Neighbours are read
                        // from the snapshot and deletions go to dst, so a deletion cannot cause
                        // another in the same pass.
                        dst.CopyTo(processed);
                        // Starts at row 0 and is moved forward before use, so the first row
                        // examined is row 1.
                        byte* fromPixel = processed.DataPointer;
                        for (int i = 1; i < height; ++i)
                        {
                            // Moves to the next row by stride bytes. Row i of the snapshot lines
                            // up with row i of dst.
                            fromPixel += stride;   // the fromPixel move one row
                            for (int j = 1; j < width; ++j)
                            {
                                byte* pCur = fromPixel + j;
                                // Skips background and any pixel whose neighbour in the current
                                // direction is foreground, so only boundary pixels facing
                                // direction d are candidates.
                                if (*pCur == 0 ||        // the backGround
                                    pCur[neighBorDELTAS[d]] > 0)     // visiting neighBor  
                                {
                                    continue;
                                }

                                // p2 to p9 run clockwise from the pixel above: up, up-right,
                                // right, down-right, down, down-left, left, up-left. Each is 1 for
                                // foreground.
                                int p2 = pCur[-stride] > 0 ? 1 : 0;
                                int p3 = pCur[-stride + 1] > 0 ? 1 : 0;
                                int p4 = pCur[1] > 0 ? 1 : 0;
                                int p5 = pCur[stride + 1] > 0 ? 1 : 0;
                                int p6 = pCur[stride] > 0 ? 1 : 0;
                                int p7 = pCur[stride - 1] > 0 ? 1 : 0;
                                int p8 = pCur[-1] > 0 ? 1 : 0;
                                int p9 = pCur[-stride - 1] > 0 ? 1 : 0;
                                // Number of foreground neighbours, from 0 to 8.
                                int sum = p2 + p3 + p4 + p5 + p6 + p7 + p8 + p9;
                                // A pixel with at most one foreground neighbour is an end point or
                                // is isolated, and it is kept so strokes do not shrink from their
                                // tips.
                                if (sum <= 1 ||
                                    sum >= 9)      // end points
                                {
                                    continue;
                                }

                                // deletable 1 means delete. Each pattern below keeps a pixel that
                                // bridges two foreground groups. For example, the first keeps a
                                // pixel with background above and below and foreground on both its
                                // left and right columns, because deleting it would split the
                                // stroke.
                                int deletable = 1;
                                if (p2 == 0 && p6 == 0 &&
                                    (p9 == 1 || p8 == 1 || p7 == 1) &&
                                    ((p3 == 1 || p4 == 1) || p5 == 1))
                                {
                                    deletable = 0;
                                }
                                else if (p4 == 0 && p8 == 0 &&
                                    (p9 == 1 || p2 == 1 || p3 == 1) &&
                                    ((p5 == 1 || p6 == 1) || p7 == 1))
                                {
                                    deletable = 0;
                                }
                                else if (p8 == 0 && p2 == 0 &&
                                    (p9 == 1 && ((p3 == 1 || p4 == 1 || p5 == 1 || p6 == 1) || p7 == 1)))
                                {
                                    // Third pattern: background to the left and above, with the
                                    // up-left corner set and some other neighbour set, so the
                                    // pixel links the diagonal corner to the rest.
                                    deletable = 0;
                                }
                                else if (p4 == 0 && p2 == 0 &&
                                    (p3 == 1 && ((p5 == 1 || p6 == 1 || p7 == 1 || p8 == 1) || p9 == 1)))
                                {
                                    // Fourth pattern: background to the right and above, with the
                                    // up-right corner linking to other foreground.
                                    deletable = 0;
                                }
                                else if (p8 == 0 && p6 == 0 &&
                                    (p7 == 1 && ((p3 == 9 || p2 == 1 || p3 == 1 || p4 == 1) || p5 == 1)))
                                {
                                    // Fifth pattern: background to the left and below, with the
                                    // down-left corner joined to other neighbours through this
                                    // pixel.
                                    deletable = 0;
                                }
                                else if (p4 == 0 && p6 == 0 &&
                                    (p5 == 1 && ((p9 == 1 || p8 == 1 || p7 == 1 || p2 == 1) || p3 == 1)))
                                {
                                    // Sixth pattern: background to the right and below, with the
                                    // down-right corner joined to other neighbours through this
                                    // pixel.
                                    deletable = 0;
                                }
                                // A pixel that matched none of the bridge patterns is removed,
                                // which thins the shape by one pixel on this side.
                                if (deletable == 1)
                                {
                                    // Row i and column j address dst directly. That matches the
                                    // pointer walk because the snapshot and dst share size and
                                    // stride.
                                    dst.Set(i, j, (byte)0);
                                    anyRemoved = true;
                                }
                            }
                        }
                    }
                } while (anyRemoved && (times == 0 || timescount < times));
            }
            // Crops the padding away. The returned Mat is a view into the padded buffer, not a
            // separate copy.
            dst = new Mat(dst, new OpenCvSharp.Rect(BORDER, BORDER, src.Width, src.Height));
            // Example: times = 3 on a thick shape stops after 3 rounds even if more pixels could
            // go. With times = 0 the count is however many rounds it took to stabilise.
            return timescount;
        }

        /// <summary>
        /// 污渍处理
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <param name="mask">污渍掩码</param>
        /// <returns></returns>
        public static Mat SmudgeTreatment(Mat mat, List<Args> lists, Mat mask)
        {
            // Inpaint accepts 8-bit 1- or 3-channel images, so a BGRA input is first turned into
            // BGR. The conversion happens in place on the caller's Mat.
            int oldc = mat.Channels();
            if (oldc == 4)
                Cv2.CvtColor(mat, mat, ColorConversionCodes.BGRA2BGR);
            // Default neighbourhood radius is 5 pixels, and the "InpaintRadius" Args key overrides
            // it.
            double radius = 5;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "InpaintRadius":
                        // Parsed with double.Parse under the current culture. A malformed value
                        // throws.
                        radius = double.Parse(args.Value.ToString());
                        break;
                }
            }

            // The clone supplies the destination's size and type. Inpaint overwrites the masked
            // pixels.
            Mat dstmat = mat.Clone();
            // Pixels where mask is nonzero are rebuilt from their surroundings by the Telea
            // method. mask must be 8-bit single-channel and the same size as mat.
            Cv2.Inpaint(mat, mask, dstmat, radius, InpaintTypes.Telea);
            // Only the result is converted back to BGRA. The caller's mat stays 3-channel after
            // the in-place conversion above.
            if (oldc == 4)
                Cv2.CvtColor(dstmat, dstmat, ColorConversionCodes.BGR2BGRA);
            return dstmat;
        }

        /// <summary>
        /// 划痕处理
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <param name="mask">划痕掩码</param>
        /// <returns></returns>
        public static Mat ScratchTreatment(Mat mat, List<Args> lists, Mat mask)
        {
            // Same channel handling as SmudgeTreatment: BGRA is turned into BGR in place before
            // inpainting.
            int oldc = mat.Channels();
            if (oldc == 4)
                Cv2.CvtColor(mat, mat, ColorConversionCodes.BGRA2BGR);
            Mat dstmat = mat.Clone();
            // Uses a fixed radius of 5 and no Args option.
            Cv2.Inpaint(mat, mask, dstmat, 5, InpaintTypes.Telea);
            // The returned Mat is BGRA again when the input was BGRA, while the input itself stays
            // BGR.
            if (oldc == 4)
                Cv2.CvtColor(dstmat, dstmat, ColorConversionCodes.BGR2BGRA);
            return dstmat;
        }

        /// <summary>
        /// 分水岭
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="phase"></param>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static Mat WatershedSegment(Mat mat, FunctionModel.PhaseModel phase, List<Args> lists)
        {
            // Reads a "Count" option.
            int count = 0;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "Count":
                        count = int.Parse(args.Value.ToString());
                        break;
                }
            }
            // The phase image must be 3-channel BGR for this conversion. Nonzero grey pixels are
            // treated as foreground by the distance transform.
            Mat model = phase.mat.CvtColor(ColorConversionCodes.BGR2GRAY);
            int width = model.Width;
            int height = model.Height;

            Mat distance = new Mat();
            // Each nonzero pixel gets its exact Euclidean distance to the nearest zero pixel, so
            // the centre of a 10-pixel-wide stripe scores about 5 and background scores 0.
            Cv2.DistanceTransform(model, distance, DistanceTypes.L2, DistanceTransformMasks.Precise);

            // The distance map is wrapped so pixels can be read by a single linear index. The
            // loops below use index = x + y * width.
            BitMap2d distanceMap = new BitMap2d(distance);

            MaximunFinder maximumFinder = new MaximunFinder(distanceMap);

            // Seed peaks for the flood. The loops below read them in reverse list order.
            List<Int16DoubleWithValue> peaks = maximumFinder.FindMaxima();

            // Per-pixel flag bytes for the first flood, all starting at 0.
            BitMap2d outputMap = new BitMap2d(width, height, 0);

            // min and max track the smallest and largest V across the peaks. They later scale
            // distances into grey levels.
            float min = float.MaxValue;
            float max = float.MinValue;
            foreach (Int16DoubleWithValue peak in peaks)
            {
                if (peak.V < min)
                    min = peak.V;
                if (peak.V > max)
                    max = peak.V;
                // Marks each seed's pixel with the MAXIMUM flag.
                outputMap.SetPixel(peak.O, MAXIMUM);
            }
            /* The equivalences array serves as the queue of points of the
             * catchment basin that is currently being grown.
             */
            int npeaks = peaks.Count();
            // One int per pixel. Each flood queues a pixel at most once, because the LISTED flag
            // is checked before adding.
            int[] equivalences = new int[width * height];

            // Neighbour offsets in the order up, up-right, right, down-right, down, down-left,
            // left, up-left. This matches the direction codes of isWithin.
            int[] direction = new int[] {
                    -width,-width + 1,1,width + 1,width,width - 1,-1,-width - 1 
            };

            // halfSqrt2 holds sqrt(2)/2 ≈ 0.7071, so inverseWeightThreshold ≈ 0.778. A neighbour
            // more than 0.778 above the current height discards the seed. A neighbour more than
            // feature (0.5) below it is left out of the basin.
            double halfSqrt2 = Math.Sqrt(2) / 2;
            // 1.1 times sqrt(2)/2 gives about 0.778, the largest rise a neighbour may have over
            // the current height before the seed is dropped.
            float inverseWeightThreshold = (float)(1.1 * halfSqrt2);
            float feature = 0.5f;

            /* The key part of the algorithm: process every seed pixel and grow it into its
             * catchment basin.
             */
            for (int s = npeaks - 1; s >= 0; --s)
            {
                // Seeds already inside a finished basin are skipped by the flag test that follows.
                int index = peaks[s].O;
                //skip already processed seeds -- they could have been flood-filled from a previous seed
                if (((byte)outputMap.GetPixel(index) & PROCESSED) != 0)
                    continue;

                // Flood level for this seed. It can rise if the flood reaches higher ground.
                float currentHeight = distanceMap.GetPixel(index);
                bool merging;
                // Repeats the flood whenever a higher neighbour is found, restarting from that
                // neighbour as the new seed.
                do
                {
                    // Reset before each attempt, and set again only if a higher pixel is reached.
                    merging = false;
                    //for each point, setup a local queue and process it, adding valid points to the queue
                    equivalences[0] = index;
                    // Marks the seed as queued so it is not enqueued again during this attempt.
                    outputMap.SetPixel(index, (byte)((byte)outputMap.GetPixel(index) | LISTED));
                    int listsize = 1;
                    // The queue is read from readStart and written at listsize, giving a
                    // breadth-first flood.
                    int readStart = 0;
                    merging = false;
                    // Stays true only if the flood never meets another basin and never rises too
                    // steeply.
                    bool allvaluable = true;
                    do
                    {
                        // Pixel coordinates are recovered from the linear index. For example,
                        // index 205 with width 100 is x = 5, y = 2.
                        int coord = equivalences[readStart];
                        int x = coord % width;
                        int y = coord / width;
                        // Interior pixels have all eight neighbours, so the isWithin check can be
                        // skipped for them.
                        bool interior = (x != 0 && y != 0 && x != width - 1 && y != height - 1);
                        for (int d = 0; d < 8; ++d)
                        {
                            int newserial = coord + direction[d];
                            // A neighbour is considered only if it lies inside the image and is
                            // not already queued.
                            if ((interior || isWithin(x, y, d, width, height)) && ((byte)outputMap.GetPixel(newserial) & LISTED) == 0)
                            {
                                float newheight = distanceMap.GetPixel(newserial);
                                // Background pixels, at distance 0, never join a basin.
                                if (distanceMap.GetPixel(newserial) <= 0.0f)
                                    continue;
                                // Meeting a pixel of an earlier basin clears allvaluable. break
                                // exits only the neighbour loop, and the queue keeps draining.
                                if (((byte)outputMap.GetPixel(newserial) & PROCESSED) != 0)
                                {
                                    allvaluable = false;
                                    break; //adjoins a catchment basin other than this seed's catchment basin, discard this seed point
                                }
                                // Example: at height 3.0 a neighbour at 4.0 exceeds 3.778 and
                                // clears allvaluable, while 3.6 is accepted.
                                if (newheight > currentHeight + inverseWeightThreshold)
                                {
                                    allvaluable = false;
                                    break; //goes up too high, discard this seed point, it's too likely to be part of the background line
                                }
                                //only merge points in if they're not too low, must cut out some possiblities
                                if (newheight >= currentHeight - feature)
                                {
                                    // A strictly higher neighbour inside the accepted band becomes
                                    // the new seed and height, and merging forces another attempt
                                    // from there.
                                    if (newheight > currentHeight)
                                    {
                                        merging = true;
                                        index = newserial;
                                        currentHeight = newheight;
                                    }
                                    // Neighbours no more than 0.5 below the current height join
                                    // the basin. At height 3.0 a pixel at 2.4 is left out and one
                                    // at 2.6 joins.
                                    equivalences[listsize] = newserial;
                                    listsize++;
                                    outputMap.SetPixel(newserial, (byte)((byte)outputMap.GetPixel(newserial) | LISTED));
                                }
                            }
                        }
                        readStart++;
                    } while (readStart < listsize);
                    //if we should repeat the processing, reset the "listed" flags. Otherwise, mark all the points as processed
                    if (merging)
                    {
                        // On a restart, every queued pixel's flag byte is set to 0, which clears
                        // all flags on those pixels, including MAXIMUM, and lets the next attempt
                        // queue them again.
                        for (int i = 0; i < listsize; ++i)
                            outputMap.SetPixel(equivalences[i], (byte)0);
                    }
                    else
                    {
                        // ~LISTED is computed as an int and then cast back to byte, which keeps
                        // every bit except LISTED.
                        int clearListed = ~LISTED;
                        for (int i = 0; i < listsize; ++i)
                        {
                            // Each pixel of the final flood is unqueued and marked PROCESSED so
                            // later seeds stop at it.
                            int n = equivalences[i];
                            outputMap.SetPixel(n, (byte)((byte)outputMap.GetPixel(n) & clearListed));
                            outputMap.SetPixel(n, (byte)((byte)outputMap.GetPixel(n) | PROCESSED));
                            if (allvaluable)
                            {
                                // Only floods that never touched another basin or rose too steeply
                                // are marked MAX_AREA. The finishing pass paints those 255.
                                outputMap.SetPixel(n, (byte)((byte)outputMap.GetPixel(n) | MAX_AREA));
                            }
                        }
                    }
                } while (merging);
            }


            /* Time to finalize the output.
             * Basins in the output are to be in grayscale, with the background at 0, the areas between basins 
             * at 255, and each catchment basin increasing from the previous by at least one, up to 254
             */
            double minpos = 0.5;
            // normmin sits slightly below the smallest V, so even the lowest peak maps to a level
            // just above 1.
            double normmin = min - (max - min) * 0.001975284584980237;
            // Spreads the V range over 253 steps. Example: min 1 and max 11 give 25.3 levels per
            // distance unit.
            double normfactor = 253f / (max - min);

            // Grey-level output: 0 is background, 255 marks maximum areas, and 1 to 254 is scaled
            // distance.
            BitMap2d outmap = new BitMap2d(width, height, 0);

            int outputsize = height * width;

            // Every pixel is visited once, by linear index.
            for (int i = 0; i < outputsize; ++i)
            {
                float dpix = distanceMap.GetPixel(i);
                // Pixels closer than 0.5 to the background stay 0 in outmap.
                if (dpix < minpos)
                    continue;
                //set the maximum areas that we found
                if (((byte)outputMap.GetPixel(i) & MAX_AREA) != 0)
                    outmap.SetPixel(i, 255);
                else
                {
                    // Example with min 1 and max 11: normmin is about 0.980, so distance 6 gives 1
                    // + round(5.02 * 25.3) = 128.
                    long newValue = ((long)(1 + Math.Round((dpix - normmin) * normfactor)));
                    // Results are clamped to 1..254, keeping 0 for background and 255 for maximum
                    // areas.
                    if (newValue < 1)
                        outmap.SetPixel(i, (byte)1);
                    else if (newValue <= 254)
                        outmap.SetPixel(i, (byte)(newValue & 0xff));
                    else
                        outmap.SetPixel(i, (byte)254);
                }
            }

            /* setup a breadhFirstSearch for each local max */
            for (int s = npeaks - 1; s >= 0; --s)
            {
                // Seeds inside a maximum area or already given a level are skipped by the flag
                // test below.
                int seedindex = peaks[s].O;
                //if it was eliminated due to lack of edge or because it's part of the background, then skip it
                if (((int)outputMap.GetPixel(seedindex) & (MAX_AREA | ELIMINATED)) != 0)
                    continue;

                // The seed's own grey level from outmap, between 1 and 254.
                int colorindex = (byte)outmap.GetPixel(seedindex) & 0xFF;
                // Starts one above, because the loop decrements before use, so the first level
                // tried is the seed's own.
                int newcolorindex = colorindex + 1;

                // currentIndex reads the queue. listsize writes it, and the queue starts with just
                // the seed.
                int currentIndex = 0;
                int listsize = 1;

                equivalences[0] = seedindex;
                outputMap.SetPixel(seedindex, (byte)((byte)outputMap.GetPixel(seedindex) | LISTED));
                // Number of queue entries at the start of the final level pass. Only those receive
                // the final level.
                int initiallyListed = 1;
                bool finalize = false;

                // Lowers the threshold one grey level per pass until the region touches a maximum
                // area or an already-levelled pixel at or above the threshold, or level 0 is
                // reached.
                while (!finalize && newcolorindex > 0)
                {
                    // Threshold for this pass. Neighbours at or above it may join.
                    newcolorindex--;
                    initiallyListed = listsize;
                    // Restarts at the head of the queue so neighbours of pixels added at earlier
                    // levels are rechecked against the lower threshold.
                    currentIndex = 0;

                    do  // queue processing loop
                    {
                        // Linear index of the queued pixel, split into x and y below.
                        int i = equivalences[currentIndex];
                        int x = i % width;
                        int y = i / width;
                        bool interior = (x != 0 && y != 0 && x != width - 1 && y != height - 1);

                        for (int d = 0; d < 8; ++d)  // check out all the neighbors
                        {
                            int newserial = i + direction[d];
                            if ((interior || isWithin(x, y, d, width, height)) && ((byte)outputMap.GetPixel(newserial) & LISTED) == 0)
                            {
                                //if part of a maximum or already eliminated, then the catchment basins are to be merged
                                if (((byte)outputMap.GetPixel(newserial) & MAX_AREA) != 0 || (((byte)outputMap.GetPixel(newserial) & ELIMINATED) != 0 && ((byte)outmap.GetPixel(newserial) & 0xFF) >= newcolorindex))
                                {
                                    // Reaching a maximum area, or a levelled pixel at or above the
                                    // threshold, ends the descent at this level.
                                    finalize = true;
                                    break;
                                }
                                //otherwise only include if not already eliminated and is of an appropriate height
                                if (((byte)outmap.GetPixel(newserial) & 0xFF) >= newcolorindex && ((byte)outputMap.GetPixel(newserial) & ELIMINATED) == 0)
                                {
                                    // Appends the neighbour and marks it queued so it enters the
                                    // queue only once.
                                    equivalences[listsize] = newserial;
                                    listsize++;
                                    outputMap.SetPixel(newserial, (byte)((byte)outputMap.GetPixel(newserial) | LISTED));
                                }
                            }
                        }
                        if (finalize)
                            break;
                        currentIndex++;
                    } while (currentIndex < listsize);
                }
                //eliminate all points from the queue and mark all these points as part of the peak,
                //mark all the points as eliminated (those near a maxima can't be the edge of a pool, that's what maxima are)
                currentIndex = 0;
                // Clears LISTED on every queued pixel so later seeds can queue them again.
                for (; currentIndex < listsize; currentIndex++)
                    outputMap.SetPixel(equivalences[currentIndex], (byte)((byte)outputMap.GetPixel(equivalences[currentIndex]) & ~LISTED));
                currentIndex = 0;
                // Example: a seed at level 120 that meets a maximum area while scanning at 118
                // gives level 118 to the pixels collected before that pass. Pixels added during
                // the 118 pass keep their values.
                for (; currentIndex < initiallyListed; currentIndex++)
                {
                    int currentEquiv = equivalences[currentIndex];
                    // Marks the pixel ELIMINATED so later floods stop at it or merge with it.
                    outmap.SetPixel(currentEquiv, (byte)newcolorindex);
                    outputMap.SetPixel(currentEquiv, (byte)((byte)outputMap.GetPixel(currentEquiv) | ELIMINATED));
                }
            }

            /* Level set to plateau fix-ups (Vincent & Soille's algorithm is level set based, so needs this).
             * catchment basins that contain a pool that hangs only onto their parent pool by a plateau are
             * updated so that now they will directly connect.
             */
            int[] histogram = new int[256];
            // Clears histogram entries 0 to 254. The array is freshly allocated.
            for (int i = 0; i < 255; i++)
            {
                histogram[i] = 0;
            }

            // Counts pixels at each level 1 to 254. Background and maximum-area pixels are not
            // counted.
            for (int i = 0; i < outputsize; i++)
            {
                int index = (byte)outmap.GetPixel(i) & 0xFF;
                // Only levels strictly between 0 and 255 take part in the fix-ups.
                if (index > 0 && index < 255)
                {
                    histogram[index]++;
                }
            }

            // Size of allPoints. histogram[0] and histogram[255] are 0 here because only levels 1
            // to 254 were counted.
            int unProcessedPoints = width * height - histogram[0] - histogram[255];
            // Holds the linear indices of all pixels at levels 1 to 254, grouped in contiguous
            // slices by level.
            int[] allPoints = new int[unProcessedPoints];
            // highestLevel is the top non-empty level, maxsize the largest level count, and
            // levelStart a running offset.
            int highestLevel = 0, maxsize = 0, levelStart = 0;
            int[] levelOffsets = new int[256];

            // put the points into a table of lists that index the height and x y coordinates
            for (int level = 1; level < 255; level++)
            {
                // Prefix sums give each level's slice start. For example, counts of 5 at level 1
                // and 3 at level 2 give offsets 0, 5 and 8.
                levelOffsets[level] = levelStart;
                levelStart += histogram[level];
                // Remembers the highest level that holds any pixel, so the fix-up loop starts
                // there.
                if (histogram[level] > 0)
                    highestLevel = level;
                if (histogram[level] > maxsize)
                    maxsize = histogram[level];
            }

            // highestLevel + 1 entries is enough, since every counted pixel has a level no higher
            // than highestLevel.
            int[] levelEnds = new int[highestLevel + 1];

            // Raster order, so each level's slice lists its pixels from top-left to bottom-right.
            for (int y = 0, serial = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++, serial++)
                {
                    int lev = (byte)outmap.GetPixel(serial) & 0xFF;
                    if (lev > 0 && lev < 255)
                    {
                        // Slot for the next pixel at level lev: the slice start plus how many have
                        // been placed so far.
                        levelStart = levelOffsets[lev] + levelEnds[lev];
                        // Stores the linear index, which equals serial at this point.
                        allPoints[levelStart] = x + y * width;
                        levelEnds[lev]++;
                    }
                }
            }

            // Scratch list for the points a processLevel call turns to 255.
            int[] setpoints = new int[Math.Min(maxsize, (width * height + 2) / 3)];

            // 256-entry table, indexed by which of the eight neighbours are 255, whose bits say in
            // which pass a point may be set.
            int[] fateTable = makeFateTable();

            // Passes alternate between direction codes, for example 7 (up-left) then 3
            // (down-right), instead of sweeping one side repeatedly.
            int[] alternatingDirs = { 
               /* For fixups, alternating between horizontal and vertical scans
                * works well for the watersheded images.
                */
                 7, 3, 1, 5, 0, 4, 2, 6
            };

            // fix up all the toplogical problems in the result.  Passes continue until no fixups required
            // each level is a separate pass

            for (int level = highestLevel; level >= 1; level--)
            {
                // Points still unresolved at this level. processLevel shrinks the count as it sets
                // points.
                int nPointsOnLevel = histogram[level];
                int pass = 0;
                // Keeps trying directions until the level is empty or eight passes in a row change
                // nothing.
                while (nPointsOnLevel > 0 && pass < 8)
                {
                    int process = 0;
                    int currentpointer = 0;
                    do
                    {
                        // Tries one direction. Points that are set move out of the level's slice,
                        // and the rest are compacted to its front.
                        int changed = processLevel(
                            alternatingDirs[currentpointer % 8],
                            outmap,
                            fateTable,
                            levelOffsets[level],
                            nPointsOnLevel,
                            allPoints,
                            setpoints,
                            width,
                            height);

                        // Removes the points just set from this level's workload.
                        nPointsOnLevel -= changed;
                        process += changed;
                        // Any change restarts the count of unproductive passes.
                        if (changed > 0)
                            pass = 0;
                        currentpointer++;
                    } while (nPointsOnLevel > 0 && pass++ < 8);
                }
                // Leftover points at levels above 1 may be handed down to the next lower non-empty
                // level.
                if (nPointsOnLevel > 0 && level > 1)
                {
                    // Walks down past empty levels, stopping at level 1 at the latest.
                    int lowerlevelpointer = level;
                    do
                    {
                        lowerlevelpointer--;
                    } while (lowerlevelpointer > 1 && histogram[lowerlevelpointer] == 0);

                    if (lowerlevelpointer > 0)
                    {
                        // Appends after the lower level's slice. Levels in between are empty, so
                        // this is the start of the current level's slice, and writes never pass
                        // the read position.
                        int loweroffset = levelOffsets[lowerlevelpointer] + histogram[lowerlevelpointer];
                        for (int i = 0, pointpointer = levelOffsets[level]; i < nPointsOnLevel; i++, pointpointer++)
                        {
                            int pointindex = allPoints[pointpointer];
                            int x = pointindex % width;
                            int y = pointindex / width;
                            // Only leftover points on the image edge or beside background (level
                            // 0) are handed down.
                            bool outedge = false;
                            if (x == 0 || y == 0 || x == width - 1 || y == height - 1)
                            {
                                outedge = true;
                            }
                            else
                            {
                                for (int d = 0; d < 8; d++)
                                    if (isWithin(x, y, d, width, height) && outmap.GetPixel(pointindex + direction[d]) == 0)
                                    {
                                        outedge = true;
                                        break;
                                    }
                            }
                            // The point is copied into the lower level's extended slice.
                            if (outedge)
                                allPoints[loweroffset++] = pointindex;
                        }
                        // The lower level's count grows to cover the appended points, so its own
                        // fix-up passes include them.
                        histogram[lowerlevelpointer] = loweroffset - levelOffsets[lowerlevelpointer];
                    }
                }
            }
            //makebmp
            Color iColor = Color.FromArgb(phase.color);
            // Renders outmap into a Mat so it can be recoloured pixel by pixel.
            Mat result = outmap.MakeBmp().ToMat();
            for (int i = 0; i < result.Height; i++)
            {
                for (int j = 0; j < result.Width; j++)
                {
                    // Pixels reading 0 get the phase colour at full alpha, and all others become
                    // transparent.
                    if (result.At<byte>(i, j) == 0)
                        result.Set(i, j, new Vec4b(iColor.B, iColor.G, iColor.R, 255));
                    else
                        result.Set(i, j, new Vec4b(0, 0, 0, 0));
                }
            }
            return result;
        }

        /// <summary>
        /// Tells whether the neighbour of (x, y) in a direction code exists. Codes run clockwise
        /// from 0 (up) to 7 (up-left), matching the direction arrays. For example, x = 0 with code
        /// 6 (left) returns false, and any code outside 0 to 7 also returns false.
        /// </summary>
        public static bool isWithin(int x, int y, int direction, int width, int height)
        {
            int xmax = width - 1;
            int ymax = height - 1;
            switch (direction)
            {
                case 0:
                    return y > 0;
                case 1:
                    return x < xmax && y > 0;
                case 2:
                    return x < xmax;
                case 3:
                    return x < xmax && y < ymax;
                case 4:
                    return y < ymax;
                case 5:
                    return x > 0 && y < ymax;
                case 6:
                    return x > 0;
                case 7:
                    return x > 0 && y > 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs one fix-up pass over a level's points. Each point's 8-neighbour pattern of 255
        /// pixels is looked up in fateTable, and the point is set to 255 if bit pass of that entry
        /// is on. Set points are written only after all decisions, so points in the same pass do
        /// not affect each other. Unset points are compacted to the start of the level's slice, and
        /// the count set is returned.
        /// </summary>
        public static int processLevel(int pass, BitMap2d pixels, int[] fateTable, int levelStart, int levelNPoints, int[] coordinates, int[] setPointList, int width, int height)
        {
            int xmax = width - 1;
            int ymax = height - 1;
            int setpointsFilled = 0;
            int remainingPoints = 0;
            for (int i = 0, pointpointer = levelStart; i < levelNPoints; i++, pointpointer++)
            {
                int point = coordinates[pointpointer];
                int x = point % width;
                int y = point / width;
                // Bit k of fate is set when the neighbour in direction k (0 up, clockwise to 7
                // up-left) is 255 and exists.
                int fate = 0;
                // Each neighbour test checks bounds first, so edge pixels never read outside the
                // map.
                if (y > 0 && (((byte)pixels.GetPixel(point - width) & 0xFF) == 255)) fate ^= 1;
                if (x < xmax && y > 0 && (((byte)pixels.GetPixel(point - width + 1) & 0xFF) == 255)) fate ^= 2;
                if (x < xmax && ((byte)pixels.GetPixel(point + 1) & 0xFF) == 255) fate ^= 4;
                if (x < xmax && y < ymax && (((byte)pixels.GetPixel(point + width + 1) & 0xFF) == 255)) fate ^= 8;
                if (y < ymax && (((byte)pixels.GetPixel(point + width) & 0xFF) == 255)) fate ^= 16;
                if (x > 0 && y < ymax && (((byte)pixels.GetPixel(point + width - 1) & 0xFF) == 255)) fate ^= 32;
                if (x > 0 && ((byte)pixels.GetPixel(point - 1) & 0xFF) == 255) fate ^= 64;
                if (x > 0 && y > 0 && (((byte)pixels.GetPixel(point - width - 1) & 0xFF) == 255)) fate ^= 128;
                // pass is a direction code from 0 to 7, so the mask selects one bit, for example
                // pass 3 tests bit 8.
                int mask = 1 << pass;
                // Points allowed in this pass are queued for setting. The others are moved down
                // into the front of the slice.
                if ((fateTable[fate] & mask) == mask)
                    setPointList[setpointsFilled++] = point;
                else
                    coordinates[levelStart + remainingPoints++] = point;
            }

            // Writes all decisions at once after scanning.
            for (int i = 0; i < setpointsFilled; i++)
                pixels.SetPixel(setPointList[i], 255);
            // The caller subtracts this from the level's point count, matching the compaction
            // above.
            return setpointsFilled;
        }

        /// <summary>
        /// For each of the 256 neighbour patterns, builds the set of pass directions in which a
        /// point may be turned to 255 without joining separate 255 regions. Example: pattern 1
        /// (only the pixel above is 255) gets 16, so it can be set only in pass 4, the pass that
        /// looks downward.
        /// </summary>
        public static int[] makeFateTable()
        {
            // All entries start at 0. Bits are ORed in for each pattern.
            int[] fateTable = new int[256];
            bool[] neighbors = new bool[8];

            for (int serial = 0; serial < 256; serial++)
            {
                // Unpacks the pattern: neighbors[i] is true when bit i is set.
                for (int i = 0, mask = 1; i < 8; i++)
                {
                    neighbors[i] = (serial & mask) == mask;
                    mask *= 2;
                }

                //first create the 2x2 block
                for (int i = 0, mask = 1; i < 8; i++)
                {
                    // Allows pass i when the neighbour opposite direction i, (i + 4) % 8, is 255,
                    // so the point grows away from an existing 255 neighbour.
                    if (neighbors[(i + 4) % 8])
                        fateTable[serial] |= mask;
                    mask *= 2;
                }

                //block the dark points on odd bits
                for (int i = 0; i < 8; i += 2)
                    if (neighbors[i])
                    {
                        // A lit edge neighbour (even index) also counts its two corner neighbours
                        // as lit, so diagonal gaps beside it are not seen as separate runs.
                        neighbors[(i + 1) % 8] = true;
                        neighbors[(i + 7) % 8] = true;
                    }

                //count the transitions between light and dark points around the outside of the neighborhood;
                //with four or more transitions the point is set as unalterable
                int transitions = 0;
                // Counts changes between lit and unlit going once around the ring. One lit run
                // gives 2 changes and two separate runs give 4.
                for (int i = 0; i < 8; ++i)
                {
                    if (neighbors[i] != neighbors[(i + 1) % 8])
                        transitions++;
                }
                // Two or more separate lit runs mean setting this point would join them, so every
                // pass is blocked.
                if (transitions >= 4)
                {
                    fateTable[serial] = 0;    //can't be set in any pass
                }
            }
            return fateTable;
        }

        /// <summary>
        /// 分水岭
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static Mat WatershedSegment(Mat mat, List<Args> lists)
        {
            // Reads a "Count" option.
            int count = 0;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "Count":
                        count = int.Parse(args.Value.ToString());
                        break;
                }
            }

            // Greyscale copy used to build the binary mask.
            Mat grayMat = mat.CvtColor(ColorConversionCodes.BGR2GRAY);
            // Watershed needs an 8-bit 3-channel image, so this BGR copy is the one it floods.
            Mat dstMat = mat.CvtColor(ColorConversionCodes.BGRA2BGR);
            // Adaptive threshold gives a 0/255 mask of the foreground.
            Mat bw = GetBW(grayMat);

            // Returns a new 3-channel image of coloured regions. The input is not modified here.
            return Oper_Deal(bw, dstMat);
        }

        /// <summary>
        /// Splits the binary mask ImIn with OpenCV's marker watershed on the colour image src_3,
        /// then colours each resulting region of at least 200 pixels. Seeds come from contours of
        /// the strongest distance-transform areas. Watershed boundaries and zero pixels of ImIn
        /// become background.
        /// </summary>
        private static Mat Oper_Deal(Mat ImIn, Mat src_3)
        {
            Mat ImIn_Norm = new Mat(ImIn.Size(), ImIn.Type());
            Cv2.Normalize(ImIn, ImIn_Norm, 0.0, 1.0, NormTypes.MinMax);

            //进行距离变换
            Mat ImTrans = new Mat(ImIn.Size(), MatType.CV_32FC1);
            // Distance from each nonzero mask pixel to the nearest zero pixel.
            Cv2.DistanceTransform(ImIn, ImTrans, DistanceTypes.L2, DistanceTransformMasks.Precise);
            // Rescales distances to 0..1, so the deepest interior point becomes 1.
            Cv2.Normalize(ImTrans, ImTrans, 0.0, 1.0, NormTypes.MinMax);

            Mat dst_norm = new Mat(ImTrans.Size(), MatType.CV_8UC1);
            // Converting 0..1 floats to bytes with scale 1 leaves only 0 or 1: values above 0.5
            // become 1 and values below become 0.
            ImTrans.ConvertTo(dst_norm, MatType.CV_8UC1, 1.0, 0);
            // Otsu turns the small values into a 0/255 mask of the regions' inner cores.
            Cv2.Threshold(dst_norm, dst_norm, 0.0, 255.0, ThresholdTypes.Otsu);
            // Each core outline becomes a contour. The tree mode keeps nesting in hierarchy.
            Cv2.FindContours(dst_norm, out Point[][] contours, out HierarchyIndex[] hierarchy, RetrievalModes.Tree, ContourApproximationModes.ApproxSimple);

            // Marker image for Watershed: 32-bit labels, with 0 meaning unknown.
            Mat ImIn_copy = new Mat(ImIn.Size(), MatType.CV_32SC1, Scalar.All(0));
            for (int i = 0; i < contours.Length; i++)
            {
                // Draws contour i with label i + 1 as a 10-pixel-thick line, so labels start at 1
                // and never clash with the unknown value 0.
                Cv2.DrawContours(ImIn_copy, contours, i, Scalar.All(i + 1), 10, LineTypes.Link8, hierarchy);
            }
            // Floods from the labelled markers over src_3. Pixels on boundaries between regions
            // become -1.
            Cv2.Watershed(src_3, ImIn_copy);

            Mat.Indexer<Int32> ImIn_copy2 = ImIn_copy.GetGenericIndexer<Int32>();
            for (int i = 0; i < ImIn_copy.Rows; i++)
            {
                for (int j = 0; j < ImIn_copy.Cols; j++)
                {
                    // Boundary pixels (-1) become 0, and every labelled pixel becomes
                    // Int32.MaxValue.
                    if (ImIn_copy2[i,j] != -1)
                    {
                        ImIn_copy2[i,j] = Int32.MaxValue;
                    }
                    else if (ImIn_copy2[i,j] == -1)
                    {
                        ImIn_copy2[i,j] = 0;
                    }
                }
            }

            // ImIn is read as 8-bit, so its zero pixels also become 0 in the label image, leaving
            // regions only inside the mask.
            Mat.Indexer<byte> ImIn_2 = ImIn.GetGenericIndexer<byte>();
            for (int i = 0; i < ImIn_copy.Rows; i++)
            {
                for (int j = 0; j < ImIn_copy.Cols; j++)
                {
                    // Background in the input mask stays background whatever label Watershed gave
                    // it.
                    if (ImIn_2[i,j] == 0)
                    {
                        ImIn_copy2[i,j] = 0;
                    }
                }
            }
            Mat wshed = new Mat(ImIn_copy.Size(), MatType.CV_8UC1);
            // Byte conversion saturates Int32.MaxValue to 255 and keeps 0, giving a 0/255 mask.
            ImIn_copy.ConvertTo(wshed, MatType.CV_8UC1, 1.0, 0);
     
            Mat.Indexer<byte> wshed2 = wshed.GetGenericIndexer<byte>();
            Mat th = new Mat();
            // Otsu on the two-valued mask gives a binary image for component labelling.
            Cv2.Threshold(wshed,th, 0.0, 255.0, ThresholdTypes.Otsu);
            Mat labels = new Mat();
            Mat stats = new Mat();
            Mat centroids = new Mat();
            // Label 0 is the background. num_objects counts it too, so real regions are 1 to
            // num_objects - 1.
            int num_objects = Cv2.ConnectedComponentsWithStats(th, labels, stats, centroids);
            // colors[0] is black for the background. Entries up to num_objects - 1 are filled
            // below.
            Vec3b[] colors = new Vec3b[num_objects + 1];
             colors[0] = new Vec3b(0, 0, 0);
            Mat.Indexer<int> stats2 = stats.GetGenericIndexer<int>();
            Random random = new Random();
            // One random colour is drawn per call and shared by all regions. Each channel lies in
            // 100..254, since Next excludes its upper bound.
            byte blue = (byte)random.Next(100, 255);
            byte green = (byte)random.Next(100, 255);
            byte red = (byte)random.Next(100, 255);
            // Starts at 1 to leave the background black.
            for (int i = 1; i < num_objects; i++)
            {
                colors[i] = new Vec3b(blue,green,red);

                int tmp_area = stats2[i,(int)ConnectedComponentsTypes.Area];

                // Regions under 200 pixels are painted black, the same as the background.
                if (tmp_area < 200)
                {
                    colors[i] = new Vec3b(0, 0, 0);
                }
            }

            // New 3-channel output. Every pixel is written from its label's colour.
            Mat coloredImage = new Mat(wshed.Size(), MatType.CV_8UC3);
            for (int y = 0; y < coloredImage.Rows; y++)
            {
                for (int x = 0; x < coloredImage.Cols; x++)
                {
                    int label = labels.Get<int>(y, x);
                    // Looks up the colour by the pixel's component label.
                    coloredImage.Set(y, x, colors[label]);
                }
            }
            return coloredImage;
        }

        /// <summary>
        /// Binarises an 8-bit single-channel image with a local mean threshold.
        /// </summary>
        private static Mat GetBW(Mat Src)
        {
            // A pixel becomes 255 when it exceeds the mean of its 35x35 neighbourhood minus 5,
            // otherwise 0. For example, 100 against a local mean of 103 passes, since 100 > 98.
            return Src.AdaptiveThreshold(255, AdaptiveThresholdTypes.MeanC, ThresholdTypes.Binary, 35, 5);
        }

        /// <summary>
        /// 碎片
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public static Mat Debris(Mat mat, List<Args> lists, int color, double rule)
        {
            // Only the colour's B, G and R are used, and the fill alpha is 255.
            Color iColor = Color.FromArgb(color);
            Point[][] contours;
            HierarchyIndex[] hierarchyIndexes;
            // Defaults are area filtering in pixels with the exclude mode and border fragments not
            // kept.
            FilterParameters param = FilterParameters.Area;
            double min = 0;
            double max = 0;
            MeasurementUnit unit = MeasurementUnit.Pixel;
            FunctionParameters function = FunctionParameters.ExcludeConditions;
            bool isEdge = false;
            Mat dstMat = new Mat();
            List<int> childs = new List<int>();
            // Each key overwrites its default. "Scope" must hold a List<double> with at least two
            // entries, min then max.
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "FilterParameters":
                        param = (FilterParameters)args.Value;
                        break;
                    case "Scope":
                        // Direct casts: wrong value types throw InvalidCastException.
                        min = ((List<double>)args.Value)[0];
                        max = ((List<double>)args.Value)[1];
                        break;
                    case "UnitParameters":
                        unit = (MeasurementUnit)args.Value;
                        break;
                    case "FunctionParameters":
                        function = (FunctionParameters)args.Value;
                        break;
                    case "BoundaryPreservation":
                        isEdge = (bool)args.Value;
                        break;
                }
            }
            // dstMat starts as a copy of the input. It is replaced below when border fragments are
            // dropped.
            mat.CopyTo(dstMat);
            // FindContours treats every nonzero grey pixel as foreground.
            Mat grayMat = mat.CvtColor(ColorConversionCodes.BGR2GRAY);
            // CComp gives a two-level hierarchy: outer boundaries, with holes as their children.
            Cv2.FindContours(grayMat, out contours, out hierarchyIndexes, RetrievalModes.CComp, ContourApproximationModes.ApproxNone);
            // When border fragments are not kept, shapes touching the image edge and all their
            // nested contours are removed from the output.
            if (!isEdge)
            {
                #region //是否保留边界碎屑有碎屑的部分
                if (contours.Length > 0)
                {
                    for (int i = 0; i < contours.Length; i++)
                    {
                        for (int j = 0; j < contours[i].Length; j++)
                        {
                            // A contour counts as touching the border if any of its points lies on
                            // the first or last row or column.
                            if (contours[i][j].X == 0 || contours[i][j].X == dstMat.Width - 1 || contours[i][j].Y == 0 || contours[i][j].Y == dstMat.Height - 1)
                            {
                                // Adds the border contour and every descendant. break stops after
                                // the first border point, so each contour is handled once here.
                                childs.Add(i);
                                // Passes the hierarchy so all nested contours under i are found.
                                RecursiveFindChildContours(contours.ToList(), hierarchyIndexes, i, childs);
                                break;
                            }
                        }
                    }
                }

                // All contours are drawn unless some were excluded for touching the border.
                List<Point[]> drawContours = contours.ToList();
                // Rebuilds the draw list without excluded contours. Holes are part of the list
                // too, so FillPoly's even-odd rule leaves them empty.
                if (childs.Count > 0)
                {
                    drawContours.Clear();
                    for (int i = 0; i < contours.Length; i++)
                    {
                        if (!childs.Exists((a) => { return a == i; }))
                        {
                            drawContours.Add(contours[i]);
                        }
                    }
                }
                // Fresh black image of the input's size and type, so only the kept shapes appear.
                dstMat = new Mat(mat.Size(), mat.Type(), Scalar.All(0));
                // Paints the kept shapes in the chosen colour with alpha 255.
                Cv2.FillPoly(dstMat, drawContours, new Scalar(iColor.B, iColor.G, iColor.R, 255));
                #endregion
            }
            #region //筛选出碎屑的部分
            List<List<OpenCvSharp.Point>> selected = new List<List<OpenCvSharp.Point>>();
            // Filters every contour, skipping the ones already excluded for touching the border.
            for (int i = 0; i < hierarchyIndexes.Length; i++)
            {
                if (childs.Exists((a) => { return a == i; }))
                    continue;
                // Each metric is compared with the Scope range [min, max] from the Args.
                if (param == FilterParameters.Area)
                {
                    // Absolute area, so the contour's orientation does not matter.
                    double area = Math.Abs(Cv2.ContourArea(contours[i], false));
                    if (unit == MeasurementUnit.CM)
                        area = area * rule * rule;
                    // Include mode selects top-level contours whose metric lies in the range, and
                    // those are later filled with zeros.
                    if (function == FunctionParameters.IncludeConditions)
                    {
                        if (area >= min && area <= max
                               && hierarchyIndexes[i].Parent == -1)
                        {
                            selected.Add(contours[i].ToList());
                        }
                    }
                    else if (function == FunctionParameters.ExcludeConditions)
                    {
                        // && binds tighter than ||, so an area at or below min selects the contour
                        // whatever its parent, while a large area selects it only if it is
                        // top-level.
                        if (area <= min || (area >= max && hierarchyIndexes[i].Parent == -1))
                        {
                            selected.Add(contours[i].ToList());
                        }
                    }
                }
                else if (param == FilterParameters.Roundness)
                {
                    // Roundness is contour area over the area of its minimum enclosing circle. It
                    // is 1 for a perfect disc, and about 0.64 for a square of side 10 (100 over
                    // about 157).
                    double area = Math.Abs(Cv2.ContourArea(contours[i], false));
                    Point2f center;
                    float radius;
                    Cv2.MinEnclosingCircle(contours[i], out center, out radius);
                    // Area of the smallest circle that contains the contour.
                    double circleArea = Math.PI * radius * radius;
                    // Both areas are scaled by rule squared, so the roundness ratio itself does
                    // not change with the unit.
                    if (unit == MeasurementUnit.CM)
                    {
                        area = area * rule * rule;
                        circleArea = circleArea * rule * rule;
                    }

                    if (function == FunctionParameters.IncludeConditions)
                    {
                        // Include mode for roundness uses open bounds: values equal to min or max
                        // do not qualify.
                        if ((area / circleArea) > min && (area / circleArea) < max
                               && hierarchyIndexes[i].Parent == -1)
                        {
                            selected.Add(contours[i].ToList());
                        }
                    }
                    else if (function == FunctionParameters.ExcludeConditions)
                    {
                        // Same precedence as the area case: low roundness alone selects the
                        // contour, and high roundness also needs a top-level contour.
                        if ((area / circleArea) < min || ((area / circleArea) > max
                               && hierarchyIndexes[i].Parent == -1))
                        {
                            selected.Add(contours[i].ToList());
                        }
                    }
                }
                else if (param == FilterParameters.Aspect)
                {
                    // The aspect ratio is not scaled by rule in either unit.
                    double value = BasicCalculationHelper.CalcAspectRatio(contours[i]);
                    if (function == FunctionParameters.IncludeConditions)
                    {
                        if (value > min && value < max
                               && hierarchyIndexes[i].Parent == -1)
                        {
                            selected.Add(contours[i].ToList());
                        }
                    }
                    else if (function == FunctionParameters.ExcludeConditions)
                    {
                        if (value < min || (value > max
                               && hierarchyIndexes[i].Parent == -1))
                        {
                            selected.Add(contours[i].ToList());
                        }
                    }
                }
                else if (param == FilterParameters.Perimeter)
                {
                    // Twice the helper's value is compared with the range. In CM mode it is
                    // multiplied by rule once, as a length.
                    double value = BasicCalculationHelper.CalcLongTrail(contours[i]) * 2;
                    if (unit == MeasurementUnit.CM)
                        value *= rule;
                    if (function == FunctionParameters.IncludeConditions)
                    {
                        if (value > min && value < max
                               && hierarchyIndexes[i].Parent == -1)
                        {
                            selected.Add(contours[i].ToList());
                        }
                    }
                    else if (function == FunctionParameters.ExcludeConditions)
                    {
                        if (value < min || (value > max
                               && hierarchyIndexes[i].Parent == -1))
                        {
                            selected.Add(contours[i].ToList());
                        }
                    }
                }
            }
            // Exclude mode fills the selected contours with Scalar.Red, which is pure red in BGR
            // order, while include mode fills them with zeros.
            if (function == FunctionParameters.ExcludeConditions)
                Cv2.FillPoly(dstMat, selected, Scalar.Red);
            else if (function == FunctionParameters.IncludeConditions)
                Cv2.FillPoly(dstMat, selected, new Scalar(0, 0, 0, 0));
            #endregion
            // Returns either the input copy or the recoloured image, with the selected contours
            // filled.
            return dstMat;
        }

        /// <summary>
        /// Adds every descendant of contour position to points, depth-first. It scans the whole
        /// hierarchy for entries whose Parent equals position and recurses into each one found.
        /// </summary>
        private static void RecursiveFindChildContours(List<Point[]> drawContours, HierarchyIndex[] hierachy, int position, List<int> points)
        {
            int index = 0;
            // index follows the position in hierarchy, so it equals the contour number being
            // tested.
            foreach (var u in hierachy)
            {
                if (u.Parent == position)
                {
                    points.Add(index);
                    RecursiveFindChildContours(drawContours, hierachy, index, points);
                }
                index++;
            }
        }

        /// <summary>
        /// 孔洞去除
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="lists"></param>
        /// <param name="pColor"></param>
        /// <param name="rule"></param>
        /// <param name="outmin"></param>
        /// <param name="outmax"></param>
        /// <returns></returns>
        public static Mat HoleRemoval(Mat mat, List<Args> lists, int pColor, double rule, out double outmin, out double outmax)
        {
            Point[][] contours;
            HierarchyIndex[] hierarchyIndexes;
            FilterParameters param = FilterParameters.Area;
            double min = 0;
            double max = 0;
            // outmin and outmax stay -1 when no inner contour exists. Otherwise they report the
            // observed range of the chosen metric.
            outmin = -1;
            outmax = -1;
            MeasurementUnit unit = MeasurementUnit.Pixel;
            int value = 0;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "FilterParameters":
                        param = (FilterParameters)args.Value;
                        break;
                    case "Scope":
                        min = ((List<double>)args.Value)[0];
                        max = ((List<double>)args.Value)[1];
                        break;
                    case "UnitParameters":
                        unit = (MeasurementUnit)args.Value;
                        break;
                    case "HoleColor":
                        // HoleColor is a boxed int holding packed ARGB. Its alpha is also used in
                        // the fill below.
                        value = (int)args.Value;
                        break;
                }
            }
            // color fills every hole, and pcolor repaints holes whose metric is in range.
            Color color = Color.FromArgb(value);
            Color pcolor = Color.FromArgb(pColor);
            Mat dstMat = new Mat();
            mat.CopyTo(dstMat);
            // Tree retrieval nests holes under their outer shape, so any contour with a parent is
            // treated as a hole.
            Cv2.FindContours(dstMat.CvtColor(ColorConversionCodes.BGR2GRAY), out contours, out hierarchyIndexes, RetrievalModes.Tree, ContourApproximationModes.ApproxNone);
            List<int> inRange = new List<int>();
            List<List<Point>> innerContours = new List<List<Point>>();
            // Every contour with a parent is measured and added to innerContours.
            for (int i = 0; i < hierarchyIndexes.Length; i++)
            {
                // Parent > -1 means the contour is nested inside another.
                if (hierarchyIndexes[i].Parent > -1)
                {
                    // Collected regardless of range, so every hole is filled with color below.
                    innerContours.Add(contours[i].ToList());
                    if (param == FilterParameters.Area)
                    {
                        double area = Math.Abs(Cv2.ContourArea(contours[i], false));
                        if (unit == MeasurementUnit.CM)
                            area = area * rule * rule;
                        // The first measured hole sets both ends of the range directly.
                        if (outmin == -1)
                        {
                            outmin = area;
                            outmax = area;
                        }
                        else
                        {
                            // Later values below outmin or above outmax are rounded outward by the
                            // helper functions before being stored.
                            if (outmin > area)
                                outmin = BasicCalculationHelper.DecimalFloor(area);
                            if (outmax < area)
                                outmax = BasicCalculationHelper.DecimalCeiling(area);
                        }
                        // Holes with area inside [min, max], in the chosen unit, are remembered
                        // for repainting.
                        if (area >= min && area <= max)
                        {
                            inRange.Add(i);
                        }
                    }
                    else if (param == FilterParameters.Roundness)
                    {
                        double area = Math.Abs(Cv2.ContourArea(contours[i], false));
                        Point2f center;
                        float radius;
                        Cv2.MinEnclosingCircle(contours[i], out center, out radius);
                        // Roundness is a ratio of two areas, so it is not scaled by the unit.
                        double circleArea = Math.PI * radius * radius;
                        if (outmin == -1)
                        {
                            outmin = area / circleArea;
                            // The upper end is rounded to two decimals, and the lower end is kept
                            // unrounded.
                            outmax = Math.Round(area / circleArea, 2);
                        }
                        else
                        {
                            if (outmin > area / circleArea)
                                outmin = area / circleArea;
                            if (outmax < area / circleArea)
                                outmax = Math.Round(area / circleArea, 2);
                        }
                        // The upper comparison uses the rounded ratio, so 0.804 passes a max of
                        // 0.80.
                        if ((area / circleArea) >= min && Math.Round((area / circleArea), 2) <= max)
                        {
                            inRange.Add(i);
                        }
                    }
                    else if (param == FilterParameters.Aspect)
                    {
                        // Aspect values are rounded to two decimals before being compared or
                        // stored.
                        double value2 = Math.Round(BasicCalculationHelper.CalcAspectRatio(contours[i]), 2);
                        if (outmin == -1)
                        {
                            outmin = value2;
                            outmax = value2;
                        }
                        else
                        {
                            if (outmin > value2)
                                outmin = value2;
                            if (outmax < value2)
                                outmax = value2;
                        }
                        if (value2 >= min && value2 <= max)
                        {
                            inRange.Add(i);
                        }
                    }
                    else if (param == FilterParameters.Perimeter)
                    {
                        // Perimeter-like value, scaled by rule once in CM mode.
                        double value2 = BasicCalculationHelper.CalcLongTrail(contours[i]) * 2;
                        if (unit == MeasurementUnit.CM)
                            value2 *= rule;
                        if (outmin == -1)
                        {
                            outmin = value2;
                            outmax = value2;
                        }
                        else
                        {
                            if (outmin > value2)
                                outmin = BasicCalculationHelper.DecimalFloor(value2);
                            if (outmax < value2)
                                outmax = BasicCalculationHelper.DecimalCeiling(value2);
                        }
                        if (value2 >= min && value2 <= max)
                        {
                            inRange.Add(i);
                        }
                    }
                }
            }
            // Fills every hole with the hole colour, including its alpha, directly on the caller's
            // mat.
            Cv2.FillPoly(mat, innerContours, new Scalar(color.B, color.G, color.R, color.A));
            // Holes in range are then repainted over that fill.
            for (int i = 0; i < inRange.Count(); i++)
            {
                // Thickness -1 fills the contour. maxLevel 0 draws only contour inRange[i],
                // without its nested children.
                Cv2.DrawContours(mat, contours, inRange[i], new Scalar(pcolor.B, pcolor.G, pcolor.R, 255), -1, LineTypes.Link8, hierarchyIndexes, 0);
            }
            // Returns the caller's mat, changed in place.
            return mat;
        }

        /// <summary>
        /// Skeletonizes a binary image with two rounds of table-driven thinning, then paints the
        /// skeleton in the given colour on a transparent BGRA image written back into mat. It uses
        /// the instance fields, so thin depends on dst, pixels and the bounds set here.
        /// </summary>
        public unsafe Mat ImageSkeleton(Mat mat, List<Args> lists, int color)
        {
            // A non-CV_8UC1 input is converted to greyscale in place, which also changes the
            // caller's Mat.
            if (mat.Type() != MatType.CV_8UC1)
            {
                Cv2.CvtColor(mat, mat, ColorConversionCodes.BGR2GRAY);
            }
            // Inputs that fail the helper's histogram test get a message box and are returned as
            // they are.
            if (!BaseImage.BaseTools.DetermineBinaryImageByHist(mat))
            {
                System.Windows.Forms.MessageBox.Show("Please enter abinarization image");
                return mat;
            }
            // If the second check fails, every nonzero pixel is forced to 255 so the image is
            // strictly 0/255.
            if (!BaseImage.BaseTools.DetermineBinaryImage(mat))
            {
                for (int h = 0; h < mat.Height; h++)
                {
                    for (int l = 0; l < mat.Width; l++)
                    {
                        var val = mat.At<byte>(h, l);
                        if (val > 0)
                        {
                            mat.Set(h, l, (byte)255);
                        }
                    }
                }
            }
            // Background value is 0 and foreground 255. foreground must be set before
            // hasEdgePixels reads it.
            int block = 0;
            foreground = 255 - block;
            int minThreshold = 0;
            dst = new Mat();
            // Checks whether any edge pixel is foreground, which decides whether padding is
            // needed.
            bool touchesEdge = hasEdgePixels(mat);//判断图像是否有图形在边界
            int count;
            if (touchesEdge)
            {
                // Pads one pixel of 0 on each side so foreground on the image edge gets a
                // background ring and sits inside thin's scan bounds.
                dst = new Mat(new OpenCvSharp.Size(mat.Width + 2, mat.Height + 2), MatType.CV_8UC1, Scalar.All(0));
                Cv2.CopyMakeBorder(mat, dst, 1, 1, 1, 1, BorderTypes.Constant, Scalar.All(0));
            }
            else
            {
                // Without edge foreground, the outer ring is already background and serves as the
                // unscanned border.
                mat.CopyTo(dst);
            }
            // Dimensions of the working image, padded or not.
            width = dst.Width;
            height = dst.Height;
            // Inclusive scan bounds one pixel in from each side, so thin's neighbour reads stay
            // inside dst.
            xMin = 1;
            xMax = width - 2;
            yMin = 1;
            yMax = height - 2;
            // Pointer to dst's pixels. thin writes through it, so dst must not be reallocated
            // while thinning runs.
            pixels = (byte*)dst.Data;//取得数据指针
            // minThreshold rises on every call, so consecutive passes alternate between odd and
            // even rules. The loop stops when a pair of passes removes nothing.
            do
            {
                // Passes use BaseTools.table until the shape stops changing.
                count = thin(minThreshold++, BaseImage.BaseTools.table);
                count += thin(minThreshold++, BaseImage.BaseTools.table);
            } while (count > 0);

            
            // A second round with BaseTools.table2 then runs to convergence on the same image.
            do
            {
                count = thin(minThreshold++, BaseImage.BaseTools.table2);
                count += thin(minThreshold++, BaseImage.BaseTools.table2);
            } while (count > 0);

            BaseImage.BaseTools.shrink(mat, dst, touchesEdge);//形成单像素图像

            Color tColor = Color.FromArgb(color);
            // New BGRA output the size of the input. Every pixel is written below.
            Mat tmat = new Mat(mat.Size(), MatType.CV_8UC4);
            for (int h = 0; h < mat.Height; h++)
            {
                for (int l = 0; l < mat.Width; l++)
                {
                    // Reads dst at the input's coordinates. Any foreground becomes opaque colour
                    // and the rest transparent.
                    var val = dst.At<byte>(h, l);
                    if (val > 0)
                    {
                        tmat.Set(h, l, new Vec4b(tColor.B, tColor.G, tColor.R, 255));
                    }
                    else
                    {
                        tmat.Set(h, l, new Vec4b(0, 0, 0, 0));
                    }
                }
            }
            // Copying into mat reallocates it as CV_8UC4 if needed, so the caller's Mat changes
            // type.
            tmat.CopyTo(mat);

            return mat;
        }

        /// <summary>
        /// Reports whether any pixel on the four outer rows and columns equals foreground. Every
        /// edge pixel is visited, with no early exit, and ip is read as 8-bit single-channel.
        /// </summary>
        private bool hasEdgePixels(Mat ip)
        {
            int width = ip.Width;
            int height = ip.Height;
            bool edgePixels = false;
            //检测第一行
            for (int x = 0; x < width; x++)
            {
                // Compares with the instance field foreground, which ImageSkeleton sets to 255
                // first.
                if (ip.At<byte>(0, x) == foreground)
                    edgePixels = true;
            }
            //检测最后一行
            for (int x = 0; x < width; x++)
            {
                if (ip.At<byte>(height - 1, x) == foreground)
                    edgePixels = true;
            }
            //检测第一列
            for (int y = 0; y < height; y++)
            {
                if (ip.At<byte>(y, 0) == foreground)
                    edgePixels = true;
            }
            //检测最后一列
            for (int y = 0; y < height; y++)
            {
                if (ip.At<byte>(y, width - 1) == foreground)
                    edgePixels = true;
            }
            return edgePixels;
        }

     
        /// <summary>
        /// Runs one thinning pass over dst and returns the number of pixels removed. Neighbours
        /// come from a copy taken before the pass, and results go into dst through pixels, so every
        /// decision in a pass sees the same input. table maps an 8-bit neighbour pattern to a code,
        /// and pass parity picks which codes delete.
        /// </summary>
        private unsafe int thin(int pass, int[] table)
        {
            int gal0, gal1, gal2, gal3, gal4, gal5, gal6, gal7, gal8;
            int bg = 0;
            int count = 0;
            int index;
            // Snapshot of dst for reading, disposed at the end of the pass.
            Mat tempMat = new Mat();
            dst.CopyTo(tempMat);
            byte* cloned = (byte*)tempMat.Data;
            int pixel;
            int code;
            int index2;
            // The row step is taken as the width in bytes, which matches a continuous 8-bit
            // single-channel Mat.
            int stride = tempMat.Width;
            // Scans only inside the bounds set by ImageSkeleton, so the 3x3 reads below never
            // leave the buffer.
            for (int y = yMin; y <= yMax; y++)
            {
                // Linear index of the first scanned pixel in row y.
                index2 = xMin + y * tempMat.Width;
                for (int x = xMin; x <= xMax; x++)
                {
                    // gal4 is the centre pixel. gal0 to gal8 form the 3x3 block row by row from
                    // the upper-left.
                    gal4 = (int)cloned[index2];
                    pixel = gal4;
                    // Background pixels are copied through unchanged.
                    if (pixel != bg)
                    {
                        gal0 = (int)cloned[index2 - stride - 1];
                        gal1 = (int)cloned[index2 - stride];
                        gal2 = (int)cloned[index2 - stride + 1];
                        gal3 = (int)cloned[index2 - 1];
                        gal5 = (int)cloned[index2 + 1];
                        gal6 = (int)cloned[index2 + stride - 1];
                        gal7 = (int)cloned[index2 + stride];
                        gal8 = (int)cloned[index2 + stride + 1];
                        // Builds the pattern clockwise from the upper-left: 1 upper-left, 2 up, 4
                        // upper-right, 8 right, 16 lower-right, 32 down, 64 lower-left, 128 left.
                        // A pixel with only left and right neighbours gives 8 + 128 = 136.
                        index = 0;
                        if (gal0 != bg) index |= 1;
                        if (gal1 != bg) index |= 2;
                        if (gal2 != bg) index |= 4;
                        if (gal5 != bg) index |= 8;
                        if (gal8 != bg) index |= 16;
                        if (gal7 != bg) index |= 32;
                        if (gal6 != bg) index |= 64;
                        if (gal3 != bg) index |= 128;
                        // The table entry decides deletion. Code 3 deletes in either pass.
                        code = table[index];
                        // Odd passes delete on codes 2 and 3, and even passes on codes 1 and 3, so
                        // the two parities peel from different sides.
                        if ((pass & 1) == 1)
                        {
                            if (code == 2 || code == 3)
                            {
                                pixel = bg;
                                count++;
                            }
                        }
                        else
                        {
                            if (code == 1 || code == 3)
                            {
                                pixel = bg;
                                count++;
                            }
                        }
                    }
                    // Every scanned pixel is written back, kept or cleared, and the index moves to
                    // the next column.
                    pixels[index2++] = (byte)pixel;
                }
            }
            // Only the snapshot is released. dst keeps this pass's result.
            tempMat.Dispose();


            return count;
        }



        /// <summary>
        /// Fills holes whose outline pixel already has colour c. The input is read as BGRA for
        /// contour finding, and fills go into mat in place.
        /// </summary>
        public static Mat HolesFill(Mat mat, int c)
        {
            Mat dstmat = null;
            try
            {
                Color color = Color.FromArgb(c);
                dstmat = new Mat();
                mat.CopyTo(dstmat);
                // Finds contours on a grey copy, so mat itself is not touched by the search. Tree
                // mode nests holes under their outer shapes.
                Cv2.FindContours(dstmat.CvtColor(ColorConversionCodes.BGRA2GRAY), out Point[][] contours, out HierarchyIndex[] hierarchyIndexes, RetrievalModes.Tree, ContourApproximationModes.ApproxNone);
                if (hierarchyIndexes != null)
                {
                    for (int i = 0; i < hierarchyIndexes.Length; i++)
                    {
                        // Only contours with a parent, the holes, are candidates.
                        if (hierarchyIndexes[i].Parent > -1)
                        {
                            // Samples the hole's first contour point. Only B, G and R are compared
                            // with c, so its alpha is ignored.
                            Vec3b vec = mat.At<Vec3b>(contours[i][0].Y, contours[i][0].X);
                            if (vec.Item0 == color.B && vec.Item1 == color.G && vec.Item2 == color.R)
                            {
                                List<List<OpenCvSharp.Point>> points = new List<List<Point>>();
                                points.Add(contours[i].ToList());
                                // Fills the whole hole polygon in colour c with alpha 255.
                                Cv2.FillPoly(mat, points, new Scalar(color.B, color.G, color.R, 255));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception shows a message box, and the method still returns mat with
                // whatever fills were made.
                MessageBox.Show("Abnormal program");
            }
            finally
            {
                if (dstmat != null && !dstmat.IsDisposed) dstmat.Dispose();
            }
            // Returns the caller's Mat, changed in place.
            return mat;
        }

      
        /// <summary>
        /// 语义化分割
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="model"></param>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static Mat MorphologySegment(Mat mat, FunctionModel.PhaseModel model, List<Args> lists)
        {
            // Reads a "Count" option. A positive value caps the erosion loop below.
            int count = 0;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "Count":
                        count = int.Parse(args.Value.ToString());
                        break;
                }
            }
            // Rewrites the phase image in place: transparent pixels become opaque white and every
            // other pixel opaque black, so the caller's model.mat changes too.
            for (int i = 0; i < model.mat.Height; i++)
            {
                for (int j = 0; j < model.mat.Width; j++)
                {
                    var val = model.mat.At<Vec4b>(i, j);
                    // Alpha 0 is treated as background.
                    if (val.Item3 == 0)
                    {
                        model.mat.Set(i, j, new Vec4b(255, 255, 255, 255));
                    }
                    else
                    {
                        model.mat.Set(i, j, new Vec4b(0, 0, 0, 255));
                    }
                }
            }
            //这里描绘一个五边型
            InputArray model11 = InputArray.Create(new int[,]
            {
                { 0,1,1,1,0 },
                { 1,1,1,1,1 },
                { 1,1,1,1,1 },
                { 1,1,1,1,1 },
                { 0,1,1,1,0 }
            });
            // 5x5 kernel with the four corners cut off. It is converted to CV_8UC1 below for use
            // with Erode.
            Mat kernels = model11.GetMat();
            kernels.ConvertTo(kernels, MatType.CV_8UC1);

            //第一步，先对前景图进行开操作，再进行膨胀，将较大的连通区域去除，这一步是在不断腐蚀
            Mat model1 = new Mat();
            // Working copy of the rewritten phase image. It also becomes the returned result.
            model.mat.CopyTo(model1);
            // Greyscale seed mask. Nonzero pixels are the parts still to be eroded.
            Mat gray = model1.CvtColor(ColorConversionCodes.BGR2GRAY);
            Mat tempMask = new Mat();
            gray.CopyTo(tempMask);
            int p = 0;
            Mat mask11 = new Mat();
            // Repeatedly erodes the mask. Any component that would vanish is restored from the
            // previous mask, so each object ends as its last surviving core.
            while (Cv2.CountNonZero(tempMask) > 0)
            {
                Mat labels = new Mat();
                Mat stats = new Mat();
                Mat centroids = new Mat();
                // stats rows hold x, y, width, height and area per label. Row 0 is the background.
                int num = Cv2.ConnectedComponentsWithStats(tempMask, labels, stats, centroids, PixelConnectivity.Connectivity8);
                mask11.Dispose();
                // mask11 is computed before the restore below. remaining therefore measures the bare
                // erosion, and 0 means this erosion wiped everything.
                mask11 = tempMask.Erode(kernels);
                int remaining = Cv2.CountNonZero(mask11);
                // Label 0 is the background, so components start at 1.
                for (int i = 1; i < centroids.Height; ++i)
                {
                    double cx = centroids.At<double>(i, 0); //中心点X
                    double cy = centroids.At<double>(i, 1); //中心点Y
                    Point aspoint = new Point(cx, cy);
                    //矩形
                    int x = stats.At<int>(i, 0);
                    int y = stats.At<int>(i, 1);
                    int w = stats.At<int>(i, 2);
                    int h = stats.At<int>(i, 3);

                    // Writes each component's box origin to the console.
                    Console.WriteLine("x：" + x.ToString() + " y:" + y.ToString());
                    Rect roi = new Rect(x, y, w, h); //外部矩形框
                    // View of the eroded mask inside this component's bounding box, used to see
                    // whether anything of it survived.
                    Mat tempmask2 = new Mat(mask11, roi);
                    int remainingInBox = Cv2.CountNonZero(tempmask2);
                    tempmask2.Dispose();
                    // Nothing left in the box means the component would disappear, so its previous
                    // pixels are copied back.
                    if (remainingInBox == 0)
                    {
                        Rect roi2 = new Rect(x, y, w, h); //外部矩形框
                        Mat tempmask3 = new Mat(tempMask, roi2);
                        Rect roi3 = new Rect(x, y, w, h); //外部矩形框
                        Mat tempmask4 = new Mat(mask11, roi3);
                        // Copies the whole box from the pre-erosion mask into the eroded mask. The
                        // ROI views share data with their parents, so the copy lands in mask11.
                        tempmask3.CopyTo(tempmask4);
                        tempmask3.Dispose();
                        tempmask4.Dispose();
                    }
                }
                labels.Dispose();
                stats.Dispose();
                centroids.Dispose();
                // Example with count 3: erosions run for p = 0 to 3 and the loop exits on the
                // fourth before copying, leaving the fourth eroded mask in mask11.
                if (p == count && count > 0)
                {
                    break;
                }
                // The restored mask becomes the next input before remaining is checked, so the last
                // seeds are kept.
                mask11.CopyTo(tempMask);
                p++;
                // Stops when the bare erosion left nothing, after the restored cores have been
                // kept.
                if (remaining == 0)
                {
                    break;
                }
            }
            Mat dist = new Mat();
            Mat markers = new Mat();
            // Inverting makes the seeds 0, so every pixel is labelled with its nearest seed
            // component by L1 distance, splitting the image into one region per seed.
            Cv2.DistanceTransformWithLabels(~mask11, dist, markers, DistanceTypes.L1, DistanceTransformMasks.Precise, DistanceTransformLabelTypes.CComp);
            // Outlines of the labelled regions are traced from the 32-bit label image.
            Cv2.FindContours(markers, out Point[][] contours2, out HierarchyIndex[] hierarchyIndexes2, RetrievalModes.CComp, ContourApproximationModes.ApproxNone);
            // White canvas. The region outlines are drawn on it in black with 1-pixel lines.
            Mat result = new Mat(markers.Size(), MatType.CV_8UC1, Scalar.All(255));
            // contourIdx -1 draws every contour.
            Cv2.DrawContours(result, contours2, -1, Scalar.All(0), 1, LineTypes.Link8, hierarchyIndexes2);
            Color color = Color.FromArgb(model.color);
            for (int i = 0; i < model1.Height; i++)
            {
                for (int j = 0; j < model1.Width; j++)
                {
                    // Pixels whose first byte is 0, the black foreground set above, take the phase
                    // colour.
                    if (model1.At<byte>(i, j) == 0)
                        model1.Set(i, j, new Vec3b(color.B, color.G, color.R));
                }
            }
            for (int i = 0; i < result.Height; i++)
            {
                for (int j = 0; j < result.Width; j++)
                {
                    // Region boundaries are also painted in the phase colour, joining the dividing
                    // lines to the foreground.
                    if (result.At<byte>(i, j) == 0)
                        model1.Set(i, j, new Vec3b(color.B, color.G, color.R));
                }
            }
            // Erode then dilate with the default 3x3 rectangle is an opening, which drops specks
            // and lines only one pixel wide.
            Cv2.Erode(model1, model1, null);
            Cv2.Dilate(model1, model1, null);
            // Returns the recoloured working copy. model.mat keeps its black and white rewrite.
            return model1;
        }
    }
}
