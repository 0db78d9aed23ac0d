/*
 * Provides two toolsets for image work. The first is automatic levels on OpenCV Mats: each entry
 * point splits the image, builds 256-bin histograms for the first three channels and decides
 * whether the image is gray. It then asks getStartIndex for a low/high level pair and encodes that
 * pair as two-decimal offset and contrast strings. scrollMethod decodes the strings, clamps and
 * stretches each channel, then applies gamma. The second is colorimetry math: it integrates
 * blackbody, daylight or preset spectra against cie_colour_match_jd over 97 samples from 350 to
 * 830 nm. It also converts XYZ to a correlated color temperature, turns a temperature into a Y=1
 * white point, and builds a CAT02 adaptation matrix.
 */
using System;
using System.Globalization;
using OpenCvSharp;
namespace PaintDotNet.Adjust
{
    public partial class AdjustIntent {
        public static System.Drawing.Point MosaicsMoveP = new System.Drawing.Point(0, 0);

        public static Mat LastMat = null;

        public static double LastX = 0.0;
        public static double LastY = 0.0;
        private static Mat BackupMat = null;
        private static Rect LastRect = new Rect();

        /// <summary>
        /// Inverts every color channel of a four-channel image. Alpha is dropped first so the
        /// bitwise NOT touches only B, G and R. The BGR2BGRA conversion then rebuilds alpha as
        /// fully opaque rather than keeping the source alpha.
        /// </summary>
        public static Mat ReverseColorFunction(Mat src)
        {
            Mat dst = src.CvtColor(ColorConversionCodes.BGRA2BGR);
            return (~dst).ToMat().CvtColor(ColorConversionCodes.BGR2BGRA);
        }
        /// <summary>
        /// Runs one automatic-levels pass. methodType 1 clips 10% of pixels at each end, methodType
        /// 2 uses the darkest and brightest occupied bins, and any other value keeps the full
        /// 0..255 range. gamma45 selects exponent 0.45 instead of 1.00. src needs at least three
        /// channels, because indexes 0 to 2 of the split are read.
        /// </summary>
        public static Mat CalHistMethod(Mat src, int methodType, bool gamma45)
        {
            Mat[] channelMats = Cv2.Split(src);
            // Stays true only if the three channel histograms match bin for bin. In that case
            // scrollMethod processes channel 0 alone.
            bool isGray = true;
            //计算每个像素的数量
            Mat[] hists =
            {
                new Mat(),new Mat(),new Mat()
            };
            Mat[] blues = { channelMats[0] };
            Mat[] greens = { channelMats[1] };
            Mat[] reds = { channelMats[2] };
            int[] nums = { 0 };
            int[] nums2 = { 0 };
            int[] nums3 = { 0 };

            int[] histsize = { 256 };
            Rangef[] histrange = { new Rangef(0, 256) };
            Mat mask = new Mat();
            // Each call counts one channel into 256 bins covering values 0 to 255. The result is a
            // 256x1 float Mat, read later with At<float>(i).
            Cv2.CalcHist(blues, nums, mask, hists[0], 1, histsize, histrange);
            Cv2.CalcHist(greens, nums2, mask, hists[1], 1, histsize, histrange);
            Cv2.CalcHist(reds, nums3, mask, hists[2], 1, histsize, histrange);
            // Compares bins 0..255 of hists[1] and hists[2] against hists[0], and stops at the
            // first mismatch.
            for (int i = 0; i < hists[0].Rows; i++)
            {
                for (int j = hists.Length - 1; j >= 1; j--)
                {
                    if (hists[j].At<float>(i) != hists[0].At<float>(i))
                    {
                        isGray = false;
                        break;
                    }
                }
                if (!isGray)
                {
                    break;
                }
            }
            // These defaults decode in scrollMethod to lowLevel 0 and highLevel 255, so any other
            // methodType changes only the gamma.
            var offsetText = "-0.50";
            var contrastText = "1.00";
            if (methodType == 1)
            {
                Point levelRange = getStartIndex(src, hists, 100.0f, isGray);
                // Encodes the level pair as text: contrast is 256/(high-low) and offset is
                // -(low+high)/510. Example: low 10 and high 200 give "1.35" and "-0.41".
                // getStartIndex always keeps high at least low+1, so this division never has a
                // zero denominator.
                contrastText = (256.0 / (levelRange.Y - levelRange.X)).ToString("f2", CultureInfo.InvariantCulture);
                offsetText = ((0 - levelRange.X - levelRange.Y) / 510.0).ToString("f2", CultureInfo.InvariantCulture);
            }
            else if (methodType == 2)
            {
                Point levelRange = getStartIndex(src, hists, 0f, isGray);
                contrastText = (256.0 / (levelRange.Y - levelRange.X)).ToString("f2", CultureInfo.InvariantCulture);
                offsetText = ((0 - levelRange.X - levelRange.Y) / 510.0).ToString("f2", CultureInfo.InvariantCulture);
            }
            // The exponent goes through scrollMethod as a string, in the same way as the level
            // pair.
            return scrollMethod
            (
                src,
                offsetText,
                contrastText,
                gamma45 ? "0.45" : "1.00",
                isGray,
                hists
            );

        }

