using System;
using System.Collections.Generic;
using OpenCvSharp;
using PaintDotNet.Adjust;
using PaintDotNet.Base;

namespace AdjustExample
{
    /// <summary>
    /// Draws a small test picture, runs a few library jobs on it and writes each result as PNG.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Without an argument the images go to "out" under the working directory;
            // CreateDirectory leaves an existing folder as it is.
            string folder = args.Length > 0 ? args[0] : "out";
            System.IO.Directory.CreateDirectory(folder);

            Mat picture = new Mat(120, 160, MatType.CV_8UC3, new Scalar(40, 40, 40));
            Cv2.Circle(picture, new Point(55, 60), 30, new Scalar(200, 180, 60), -1);
            Cv2.Rectangle(picture, new Rect(95, 30, 45, 60), new Scalar(60, 120, 230), -1);
            Cv2.ImWrite(System.IO.Path.Combine(folder, "input.png"), picture);

            // The colour job gets a four-channel copy; the tests show it inverts B, G and R and
            // sets alpha to 255.
            Mat inverted = AdjustIntent.ReverseColorFunction(picture.CvtColor(ColorConversionCodes.BGR2BGRA));
            Cv2.ImWrite(System.IO.Path.Combine(folder, "inverted.png"), inverted);

            // Each job gets a clone, so a job that writes into its input cannot alter picture for
            // the jobs after it.
            Mat edges = EdgeDetectionIntent.ImageCanny(picture.Clone(), new List<Args>
            {
                new Args { Key = "KernelSize1", Value = 20 },
                new Args { Key = "KernelSize2", Value = 100 },
            });
            Cv2.ImWrite(System.IO.Path.Combine(folder, "canny.png"), edges);

            Mat eroded = MorphologyIntent.ImageErosion(picture.Clone(), new List<Args>
            {
                new Args { Key = "Count", Value = 5 },
                new Args { Key = "Structures", Value = PaintDotNet.Base.Enum.Structure.Ellipse },
            });
            Cv2.ImWrite(System.IO.Path.Combine(folder, "eroded.png"), eroded);

            Console.WriteLine("Wrote input.png, inverted.png, canny.png and eroded.png to " + folder);
        }
    }
}
