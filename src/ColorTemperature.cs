using System.Collections.Generic;

namespace PaintDotNet.Adjust
{
    public partial class AdjustIntent
    {
        /// <summary>
        /// CIE 1931 2° standard observer colour-matching functions x̄, ȳ, z̄, one row [x, y, z]
        /// per 5 nm from 350 to 830 nm (97 rows, row i at 350 + 5i nm). The standard table
        /// starts at 360 nm, so 350 and 355 nm are 0; z̄ is 0 from 650 nm on.
        /// </summary>
        private static readonly double[][] cie_colour_match_jd = new double[][]
        {
            new double[] { 0.0, 0.0, 0.0 }, // 350 nm
            new double[] { 0.0, 0.0, 0.0 }, // 355 nm
            new double[] { 0.0001299, 0.000003917, 0.0006061 }, // 360 nm
            new double[] { 0.0002321, 0.000006965, 0.001086 }, // 365 nm
            new double[] { 0.0004149, 0.00001239, 0.001946 }, // 370 nm
            new double[] { 0.0007416, 0.00002202, 0.003486 }, // 375 nm
            new double[] { 0.001368, 0.000039, 0.00645 }, // 380 nm
            new double[] { 0.002236, 0.000064, 0.01055 }, // 385 nm
            new double[] { 0.004243, 0.00012, 0.02005 }, // 390 nm
            new double[] { 0.00765, 0.000217, 0.03621 }, // 395 nm
            new double[] { 0.01431, 0.000396, 0.06785 }, // 400 nm
            new double[] { 0.02319, 0.00064, 0.1102 }, // 405 nm
            new double[] { 0.04351, 0.00121, 0.2074 }, // 410 nm
            new double[] { 0.07763, 0.00218, 0.3713 }, // 415 nm
            new double[] { 0.13438, 0.004, 0.6456 }, // 420 nm
            new double[] { 0.21477, 0.0073, 1.0390501 }, // 425 nm
            new double[] { 0.2839, 0.0116, 1.3856 }, // 430 nm
            new double[] { 0.3285, 0.01684, 1.62296 }, // 435 nm
            new double[] { 0.34828, 0.023, 1.74706 }, // 440 nm
            new double[] { 0.34806, 0.0298, 1.7826 }, // 445 nm
            new double[] { 0.3362, 0.038, 1.77211 }, // 450 nm
            new double[] { 0.3187, 0.048, 1.7441 }, // 455 nm
            new double[] { 0.2908, 0.06, 1.6692 }, // 460 nm
            new double[] { 0.2511, 0.0739, 1.5281 }, // 465 nm
            new double[] { 0.19536, 0.09098, 1.28764 }, // 470 nm
            new double[] { 0.1421, 0.1126, 1.0419 }, // 475 nm
            new double[] { 0.09564, 0.13902, 0.8129501 }, // 480 nm
            new double[] { 0.05795001, 0.1693, 0.6162 }, // 485 nm
            new double[] { 0.03201, 0.20802, 0.46518 }, // 490 nm
            new double[] { 0.0147, 0.2586, 0.3533 }, // 495 nm
            new double[] { 0.0049, 0.323, 0.272 }, // 500 nm
            new double[] { 0.0024, 0.4073, 0.2123 }, // 505 nm
            new double[] { 0.0093, 0.503, 0.1582 }, // 510 nm
            new double[] { 0.0291, 0.6082, 0.1117 }, // 515 nm
            new double[] { 0.06327, 0.71, 0.07825 }, // 520 nm
            new double[] { 0.1096, 0.7932, 0.05725001 }, // 525 nm
            new double[] { 0.1655, 0.862, 0.04216 }, // 530 nm
            new double[] { 0.2257499, 0.9148501, 0.02984 }, // 535 nm
            new double[] { 0.2904, 0.954, 0.0203 }, // 540 nm
            new double[] { 0.3597, 0.9803, 0.0134 }, // 545 nm
            new double[] { 0.4334499, 0.9949501, 0.008749999 }, // 550 nm
            new double[] { 0.5120501, 1, 0.005749999 }, // 555 nm
            new double[] { 0.5945, 0.995, 0.0039 }, // 560 nm
            new double[] { 0.6784, 0.9786, 0.002749999 }, // 565 nm
            new double[] { 0.7621, 0.952, 0.0021 }, // 570 nm
            new double[] { 0.8425, 0.9154, 0.0018 }, // 575 nm
            new double[] { 0.9163, 0.87, 0.001650001 }, // 580 nm
            new double[] { 0.9786, 0.8163, 0.0014 }, // 585 nm
            new double[] { 1.0263, 0.757, 0.0011 }, // 590 nm
            new double[] { 1.0567, 0.6949, 0.001 }, // 595 nm
            new double[] { 1.0622, 0.631, 0.0008 }, // 600 nm
            new double[] { 1.0456, 0.5668, 0.0006 }, // 605 nm
            new double[] { 1.0026, 0.503, 0.00034 }, // 610 nm
            new double[] { 0.9384, 0.4412, 0.00024 }, // 615 nm
            new double[] { 0.8544499, 0.381, 0.00019 }, // 620 nm
            new double[] { 0.7514, 0.321, 0.0001 }, // 625 nm
            new double[] { 0.6424, 0.265, 0.00005 }, // 630 nm
            new double[] { 0.5419, 0.217, 0.00003 }, // 635 nm
            new double[] { 0.4479, 0.175, 0.00002 }, // 640 nm
            new double[] { 0.3608, 0.1382, 0.00001 }, // 645 nm
            new double[] { 0.2835, 0.107, 0.0 }, // 650 nm
            new double[] { 0.2187, 0.0816, 0.0 }, // 655 nm
            new double[] { 0.1649, 0.061, 0.0 }, // 660 nm
            new double[] { 0.1212, 0.04458, 0.0 }, // 665 nm
            new double[] { 0.0874, 0.032, 0.0 }, // 670 nm
            new double[] { 0.0636, 0.0232, 0.0 }, // 675 nm
            new double[] { 0.04677, 0.017, 0.0 }, // 680 nm
            new double[] { 0.0329, 0.01192, 0.0 }, // 685 nm
            new double[] { 0.0227, 0.00821, 0.0 }, // 690 nm
            new double[] { 0.01584, 0.005723, 0.0 }, // 695 nm
            new double[] { 0.01135916, 0.004102, 0.0 }, // 700 nm
            new double[] { 0.008110916, 0.002929, 0.0 }, // 705 nm
            new double[] { 0.005790346, 0.002091, 0.0 }, // 710 nm
            new double[] { 0.004109457, 0.001484, 0.0 }, // 715 nm
            new double[] { 0.002899327, 0.001047, 0.0 }, // 720 nm
            new double[] { 0.00204919, 0.00074, 0.0 }, // 725 nm
            new double[] { 0.001439971, 0.00052, 0.0 }, // 730 nm
            new double[] { 0.0009999493, 0.0003611, 0.0 }, // 735 nm
            new double[] { 0.0006900786, 0.0002492, 0.0 }, // 740 nm
            new double[] { 0.0004760213, 0.0001719, 0.0 }, // 745 nm
            new double[] { 0.0003323011, 0.00012, 0.0 }, // 750 nm
            new double[] { 0.0002348261, 0.0000848, 0.0 }, // 755 nm
            new double[] { 0.0001661505, 0.00006, 0.0 }, // 760 nm
            new double[] { 0.000117413, 0.0000424, 0.0 }, // 765 nm
            new double[] { 0.00008307527, 0.00003, 0.0 }, // 770 nm
            new double[] { 0.00005870652, 0.0000212, 0.0 }, // 775 nm
            new double[] { 0.00004150994, 0.00001499, 0.0 }, // 780 nm
            new double[] { 0.00002935326, 0.0000106, 0.0 }, // 785 nm
            new double[] { 0.00002067383, 0.0000074657, 0.0 }, // 790 nm
            new double[] { 0.00001455977, 0.0000052578, 0.0 }, // 795 nm
            new double[] { 0.00001025398, 0.0000037029, 0.0 }, // 800 nm
            new double[] { 0.000007221456, 0.0000026078, 0.0 }, // 805 nm
            new double[] { 0.000005085868, 0.0000018366, 0.0 }, // 810 nm
            new double[] { 0.000003581652, 0.0000012934, 0.0 }, // 815 nm
            new double[] { 0.000002522525, 0.00000091093, 0.0 }, // 820 nm
            new double[] { 0.000001776509, 0.00000064153, 0.0 }, // 825 nm
            new double[] { 0.000001251141, 0.00000045181, 0.0 } // 830 nm
        };