        /// <summary>
        /// Applies gamma 0.45 at the fixed full-range offset and contrast, so no levels are clipped.
        /// </summary>
        public static Mat Gamma45ButtonMethod(Mat src)
        {
            // The histogram and gray test repeat those in CalHistMethod. The histograms are used
            // only to choose the gray path, since the level strings passed below are fixed.
            Mat[] channelMats = src.Split();
            bool isGray = true;
            //计算每个像素的数量
            Mat[] hists =
            {
                new Mat(),new Mat(),new Mat()
            };
            Mat[] blues = { channelMats[0] };
            Mat[] greens = { channelMats[1] };
            Mat[] reds = { channelMats[2] };
            int[] nums = { 0 };
            int[] nums2 = { 0 };
            int[] nums3 = { 0 };

            int[] histsize = { 256 };
            Rangef[] histrange = { new Rangef(0, 256) };
            Mat mask = new Mat();
            Cv2.CalcHist(blues, nums, mask, hists[0], 1, histsize, histrange);
            Cv2.CalcHist(greens, nums2, mask, hists[1], 1, histsize, histrange);
            Cv2.CalcHist(reds, nums3, mask, hists[2], 1, histsize, histrange);
            for (int i = 0; i < hists[0].Rows; i++)
            {
                for (int j = hists.Length - 1; j >= 1; j--)
                {
                    if (hists[j].At<float>(i) != hists[0].At<float>(i))
                    {
                        isGray = false;
                        break;
                    }
                }
                if (!isGray)
                {
                    break;
                }
            }
            return scrollMethod
            (
                src,
                "-0.50",
                "1.00",
                "0.45",
                isGray,
                hists
            );

        }
        /// <summary>
        /// Stretches the image between its darkest and brightest occupied levels with no gamma
        /// change. A percent of 0 makes getStartRange pick the first and last non-empty bins.
        /// </summary>
        public static Mat MaxMinButtonMethod(Mat src)
        {
            Mat[] channelMats = src.Split();
            bool isGray = true;
            Mat[] hists =
            {
                new Mat(),new Mat(),new Mat()
            };
            Mat[] blues = { channelMats[0] };
            Mat[] greens = { channelMats[1] };
            Mat[] reds = { channelMats[2] };
            int[] nums = { 0 };
            int[] nums2 = { 0 };
            int[] nums3 = { 0 };

            int[] histsize = { 256 };
            Rangef[] histrange = { new Rangef(0, 256) };
            Mat mask = new Mat();
            Cv2.CalcHist(blues, nums, mask, hists[0], 1, histsize, histrange);
            Cv2.CalcHist(greens, nums2, mask, hists[1], 1, histsize, histrange);
            Cv2.CalcHist(reds, nums3, mask, hists[2], 1, histsize, histrange);
            for (int i = 0; i < hists[0].Rows; i++)
            {
                for (int j = hists.Length - 1; j >= 1; j--)
                {
                    if (hists[j].At<float>(i) != hists[0].At<float>(i))
                    {
                        isGray = false;
                        break;
                    }
                }
                if (!isGray)
                {
                    break;
                }
            }
            // In the color case the level pair spans all three channels: the lowest start and the
            // highest end found among them.
            Point levelRange = getStartIndex(src, hists, 0f, isGray);
            var contrastText = (256.0 / (levelRange.Y - levelRange.X)).ToString("f2", CultureInfo.InvariantCulture);
            var offsetText = ((0 - levelRange.X - levelRange.Y) / 510.0).ToString("f2", CultureInfo.InvariantCulture);
            return scrollMethod
            (
                src,
                offsetText,
                contrastText,
                "1.00",
                isGray,
                hists
            );
        }
        /// <summary>
        /// Same as MaxMinButtonMethod except that getStartRange is given 100 per mille. About 10%
        /// of pixels are therefore clipped at each end before the stretch.
        /// </summary>
        public static Mat BestButtonMethod(Mat src)
        {
            Mat[] channelMats = src.Split();
            bool isGray = true;
            Mat[] hists =
            {
                new Mat(),new Mat(),new Mat()
            };
            Mat[] blues = { channelMats[0] };
            Mat[] greens = { channelMats[1] };
            Mat[] reds = { channelMats[2] };
            int[] nums = { 0 };
            int[] nums2 = { 0 };
            int[] nums3 = { 0 };

            int[] histsize = { 256 };
            Rangef[] histrange = { new Rangef(0, 256) };
            Mat mask = new Mat();
            Cv2.CalcHist(blues, nums, mask, hists[0], 1, histsize, histrange);
            Cv2.CalcHist(greens, nums2, mask, hists[1], 1, histsize, histrange);
            Cv2.CalcHist(reds, nums3, mask, hists[2], 1, histsize, histrange);
            for (int i = 0; i < hists[0].Rows; i++)
            {
                for (int j = hists.Length - 1; j >= 1; j--)
                {
                    if (hists[j].At<float>(i) != hists[0].At<float>(i))
                    {
                        isGray = false;
                        break;
                    }
                }
                if (!isGray)
                {
                    break;
                }
            }
            Point levelRange = getStartIndex(src, hists, 100.0f, isGray);
            var contrastText = (256.0 / (levelRange.Y - levelRange.X)).ToString("f2", CultureInfo.InvariantCulture);
            var offsetText = ((0 - levelRange.X - levelRange.Y) / 510.0).ToString("f2", CultureInfo.InvariantCulture);
            return scrollMethod
            (
                src,
                offsetText,
                contrastText,
                "1.00",
                isGray,
                hists
            );
        }
        /// <summary>
        /// Decodes the offset and contrast strings back into a level pair. It clamps each channel
        /// to that pair, stretches the result to 0..255 and applies the gamma exponent. If the pair
        /// is empty or reversed it returns src itself, not a copy. The gray path returns a
        /// single-channel Mat built from channel 0 only.
        /// </summary>
        private static Mat scrollMethod(Mat src, string offsetText, string contrastText, string gammaText, bool isGray, Mat[] oldHists)
        {
            // The level formulas undo the encoding in the callers: 256/contrast is high-low and
            // offset*510 is -(low+high). Rounding to two decimals shifts the result a little.
            // Example: "1.35" and "-0.41" give 189.63 and -209.1, so lowLevel is (int)9.73 = 9 and
            // highLevel is (int)199.36 = 199, not 10 and 200. A contrast of 0 is replaced by 0.01
            // to avoid dividing by zero.
            var channels = Cv2.Split(src);
            //得到起始位置
            int lowLevel = (int)((0 - (256.0 / (double.Parse(contrastText, CultureInfo.InvariantCulture) == 0 ? 0.01 : double.Parse(contrastText, CultureInfo.InvariantCulture))
                                                + (double.Parse(offsetText, CultureInfo.InvariantCulture) * 510.0))) / 2.0);
            // The full-range defaults give (256+255)/2 = 255.5 here, which truncates to 255. The
            // low formula gives -0.5, which truncates to 0.
            int highLevel = (int)((256.0 / (double.Parse(contrastText, CultureInfo.InvariantCulture) == 0 ? 0.01 : double.Parse(contrastText, CultureInfo.InvariantCulture))
                                           - (double.Parse(offsetText, CultureInfo.InvariantCulture) * 510.0)) / 2.0);
            if (lowLevel >= highLevel)
            {
                return src;
            }
            Mat dst = new Mat();
            if (isGray)
            {
                // Clamping to highLevel and then to lowLevel leaves every pixel in [lowLevel,
                // highLevel]. Each step builds a constant single-channel 8-bit Mat of the
                // channel's size.
                Cv2.Min(channels[0], new Mat(channels[0].Rows, channels[0].Cols, MatType.CV_8UC1, new Scalar(highLevel)), dst);
                Cv2.Max(dst, new Mat(channels[0].Rows, channels[0].Cols, MatType.CV_8UC1, new Scalar(lowLevel)), dst);
                // MinMax maps the smallest remaining value to 0 and the largest to 255. The
                // stretch follows the clamped data's actual extremes, which can be narrower than
                // the level pair.
                Cv2.Normalize(dst, dst, 0, 255, NormTypes.MinMax);
            }
            else
            {
                // Only the first three channels are adjusted, because the loop runs over the three
                // histograms. A fourth channel from the split passes through Merge unchanged.
                for (int k = 0; k < oldHists.Length; k++)
                {
                    Cv2.Min(channels[k], new Mat(channels[k].Rows, channels[k].Cols, MatType.CV_8UC1, new Scalar(highLevel)), channels[k]);
                    Cv2.Max(channels[k], new Mat(channels[k].Rows, channels[k].Cols, MatType.CV_8UC1, new Scalar(lowLevel)), channels[k]);
                    Cv2.Normalize(channels[k], channels[k], 0, 255, NormTypes.MinMax);
                }
                Cv2.Merge(channels, dst);
            }
            // Scales 0..255 to 0..1 in double precision, so that raising to a power keeps the ends
            // fixed at 0 and 1.
            dst.ConvertTo(dst, MatType.CV_64F, 1 / 255d);
            // The exponent has a floor of 0.01, so a gamma of 0 or below cannot make it zero or
            // negative.
            Cv2.Pow(dst, Math.Max(0.01, double.Parse(gammaText, CultureInfo.InvariantCulture)), dst);
            // Scales back to 0..255 as 8-bit with saturation. With gamma 0.45, a mid value of 0.5
            // becomes 0.732, which is stored as 187.
            dst.ConvertTo(dst, MatType.CV_8U, 255);
            return dst;
        }
        /// <summary>
        /// Returns the low/high level pair for the histograms. For color images the pair from each
        /// channel is widened to cover all three. The bounds X&gt;=1, Y&lt;=254 and Y&gt;=X+1 are
        /// applied again to the combined pair.
        /// </summary>
        private static Point getStartIndex(Mat mat, Mat[] hists, float percentValue, bool isGray)
        {
            var histGray = hists[0];
            if (!isGray)
            {
                Point columns = new Point(0, histGray.Rows);
                Point column0 = getStartRange(mat, hists[0], percentValue);
                Point column1 = getStartRange(mat, hists[1], percentValue);
                Point column2 = getStartRange(mat, hists[2], percentValue);
                // Takes the smallest start and the largest end, so no channel loses more than its
                // own clipped share.
                columns.X = Math.Min(column0.X, Math.Min(column1.X, column2.X));
                columns.Y = Math.Max(column0.Y, Math.Max(column1.Y, column2.Y));
                columns.Y = Math.Min(254, columns.Y);
                columns.X = Math.Max(columns.X, 1);
                columns.Y = Math.Max(columns.X + 1, columns.Y);
                return columns;

            }
            else
            {
                // A gray image uses only the first histogram, since all three are identical.
                return getStartRange(mat, histGray, percentValue);
            }
        }
        /// <summary>
        /// Finds the first bin where the cumulative share exceeds percentValue per mille, and the
        /// first bin where it reaches 1000-percentValue. For example, percent 0 with every pixel at
        /// 128 sets X to 128 at i=128. The Y branch is skipped in that same iteration, and at i=129
        /// the share is still 1000, so Y becomes 129.
        /// </summary>
        private static Point getStartRange(Mat mat, Mat hist, float percentValue)
        {

            // Each channel histogram sums to this count, so the running share below ends near
            // 1000.
            float pixelCount = mat.Cols * mat.Rows;
            Point columns = new Point(0, hist.Rows);
            bool match1 = false;
            bool match2 = false;
            float aggPercent = 0;
            for (int i = 0; i < hist.Rows; ++i)
            {
                // Adds this bin's share of all pixels in per mille. A bin holding a quarter of the
                // image adds 250.
                aggPercent += (float)(hist.At<float>(i) / (pixelCount * 1.0)) * 1000;
                // Only the first crossing sets X. The Y check sits in an else branch, so it is not
                // tested on the bin where X is found.
                if (!match1 && aggPercent > percentValue)
                {
                    match1 = true;
                    columns.X = i;
                }
                else if (aggPercent >= (1000 - percentValue))
                {
                    match2 = true;
                    columns.Y = i;
                }
                // The loop stops once both ends are known. If the running total never reaches the
                // upper threshold, Y keeps hist.Rows (256) until it is clamped below.
                if (match1 && match2)
                {
                    break;
                }
            }
            // Keeps the pair inside 1..254 and at least one level apart. The callers divide by
            // Y-X, so that distance must never be zero. If X reaches 254 or 255, Y is pushed to
            // X+1, which can be 256.
            columns.Y = Math.Min(254, columns.Y);
            columns.X = Math.Max(columns.X, 1);
            columns.Y = Math.Max(columns.X + 1, columns.Y);
            return columns;

        }

