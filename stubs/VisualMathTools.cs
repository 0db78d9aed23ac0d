// Stand-in for VisualMath.Tools (a matching library that no registry serves): measures the
// translation between two strips by phase correlation with OpenCvSharp.
using System;
using System.Drawing;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace VisualMath
{
    public static class Tools
    {
        /// <summary>
        /// The shift of b against a as position in a minus position in b. errorFlag is cleared
        /// only when a clear correlation peak was found; on failure it is left as it was.
        /// </summary>
        public static System.Drawing.Point MatchByAccordDotNet(Bitmap a, Bitmap b, ref bool errorFlag)
        {
            try
            {
                using (Mat grayA = ToGray(a))
                using (Mat grayB = ToGray(b))
                {
                    // A strip without texture has nothing to match.
                    if (Flat(grayA) || Flat(grayB))
                        return new System.Drawing.Point(0, 0);
                    int width = Math.Min(grayA.Width, grayB.Width);
                    int height = Math.Min(grayA.Height, grayB.Height);
                    Rect rect = new Rect(0, 0, width, height);
                    using (Mat window = new Mat())
                    {
                        Cv2.CreateHanningWindow(window, new OpenCvSharp.Size(width, height), MatType.CV_64FC1);
                        double response;
                        Point2d shift = Cv2.PhaseCorrelate(new Mat(grayA, rect), new Mat(grayB, rect), window, out response);
                        if (double.IsNaN(response) || response < 0.1)
                            return new System.Drawing.Point(0, 0);
                        errorFlag = false;
                        return new System.Drawing.Point((int)Math.Round(-shift.X), (int)Math.Round(-shift.Y));
                    }
                }
            }
            catch (Exception)
            {
                return new System.Drawing.Point(0, 0);
            }
        }

        private static bool Flat(Mat gray)
        {
            Scalar mean, stddev;
            Cv2.MeanStdDev(gray, out mean, out stddev);
            return stddev.Val0 < 1;
        }

        private static Mat ToGray(Bitmap bitmap)
        {
            Mat gray = new Mat();
            using (Mat mat = bitmap.ToMat())
            {
                if (mat.Channels() == 1)
                    mat.CopyTo(gray);
                else
                    Cv2.CvtColor(mat, gray, mat.Channels() == 4 ? ColorConversionCodes.BGRA2GRAY : ColorConversionCodes.BGR2GRAY);
            }
            gray.ConvertTo(gray, MatType.CV_64FC1);
            return gray;
        }
    }
}
