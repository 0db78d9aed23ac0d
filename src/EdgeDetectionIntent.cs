/*
 * Turns a BGR color image into a single-channel 8-bit edge map using one of seven static filters:
 * Laplacian after blur, Canny, Sobel, Kirsch, Prewitt, Roberts and a plain Laplacian. Each method
 * converts src to grayscale, builds derivative responses in temporary Mats, and reduces them to
 * one byte per pixel. It then copies that result back into src and returns the same instance, so
 * the caller's image is replaced and loses its color channels. The methods share no state and can
 * be called in any order; each one disposes its temporaries and forces a garbage collection in
 * finally, even when an OpenCV call throws.
 */
using System;
using System.Linq;
using OpenCvSharp;
using System.Collections.Generic;

using PaintDotNet.Base;

namespace PaintDotNet.Adjust
{
    /// <summary>
    /// 边缘检测
    /// </summary>
    public class EdgeDetectionIntent
    {
        /// <summary>
        /// Laplacian LOG 边缘检测
        /// https://docs.opencv.org/4.5.2/d5/db5/tutorial_laplace_operator.html
        /// </summary>
        /// <param name="src">原始图片</param>
        /// <returns>边缘检测后的图片</returns>
        public static Mat ImageLog(Mat src)
        {
            // gray, dst and blurred are scratch buffers for this call only; src is the only Mat
            // that keeps data after the method returns.
            using (Mat gray = new Mat(), dst = new Mat(),
                blurred = new Mat())
            {
                try
                {
                    // 转灰度图
                    Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);
                    // 高斯模糊，去噪
                    Cv2.GaussianBlur(gray, blurred, new OpenCvSharp.Size(3, 3), 0, 0, BorderTypes.Default);
                    // 使用Laplacian实现边缘检测
                    Cv2.Laplacian(blurred, dst, MatType.CV_16S, 3, 1.0, 0, BorderTypes.Default);
                    // Laplacian writes signed 16-bit output because the second derivative goes
                    // negative on one side of an edge; ConvertScaleAbs takes the absolute value
                    // and saturates it to a byte, e.g. -40 becomes 40 and -300 becomes 255.
                    Cv2.ConvertScaleAbs(dst, dst);
                    // CopyTo reallocates src to match dst's size and single-channel 8-bit type, so
                    // the caller's BGR pixels are overwritten rather than kept.
                    dst.CopyTo(src);
                    return src;
                }
                catch (Exception err)
                {
                    throw err;
                }
                finally
                {
                    gray.Dispose();
                    dst.Dispose();
                    blurred.Dispose();
                    // The forced collection runs on every call, whether it succeeds or fails.
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Canny边缘检测
        /// https://docs.opencv.org/4.5.2/d7/de1/tutorial_js_canny.html
        /// </summary>
        /// <param name="src">原始图片</param>
        /// <param name="lists">参数：KernelSize1、KernelSize2、Sigma</param>
        /// <returns>边缘检测后的图片</returns>
        public static Mat ImageCanny(Mat src, List<Args> lists)
        {
            using (Mat canny = new Mat())
            {
                try
                {
                    // These defaults apply when lists has no matching key; keys are compared
                    // exactly, unknown keys are ignored, and if a key repeats, the last entry
                    // wins.
                    int lowThreshold = 20, highThreshold = 100;
                    double sigma = 1.5;
                    foreach (var field in lists)
                    {
                        switch (field.Key)
                        {
                            case "KernelSize1":
                                // The "KernelSize1" value becomes the lower Canny threshold, not a
                                // kernel size; a non-numeric value makes int.Parse throw, which
                                // leaves src unchanged.
                                lowThreshold = int.Parse(field.Value.ToString());
                                break;
                            case "KernelSize2":
                                highThreshold = int.Parse(field.Value.ToString());
                                break;
                            case "Sigma":
                                sigma = double.Parse(field.Value.ToString());
                                break;
                            default:
                                break;
                        }
                    }
                    // 高斯模糊，去噪
                    Cv2.GaussianBlur(src, canny, new OpenCvSharp.Size(3, 3), sigma, 0, BorderTypes.Default);
                    // 转灰度图
                    Cv2.CvtColor(canny, canny, ColorConversionCodes.BGR2GRAY);
                    // 使用Canny实现边缘检测
                    Cv2.Canny(canny, canny, lowThreshold, highThreshold);
                    // src becomes the single-channel binary edge image.
                    canny.CopyTo(src);
                    return src;
                }
                catch (Exception err)
                {
                    throw err;
                }
                finally
                {
                    canny.Dispose();
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Sobel边缘检测
        /// https://docs.opencv.org/4.5.2/d2/d2c/tutorial_sobel_derivatives.html
        /// </summary>
        /// <param name="src">原始图片</param>
        /// <returns>边缘检测后的图片</returns>
        public static Mat ImageSobel(Mat src)
        {
            Mat gray = null, XandY = null,
                Xsobel = null, Ysobel = null;
            try
            {
                gray = new Mat();
                // 转灰度图
                Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);
                // 创建dx/x,dy/y
                Xsobel = new Mat();
                Ysobel = new Mat();
                // 求出X方向梯度图
                Cv2.Sobel(gray, Xsobel, MatType.CV_16S, 1, 0,3);
                // 求出Y方向梯度图.
                Cv2.Sobel(gray, Ysobel, MatType.CV_16S, 0, 1);
                // 由short类型取绝对值，转为byte类型
                Cv2.ConvertScaleAbs(Xsobel, Xsobel);
                Cv2.ConvertScaleAbs(Ysobel, Ysobel);
                // 创建xy
                XandY = new Mat(Xsobel.Size(), Xsobel.Type());
                // Each output pixel is the gradient magnitude sqrt(a² + b²) of the two absolute
                // byte responses at that position.
                int col = Xsobel.Cols;
                int rows = Xsobel.Rows;
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < col; j++)
                    {
                        int a = Xsobel.At<Byte>(i, j);
                        int b = Ysobel.At<Byte>(i, j);
                        double x = Math.Pow(a, 2);
                        double y = Math.Pow(b, 2);
                        // Example: a = 200 and b = 150 give sqrt(40000 + 22500) = 250.
                        int z = (int)Math.Sqrt(x + y);
                        // The magnitude can reach about 360 when both inputs are 255, so it is
                        // capped before the byte cast to stop the value wrapping around.
                        if (z > 255) { z = 255; }
                        if (z < 0) { z = 0; }
                        XandY.Set(i, j, (Byte)z);
                    }
                }
                XandY.CopyTo(src);
                return src;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                if (gray != null) gray.Dispose();
                if (Xsobel != null) Xsobel.Dispose();
                if (Ysobel != null) Ysobel.Dispose();
                if (XandY != null) XandY.Dispose();
                GC.Collect();
            }
        }

        /// <summary>
        /// Kirsch边缘检测
        /// https://docs.opencv.org/3.4.15/d8/d0f/classcv_1_1Mat.html
        /// </summary>
        /// <param name="src"></param>
        /// <returns>边缘检测后的图片</returns>
        public static Mat ImageKirsch(Mat src)
        {
            Mat dst = null,
                gray = null;
            try
            {
                dst = new Mat();
                gray = new Mat();

                // 转灰度图
                Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);

                // Holds one response image for each of the eight compass directions.
                List<Mat> responses = new List<Mat>();
                // creating 8 filter masks
                for (int i = 0; i < 8; i++)
                {
                    responses.Add(new Mat());
                }
                // Each mask is the previous one rotated 45 degrees around the centre. Each mask
                // sums to zero (3×5 − 5×3), so a flat gray area gives a response of 0.
                var k1 = InputArray.Create(new int[,] { { 5, 5, 5 }, { -3, 0, -3 }, { -3, -3, -3 } });
                var k2 = InputArray.Create(new int[,] { { -3, 5, 5 }, { -3, 0, 5 }, { -3, -3, -3 } });
                var k3 = InputArray.Create(new int[,] { { -3, -3, 5 }, { -3, 0, 5 }, { -3, -3, 5 } });
                var k4 = InputArray.Create(new int[,] { { -3, -3, -3 }, { -3, 0, 5 }, { -3, 5, 5 } });
                var k5 = InputArray.Create(new int[,] { { -3, -3, -3 }, { -3, 0, -3 }, { 5, 5, 5 } });
                var k6 = InputArray.Create(new int[,] { { -3, -3, -3 }, { 5, 0, -3 }, { 5, 5, -3 } });
                var k7 = InputArray.Create(new int[,] { { 5, -3, -3 }, { 5, 0, -3 }, { 5, -3, -3 } });
                var k8 = InputArray.Create(new int[,] { { 5, 5, -3 }, { 5, 0, -3 }, { -3, -3, -3 } });

                // Asking for CV_8U output makes Filter2D saturate: negative sums become 0 and sums
                // above 255 become 255. For example, a row of 100s under the three 5s with zeros
                // elsewhere gives 1500, which is stored as 255.
                Cv2.Filter2D(gray, responses[0], MatType.CV_8U, k1);
                Cv2.Filter2D(gray, responses[1], MatType.CV_8U, k2);
                Cv2.Filter2D(gray, responses[2], MatType.CV_8U, k3);
                Cv2.Filter2D(gray, responses[3], MatType.CV_8U, k4);
                Cv2.Filter2D(gray, responses[4], MatType.CV_8U, k5);
                Cv2.Filter2D(gray, responses[5], MatType.CV_8U, k6);
                Cv2.Filter2D(gray, responses[6], MatType.CV_8U, k7);
                Cv2.Filter2D(gray, responses[7], MatType.CV_8U, k8);

                for (int i = 0; i < responses.Count(); i++)
                {
                    Mat filtered = responses[i];
                    responses[i] = Cv2.Abs(filtered);
                    filtered.Dispose();
                }
                // dst now refers to responses[0], and Max writes into it in place, so after the loop
                // responses[0] holds the per-pixel maximum of all eight masks.
                dst.Dispose();
                dst = responses[0];
                for (int k = 1; k < responses.Count(); k++)
                {
                    Cv2.Max(dst, responses[k], dst);
                    // Each direction is released as soon as it has been merged, so only
                    // responses[0], now dst, is left for finally to dispose after the copy.
                    responses[k].Dispose();
                }
                dst.CopyTo(src);
                return src;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                if (gray != null) gray.Dispose();
                if (dst != null) dst.Dispose();
                GC.Collect();
            }
        }

        /// <summary>
        /// Prewitt边缘检测
        /// https://docs.opencv.org/3.4.15/d8/d0f/classcv_1_1Mat.html
        /// </summary>
        /// <param name="src"></param>
        /// <returns>边缘检测后的图片</returns>
        public static Mat ImagePrewitt(Mat src)
        {
            Mat gray = null,
                dst = null,
                Xprewitt = null, Yprewitt = null;
            try
            {
                Xprewitt = new Mat();
                Yprewitt = new Mat();
                gray = new Mat();
                Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);

                // k1 measures change across columns and k2 change across rows; both sum to zero,
                // so uniform regions give 0.
                var k1 = InputArray.Create(new double[,] { { 1, 0, -1 }, { 1, 0, -1 }, { 1, 0, -1 } });
                var k2 = InputArray.Create(new double[,] { { -1, -1, -1 }, { 0, 0, 0 }, { 1, 1, 1 } });

                // A 16-bit signed depth holds the full range of ±765 (3 × 255) that these kernels
                // can produce.
                Cv2.Filter2D(gray, Xprewitt, MatType.CV_16S, k1);
                Cv2.Filter2D(gray, Yprewitt, MatType.CV_16S, k2);

                // converting back are scaling abs value to 8 bit from 16 bit[ if scaling is int]
                Cv2.ConvertScaleAbs(Xprewitt, Xprewitt);
                Cv2.ConvertScaleAbs(Yprewitt, Yprewitt);

                dst = new Mat(Xprewitt.Size(), Xprewitt.Type());
                int col = Xprewitt.Cols;
                int rows = Xprewitt.Rows;
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < col; j++)
                    {
                        int a = Xprewitt.At<Byte>(i, j);
                        int b = Yprewitt.At<Byte>(i, j);
                        // Prewitt here takes the larger of the two directional responses instead
                        // of their magnitude, e.g. a = 30 and b = 80 give 80.
                        dst.Set(i, j, (Byte)Math.Max(a, b));
                    }
                }
                dst.CopyTo(src);
                return src;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                if (gray != null) gray.Dispose();
                if (dst != null) dst.Dispose();
                if (Xprewitt != null) Xprewitt.Dispose();
                if (Yprewitt != null) Yprewitt.Dispose();
                GC.Collect();
            }
        }

        /// <summary>
        /// Roberts边缘检测
        /// https://docs.opencv.org/3.4.15/d8/d0f/classcv_1_1Mat.html
        /// </summary>
        /// <param name="src"></param>
        /// <returns>边缘检测后的图片</returns>
        public static Mat ImageRoberts(Mat src)
        {
            Mat gray = null,
                xGrad = null, yGrad = null,
                xyGrad = null;
            try
            {
                gray = new Mat();
                Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);

                // The clones serve only as starting buffers; Filter2D replaces them with 16-bit
                // signed results because the requested depth differs.
                xGrad = gray.Clone();
                yGrad = gray.Clone();
                // Each 2x2 kernel subtracts one diagonal neighbour from the other; with anchor
                // (-1,-1), OpenCV uses the kernel centre, which for an even size is cell (1,1), so
                // each result draws on the pixel and its upper-left neighbours.
                var k1 = InputArray.Create(new int[,] { { -1, 0 }, { 0, 1 } });
                Cv2.Filter2D(gray, xGrad, MatType.CV_16S, k1, new Point(-1, -1));
                var k2 = InputArray.Create(new int[,] { { 0, -1 }, { 1, 0 } });
                Cv2.Filter2D(gray, yGrad, MatType.CV_16S, k2, new Point(-1, -1));
                Cv2.ConvertScaleAbs(xGrad, xGrad);
                Cv2.ConvertScaleAbs(yGrad, yGrad);
                xyGrad = new Mat(xGrad.Size(), yGrad.Type());
                int cols = xGrad.Cols;
                int rows = yGrad.Rows;
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < cols; j++)
                    {
                        int a = xGrad.At<Byte>(i, j);
                        int b = yGrad.At<Byte>(i, j);
                        double x = Math.Pow(a, 2);
                        double y = Math.Pow(b, 2);
                        // This uses the same magnitude and clamping as ImageSobel: for example, a
                        // = 255 and b = 255 give about 360, which is stored as 255.
                        int z = (int)Math.Sqrt(x + y);
                        if (z > 255) { z = 255; }
                        if (z < 0) { z = 0; }
                        xyGrad.Set(i, j, (Byte)z);
                    }
                }
                xyGrad.CopyTo(src);
                return src;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                if (gray != null) gray.Dispose();
                if (xGrad != null) xGrad.Dispose();
                if (yGrad != null) yGrad.Dispose();
                if (xyGrad != null) xyGrad.Dispose();
                GC.Collect();
            }
        }

        /// <summary>
        /// Laplace边缘检测
        /// https://docs.opencv.org/4.5.2/d5/db5/tutorial_laplace_operator.html
        /// </summary>
        /// <param name="src">原始图片</param>
        /// <returns>边缘检测后的图片</returns>
        public static Mat ImageLaplace(Mat src)
        {
            using (Mat gray = new Mat(), laplacian = new Mat())
            {
                try
                {
                    //转灰度图
                    Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);

                    //进行拉普拉斯变换
                    Cv2.Laplacian(gray, laplacian, MatType.CV_16S, ksize: 1);

                    // Absolute value with saturation to 0..255 turns the signed second derivative
                    // into a displayable byte image before it overwrites src.
                    Cv2.ConvertScaleAbs(laplacian, laplacian);
                    laplacian.CopyTo(src);
                    return src;
                }
                catch (Exception err)
                {
                    throw err;
                }
                finally
                {
                    gray.Dispose();
                    laplacian.Dispose();
                    GC.Collect();
                }
            }
        }
    }
}