        /// <summary>
        /// Turns a color image into one channel holding the weighted luma of B, G and R.
        /// </summary>
        public static Mat Bgr2GrayFunction(Mat src)
        {
            return src.CvtColor(ColorConversionCodes.BGR2GRAY);
        }

        /// <summary>
        /// Clamps the three parameters to fixed ranges: temperature to 1500..60000, green to
        /// 0.02..10 and equal to 0.8..1.5. For example, a temp1 of 100000 comes out as 60000.
        /// </summary>
        public static void clip(double temp1, double green1, double equal1, out double temp, out double green, out double equal)
        {
            //限制参数
            temp = Math.Max(1500.0, Math.Min(temp1, 60000.0));
            green = Math.Max(0.02, Math.Min(green1, 10.0));
            equal = Math.Max(0.8, Math.Min(equal1, 1.5));
        }

        /**
         * スペクトルデータ(等エネルギー、等間隔)とRGB側係数
         * spec_color	：	spectrum of color
         * spec_intens	：	spectrum of light source
         */
        public static void spectrum_to_color_xyz_preset(double[] spec_color, double[] spec_intens,
            out double xx, out double yy, out double zz)
        {
            int lambda_i;
            double lambda;

            // 三刺激値X
            double val_x = 0.0;
            // 三刺激値Y
            double val_y = 0.0;
            // 三刺激値Z
            double val_z = 0.0;
            // 色度・正規化係数
            double k_factor = 0.0;
            double sp_intens;

            // 刺激値X,Y,Zを求める
            lambda_i = 0;
            // Samples every 5 nm from 350 to 830 inclusive, which is 97 steps. Index 0..96 is used
            // for cie_colour_match_jd and both spectra, so each needs at least 97 entries.
            for (lambda = 350.0; lambda < 830.1; lambda_i++, lambda += 5.0)
            {
                double lightsource = get_spectral_color(lambda, spec_intens);
                double daylightPrm = get_spectral_color(lambda, spec_color);
                val_x += lightsource * cie_colour_match_jd[lambda_i][0] * daylightPrm;
                val_y += lightsource * cie_colour_match_jd[lambda_i][1] * daylightPrm;
                val_z += lightsource * cie_colour_match_jd[lambda_i][2] * daylightPrm;
            }

            // 色度・正規化係数を求める
            lambda_i = 0;
            for (lambda = 350.0; lambda < 830.1; lambda_i++, lambda += 5.0)
            {
                sp_intens = get_spectral_color(lambda, spec_intens);
                k_factor += cie_colour_match_jd[lambda_i][1] * sp_intens;
            }

            // Dividing by the light source's own Y integral makes a reflectance of 1 at every
            // wavelength give yy = 1.
            xx = val_x / k_factor;
            yy = val_y / k_factor;
            zz = val_z / k_factor;
        }

