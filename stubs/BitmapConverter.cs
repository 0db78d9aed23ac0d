// Stand-in for OpenCvSharp.Extensions.BitmapConverter (package OpenCvSharp4.Extensions, which no
// registry here serves): only the two conversions that the library calls, copying pixels row by
// row between a Mat and a System.Drawing.Bitmap.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        /// <summary>
        /// 24bppRgb gives CV_8UC3 (BGR), 32bpp gives CV_8UC4 (BGRA), 8bppIndexed gives CV_8UC1.
        /// </summary>
        public static Mat ToMat(this Bitmap src)
        {
            MatType type;
            switch (src.PixelFormat)
            {
                case PixelFormat.Format8bppIndexed:
                    type = MatType.CV_8UC1;
                    break;
                case PixelFormat.Format24bppRgb:
                    type = MatType.CV_8UC3;
                    break;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppRgb:
                    type = MatType.CV_8UC4;
                    break;
                // This stub throws for 1bppIndexed, which the library's ToMat reads.
                default:
                    throw new NotSupportedException("Unsupported pixel format " + src.PixelFormat);
            }
            Mat dst = new Mat(src.Height, src.Width, type);
            BitmapData data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, src.PixelFormat);
            try
            {
                CopyRows(data.Scan0, data.Stride, dst.Data, (int)dst.Step(), src.Height, src.Width * dst.ElemSize());
            }
            finally
            {
                src.UnlockBits(data);
            }
            return dst;
        }

        /// <summary>
        /// CV_8UC1 gives 8bppIndexed with a grey palette, CV_8UC3 gives 24bppRgb, CV_8UC4 gives
        /// 32bppArgb.
        /// </summary>
        public static Bitmap ToBitmap(this Mat src)
        {
            PixelFormat format;
            switch (src.Channels())
            {
                case 1:
                    format = PixelFormat.Format8bppIndexed;
                    break;
                case 3:
                    format = PixelFormat.Format24bppRgb;
                    break;
                case 4:
                    format = PixelFormat.Format32bppArgb;
                    break;
                default:
                    throw new NotSupportedException("Unsupported channel count " + src.Channels());
            }
            Bitmap dst = new Bitmap(src.Width, src.Height, format);
            if (format == PixelFormat.Format8bppIndexed)
            {
                ColorPalette palette = dst.Palette;
                for (int i = 0; i < 256; i++)
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                dst.Palette = palette;
            }
            BitmapData data = dst.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.WriteOnly, format);
            try
            {
                CopyRows(src.Data, (int)src.Step(), data.Scan0, data.Stride, src.Height, src.Width * src.ElemSize());
            }
            finally
            {
                dst.UnlockBits(data);
            }
            return dst;
        }

        private static void CopyRows(IntPtr from, int fromStep, IntPtr to, int toStep, int rows, int rowBytes)
        {
            byte[] row = new byte[rowBytes];
            for (int y = 0; y < rows; y++)
            {
                Marshal.Copy(from + y * fromStep, row, 0, rowBytes);
                Marshal.Copy(row, 0, to + y * toStep, rowBytes);
            }
        }
    }
}
