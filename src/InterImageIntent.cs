/*
 * Static OpenCvSharp routines that adjust images. Every method except ImageRotate builds its
 * result in a temporary Mat and copies it back into the Mat passed as src, then returns that same
 * object. If anything throws, the error is printed to the console and src keeps its content. The
 * two-image methods read a second Mat from the Args list under the key "Src2". They lay the
 * top-left overlap of that image onto a zero canvas the size of src, then combine src and canvas
 * per element with min, max, weighted average, divide, multiply, subtract or add. The one-image
 * methods remap tones with a power, logarithm or square root and then stretch the result to the
 * range 1..255.
 */
using ImageMagick;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using OpenCvSharp.Flann;
using OpenCvSharp.LineDescriptor;
using PaintDotNet.Base;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PaintDotNet.Adjust
{
    /// <summary>
    /// Holds no state, so calls are independent, except that each call overwrites the src Mat it is
    /// given and some also convert the caller's "Src2" Mat in place.
    /// </summary>
    public class InterImageIntent
    {
        /// <summary>
        /// 取小
        /// </summary>
        public static Mat ImageMin(Mat src, List<Args> lists)
        {
            var dst = new Mat();
            var image = new Mat();
            var mask = new Mat();
            try
            {
                // Only the "Src2" entry is read and other keys are ignored; if the key is repeated
                // the last one wins, and if it is absent image stays the empty Mat created above.
                foreach (var data in lists)
                {
                    var key = data.Key;
                    switch (key)
                    {
                        case "Src2":
                            {
                                image = (Mat)data.Value;
                            }
                            break;
                    }
                }

                int Width = src.Width;
                int Height = src.Height;
                int Width2 = image.Width;
                int Height2 = image.Height;

                // Zero-filled canvas with src's size and type; only the overlap rectangle below
                // receives pixels from the second image.
                mask = new Mat(Height, Width, src.Type(), Scalar.All(0));
                // The overlap is anchored at the origin, e.g. an 800x600 src and a 640x480 second
                // image give a 640x480 rectangle at (0,0), and the rest of the canvas stays zero.
                Rect rect2 = new Rect(0, 0, Math.Min(Width, Width2), Math.Min(Height, Height2));
                Mat imageTmp = image.Clone(rect2);
                Mat imageGray = imageTmp.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat roi = new Mat(mask, rect2);
                // The grayscale copy is the copy mask, so pixels of the second image whose gray
                // value is 0 are not copied and stay 0 in the canvas.
                imageTmp.CopyTo(roi, imageGray);

                Mat background = src.Clone(rect2);
                Mat mask2 = background.CvtColor(ColorConversionCodes.RGBA2GRAY);
                // Same masked copy for src's own overlap region, which gives a src with black
                // outside the overlap.
                Mat background_d = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Mat roi1 = new Mat(background_d, rect2);
                background.CopyTo(roi1, mask2);

                // Per-element minimum of the two masked images, so everything outside the overlap
                // comes out 0; inside it, 120 against 90 gives 90.
                Cv2.Min(background_d, mask, dst);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // Copying src into dst here means the finally block writes src's own content back,
                // so a failed call leaves the image as it was.
                src.CopyTo(dst);
            }
            finally
            {
                // The result goes into the caller's Mat rather than a new one, so the returned
                // reference is src itself.
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
            }

            return src;
        }
        /// <summary>
        /// 取大
        /// </summary>
        public static Mat ImageMax(Mat src, List<Args> lists)
        {
            var dst = new Mat();
            var image = new Mat();
            var mask = new Mat();
            try
            {
                // Same "Src2" lookup as in ImageMin.
                foreach (var data in lists)
                {
                    var key = data.Key;
                    switch (key)
                    {
                        case "Src2":
                            {
                                image = (Mat)data.Value;
                            }
                            break;
                    }
                }

                int Width = src.Width;
                int Height = src.Height;
                int Width2 = image.Width;
                int Height2 = image.Height;

                mask = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Rect rect2 = new Rect(0, 0, Math.Min(Width, Width2), Math.Min(Height, Height2));
                Mat imageTmp = image.Clone(rect2);
                Mat imageGray = imageTmp.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat roi = new Mat(mask, rect2);
                imageTmp.CopyTo(roi, imageGray);

                // The maximum is taken against the whole src, not a masked copy, so outside the
                // overlap src survives unchanged (max with 0); inside it, 120 against 90 gives
                // 120.
                Cv2.Max(src, mask, dst);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                src.CopyTo(dst);
            }
            finally
            {
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
            }

            return src;
        }

        /// <summary>
        /// 圖像索引
        /// </summary>
        public static Mat ImageIndex(Mat src)
        {
            var dst = new Mat();
            try
            {
                Mat data32f = new Mat(src.Size(), src.Type());
                // Scaling to doubles in 0..1 keeps the power below within 0..1 instead of growing
                // with the value.
                src.ConvertTo(data32f, MatType.CV_64F, 1.0 / 255.0);
                // For a value of 128: 0.502 raised to 5.5 is about 0.0226, which darkens the
                // midtones strongly while 255 stays at 1.
                Cv2.Pow(data32f, 5.5f, data32f);
                // Multiplying by 255 and converting with ConvertScaleAbs returns to 8-bit, e.g.
                // 0.0226 becomes about 6.
                Cv2.ConvertScaleAbs(data32f * 255.0f, data32f);
                // Min-max normalization over all channels together maps the smallest value to 1
                // and the largest to 255.
                Cv2.Normalize(data32f, data32f, 1.0f, 255.0f, NormTypes.MinMax);
                data32f.CopyTo(dst);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                src.CopyTo(dst);
            }
            finally
            {
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
            }
            return src;
        }

        /// <summary>
        /// 圖像對數
        /// </summary>
        public static Mat ImageLogarithm(Mat src)
        {
            bool alphaDropped = false;
            // A 4-channel image is turned into 3-channel BGR in place so the per-pixel loop can
            // read it as Vec3b.
            if (src.Channels() == 4)
            {
                Cv2.CvtColor(src, src, ColorConversionCodes.BGRA2BGR);
                alphaDropped = true;
            }
            var dst = new Mat();
            try
            {
                var d32 = new Mat(src.Size(), src.Type());
                // The loop reads and writes three bytes per pixel, so it relies on src being 8-bit
                // with three channels at this point.
                for (int i = 0; i < src.Height; i++)
                {
                    for (int j = 0; j < src.Width; j++)
                    {
                        var data = src.At<Vec3b>(i, j);
                        // Truncating log(v+1)*9 gives 0 for 0 and 49 for 255 (ln 256 is about
                        // 5.55), so raw output lies in 0..49 before stretching.
                        data[0] = (byte)(Math.Log(data[0] + 1) * 9f);
                        data[1] = (byte)(Math.Log(data[1] + 1) * 9f);
                        data[2] = (byte)(Math.Log(data[2] + 1) * 9f);
                        d32.Set(i, j, data);
                    }
                }
                // On non-negative 8-bit data ConvertScaleAbs leaves values as they are; the
                // normalization then stretches the 0..49 range up to 1..255.
                Cv2.ConvertScaleAbs(d32, d32);
                Cv2.Normalize(d32, d32, 1.0f, 255.0f, NormTypes.MinMax);
                d32.CopyTo(dst);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                src.CopyTo(dst);
            }
            finally
            {
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
            }

            // BGR2BGRA fills the new alpha channel with 255, so the result is opaque whatever the
            // original transparency was.
            if (alphaDropped)
            {
                Cv2.CvtColor(src, src, ColorConversionCodes.BGR2BGRA);
            }

            return src;
        }

        /// <summary>
        /// 開平方根
        /// </summary>
        public static Mat ImageSquareBoot(Mat src)
        {
            var dst = new Mat();
            bool alphaDropped = false;
            // Alpha is removed first for the same Vec3b loop reason as in ImageLogarithm.
            if (src.Channels() == 4)
            {
                Cv2.CvtColor(src, src, ColorConversionCodes.BGRA2BGR);
                alphaDropped = true;
            }
            try
            {
                Mat d32 = new Mat(src.Size(), src.Type());
                for (int i = 0; i < src.Height; i++)
                {
                    for (int j = 0; j < src.Width; j++)
                    {
                        var data = src.At<Vec3b>(i, j);
                        // Truncating sqrt(v)*15 maps 100 to 150 and 255 to 239 (15.97*15), which
                        // brightens dark values before the stretch to 1..255.
                        data[0] = (byte)(Math.Sqrt(data[0]) * 15f);
                        data[1] = (byte)(Math.Sqrt(data[1]) * 15f);
                        data[2] = (byte)(Math.Sqrt(data[2]) * 15f);
                        d32.Set(i, j, data);
                    }
                }
                Cv2.ConvertScaleAbs(d32, d32);
                Cv2.Normalize(d32, d32, 1.0f, 255.0f, NormTypes.MinMax);
                d32.CopyTo(dst);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                src.CopyTo(dst);
            }
            finally
            {
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
            }
            if (alphaDropped)
            {
                Cv2.CvtColor(src, src, ColorConversionCodes.BGR2BGRA);
            }
            return src;
        }

        /// <summary>
        /// 次方
        /// </summary>
        public static Mat ImageSquare(Mat src)
        {
            var dst = new Mat();
            try
            {
                Mat data32f = new Mat(src.Size(), src.Type());
                // Values are scaled to 0..1 first so squaring darkens rather than overflows.
                src.ConvertTo(data32f, MatType.CV_64F, 1.0 / 255.0);
                // For 128: 0.502 squared is about 0.252, and multiplying by 255 below gives about
                // 64.
                Cv2.Pow(data32f, 2, data32f);
                Cv2.ConvertScaleAbs(data32f * 255.0f, data32f);
                Cv2.Normalize(data32f, data32f, 1.0f, 255.0f, NormTypes.MinMax);
                data32f.CopyTo(dst);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                src.CopyTo(dst);
            }
            finally
            {
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
            }
            return src;
        }

        /// <summary>
        /// 平均
        /// </summary>
        public static Mat ImageAverage(Mat src, List<Args> lists)
        {
            var dst = new Mat();
            var image = new Mat();
            try
            {
                foreach (var data in lists)
                {
                    var key = data.Key;
                    switch (key)
                    {
                        case "Src2":
                            {
                                image = (Mat)data.Value;
                            }
                            break;
                    }
                }

                var mask = new Mat();
                int Width = src.Width;
                int Height = src.Height;
                int Width2 = image.Width;
                int Height2 = image.Height;

                // Same overlap canvas as in ImageMin: zero everywhere except where the second
                // image has non-black pixels.
                mask = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Rect rect2 = new Rect(0, 0, Math.Min(Width, Width2), Math.Min(Height, Height2));
                Mat imageTmp = image.Clone(rect2);
                Mat imageGray = imageTmp.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat roi = new Mat(mask, rect2);
                imageTmp.CopyTo(roi, imageGray);

                Mat background = src.Clone(rect2);
                Mat mask2 = background.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat background_d = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Mat roi1 = new Mat(background_d, rect2);
                background.CopyTo(roi1, mask2);

                // dst = 0.5*src + 0.5*canvas + 1, saturated to 8 bits, e.g. 200 and 100 give 151;
                // outside the overlap the canvas is 0, so 200 becomes 101.
                Cv2.AddWeighted(src, 0.5, mask, 0.5, 1, dst);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                src.CopyTo(dst);
            }
            finally
            {
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
            }

            return src;
        }
        /// <summary>
        /// 陰影除法
        /// </summary>
        public static Mat ShadingDivide(Mat src, List<Args> lists)
        {
            var dst = new Mat();
            Mat image = new Mat();
            Mat mask = new Mat();
            double factor = 1;
            bool alphaDropped = false;
            // src is reduced to BGR in place; the alpha is put back as opaque after the result is
            // written.
            if (src.Channels() == 4)
            {
                Cv2.CvtColor(src, src, ColorConversionCodes.BGRA2BGR);
                alphaDropped = true;
            }
            try
            {
                foreach (var data in lists)
                {
                    var key = data.Key;
                    switch (key)
                    {
                        case "Src2":
                            {
                                // The caller's "Src2" Mat is converted in place, so that Mat also
                                // loses its alpha channel.
                                var src2 = (Mat)data.Value;
                                if (src2.Channels() == 4)
                                {
                                    Cv2.CvtColor(src2, src2, ColorConversionCodes.BGRA2BGR);
                                }
                                image = src2;
                            }
                            break;
                        case "Factor":
                            // The entered factor is inverted, so a factor of 4 scales the quotient
                            // by 0.25. A zero or unreadable factor falls back to 1 to avoid dividing
                            // by zero.
                            if (double.TryParse(data.Value.ToString(), out factor))
                            {
                                if (factor == 0)
                                {
                                    factor = 1;
                                }
                                else
                                {
                                    factor = 1.0 / factor;
                                }
                            }
                            else
                            {
                                // TryParse sets factor to 0 when it fails, so it has to be reset
                                // here; if no "Factor" entry exists at all, the initial 1 stays.
                                factor = 1;
                            }
                            break;
                    }
                }
                int Width = src.Width;
                int Height = src.Height;
                int Width2 = image.Width;
                int Height2 = image.Height;

                mask = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Rect rect2 = new Rect(0, 0, Math.Min(Width, Width2), Math.Min(Height, Height2));
                Mat imageTmp = image.Clone(rect2);
                Mat imageGray = imageTmp.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat roi = new Mat(mask, rect2);
                imageTmp.CopyTo(roi, imageGray);

                Mat background = src.Clone(rect2);
                Mat mask2 = background.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat background_d = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Mat roi1 = new Mat(background_d, rect2);
                background.CopyTo(roi1, mask2);

                // Computes src*scale/canvas per element, and OpenCV yields 0 wherever the divisor
                // is 0, so the area outside the overlap turns black; e.g. src 200 over canvas 100
                // with an entered factor of 0.02 (scale 50) gives 100.
                Cv2.Divide(src, mask, dst, scale: factor);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                src.CopyTo(dst);
            }
            finally
            {
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
            }
            if (alphaDropped)
            {
                Cv2.CvtColor(src, src, ColorConversionCodes.BGR2BGRA);
            }
            return src;
        }
        /// <summary>
        /// 陰影乘法
        /// </summary>
        public static Mat ShadingMultiply(Mat src, List<Args> lists)
        {
            bool alphaDropped = false;
            // Drops alpha as in ShadingDivide, then restores it as opaque at the end.
            if (src.Channels() == 4)
            {
                Cv2.CvtColor(src, src, ColorConversionCodes.BGRA2BGR);
                alphaDropped = true;
            }
            var dst = new Mat();
            var image = new Mat();
            var mask = new Mat();
            double factor = 1;
            try
            {
                foreach (var data in lists)
                {
                    var key = data.Key;
                    switch (key)
                    {
                        case "Src2":
                            {
                                // As in ShadingDivide, the caller's second Mat is converted to BGR
                                // in place.
                                var src2 = (Mat)data.Value;
                                if (src2.Channels() == 4)
                                {
                                    Cv2.CvtColor(src2, src2, ColorConversionCodes.BGRA2BGR);
                                }
                                image = src2;
                            }
                            break;
                        case "Factor":
                            // Parsed the same way as in ShadingDivide: the entered value is
                            // inverted, and 0 or unparsable text gives 1.
                            if (double.TryParse(data.Value.ToString(), out factor))
                            {
                                if (factor == 0)
                                {
                                    factor = 1;
                                }
                                else
                                {
                                    factor = 1.0 / factor;
                                }
                            }
                            else
                            {
                                factor = 1;
                            }
                            break;
                    }
                }
                int Width = src.Width;
                int Height = src.Height;
                int Width2 = image.Width;
                int Height2 = image.Height;

                mask = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Rect rect2 = new Rect(0, 0, Math.Min(Width, Width2), Math.Min(Height, Height2));
                Mat imageTmp = image.Clone(rect2);
                Mat imageGray = imageTmp.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat roi = new Mat(mask, rect2);
                imageTmp.CopyTo(roi, imageGray);

                Mat background = src.Clone(rect2);
                Mat mask2 = background.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat background_d = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Mat roi1 = new Mat(background_d, rect2);
                background.CopyTo(roi1, mask2);

                // dst = factor*src*canvas, saturated, e.g. 10 and 20 with an entered factor of 4
                // give 50, while 200 and 200 with factor 1 clip to 255; outside the overlap the
                // product is 0.
                Cv2.Multiply(src, mask, dst, factor);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                src.CopyTo(dst);
            }
            finally
            {
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
            }
            if (alphaDropped)
            {
                Cv2.CvtColor(src, src, ColorConversionCodes.BGR2BGRA);
            }
            return src;
        }
        /// <summary>
        /// 陰影減法
        /// </summary>
        public static Mat ShadingSubtract(Mat src, List<Args> lists)
        {
            var dst = new Mat();
            Mat image = new Mat();
             Mat mask = new Mat();
            bool alphaDropped = false;
            if (src.Channels() == 4)
            {
                Cv2.CvtColor(src, src, ColorConversionCodes.BGRA2BGR);
                alphaDropped = true;
            }
            try
            {
                foreach (var data in lists)
                {
                    var key = data.Key;
                    switch (key)
                    {
                        case "Src2":
                            {
                                var src2 = (Mat)data.Value;
                                if (src2.Channels() == 4)
                                {
                                    Cv2.CvtColor(src2, src2, ColorConversionCodes.BGRA2BGR);
                                }
                                image = src2;
                            }
                            break;
                    }
                }
                int Width = src.Width;
                int Height = src.Height;
                int Width2 = image.Width;
                int Height2 = image.Height;

                mask = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Rect rect2 = new Rect(0, 0, Math.Min(Width, Width2), Math.Min(Height, Height2));
                Mat imageTmp = image.Clone(rect2);
                Mat imageGray = imageTmp.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat roi = new Mat(mask, rect2);
                imageTmp.CopyTo(roi, imageGray);

                Mat background = src.Clone(rect2);
                Mat mask2 = background.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat background_d = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Mat roi1 = new Mat(background_d, rect2);
                background.CopyTo(roi1, mask2);

                // Saturated subtraction, so a negative difference clips to 0 (100 minus 150 gives
                // 0); outside the overlap src is unchanged because the canvas is 0 there.
                Cv2.Subtract(src, mask, dst);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                src.CopyTo(dst);
            }
            finally
            {
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
            }
            if (alphaDropped)
            {
                Cv2.CvtColor(src, src, ColorConversionCodes.BGR2BGRA);
            }
            return src;
        }
        /// <summary>
        /// 陰影加法
        /// </summary>
        public static Mat ShadingAdd(Mat src, List<Args> lists)
        {
            // Unlike the other shading methods, this one keeps alpha, so for 4-channel input the
            // alpha channels are added too.
            var dst = new Mat();
            Mat image =new Mat();
            Mat mask = new Mat();
            try
            {
                foreach (var data in lists)
                {
                    var key = data.Key;
                    switch (key)
                    {
                        case "Src2":
                            {
                                image = (Mat)data.Value;
                            }
                            break;
                    }
                }
                int Width = src.Width;
                int Height = src.Height;
                int Width2 = image.Width;
                int Height2 = image.Height;

                mask = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Rect rect2 = new Rect(0, 0, Math.Min(Width, Width2), Math.Min(Height, Height2));
                Mat imageTmp = image.Clone(rect2);
                Mat imageGray = imageTmp.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat roi = new Mat(mask, rect2);
                imageTmp.CopyTo(roi, imageGray);

                Mat background = src.Clone(rect2);
                Mat mask2 = background.CvtColor(ColorConversionCodes.RGBA2GRAY);
                Mat background_d = new Mat(Height, Width, src.Type(), Scalar.All(0));
                Mat roi1 = new Mat(background_d, rect2);
                background.CopyTo(roi1, mask2);

                // Saturated per-element addition, e.g. 200 plus 100 gives 255; outside the overlap
                // src is unchanged.
                Cv2.Add(src, mask, dst);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                src.CopyTo(dst);
            }
            finally
            {
                if (src != null) dst.CopyTo(src);
                dst.Dispose();
                // Frees the canvas's native buffer right away instead of leaving it to the
                // finalizer.
                if (mask != null)
                    mask.Dispose();
            }
            return src;
        }

        /// <summary>
        /// 圖像旋轉
        /// </summary>
        public static void ImageRotate(Mat src, Mat dst, float angle, InterpolationFlags flags)
        {
            Mat rotated = new Mat();
            // The center uses integer division before the float cast, so a 101-column image has
            // its center x at 50.
            Point2f center = new Point2f((float)(src.Cols / 2), (float)(src.Rows / 2));
            // OpenCV treats a positive angle as counter-clockwise, so negating it makes a positive
            // angle here turn the image clockwise.
            Mat M = Cv2.GetRotationMatrix2D(center, -angle, 1);
            Size2f src_sz = new Size2f((float)src.Size().Width, (float)src.Size().Height);
            // The bounding box of src's size rotated by the same angle sets the output canvas,
            // e.g. a 100x50 image turned 90 degrees needs roughly 50 wide by 100 tall.
            RotatedRect rot_bbox = new RotatedRect(new Point2f(0, 0), src_sz, -angle);
            Rect bbox = rot_bbox.BoundingRect();
            // Adding the difference between the half sizes of the new canvas and of src to the
            // translation moves the rotation center to the canvas center, so no corner is cut off.
            double shiftX = M.At<double>(0, 2) + bbox.Width / 2 - src.Cols / 2;
            double shiftY = M.At<double>(1, 2) + bbox.Height / 2 - src.Rows / 2;
            M.Set(0, 2, shiftX);
            M.Set(1, 2, shiftY);
            // Pixels of the larger canvas that no source pixel covers get WarpAffine's default
            // constant border, which is 0.
            Cv2.WarpAffine(src, rotated, M, bbox.Size, flags);
            // The result is copied into the caller's dst, and src is left unchanged.
            rotated.CopyTo(dst);
            rotated.Dispose();
            M.Dispose();
        }
    }
}