        /**
         * 黒体スペクトルを生成
         * wavelength	：	光の波長 nm
         * temperature	：	黒体の色温度 K
         * return		：	黒体スペクトル
         */
        public static double blackbody_spect(double wavelength, double temperature)
        {
            // These are the first and second radiation constants of Planck's law, in SI units
            // (W·m² and m·K).
            const double c1 = 3.7417715247e-16;
            const double c2 = 0.01438786;

            // Converts nanometres to metres so that the result matches the SI constants. The
            // result is spectral radiance at that wavelength for the given kelvin temperature.
            double wavelengthPow = wavelength * 1.0e-9;
            return c1 / Math.Pow(wavelengthPow, 5) / (Math.Exp(c2 / (wavelengthPow * temperature)) - 1.0);
        }

        /**
         * スペクトルデータ(等エネルギー、等間隔)＞刺激値
         * spec_color	：	spectrum of color
         * _temp	:	黒体の色温度
         */
        public static void spectrum_to_color_xyz_blackbody(double[] spec_color, double _temp, out double xx, out double yy, out double zz)
        {
            // Integrates a reflectance spectrum lit by a blackbody at _temp. The result is
            // returned as a color with Y fixed at 1.
            double val_x = 0.0;	// 三刺激値X
            double val_y = 0.0;	// 三刺激値Y
            double val_z = 0.0;	// 三刺激値Z
            double blackbody;

            int lambda_i = 0;
            for (double lambda = 350.0; lambda < 830.1; lambda_i++, lambda += 5.0)
            {
                // spec_color is indexed directly by step, so entry k must hold the value at 350+5k
                // nm.
                double sp_color = spec_color[lambda_i];
                blackbody = blackbody_spect(lambda, _temp);
                val_x += blackbody * cie_colour_match_jd[lambda_i][0] * sp_color;
                val_y += blackbody * cie_colour_match_jd[lambda_i][1] * sp_color;
                val_z += blackbody * cie_colour_match_jd[lambda_i][2] * sp_color;
            }

            // Dividing X and Z by Y normalizes to Y=1. A spectrum that is zero at every sample
            // makes val_y zero, and these ratios are then not finite.
            xx = val_x / val_y;
            yy = 1.0;
            zz = val_z / val_y;
        }
        /// <summary>
        /// Gives the chromaticity of a blackbody light itself, with no reflectance, as fractions of
        /// X+Y+Z.
        /// </summary>
        public static void spectrum_to_xyz_blackbody(double _temp, out double x, out double y, out double z)
        {
            double val_x = 0.0;
            double val_y = 0.0;
            double val_z = 0.0;

            int lambda_i = 0;
            for (double lambda = 350.0; lambda < 830.1; lambda_i++, lambda += 5.0)
            {
                double blackbody = blackbody_spect(lambda, _temp);
                val_x += blackbody * cie_colour_match_jd[lambda_i][0];
                val_y += blackbody * cie_colour_match_jd[lambda_i][1];
                val_z += blackbody * cie_colour_match_jd[lambda_i][2];
            }

            // Because of this division x, y and z sum to 1. temp2mulxyz relies on that when it
            // uses 1-x-y as z.
            double balance = val_x + val_y + val_z;

            x = val_x / balance;
            y = val_y / balance;
            z = val_z / balance;
        }