        /// <summary>
        /// Preset light spectra by name, 97 samples on the same 5 nm grid: CIE daylight D65 and
        /// tungsten (CIE illuminant A, a 2856 K black body).
        /// </summary>
        private static readonly Dictionary<string, double[]> spectMap = createSpectMap();

        /// <summary>
        /// The blue/red balance factor last given to ColorTemp.
        /// </summary>
        private static double localEqual = 1.0;

        private static Dictionary<string, double[]> createSpectMap()
        {
            double[] d65 = new double[97];
            double[] tungsten = new double[97];
            for (int i = 0; i < 97; i++)
            {
                double lambda = 350.0 + 5.0 * i;
                // M1 and M2 of D65 (6504 K), rounded to three decimals as CIE does.
                d65[i] = daylight_spect(lambda, -0.295, -0.689);
                tungsten[i] = blackbody_spect(lambda, 2856.0);
            }
            return new Dictionary<string, double[]>
            {
                { "D65", d65 },
                { "Tungsten", tungsten }
            };
        }

        /**
         * 色温度＞補正係数
         * temp		: 色温度
         * green	: scales G
         * equal	: scales B against R
         */
        private static void temp2mul(double temp, double green, double equal, out double mulr, out double mulg, out double mulb)
        {
            double Xwb, Zwb;
            // The empty name is no preset, so this is the daylight model at temp.
            temp2mulxyz(temp, string.Empty, out Xwb, out Zwb);

            // White (Xwb, 1, Zwb) to linear sRGB with the D65 matrix; the multipliers are the
            // reciprocals, so only their ratios carry meaning.
            double r = 3.2404542 * Xwb - 1.5371385 - 0.4985314 * Zwb;
            double g = (-0.9692660 * Xwb + 1.8760108 + 0.0415560 * Zwb) * green;
            double b = (0.0556434 * Xwb - 0.2040259 + 1.0572252 * Zwb) * equal;
            mulr = 1.0 / r;
            mulg = 1.0 / g;
            mulb = 1.0 / b;
        }

