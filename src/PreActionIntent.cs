/*
 * Static helpers that edit a BGRA mask layer, called `phase` here, at a clicked point or inside a
 * rectangle, ellipse or polygon. They work by flood-filling from a source image, recolouring
 * regions with the inverse of a given colour, clearing pixels to transparent, or drawing lines and
 * shapes onto it. Several methods hand their parameters and scratch Mats to per-pixel callbacks
 * through static fields, so each public method sets those fields before iterating and two calls
 * must never overlap. FloodFill runs on a BGR copy with the alpha channel split off and merged
 * back afterwards. Exceptions are swallowed, and `phase` is returned in whatever state it reached.
 */
using OpenCvSharp;
using System.Drawing;
using System.Collections.Generic;
using System;

namespace PaintDotNet.Adjust
{
    /// <summary>
    /// Holds no instance state; every member is static, and the fields below are shared between
    /// each public method and the ForEach callback it passes.
    /// </summary>
    public class PreActionIntent
    {
        /// <summary>
        /// Colour written by the extract, polygon and delete callbacks; each public method assigns
        /// it before iterating.
        /// </summary>
        private static Vec4b vec4B;
        /// <summary>
        /// Scratch Mat. It is the padded flood mask in SingleExtract and the write target of most
        /// callbacks; finally blocks dispose it, so it is only valid during one call.
        /// </summary>
        private static Mat phaseTemp;
        /// <summary>
        /// Second scratch target, written by the SingleExtract and SingleDelete callbacks and then
        /// copied back into `phase`.
        /// </summary>
        private static Mat phaseTemp1;
        /// <summary>
        /// Channel value that SingleDelete floods with and that ForeachFunctionByteForDelete looks
        /// for.
        /// </summary>
        private static int colorTemp;
        /// <summary>
        /// Selection rectangle read by the oval and rectangle callbacks.
        /// </summary>
        private static System.Drawing.RectangleF rectangle;
        /// <summary>
        /// Polygon vertices read by the polygon callbacks; PolygonDelete resets it to null when it
        /// finishes.
        /// </summary>
        private static List<System.Drawing.PointF> pointsTemp;
        #region 单步提取
        /// <summary>
        /// Marks in `phase` the connected area of `source` that has exactly the seed pixel's
        /// colour, painting it with `vec4b`. Pixels outside that area keep their current value.
        /// </summary>
        public static unsafe Mat SingleExtract(Mat source, Mat phase,System.Drawing.PointF point, Vec4b vec4b)
        {
            try
            {
                // Stored in the static field because the callback receives only the pixel pointer
                // and its position.
                vec4B = vec4b;
                phaseTemp1 = new Mat();
                if (phase == null)
                {
                    // With no existing layer, a fully transparent BGRA Mat of the source size is
                    // used and becomes the returned Mat.
                    phase = new Mat(source.Rows, source.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
                }
                // OpenCV requires the flood mask to be two pixels wider and taller than the image.
                // Mask pixel (r, c) corresponds to image pixel (r-1, c-1).
                phaseTemp = new Mat(source.Rows+2, source.Cols + 2, MatType.CV_8U, Scalar.All(0));
               Mat sourceTemp = new Mat();
                source.CopyTo(sourceTemp);
                // FloodFill accepts only 1- or 3-channel images, so alpha is dropped. The using
                // disposes the BGRA copy once the BGR result has been assigned.
                using (Mat copy = sourceTemp) sourceTemp = copy.CvtColor(ColorConversionCodes.BGRA2BGR);
                phase.CopyTo(phaseTemp1);
                Rect marginRect;
                // With MaskOnly the image is left untouched and only the mask is marked. Filled
                // mask cells get the value 255 in OpenCvSharp 4.13, which is what
                // the iteration callback tests for. Link8 lets the region spread diagonally.
                Cv2.FloodFill(sourceTemp,phaseTemp,new OpenCvSharp.Point(point.X,point.Y), new Scalar(255), out marginRect, flags: FloodFillFlags.Link8 | FloodFillFlags.MaskOnly);
                sourceTemp.Dispose();
                phaseTemp.ForEachAsByte(ForeachFunctionByteForChoise);
                // CopyTo into a Mat of the same size and type writes into its buffer, so a
                // caller-supplied `phase` is updated in place.
                phaseTemp1.CopyTo(phase);
            }catch(Exception)
            {

            }
            finally
            {
                // Both scratch Mats are disposed even after a swallowed exception; the static
                // fields then refer to disposed Mats until the next call.
                if (phaseTemp != null && !phaseTemp.IsDisposed) phaseTemp.Dispose();
                if (phaseTemp1 != null && !phaseTemp1.IsDisposed) phaseTemp1.Dispose();
            }
            // If something threw, this is `phase` unchanged, or the new blank layer when none was
            // passed in.
            return phase;
        }
        #endregion
        #region 单步提取迭代
        /// <summary>
        /// Runs once per mask cell. It reads the flood result from `phaseTemp` and writes into
        /// `phaseTemp1`, so the iterated Mat itself is never modified.
        /// </summary>
        unsafe public static void ForeachFunctionByteForChoise(byte* value, int* position)
        {
            // position[0] is the row and position[1] is the column, which is why the Set calls
            // take (i, j).
            int i = *(position + 0);
            int j = *(position + 1);
            byte bt = *value;

            // Only mask cells marked 255 inside the inner area are copied. The bounds check skips
            // the padding frame, so i - 1 and j - 1 always fall inside the image.
            if (bt == 255 && j > 0 && i > 0 && j < phaseTemp.Width - 1 && i < phaseTemp.Height - 1)
            {
                phaseTemp1.Set(i - 1, j - 1, vec4B);
            }
        }
        #endregion
        #region 画出颜色的另一半
        /// <summary>
        /// Swaps a colour pair in place. Pixels exactly equal to `color` become transparent, and
        /// pixels equal to its RGB inverse take `color`. For example, red 0xFF0000 clears opaque
        /// (0,0,255,255) pixels and turns opaque cyan (255,255,0,255) pixels red; all other pixels,
        /// including non-opaque ones, are left alone.
        /// </summary>
        public static unsafe Mat BinaryActionAntiConfirm(Mat phase, int color)
        {
            // The callback reads from `phase` and writes to this copy. Without the copy, a pixel
            // just turned from the inverse into `color` could be matched again and cleared.
            phaseTemp = new Mat();
            phase.CopyTo(phaseTemp);
            System.Drawing.Color colorN = System.Drawing.Color.FromArgb(color);
            // Color.FromArgb(int) takes R, G and B from bits 16–23, 8–15 and 0–7; the alpha byte
            // of `color` is ignored here.
            System.Drawing.Color colorO = System.Drawing.Color.FromArgb(255 - colorN.R, 255 - colorN.G, 255 - colorN.B);
            oldVec4B = new Vec4b(colorN.B, colorN.G, colorN.R, 255);
            newVec4B = new Vec4b(colorO.B, colorO.G, colorO.R, 255);
            phase.ForEachAsVec4b(ForeachFunctionByteForConfirm);
            phaseTemp.CopyTo(phase);
            phaseTemp.Dispose();
            return phase;
        }
        #endregion
        #region 画出颜色的另一半帮助迭代
        /// <summary>
        /// Colour pair compared by ForeachFunctionByteForConfirm, stored in BGRA order to match the
        /// Mat layout.
        /// </summary>
        private static Vec4b oldVec4B;
        private static Vec4b newVec4B;
        /// <summary>
        /// Matching needs all four channels equal, so a pixel with the right BGR but partial alpha
        /// is not touched.
        /// </summary>
        unsafe private static void ForeachFunctionByteForConfirm(Vec4b* value, int* position)
        {
            int i = *(position + 0);
            int j = *(position + 1);
            if ((*value).Item0 == oldVec4B.Item0 && (*value).Item1 == oldVec4B.Item1 && (*value).Item2 == oldVec4B.Item2 && (*value).Item3 == oldVec4B.Item3)
            {
                phaseTemp.Set(i, j, new Vec4b(0, 0, 0, 0));
            }
            else if ((*value).Item0 == newVec4B.Item0 && (*value).Item1 == newVec4B.Item1 && (*value).Item2 == newVec4B.Item2 && (*value).Item3 == newVec4B.Item3)
            {
                phaseTemp.Set(i, j, oldVec4B);
            }
        }
        #endregion
        #region 形状操作
        #region 单步形状
        /// <summary>
        /// Floods the 4-connected region that has exactly the clicked pixel's BGR colour with the
        /// inverse of `color`. The result is a new BGRA Mat, and the caller's Mat is not modified.
        /// </summary>
        public static Mat SingleChoise(Mat phase, int color, System.Drawing.Point point)
        {
            
            System.Drawing.Color colorN = System.Drawing.Color.FromArgb(color);
            // Split before the BGR conversion so that channel 3 still holds the original alpha for
            // the merge below.
            Mat[] maskRGB = phase.Split();
            phase= phase.CvtColor(ColorConversionCodes.BGRA2BGR);
            // With the default zero lo/up differences, only pixels identical to the seed are
            // filled. Scalar order is B, G, R, so `color` 0x00FF00 fills with (255,0,255).
            Cv2.FloodFill(phase, new OpenCvSharp.Point(point.X, point.Y), new Scalar(255- colorN.B, 255 - colorN.G, 255 - colorN.R));
            Mat[] splited = phase.Split();
            maskRGB[0] = splited[0];
            maskRGB[1] = splited[1];
            maskRGB[2] = splited[2];
            // The filled B, G and R replace the first three split channels, and the merge turns
            // `phase` back into four channels with its alpha unchanged.
            Cv2.Merge(maskRGB, phase);
            return phase;
        }
        #endregion
        #region 矩形形状
        /// <summary>
        /// Inverts, with the inverse of `color`, every exact-colour region whose connected
        /// component inside the rectangle has an opaque centroid.
        /// </summary>
        public static Mat SingleChoiseRectangle(Mat phase, int color, System.Drawing.RectangleF rectangle)
        {
            System.Drawing.Color colorN = System.Drawing.Color.FromArgb(color);
            Mat regionGray=null;
            Mat labels = null;
            Mat stats=null;
            Mat centroids=null;
            try
            {
                float X = rectangle.X;
                float Y = rectangle.Y;
                // A rectangle dragged left or up has a negative size, so its top-left corner is
                // the end point. For example, X=50 and Width=-20 gives X=30, and the ROI width
                // becomes Abs(-20)=20.
                if (rectangle.Width <= 0 || rectangle.Height <= 0)
                {
                    System.Drawing.PointF pStart = new System.Drawing.PointF(rectangle.X, rectangle.Y);
                    System.Drawing.PointF pEnd = new System.Drawing.PointF(rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height);
                    if (rectangle.Width <= 0 && rectangle.Height > 0)
                    {
                        X = pEnd.X; Y = pStart.Y;
                    }
                    else if(rectangle.Width > 0 && rectangle.Height <= 0)
                    {
                        X = pStart.X; Y = pEnd.Y;
                    }
                    else if(rectangle.Width <= 0 && rectangle.Height <= 0)
                    {
                        X = pEnd.X; Y = pEnd.Y;
                    }
                }
                Mat[] maskRGB = phase.Split();
                // An ROI header sharing `phase` data; the int casts truncate, so X=12.8 starts at
                // column 12.
                regionGray = new Mat(phase, new Rect((int)X, (int)Y, (int)Math.Abs(rectangle.Width), (int)Math.Abs(rectangle.Height)));
                // ConnectedComponentsWithStats needs a single-channel 8-bit image. Any pixel whose
                // grey value is non-zero counts as foreground, whatever its alpha.
                using (Mat roi = regionGray) regionGray = roi.CvtColor(ColorConversionCodes.BGRA2GRAY);
                labels = new Mat();
                stats = new Mat();
                centroids = new Mat();
                phase = phase.CvtColor(ColorConversionCodes.BGRA2BGR);

                // Label 0 is the background, and `centroids` has one row of (x, y) doubles per
                // label.
                Cv2.ConnectedComponentsWithStats(regionGray, labels, stats, centroids);
              
                
                if (centroids != null)
                {
                    // Starts at 1 so that the background centroid is skipped.
                    for (int i = 1; i < centroids.Height; i++)
                    {
                        OpenCvSharp.Point point = new OpenCvSharp.Point();
                        // Centroids are in ROI coordinates, so the rectangle corner is added.
                        // Convert.ToInt32 rounds halves to even, so 12.5 becomes 12 and 13.5
                        // becomes 14.
                        point.X = Convert.ToInt32( centroids.At<double>(i, 0)) + (int)X;
                        point.Y = Convert.ToInt32(centroids.At<double>(i, 1))  + (int)Y;
                        // At takes (row, column), so Y comes first. Only centroids on fully opaque
                        // pixels of the original alpha seed a fill.
                        if (maskRGB[3].At<byte>(point.Y, point.X) == 255)
                        {
                            Rect marginRect;
                            // Link8 with zero differences fills the 8-connected area of pixels
                            // identical to the seed. A later centroid may land in an area that was
                            // already filled and now has the new colour.
                            Cv2.FloodFill(phase, point, new Scalar(255- colorN.B, 255 - colorN.G, 255 - colorN.R),out marginRect,flags: FloodFillFlags.Link8);
                        }
                    }
                }
                // Same alpha re-merge as in SingleChoise.
                Mat[] splited = phase.Split();
                maskRGB[0] = splited[0];
                maskRGB[1] = splited[1];
                maskRGB[2] = splited[2];
                Cv2.Merge(maskRGB, phase);
            }catch(Exception)
            {
            }
            finally
            {
                if (regionGray != null && !regionGray.IsDisposed) regionGray.Dispose();
                if (labels != null && !labels.IsDisposed) labels.Dispose();
                if (stats != null && !stats.IsDisposed) stats.Dispose();
                if (centroids != null && !centroids.IsDisposed) centroids.Dispose();
            }
            // After a caught exception this is the input Mat if the failure came before the BGR
            // conversion, and otherwise the three-channel converted copy.
            return phase;
        }
        #endregion
        #region 椭圆形状
        /// <summary>
        /// Works like SingleChoiseRectangle, but the components come from the pixels inside the
        /// ellipse inscribed in `rect`, computed over the whole image.
        /// </summary>
        unsafe public static Mat SingleChoiseOval(Mat phase, int color,RectangleF rect)
        {
            System.Drawing.Color colorN = System.Drawing.Color.FromArgb(color);
            Mat labels = null;
            Mat stats = null;
            Mat centroids = null;
            try
            {
                rectangle = rect;
                vec4B = new Vec4b(255,0,0, 255);
                Mat[] maskRGB = phase.Split();
                // Only pixels inside the ellipse with alpha above 0 are written by the callback.
                phaseTemp = new Mat(phase.Size(), phase.Type(), Scalar.All(0));
                phase.ForEachAsVec4b(ForeachFunctionByteForOvalChoise);
                labels = new Mat();
                stats = new Mat();
                centroids = new Mat();
                // Black pixels become grey 0 and fall into the background, so an opaque pixel with
                // B=1, G=0, R=0 (grey round(0.114)=0) yields no component.
                using (Mat colour = phaseTemp) phaseTemp = colour.CvtColor(ColorConversionCodes.BGRA2GRAY);
                phase = phase.CvtColor(ColorConversionCodes.BGRA2BGR);
                // Only the centroids are read afterwards; labels and stats are not used.
                Cv2.ConnectedComponentsWithStats(phaseTemp, labels, stats, centroids);
                
                if (centroids != null)
                {
                    for (int i = 1; i < centroids.Height; i++)
                    {
                        OpenCvSharp.Point point = new OpenCvSharp.Point();
                        // No offset is added because `phaseTemp` covers the whole image.
                        point.X = Convert.ToInt32(centroids.At<double>(i, 0));
                        point.Y = Convert.ToInt32(centroids.At<double>(i, 1));
                        // Same opacity gate and fill as in the rectangle version.
                        if (maskRGB[3].At<byte>(point.Y, point.X) == 255)
                        {
                            Rect marginRect;
                            Cv2.FloodFill(phase, point, new Scalar(255 - colorN.B, 255 - colorN.G, 255 - colorN.R), out marginRect, flags: FloodFillFlags.Link8);
                        }
                    }
                }
                Mat[] splited = phase.Split();
                maskRGB[0] = splited[0];
                maskRGB[1] = splited[1];
                maskRGB[2] = splited[2];
                Cv2.Merge(maskRGB, phase);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (phaseTemp != null && !phaseTemp.IsDisposed) phaseTemp.Dispose();
                if (labels != null && !labels.IsDisposed) labels.Dispose();
                if (stats != null && !stats.IsDisposed) stats.Dispose();
                if (centroids != null && !centroids.IsDisposed) centroids.Dispose();
            }
            return phase;
        }

        #region 椭圆形状帮助迭代
        /// <summary>
        /// The point is passed as (column, row), with the rectangle centre and half-width and
        /// half-height as the ellipse axes.
        /// </summary>
        unsafe private static void ForeachFunctionByteForOvalChoise(Vec4b* value, int* position)
        {
            int i = *(position + 0);
            int j = *(position + 1);
            if (BaseImage.BaseTools.isPointInOval(new System.Drawing.Point(j, i), new System.Drawing.PointF(rectangle.X+rectangle.Width/2, rectangle.Y + rectangle.Height/2), rectangle.Width / 2, rectangle.Height / 2))
            {
                if ((*value).Item3 > 0)
                {
                    phaseTemp.Set(i, j, new Vec4b((*value).Item0, (*value).Item1, (*value).Item2, (*value).Item3));
                }
                
            }
        }
        #endregion
        #endregion
        #region 多边形形状
        /// <summary>
        /// Works like SingleChoiseOval, with the component image built from the pixels inside the
        /// polygon.
        /// </summary>
        unsafe public static Mat SingleChoisePolygon(Mat phase, int color, List<System.Drawing.PointF> points)
        {
            System.Drawing.Color colorN = System.Drawing.Color.FromArgb(color);
            Mat labels = null;
            Mat stats = null;
            Mat centroids = null;
            try
            {
                pointsTemp = points;
                // The callback paints opaque blue, which has grey value 0.114×255≈29. Every opaque
                // pixel inside the polygon is therefore foreground, regardless of its own colour.
                vec4B = new Vec4b(255, 0, 0, 255);
                Mat[] maskRGB = phase.Split();
                phaseTemp = new Mat(phase.Size(), phase.Type(), Scalar.All(0));
                phase.ForEachAsVec4b(ForeachFunctionByteForPolygonChoise);
                labels = new Mat();
                stats = new Mat();
                centroids = new Mat();
                // The polygon interior is one component unless other pixels in it are transparent,
                // so several centroids can result.
                using (Mat colour = phaseTemp) phaseTemp = colour.CvtColor(ColorConversionCodes.BGRA2GRAY);
                phase = phase.CvtColor(ColorConversionCodes.BGRA2BGR);
                Cv2.ConnectedComponentsWithStats(phaseTemp, labels, stats, centroids);
                
                if (centroids != null)
                {
                    for (int i = 1; i < centroids.Height; i++)
                    {
                        OpenCvSharp.Point point = new OpenCvSharp.Point();
                        point.X = Convert.ToInt32(centroids.At<double>(i, 0));
                        point.Y = Convert.ToInt32(centroids.At<double>(i, 1));
                        if (maskRGB[3].At<byte>(point.Y, point.X) == 255)
                        {
                            Rect marginRect;
                            Cv2.FloodFill(phase, point, new Scalar(255 - colorN.B, 255 - colorN.G, 255 - colorN.R), out marginRect, flags: FloodFillFlags.Link8);
                        }
                    }
                }
                Mat[] splited = phase.Split();
                maskRGB[0] = splited[0];
                maskRGB[1] = splited[1];
                maskRGB[2] = splited[2];
                Cv2.Merge(maskRGB, phase);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (phaseTemp != null && !phaseTemp.IsDisposed) phaseTemp.Dispose();
                if (labels != null && !labels.IsDisposed) labels.Dispose();
                if (stats != null && !stats.IsDisposed) stats.Dispose();
                if (centroids != null && !centroids.IsDisposed) centroids.Dispose();
            }
            return phase;
        }

        #region 多边形形状帮助迭代
        /// <summary>
        /// Any pixel with non-zero alpha inside the polygon is marked in `phaseTemp`; others stay
        /// zero.
        /// </summary>
        unsafe private static void ForeachFunctionByteForPolygonChoise(Vec4b* value, int* position)
        {
            int i = *(position + 0);
            int j = *(position + 1);
            if (BaseImage.BaseTools.isPointInPolygon(new System.Drawing.Point(j, i), pointsTemp))
            {
                if ((*value).Item3 > 0)
                    phaseTemp.Set(i, j, vec4B);
            }
        }
        #endregion
        #endregion
        #endregion
        #region 形状减操作
        #region 单步形状
        /// <summary>
        /// Floods the 8-connected exact-colour area at `point` with `colorTemp`, then makes
        /// transparent every pixel whose blue channel equals `colorTemp`, writing the result into
        /// `phase` in place.
        /// </summary>
        public static unsafe Mat SingleDelete(Mat phase, System.Drawing.Point point, int color)
        {
            try
            {
                phaseTemp1 = new Mat();
                // Transparent black is the value written to cleared pixels.
                vec4B = new Vec4b(0, 0, 0, 0);
                Rect marginRect;
                Mat[] maskRGB = phase.Split();
                phaseTemp = phase.CvtColor(ColorConversionCodes.BGRA2BGR);
                // Chooses a fill value one away from `color` while staying in the 8-bit range: 100
                // becomes 101, 0 becomes 1, and 255 becomes 254 because 256 would saturate to 255.
                if (color == 0)
                {
                    colorTemp = 1;
                }
                else if (color == 255)
                {
                    colorTemp = 254;
                }
                else
                {
                    colorTemp = color + 1;
                }
                // The fill only changes B, G and R; alpha is restored by the merge below.
                Cv2.FloodFill(phaseTemp, new OpenCvSharp.Point(point.X, point.Y), new Scalar(colorTemp, colorTemp, colorTemp), out marginRect, flags: FloodFillFlags.Link8);
                Mat[] splited = phaseTemp.Split();
                maskRGB[0] = splited[0];
                maskRGB[1] = splited[1];
                maskRGB[2] = splited[2];
                Cv2.Merge(maskRGB, phaseTemp);
                phaseTemp.CopyTo(phaseTemp1);
                // Iterates the filled image and writes into `phaseTemp1`, so clearing does not
                // alter the values still being compared.
                phaseTemp.ForEachAsVec4b(ForeachFunctionByteForDelete); 
                // Pixels outside the blue match keep their original colour and alpha, because the
                // merged image carries the original alpha.
                phaseTemp1.CopyTo(phase);

            }
            catch (Exception)
            {

            }
            finally
            {
                if (phaseTemp != null && !phaseTemp.IsDisposed) phaseTemp.Dispose();
                if (phaseTemp1 != null && !phaseTemp1.IsDisposed) phaseTemp1.Dispose();
            }
            return phase;
        }
        #endregion
        #region 矩形形状
        /// <summary>
        /// Clears to transparent every pixel whose (column, row) lies in the normalised rectangle,
        /// in place.
        /// </summary>
        unsafe public static Mat RectangleDelete(Mat phase, RectangleF rect)
        {
            try
            {
                vec4B = new Vec4b(0, 0, 0, 0);
                // Normalising first matters because RectangleF.Contains is never true for a
                // negative width or height.
                rectangle = Normalized(rect);
                phaseTemp = new Mat();
                // The callback reads from `phase` and writes this copy, which is then copied back.
                phase.CopyTo(phaseTemp);
                phase.ForEachAsVec4b(ForeachFunctionByteForRectangleDelete);
                phaseTemp.CopyTo(phase);
            }
            catch (Exception)
            {
                
            }
            finally
            {
                if (phaseTemp != null && !phaseTemp.IsDisposed) phaseTemp.Dispose();
            }
            return phase;
        }
        #endregion
        #region 多边形
        /// <summary>
        /// Clears to transparent every pixel inside the polygon, in place.
        /// </summary>
        unsafe public static Mat PolygonDelete(Mat phase, List<System.Drawing.PointF> points)
        {
            try
            {
                pointsTemp = points;
                vec4B = new Vec4b(0, 0, 0, 0);
                phaseTemp = new Mat();
                phase.CopyTo(phaseTemp);
                phase.ForEachAsVec4b(ForeachFunctionByteForPolygonDelete);
                phaseTemp.CopyTo(phase);
            }
            catch (Exception)
            {
                
            }
            finally
            {
                if (phaseTemp != null && !phaseTemp.IsDisposed) phaseTemp.Dispose();
                // Drops the reference to the caller's list after the call.
                pointsTemp = null;
            }
            return phase;
        }
        #endregion
        #region 椭圆形状
        /// <summary>
        /// Clears to transparent every pixel inside the ellipse inscribed in `rect`, in place;
        /// `rect` is not normalised here.
        /// </summary>
        unsafe public static Mat OvalDelete(Mat phase, RectangleF rect)
        {
            try
            {
                vec4B = new Vec4b(0, 0, 0, 0);
                rectangle = rect;
                phaseTemp = new Mat();
                phase.CopyTo(phaseTemp);
                phase.ForEachAsVec4b(ForeachFunctionByteForOvalDelete);
                phaseTemp.CopyTo(phase);
            }
            catch (Exception)
            {

            }
            finally
            {
                if (phaseTemp != null && !phaseTemp.IsDisposed) phaseTemp.Dispose();
            }
            return phase;
        }
        #region 椭圆形状帮助迭代
        /// <summary>
        /// Unlike the oval selection callback, this one clears pixels regardless of their alpha.
        /// </summary>
        unsafe private static void ForeachFunctionByteForOvalDelete(Vec4b* value, int* position)
        {
            int i = *(position + 0);
            int j = *(position + 1);
            if (BaseImage.BaseTools.isPointInOval(new System.Drawing.Point(j, i), new System.Drawing.PointF(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2), rectangle.Width / 2, rectangle.Height / 2))
            {
                phaseTemp.Set(i, j, vec4B);
            }
        }
        #endregion
        #endregion
        #region 多边形形状帮助迭代
        /// <summary>
        /// Clears pixels inside `pointsTemp`, tested as (column, row).
        /// </summary>
        unsafe private static void ForeachFunctionByteForPolygonDelete(Vec4b* value, int* position)
        {
            int i = *(position + 0);
            int j = *(position + 1);
            if (BaseImage.BaseTools.isPointInPolygon(new System.Drawing.Point(j, i), pointsTemp))
            {
                phaseTemp.Set(i, j, vec4B);
            }
        }
        #endregion
        #region 矩形形状帮助迭代
        /// <summary>
        /// Contains includes the left and top edges and excludes the right and bottom ones. With
        /// X=10.5 and Width=3, columns 11, 12 and 13 are cleared.
        /// </summary>
        unsafe private static void ForeachFunctionByteForRectangleDelete(Vec4b* value, int* position)
        {
            int i = *(position + 0);
            int j = *(position + 1);
            if (rectangle.Contains(j,i))
            {
                phaseTemp.Set(i, j, vec4B);
            }
        }
        #endregion
        #region 单步形状帮助迭代
        /// <summary>
        /// Compares only the blue channel, so any pixel in the image whose blue equals `colorTemp`
        /// is cleared, not only the flooded ones.
        /// </summary>
        unsafe private static void ForeachFunctionByteForDelete(Vec4b* value, int* position)
        {
            int i = *(position + 0);
            int j = *(position + 1);

            

            if ((*value).Item0 == colorTemp)
            {
                phaseTemp1.Set(i, j, vec4B);
            }
        }
        #endregion
        #endregion
        #region 形状画操作
        #region 线段
        /// <summary>
        /// Erases a line of the given thickness by setting all four channels to 0, in place.
        /// </summary>
        public static Mat LineSplit(Mat phase, System.Drawing.PointF start, System.Drawing.PointF end, int width)
        {
            Cv2.Line(phase, new OpenCvSharp.Point(start.X, start.Y), new OpenCvSharp.Point(end.X, end.Y), new Scalar(0, 0, 0, 0), width);
            return phase;
        }
        #endregion
        #region 椭圆
        /// <summary>
        /// Erases an ellipse outline of the given thickness in place; the rotated rect uses angle
        /// 0.
        /// </summary>
        public static Mat EllipseSplit(Mat phase, System.Drawing.RectangleF rectangle, int width)
        {
            // The centre from the raw rect holds for negative sizes too: X=100 and Width=-40 give
            // a centre of 80 and, through Abs, a width of 40.
            OpenCvSharp.Point2f point2F = new OpenCvSharp.Point2f(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
            OpenCvSharp.Size2f size2F = new OpenCvSharp.Size2f(Math.Abs(rectangle.Width), Math.Abs(rectangle.Height));
            Cv2.Ellipse(phase, new RotatedRect(point2F, size2F, 0), new Scalar(0, 0, 0, 0), width);
            return phase;
        }
        #endregion
        #region 线段virtual
        /// <summary>
        /// Draws an opaque line in `color` (BGR order) in place.
        /// </summary>
        public static Mat LineConnection(Mat phase,int color,System.Drawing.PointF start, System.Drawing.PointF end,int width)
        {
            System.Drawing.Color colorN = System.Drawing.Color.FromArgb(color);
            Cv2.Line(phase, new OpenCvSharp.Point(start.X, start.Y), new OpenCvSharp.Point(end.X, end.Y), new Scalar(colorN.B, colorN.G, colorN.R, 255), width);
            return phase;
        }
        #endregion
        #region 椭圆virtual
        /// <summary>
        /// Draws an opaque ellipse outline in `color` in place, using the same centre and size as
        /// EllipseSplit.
        /// </summary>
        public static Mat EllipseConnection(Mat phase,int color,System.Drawing.RectangleF rectangle, int width)
        {
            System.Drawing.Color colorN = System.Drawing.Color.FromArgb(color);
            OpenCvSharp.Point2f point2F = new OpenCvSharp.Point2f(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
            OpenCvSharp.Size2f size2F = new OpenCvSharp.Size2f(Math.Abs(rectangle.Width), Math.Abs(rectangle.Height));
            Cv2.Ellipse(phase, new RotatedRect(point2F, size2F, 0), new Scalar(colorN.B, colorN.G, colorN.R, 255), width);
            return phase;
        }
        #endregion
        #endregion
        #region 形状加操作
        #region 椭圆
        /// <summary>
        /// Thickness -1 fills the ellipse interior with opaque `color`.
        /// </summary>
        public static Mat EllipseAdd(Mat phase, int color, RectangleF rectangle)
        {
            System.Drawing.Color colorN = System.Drawing.Color.FromArgb(color);
            OpenCvSharp.Point2f point2F = new OpenCvSharp.Point2f(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
            OpenCvSharp.Size2f size2F = new OpenCvSharp.Size2f(Math.Abs(rectangle.Width), Math.Abs(rectangle.Height));
            Cv2.Ellipse(phase, new RotatedRect(point2F, size2F, 0), new Scalar(colorN.B, colorN.G, colorN.R, 255), -1);
            return phase;
        }
        #endregion
        #region 矩形
        /// <summary>
        /// A rectangle dragged up or left has a negative width or height; as in
        /// SingleChoiseRectangle, the corner moves to the end point and Abs gives the size.
        /// </summary>
        private static RectangleF Normalized(RectangleF r)
        {
            // For example, (50, 40, -20, 10) becomes (30, 40, 20, 10).
            return new RectangleF(Math.Min(r.X, r.X + r.Width), Math.Min(r.Y, r.Y + r.Height), Math.Abs(r.Width), Math.Abs(r.Height));
        }
        /// <summary>
        /// Fills the normalised rectangle with opaque `color`, in place.
        /// </summary>
        public static Mat RectangleAdd(Mat phase,int color , RectangleF rectangle)
        {
            System.Drawing.Color colorN = System.Drawing.Color.FromArgb(color);
            rectangle = Normalized(rectangle);
            // The int casts truncate, so (10.7, 5.2, 3.9, 2.5) becomes Rect(10, 5, 3, 2).
            Cv2.Rectangle(phase, new Rect((int)rectangle.X,(int)rectangle.Y,(int )rectangle.Width,(int)rectangle.Height), new Scalar(colorN.B, colorN.G, colorN.R, 255), -1);
            return phase;
        }
        #endregion
        #region 多边形
        /// <summary>
        /// Fills the polygon given by `points` with opaque `color`, in place.
        /// </summary>
        public static Mat PolygonAdd(Mat phase,int color ,List<System.Drawing.PointF> points)
        {
            System.Drawing.Color colorN = System.Drawing.Color.FromArgb(color);
            // FillPoly takes an array of polygons; here it holds exactly one.
            OpenCvSharp.Point[][] p = new OpenCvSharp.Point[1][];
            p[0]= BaseImage.BaseTools.pointToPoint(points).ToArray();
            Cv2.FillPoly(phase, p,new Scalar(colorN.B, colorN.G, colorN.R, 255));
            return phase;
        }
        #endregion
        #endregion
    }
}