        /// <summary>
        /// Like the blackbody version, but the light is a CIE daylight spectrum built from the two
        /// daylight coefficients. The result again has Y fixed at 1.
        /// </summary>
        public static void spectrum_to_color_xyz_daylight(double[] spec_color, double _m1, double _m2, out double xx, out double yy, out double zz)
        {
            int lambda_i;
            double lambda;
            double val_x = 0.0;	// 三刺激値X
            double val_y = 0.0;	// 三刺激値Y
            double val_z = 0.0;	// 三刺激値Z
            double daylight;

            lambda_i = 0;
            for (lambda = 350.0; lambda < 830.1; lambda_i++, lambda += 5.0)
            {
                double sp_color = spec_color[lambda_i];
                daylight = daylight_spect(lambda, _m1, _m2);
                val_x += daylight * cie_colour_match_jd[lambda_i][0] * sp_color;
                val_y += daylight * cie_colour_match_jd[lambda_i][1] * sp_color;
                val_z += daylight * cie_colour_match_jd[lambda_i][2] * sp_color;
            }

            xx = val_x / val_y;
            yy = 1.0;
            zz = val_z / val_y;
        }

        /// <summary>
        /// Reads the sample for a wavelength from a table spaced 5 nm apart starting at 350 nm.
        /// Values between samples truncate to the lower one, so 357 nm reads index 1. Wavelengths
        /// below 350 give a negative index, which throws.
        /// </summary>
        public static double get_spectral_color(double wavelength, double[] array)
        {
            int index = (int)((wavelength - 350.0) / 5.0);
            return array[index];
        }

        public static void spectrum_to_xyz_preset(double[] spec_intens, out double x, out double y, out double z)
        {
            int lambda_i = 0;
            double _x = 0.0;
            double _y = 0.0;
            double _z = 0.0;

            for (double lambda = 350.0; lambda < 830.1; lambda_i++, lambda += 5.0)
            {
                double lightsource = get_spectral_color(lambda, spec_intens);
                _x += lightsource * cie_colour_match_jd[lambda_i][0];
                _y += lightsource * cie_colour_match_jd[lambda_i][1];
                _z += lightsource * cie_colour_match_jd[lambda_i][2];
            }

            // Normalizes to chromaticity, so the result depends only on the shape of the light's
            // spectrum and not on its scale.
            double balance = _x + _y + _z;

            x = _x / balance;
            y = _y / balance;
            z = _z / balance;
        }

        /**
         * 昼光スペクトルを生成
         * wavelength	: 波長
         * m1			: φ(λ)
         * m2			: S(λ)
         * return		: 昼光スペクトル
         */
        public static double daylight_spect(double wavelength, double m1, double m2)
        {
            // Three 97-entry basis tables on the same 350..830 nm grid as the other spectra. They
            // are combined linearly below.
            double[] S0 = {
 61.8, 61.65,
		 61.5, 65.15, 	  68.8, 66.1, 63.4, 64.6, 65.8, 80.3,
		 94.8, 99.8, 104.8, 105.35, 105.9, 101.35, 96.8, 105.35,
		 113.9, 119.75, 125.6, 125.55, 125.5, 123.4, 121.3, 121.3,
		 121.3, 117.4, 113.5, 113.3, 113.1, 111.95, 110.8, 108.65,
		 106.5, 107.65, 108.8, 107.05, 105.3, 104.85, 104.4, 102.2,
		 100, 98, 96, 95.55, 95.1, 92.1, 89.1, 89.8, 90.5, 90.4,
		 90.3, 89.35, 88.4, 86.2, 84, 84.55, 85.1, 83.5, 81.9, 82.25,
		 82.6, 83.75, 84.9, 83.1, 81.3, 76.6, 71.9, 73.1, 74.3, 75.35,
		 76.4, 69.85, 63.3, 67.5, 71.7, 74.35, 77, 71.1, 65.2, 56.45,
		 47.7, 58.15, 68.6, 66.8, 65, 65.5, 66, 63.5, 61, 57.15,
		 53.3, 56.1, 58.9, 60.4, 61.9
	};

            double[] S1 = {
		  41.6, 39.8,
		  38, 40.7, 43.4, 40.95, 38.5, 36.75, 35.0, 39.2,
		  43.4, 44.85, 46.3, 45.1, 43.9, 40.5, 37.1, 36.9,
		  36.7, 36.3, 35.9, 34.25, 32.6, 30.25, 27.9, 26.1,
		  24.3, 22.2, 20.1, 18.15, 16.2, 14.7, 13.2, 10.9,
		  8.60, 7.35, 6.10, 5.15, 4.20, 3.05, 1.90, .95,
		  
		  0.0, -.80, -1.6, -2.55, -3.5, -3.5, -3.5, -4.65, -5.80, -6.50,
		  -7.2, -7.9, -8.6, -9.05, -9.5, -10.2, -10.9, -10.8, -10.7, -11.35,
		  -12.0, -13.0, -14.0, -13.8, -13.6, -12.8, -12.0, -12.65, -13.3, -13.1,
		  -12.9, -11.75, -10.6, -11.1, -11.6, -11.9, -12.2, -11.2, -10.2, -9.0,
		  -7.80, -9.50, -11.2, -10.8, -10.4, -10.5, -10.6, -10.15, -9.7, -9.0, -8.30,
		  -8.8, -9.3, -9.55, -9.8
	};

            double[] S2 = {
		  6.7, 6,
		  5.3, 5.7, 6.1, 4.55, 3, 2.10, 1.20, .05,
		  -1.10, -0.80, -0.50, -0.60, -0.70, -0.95, -1.20, -1.90,
		  -2.60, -2.75, -2.90, -2.85, -2.80, -2.70, -2.60, -2.60,
		  -2.60, -2.20, -1.80, -1.65, -1.50, -1.40, -1.30, -1.25,
		  -1.20, -1.10, -1.00, -0.75, -0.50, -0.40, -0.30, -0.15,
		  
		  0.0, .10, .20, .35, .50, 1.30, 2.10, 2.65, 3.20, 3.65, 4.10,
		  4.40, 4.70, 4.90, 5.10, 5.90, 6.70, 7.00, 7.30, 7.95, 8.60,
		  9.20, 9.80, 10.00, 10.20, 9.25, 8.30, 8.95, 9.60, 9.05, 8.50,
		  7.75, 7.00, 7.30, 7.60, 7.80, 8.00, 7.35, 6.70, 5.95, 5.20,
		  6.30, 7.40, 7.10, 6.80, 6.9, 7.00, 6.70, 6.40, 5.95, 5.50,
		  5.8, 6.1, 6.3, 6.50
		};

            int lambda_i = (int)((wavelength - 350.0) / 5.0);
            // The daylight spectrum at one wavelength is S0 plus m1 times S1 plus m2 times S2. The
            // coefficients come from temp2mulxyz.
            return S0[lambda_i] + m1 * S1[lambda_i] + m2 * S2[lambda_i];
        }

