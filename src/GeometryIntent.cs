/*
 * Geometric transforms of OpenCV images: quarter and half turns by transposing and flipping,
 * shifts by a pure translation warp, and rotation by any angle into a canvas sized to hold the
 * turned image. The offset method writes its result back into the Mat passed in. The
 * arbitrary-angle methods either copy into a given Mat or return a new one.
 */
using OpenCvSharp;


using PaintDotNet.Base;
using System.Collections.Generic;
using System.Drawing;

namespace PaintDotNet.Adjust
{
    public class GeometryIntent
    {
        public static void ImageRotate(Mat src, Mat dst, FlipMode flipMode)
        {
            // XY flips both axes, which turns the image 180 degrees. Other modes transpose first,
            // so Y gives a clockwise quarter turn and X a counter-clockwise one.
            switch (flipMode)
            {
                case FlipMode.XY:
                    Cv2.Flip(src, dst, flipMode);
                    break;
                default:
                    Cv2.Transpose(src, dst);
                    Cv2.Flip(dst, dst, flipMode);
                    break;
            }
        }

        public static Mat ImageOffset(Mat src, List<Args> lists)
        {
            int verticalShift = 0;
            int horizontalShift = 0;
            Color fillColor = Color.Red;
            for (int i = 0; i < lists.Count; i++)
            {
                Args args = lists[i];
                switch (args.Key)
                {
                    case "Vertical":
                        // Values are parsed from their string form, so both boxed ints and numeric
                        // strings are accepted.
                        verticalShift = int.Parse(args.Value.ToString());
                        break;
                    case "Horizal":
                        horizontalShift = int.Parse(args.Value.ToString());
                        break;
                    case "FillColor":
                        fillColor = Color.FromArgb(int.Parse(args.Value.ToString()));
                        break;
                }
            }

            Mat dst = new Mat();

            Point2f center = new Point2f(src.Cols / 2, src.Rows / 2);
            // At angle 0 and scale 1 this is the identity matrix with no translation; the shifts
            // go into column 2. With horizontal 10, the content moves 10 pixels right and the left
            // 10 columns take the fill colour.
            Mat trans_mat = Cv2.GetRotationMatrix2D(center, 0, 1);

            trans_mat.Set(0, 2, horizontalShift * 1.0);
            trans_mat.Set(1, 2, verticalShift * 1.0);

            Cv2.WarpAffine(src, dst, trans_mat, src.Size(), InterpolationFlags.Linear, BorderTypes.Constant, new Scalar(fillColor.B, fillColor.G, fillColor.R, 255));

            //  背下来的套路
            dst.CopyTo(src);//赋值
            dst?.Dispose();
            return src;
        }

        public static void ImageRotate(Mat src, Mat dst, float angle, InterpolationFlags flags)
        {
            Mat _dst = new Mat();

            //计算旋转矩阵
            Point2f center = new Point2f(src.Cols / 2, src.Rows / 2);
            // OpenCV treats positive angles as counter-clockwise, so passing -angle turns the
            // image clockwise for a positive angle.
            Mat affine_matrix = Cv2.GetRotationMatrix2D(center, -angle, 1.0);

            //计算图像旋转之后包含图像的最大的矩形
            Size2f size = new Size2f(src.Size().Width, src.Size().Height);
            RotatedRect rotated = new RotatedRect(new Point2f(0, 0), size, -angle);
            // The bounding box of the turned source size becomes the output size; for 100x50
            // turned 90 degrees it is about 50x100.
            Rect bounds = rotated.BoundingRect();


            //修正图像的偏移量
            double x_offset = affine_matrix.At<double>(0, 2) + bounds.Width / 2 - src.Cols / 2;
            double y_offset = affine_matrix.At<double>(1, 2) + bounds.Height / 2 - src.Rows / 2;
            affine_matrix.Set(0, 2, x_offset);
            affine_matrix.Set(1, 2, y_offset);

            // Uncovered corners use the default constant border, which is zero.
            Cv2.WarpAffine(src, _dst, affine_matrix, bounds.Size, flags, BorderTypes.Constant);
            _dst.CopyTo(dst);
            _dst.Dispose();
            affine_matrix.Dispose();
        }

        /// <summary>
        /// 图像按任意角度旋转
        /// </summary>
        /// <param name="src">原始图像</param>
        /// <param name="angle">旋转角度：逆时针</param>
        /// <returns></returns>
        public static Mat MatRotate(Mat src, float angle, Scalar scalar)
        {
            Mat dst = new Mat();

            //计算旋转矩阵
            Point2f center = new Point2f(src.Cols / 2, src.Rows / 2);
            // Same clockwise-for-positive matrix, enlarged canvas and centring as ImageRotate, but
            // it uses linear interpolation, fills with the given scalar and returns a new Mat.
            Mat affine_matrix = Cv2.GetRotationMatrix2D(center, -angle, 1.0);

            //计算图像旋转之后包含图像的最大的矩形
            Size2f size = new Size2f(src.Size().Width, src.Size().Height);
            RotatedRect rotated = new RotatedRect(new Point2f(0, 0), size, -angle);
            Rect bounds = rotated.BoundingRect();


            //修正图像的偏移量
            double x_offset = affine_matrix.At<double>(0, 2) + bounds.Width / 2 - src.Cols / 2;
            double y_offset = affine_matrix.At<double>(1, 2) + bounds.Height / 2 - src.Rows / 2;
            affine_matrix.Set(0, 2, x_offset);
            affine_matrix.Set(1, 2, y_offset);

            Cv2.WarpAffine(src, dst, affine_matrix, bounds.Size, InterpolationFlags.Linear, BorderTypes.Constant, scalar);
            return dst;
        }
    }
}
