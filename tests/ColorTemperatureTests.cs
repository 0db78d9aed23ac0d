/*
 * Tests AdjustIntent's white-balance helpers. temp2mulxyz gives the XYZ of a white, with Y taken
 * as 1, for a temperature and preset name. ColorTemp turns channel multipliers back into a
 * temperature and green tint, XYZtoCorColorTemp returns a correlated temperature with a status
 * code, and cieCAT02 builds a 3x3 adaptation matrix. The round-trip test feeds temp2mulxyz output
 * into ColorTemp, so the two have to stay consistent.
 */
using Xunit;

namespace PaintDotNet.Adjust.Tests
{
    public class ColorTemperatureTests
    {
        [Theory]
        [InlineData(5000.0, 1.0)]
        [InlineData(3500.0, 1.2)]
        public void ColorTempRecoversTemperatureAndGreenOfDaylightMultipliers(double kelvin, double tint)
        {
            // Multipliers of the daylight white at kelvin: XYZ -> linear sRGB (D65 matrix),
            // reciprocals, G scaled by tint, normalized to green.
            double X, Z;
            AdjustIntent.temp2mulxyz(kelvin, string.Empty, out X, out Z);
            // Y is 1, so the middle matrix column enters as a bare constant. The tint scaling on g
            // is what ColorTemp must report back as green.
            double r = 3.2404542 * X - 1.5371385 - 0.4985314 * Z;
            double g = (-0.9692660 * X + 1.8760108 + 0.0415560 * Z) * tint;
            double b = 0.0556434 * X - 0.2040259 + 1.0572252 * Z;

            double temp, green;
            // g / r and g / b are the red and blue multipliers relative to green. The recovered
            // temperature must be within 3 K and the green within 0.001.
            AdjustIntent.ColorTemp(g / r, 1.0, g / b, 1.0, out temp, out green);

            Assert.InRange(temp, kelvin - 3.0, kelvin + 3.0);
            Assert.InRange(green, tint - 0.001, tint + 0.001);
        }

        [Fact]
        public void ColorTempClipsGreenToItsLowerBound()
        {
            double temp, green;
            // A large second argument drives green far down, and the result is pinned at exactly
            // 0.02 instead of going lower.
            AdjustIntent.ColorTemp(1.0, 1000.0, 1.0, 1.0, out temp, out green);
            Assert.Equal(0.02, green);
        }

        [Theory]
        [InlineData(6504.0, 0.31271, 0.32912)]
        [InlineData(10000.0, 0.27880, 0.29197)]
        // Above 25000 K the locus x drops a further 0.025 per 25000 K.
        [InlineData(50000.0, 0.21773, 0.20767)]
        public void DaylightModelHasTheDaylightLocusChromaticity(double kelvin, double x, double y)
        {
            double X, Z;
            AdjustIntent.temp2mulxyz(kelvin, string.Empty, out X, out Z);
            // With Y = 1, x = X / (X + 1 + Z) and y = 1 / (X + 1 + Z). At 6504 K these must land
            // within 0.0002 of 0.31271 and 0.32912.
            Assert.InRange(X / (X + 1.0 + Z), x - 0.0002, x + 0.0002);
            Assert.InRange(1.0 / (X + 1.0 + Z), y - 0.0002, y + 0.0002);
        }

        [Fact]
        public void TungstenPresetGivesIlluminantAWhiteNotDaylight()
        {
            double X, Z;
            AdjustIntent.temp2mulxyz(6500.0, "Tungsten", out X, out Z);
            // CIE illuminant A white: X = 1.0985, Z = 0.3558 (daylight 6500 K: 0.950, 1.089).
            Assert.InRange(X, 1.0965, 1.1005);
            Assert.InRange(Z, 0.3538, 0.3578);
        }

        [Fact]
        public void D65WhiteHasCorrelatedColourTemperatureNear6500K()
        {
            double temp;
            int rc = AdjustIntent.XYZtoCorColorTemp(0.95047, 1.0, 1.08883, out temp);
            // 0 means success. An all-zero XYZ has X + Y + Z = 0 and so no chromaticity, and the
            // call returns -1.
            Assert.Equal(0, rc);
            Assert.InRange(temp, 6480.0, 6530.0);
            Assert.Equal(-1, AdjustIntent.XYZtoCorColorTemp(0.0, 0.0, 0.0, out temp));
        }

        [Fact]
        public void Cat02HalfAdaptationMovesSourceWhiteHalfwayToFixedWhite()
        {
            double[] w = { 0.95047, 1.0, 1.08883 };
            double[] fixedWhite = { 0.9646019585, 1.0, 0.8244507152 };
            double[] m = new double[9];
            AdjustIntent.cieCAT02(w[0], w[1], w[2],
                out m[0], out m[1], out m[2],
                out m[3], out m[4], out m[5],
                out m[6], out m[7], out m[8],
                0.5);
            for (int i = 0; i < 3; i++)
            {
                // Row i of the row-major matrix is applied to the source white. At degree 0.5 the
                // result must equal the mean of the two whites to 4 decimals, e.g. X: (0.95047 +
                // 0.96460) / 2 ≈ 0.95754.
                double adapted = m[3 * i] * w[0] + m[3 * i + 1] * w[1] + m[3 * i + 2] * w[2];
                Assert.Equal((w[i] + fixedWhite[i]) / 2.0, adapted, 4);
            }
        }
    }
}