        /**
         * 昼光からスペクトルデータ(等間隔)＞XYZ
         * m1			: φ(λ)
         * m2			: S(λ)
         */
        public static void spectrum_to_xyz_daylight(double _m1, double _m2, out double x, out double y, out double z)
        {
            // Returns the chromaticity of the daylight spectrum for m1 and m2, normalized so that
            // x+y+z = 1.
            int lambda_i = 0;
            double val_x = 0.0;
            double val_y = 0.0;
            double val_z = 0.0;
            double daylight = 0.0;

            for (double lambda = 350.0; lambda < 830.1; lambda_i++, lambda += 5.0)
            {
                daylight = daylight_spect(lambda, _m1, _m2);
                val_x += daylight * cie_colour_match_jd[lambda_i][0];
                val_y += daylight * cie_colour_match_jd[lambda_i][1];
                val_z += daylight * cie_colour_match_jd[lambda_i][2];
            }

            double balance = val_x + val_y + val_z;

            x = val_x / balance;
            y = val_y / balance;
            z = val_z / balance;
        }

        /**
         * ----------------------------その他ユーティリティ----------------------------
         */
        public static UVT CreateUVT(double u, double v, double t)
        {
            // Packs the three values into a new UVT. The table in XYZtoCorColorTemp uses it for
            // its (u, v, slope) rows.
            UVT rtn = new UVT();
            rtn.u = u;
            rtn.v = v;
            rtn.t = t;
            return rtn;
        }