        /**
         * 補正係数＞色温度
         * mulr, mulg, mulb	: 補正係数
         * equal	: scales B against R, as in temp2mul
         */
        private static void mul2temp(double mulr, double mulg, double mulb, double equal, out double temp, out double green)
        {
            double maxtemp = 60000.0;
            double mintemp = 1500.0;
            double tmpr, tmpg, tmpb;

            // Bisection on the blue/red ratio. Bluer light (higher temp) needs a smaller mulb/mulr,
            // so while the model's ratio is above the target the temperature must go up. Below
            // about 2300 K the daylight model stops being monotonic, so results there are rough.
            temp = (maxtemp + mintemp) / 2.0;
            while (maxtemp - mintemp > 0.01)
            {
                temp2mul(temp, 1.0, equal, out tmpr, out tmpg, out tmpb);
                if (tmpb / tmpr > mulb / mulr)
                {
                    mintemp = temp;
                }
                else
                {
                    maxtemp = temp;
                }
                temp = (maxtemp + mintemp) / 2.0;
            }

            // green is the model's green/red at green 1 over the given one.
            temp2mul(temp, 1.0, equal, out tmpr, out tmpg, out tmpb);
            green = (tmpg / tmpr) / (mulg / mulr);
            double clippedEqual;
            clip(temp, green, equal, out temp, out green, out clippedEqual);
        }
    }
}
