using System;
using OpenCvSharp;

namespace PaintDotNet.Base.CommTool
{
    /// <summary>
    /// Shape measures used by the debris and hole filters.
    /// </summary>
    public static class BasicCalculationHelper
    {
        /// <summary>
        /// Long side over short side of the contour's minimum-area rectangle; 1 when a side is 0.
        /// </summary>
        public static double CalcAspectRatio(Point[] contour)
        {
            Size2f size = Cv2.MinAreaRect(contour).Size;
            double longSide = Math.Max(size.Width, size.Height);
            double shortSide = Math.Min(size.Width, size.Height);
            return shortSide > 0 ? longSide / shortSide : 1;
        }

        /// <summary>
        /// Half the length of the closed contour.
        /// </summary>
        public static double CalcLongTrail(Point[] contour)
        {
            return Cv2.ArcLength(contour, true) / 2;
        }

        public static double DecimalFloor(double value)
        {
            return Math.Floor(value * 100) / 100;
        }

        public static double DecimalCeiling(double value)
        {
            return Math.Ceiling(value * 100) / 100;
        }
    }
}
