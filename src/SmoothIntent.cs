/*
 * Smooths an OpenCV Mat with one of seven filters chosen by method. Each method starts from
 * defaults and overrides them from matching keys in the Args list, parsing each value from its
 * string form. Unknown keys are ignored, and a value that does not parse throws. Most methods
 * filter the input in place and return that same Mat. LowPassFiltering returns a new copy, and
 * BilateralFiltering returns a new Mat after converting the input in place.
 */
using OpenCvSharp;
using OpenCvSharp.XImgProc;
using PaintDotNet.Base;
using System.Collections.Generic; 

namespace PaintDotNet.Adjust
{
    public class SmoothIntent
    {
        public static Mat SigemaFunction(Mat mat, List<Args> lists)
        {
            int KernelSize = 1;
            double Sigma = 25.5;
            foreach (Args args in lists)
            {
                switch (args.Key)
                {
                    case "KernelSize":
                        KernelSize = int.Parse(args.Value.ToString());
                        break;
                    case "Sigma":
                        Sigma = double.Parse(args.Value.ToString());
                        break;
                } 
            } 
            // The weighted median filter is run on three channels only. BGR2BGRA afterwards adds
            // an opaque alpha channel, so the original alpha values are lost.
            bool hadAlpha = false;
            if (mat.Channels() == 4)
            {
                Cv2.CvtColor(mat, mat, ColorConversionCodes.BGRA2BGR);
                hadAlpha = true;
			}
            // The image is passed as its own guide, so each neighbour's weight comes from its
            // colour distance to the centre pixel. Sigma sets how fast that weight falls off.
            CvXImgProc.WeightedMedianFilter(mat, mat, mat, KernelSize, Sigma, WMFWeightType.EXP);
            if (hadAlpha)
            {
                Cv2.CvtColor(mat, mat, ColorConversionCodes.BGR2BGRA);
			} 
            return mat;
        }
		public static Mat GaussianFiltering(Mat mat, List<Args> lists)
		{
			double SigmaX = 2;
            double SigmaY = 0;
			foreach (Args args in lists)
			{
				switch (args.Key)
				{
					case "SigmaX":
						SigmaX = double.Parse(args.Value.ToString());
						break;
					case "SigmaY":
						SigmaY = double.Parse(args.Value.ToString());
						break;
				}
			}
			// With size (0, 0), OpenCV derives the kernel size from the sigmas. A SigmaY of 0
			// means SigmaX is used for both axes.
			Cv2.GaussianBlur(mat, mat, new Size(0, 0), SigmaX, SigmaY);

			return mat;
		}
		public static Mat LowPassFiltering(Mat mat, List<Args> lists)
        {
			int KernelSizeX = 3;
			int KernelSizeY = 3;
			int Count = 1;
            foreach (Args args in lists)
			{
				switch (args.Key)
				{
					case "KernelSizeX":
						KernelSizeX = int.Parse(args.Value.ToString());
						break;
					case "KernelSizeY":
						KernelSizeY = int.Parse(args.Value.ToString());
						break;
					case "Count":
						Count = int.Parse(args.Value.ToString());
						break;
				}
			}
			// Each kernel size is also used as its sigma. For example, 3 gives a 3-tap kernel with
			// sigma 3, which is close to a plain average.
			var kernelX = Cv2.GetGaussianKernel(KernelSizeX, KernelSizeX);
			var kernelY = Cv2.GetGaussianKernel(KernelSizeY, KernelSizeY);

			var result = new Mat();
            // Filtering a copy leaves the input untouched. Count passes are applied, so a Count of
            // 0 returns an unchanged copy.
            mat.CopyTo(result);
			for (int i = 0; i < Count; i++)
			{
				Cv2.SepFilter2D(result, result, mat.Type(), kernelX, kernelY, new Point(-1, -1), 0);
			}
			return result;
		}		
		public static Mat MedianFiltering(Mat mat, List<Args> lists)
        {
			int KernelSize = 3;

            foreach (Args args in lists)
			{
				switch (args.Key)
				{
					case "KernelSize":
						KernelSize = int.Parse(args.Value.ToString());
						break;
				} 
			} 
			// OpenCV requires an odd kernel size greater than 1 here.
			Cv2.MedianBlur(mat, mat, KernelSize);
			 return mat;
		}
		public static Mat GaussianBlur(Mat mat, List<Args> lists)
		{
			int KernelSize = 11;

			foreach (Args args in lists)
			{
				switch (args.Key)
				{
					case "KernelSize":
						KernelSize = int.Parse(args.Value.ToString());
						break;
				}
			}
			// The kernel size must be odd and positive. Sigmas of 0 are derived from the kernel
			// size.
			Cv2.GaussianBlur(mat, mat, new Size(KernelSize, KernelSize), 0, 0);
			return mat;
		}
		public static Mat BilateralFiltering(Mat mat, List<Args> lists)
        {
            Mat dst = new Mat();
            int Diameter = 0;
            double SigmaColor = 0;
            double SigmaSpace = 0;

			foreach (Args args in lists)
			{
				switch (args.Key)
				{
					case "Diameter":
						Diameter = int.Parse(args.Value.ToString());
						break;
					case "SigmaColor":
                        // The sigmas are parsed as integers, so a fractional value such as "75.5"
                        // throws.
                        SigmaColor = int.Parse(args.Value.ToString());
						break;
					case "SigmaSpace":
						SigmaSpace = int.Parse(args.Value.ToString());
						break;
				}
			}
			// The conversion assumes four input channels, and the returned image has three. A
			// Diameter of 0 lets OpenCV compute the diameter from SigmaSpace.
			Cv2.CvtColor(mat, mat, ColorConversionCodes.BGRA2BGR);
			Cv2.BilateralFilter(mat, dst, Diameter, SigmaColor, SigmaSpace);

            return dst;
        }
        public static Mat WaveletDenoising(Mat mat, List<Args> lists)
        {
			int KernelSize = 3; 
			foreach (Args args in lists)
			{
				switch (args.Key)
				{
					case "KernelSize":
						KernelSize = int.Parse(args.Value.ToString());
						break;
				}
			}
			// Replaces each pixel with the mean of its KernelSize × KernelSize box.
			Cv2.Blur(mat, mat, new Size(KernelSize, KernelSize));
			return mat;
		}
	}
}