        /**
         * XYZ＞相関色温度
         */
        public static int XYZtoCorColorTemp(double x0, double y0, double z0, out double temp)
        {
            // 31 rows, each a point (u, v) and a slope t defining one isotemperature line. Row i
            // belongs to the reciprocal temperature invT[i].
            UVT[] uvt = new UVT[]{
			CreateUVT(.18006, .26352, -.24341),
			CreateUVT(.18066, .26589, -.25479),
			CreateUVT(.18133, .26846, -.26876),
			CreateUVT(.18208, .27119, -.28539),
			CreateUVT(.18293, .27407, -.30470),
			CreateUVT(.18388, .27709, -.32675),
			CreateUVT(.18494, .28021, -.35156),
			CreateUVT(.18611, .28342, -.37915),
			CreateUVT(.18740, .28668, -.40955),
			CreateUVT(.18880, .28997, -.44278),
			CreateUVT(.19032, .29326, -.47888),
			CreateUVT(.19462, .30141, -.58204),
			CreateUVT(.19962, .30921, -.70471),
			CreateUVT(.20525, .31647, -.84901),
			CreateUVT(.21142, .32312, -1.0182),
			CreateUVT(.21807, .32909, -1.2168),
			CreateUVT(.22511, .33439, -1.4512),
			CreateUVT(.23247, .33904, -1.7298),
			CreateUVT(.24010, .34308, -2.0637),
			CreateUVT(.24792, .34655, -2.4681),	
			
			CreateUVT(.25591, .34951, -2.9641),
			CreateUVT(.26400, .35200, -3.5814),
			CreateUVT(.27218, .35407, -4.3633),
			CreateUVT(.28039, .35577, -5.3762),
			CreateUVT(.28863, .35714, -6.7262),
			CreateUVT(.29685, .35823, -8.5955),
			CreateUVT(.30505, .35907, -11.324),
			CreateUVT(.31320, .35968,-15.628),
			CreateUVT(.32129, .36011, -23.325),
			CreateUVT(.32931, .36038, -40.770),
			CreateUVT(.33724, .36051, -116.45)
		};

            // Reciprocal temperatures in 1/K, one for each uvt row. The kelvin result is 1 over a
            // value interpolated between two neighbours.
            double[] invT = new double[] { Double.Epsilon, 10.0e-6, 20.0e-6, 30.0e-6, 40.0e-6, 50.0e-6,
		  60.0e-6, 70.0e-6, 80.0e-6, 90.0e-6, 100.0e-6, 125.0e-6,
		  150.0e-6, 175.0e-6, 200.0e-6, 225.0e-6, 250.0e-6,
		  275.0e-6, 300.0e-6, 325.0e-6, 350.0e-6, 375.0e-6,
		  400.0e-6, 425.0e-6, 450.0e-6, 475.0e-6,
		  500.0e-6, 525.0e-6, 550.0e-6, 575.0e-6,600.0e-6
	    };

            double u, v;	// uv
            double t_prev = 0.0;
            double dt;

            double tmp = 0.0;
            int i;

            // Input near black has no chromaticity, so the method reports failure with -1 and a
            // temperature of 0.
            if (x0 < 1.0e-20 && y0 < 1.0e-20 && z0 < 1.0e-20)
            {
                temp = 0.0;
                return -1;
            }

            // CIE 1960 uv coordinates of the input, computed with the denominator X+15Y+3Z.
            u = 4.0 * x0 / (x0 + 15.0 * y0 + 3.0 * z0);
            v = 6.0 * y0 / (x0 + 15.0 * y0 + 3.0 * z0);

            for (i = 0; i < 31; i++)
            {
                // Signed offset of the point from line i, measured in v. Its sign says which side
                // of that line the point lies on.
                tmp = v - uvt[i].v - uvt[i].t * (u - uvt[i].u);
                // Stops at the first sign change between neighbouring rows, which means the point
                // lies between lines i-1 and i. Row 0 only seeds t_prev.
                if ((i > 0) && ((tmp < 0.0 && t_prev >= 0.0) || (tmp >= 0.0 && t_prev < 0.0))) break;
                t_prev = tmp;
            }

            // No sign change across all 31 lines means the point is outside the table's span, so
            // the method fails with -1.
            if (i == 31)
            {
                temp = 0.0;
                return -1;
            }

            // Dividing by sqrt(1+t²) turns each vertical offset into a perpendicular distance, so
            // the two distances can be compared.
            tmp /= Math.Sqrt(1 + uvt[i].t * uvt[i].t);
            t_prev /= Math.Sqrt(1 + uvt[i - 1].t * uvt[i - 1].t);
            // dt is the fraction of the way from line i-1 to line i. For example, distances 0.002
            // and -0.001 give 0.667.
            dt = t_prev / (t_prev - tmp);
            // Interpolates in reciprocal temperature and inverts. Continuing the example at i=5:
            // 40e-6 + 0.667 × 10e-6 = 46.67e-6, which gives about 21429 K.
            dt = 1.0 / intp(dt, invT[i], invT[i - 1]);
            temp = dt;
            return 0;
        }

        /**
         * ----------------------------------------------------------------------
         * 相関色温度＞反射刺激値
         * ----------------------------------------------------------------------
         */
        public static void temp2mulxyz(
            double temp, string method1,
            out double Xxyz,
            out double Zxyz)
        {
            // Produces the white point for a temperature, or for a named preset, as X and Z with Y
            // = 1.
            double x, y, z;

            // A name found in spectMap takes priority, and temp is then ignored. Any other name
            // uses the daylight formulas.
            if (spectMap.ContainsKey(method1))
            {
                spectrum_to_xyz_preset(spectMap[method1], out x, out y, out z);
            }
            else
            {
                /**
                 * 色温度[K] ＞ 相関色温度[M:K^-1]
                 */
                double M;
                // M is the daylight x chromaticity, computed as a cubic in 1/temp. One set of
                // coefficients applies up to 7000 K and another up to 25000 K.
                if (temp <= 7000.0)
                {
                    M = -4.6070e9 / (temp * temp * temp) + 2.9678e6 / (temp * temp) + 99.11 / temp + 0.244063;
                }
                else if (temp <= 25000.0)
                {
                    M = -2.0064e09 / (temp * temp * temp) + 1.9018e6 / (temp * temp) + 247.48 / temp + 0.23704;
                }
                else
                {
                    // Above 25000 K the upper cubic is reused and x is lowered by 0.025 for every
                    // further 25000 K.
                    M = -2.0064e09 / (temp * temp * temp) + 1.9018e6 / (temp * temp) + 247.48 / temp + 0.23704 - (temp - 25000.0) / 25000.0 * 0.025;
                }

                // x_d is the daylight y from the quadratic in x, and y_d is the shared denominator
                // for the two basis coefficients.
                double x_d = -3.000 * M * M + 2.870 * M - 0.275;
                double y_d = 0.0241 + 0.2562 * M - 0.734 * x_d;
                // m1 and m2 weight S1 and S2 in daylight_spect.
                double m1 = (-1.3515 - 1.7703 * M + 5.9114 * x_d) / y_d;
                double m2 = (0.0300 - 31.4424 * M + 30.0717 * x_d) / y_d;
                spectrum_to_xyz_daylight(m1, m2, out x, out y, out z);
            }

            // Scales the chromaticity to Y = 1. For x = 0.3127 and y = 0.3290 this gives X =
            // 0.9505.
            Xxyz = x / y;		// Normalize by setting Y=1
            // z is taken as 1-x-y because both spectrum functions return x+y+z = 1. Continuing the
            // example, Z = 0.3583/0.3290 = 1.0891.
            Zxyz = (1.0 - x - y) / y;
        }

        /// <summary>
        /// Linear interpolation from c to b: a of 0 gives c, a of 1 gives b, and 0.5 gives the
        /// midpoint.
        /// </summary>
        public static double intp(double a, double b, double c)
        {
            return a * (b - c) + c;
        }

        /**
         * color adaptation method CIECAT02
         */
        public static void cieCAT02(double Xw, double Yw, double Zw,
            out double CAM02BB00, out double CAM02BB01, out double CAM02BB02,
            out double CAM02BB10, out double CAM02BB11, out double CAM02BB12,
            out double CAM02BB20, out double CAM02BB21, out double CAM02BB22,
            double adap)
        {
            // white is the fixed destination white, and (Xw, Yw, Zw) is the source white. The
            // matrix built below maps the source to the destination.
            double[] white = { 0.9646019585, 1.0, 0.8244507152 };
            double[] rgbw = new double[3], rgbwc = new double[3];
            // m1 is the CAT02 XYZ-to-cone matrix and m1r is its inverse. They are used as the
            // outer pair of the product.
            double[][] m1 = new double[][]{
			new double[]{ 0.7328, 0.4296, -0.1624},
			new double[]{-0.7036, 1.6975,  0.0061},
			new double[]{ 0.0030, 0.0136,  0.9834}
		};
            double[][] m1r = new double[][]{
			new double[]{1.09612382083551, -0.278869000218287, 0.182745179382773},
			new double[]{0.454369041975359, 0.4735331543070412, 0.0720978037172291},
			new double[]{-0.009627608738442936, -0.00569803121611342, 1.01532563995454}
		};
            double[][] rgbd = new double[][]{
			new double[3],
			new double[3],
			new double[3]
		};
            double[][] mat1 = new double[][]{
			new double[3],
			new double[3],
			new double[3]
		};
            double[][] mat2 = new double[][]{
			new double[3],
			new double[3],
			new double[3]
		};
            double[][] CAT02BB = new double[][]{
			new double[3],
			new double[3],
			new double[3]
		};
            /*
             * adaptation rate a (0.0 < a <= 1.0)
             * adap=1.0 : complete adaptation / adap=0.0 : no adaptation
             */
            double a = adap;

            // Cone responses of the destination white.
            rgbw[0] = m1[0][0] * white[0] + m1[0][1] * white[1] + m1[0][2] * white[2];
            rgbw[1] = m1[1][0] * white[0] + m1[1][1] * white[1] + m1[1][2] * white[2];
            rgbw[2] = m1[2][0] * white[0] + m1[2][1] * white[1] + m1[2][2] * white[2];

            //Creating von Kries diagonal coefficient matrix rgbd[][]
            rgbwc[0] = m1[0][0] * Xw + m1[0][1] * Yw + m1[0][2] * Zw;
            rgbwc[1] = m1[1][0] * Xw + m1[1][1] * Yw + m1[1][2] * Zw;
            rgbwc[2] = m1[2][0] * Xw + m1[2][1] * Yw + m1[2][2] * Zw;

            // Only the diagonal is filled, and the other entries stay 0 from allocation. A zero
            // cone response for the source white makes its entry infinite.
            rgbd[0][0] = 1.0 / rgbwc[0];
            rgbd[1][1] = 1.0 / rgbwc[1];
            rgbd[2][2] = 1.0 / rgbwc[2];

            //[Mcat]^-1[Dcat][Mcat]
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Because rgbd is diagonal, multiplying by it reduces to scaling row i of m1.
                    mat1[i][j] = rgbd[i][i] * m1[i][j];
                }
            }

            //adaptation
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Scaling by the destination cone response completes the per-cone gain
                    // rgbw/rgbwc.
                    mat2[i][j] = rgbw[i] * mat1[i][j];
                }
            }

            //[Mcat]-1*[Dcat][Mcat]*[Mcat]
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        // Adds to the zero-initialized CAT02BB, giving m1r × diag(rgbw/rgbwc) ×
                        // m1. When the source white equals the destination white, every gain is 1
                        // and the matrix is nearly the identity.
                        CAT02BB[i][j] = CAT02BB[i][j] + m1r[i][k] * mat2[k][j];
                    }
                }
            }
            // Blends the full adaptation with the identity: diagonal entries move from 1 toward
            // their adapted value by a, and off-diagonal entries move from 0. With a = 0 the
            // result is the identity, and with a = 1 it is full adaptation.
            CAT02BB[1][1] = (CAT02BB[1][1] - 1.0) * a + 1.0; //Use the degree of adaptationfactor.
            CAT02BB[0][0] = (CAT02BB[0][0] - 1.0) * a + 1.0;
            CAT02BB[2][2] = (CAT02BB[2][2] - 1.0) * a + 1.0;
            CAT02BB[0][1] = CAT02BB[0][1] * a;
            CAT02BB[0][2] = CAT02BB[0][2] * a;
            CAT02BB[1][0] = CAT02BB[1][0] * a;
            CAT02BB[1][2] = CAT02BB[1][2] * a;
            CAT02BB[2][0] = CAT02BB[2][0] * a;
            CAT02BB[2][1] = CAT02BB[2][1] * a;

            CAM02BB00 = CAT02BB[0][0];
            CAM02BB01 = CAT02BB[0][1];
            CAM02BB02 = CAT02BB[0][2];
            CAM02BB10 = CAT02BB[1][0];
            CAM02BB11 = CAT02BB[1][1];
            CAM02BB12 = CAT02BB[1][2];
            CAM02BB20 = CAT02BB[2][0];
            CAM02BB21 = CAT02BB[2][1];
            CAM02BB22 = CAT02BB[2][2];
        }


        /**
         * mulr, mulg, mulb	: 補正係数
         * temp		: 色温度
         */
        public static void ColorTemp(double mulr, double mulg, double mulb, double e, out double temp, out double green)
        {
            // The static localEqual keeps e after this call returns, so later code that reads it
            // sees the most recent value.
            localEqual = e;
            mul2temp(mulr, mulg, mulb, localEqual, out temp, out green);
        }
    }
}
