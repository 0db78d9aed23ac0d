// Stand-in for OpenCvSharp.ORB inside this library. The native OpenCV 4.13 of
// OpenCvSharp4.official.runtime.linux-x64 (4.13.0.20260627 and 4.13.0.20261107) finds no FAST
// 9/16 corner once non-maximum suppression is on, so the real ORB returns no key points at all.
// This one finds the same segment-test corners with AGAST OAST 9/16 on each pyramid level, keeps
// the best by Harris response with ORB's share per level, and lets the real ORB compute the
// descriptors. Angles stay 0 and the mask is not used (no caller passes one). Delete this file
// once the native FAST works again.
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace PaintDotNet.Adjust
{
    internal sealed class ORB : IDisposable
    {
        private OpenCvSharp.ORB orb;
        private int nFeatures, nLevels, edgeThreshold, patchSize, fastThreshold;
        private float scaleFactor;

        public static ORB Create(int nFeatures = 500, float scaleFactor = 1.2f, int nLevels = 8, int edgeThreshold = 31,
            int firstLevel = 0, int wtaK = 2, ORBScoreType scoreType = ORBScoreType.Harris, int patchSize = 31, int fastThreshold = 20)
        {
            return new ORB
            {
                orb = OpenCvSharp.ORB.Create(nFeatures, scaleFactor, nLevels, edgeThreshold, firstLevel, wtaK, scoreType, patchSize, fastThreshold),
                nFeatures = nFeatures,
                scaleFactor = scaleFactor,
                nLevels = nLevels,
                edgeThreshold = edgeThreshold,
                patchSize = patchSize,
                fastThreshold = fastThreshold
            };
        }

        public void DetectAndCompute(Mat image, Mat mask, out KeyPoint[] keyPoints, Mat descriptors, bool useProvidedKeypoints = false)
        {
            List<KeyPoint> found = new List<KeyPoint>();
            using (Mat gray = image.Channels() == 1 ? image.Clone()
                : image.CvtColor(image.Channels() == 4 ? ColorConversionCodes.BGRA2GRAY : ColorConversionCodes.BGR2GRAY))
            using (AgastFeatureDetector agast = AgastFeatureDetector.Create(fastThreshold, true, AgastFeatureDetector.DetectorType.OAST_9_16))
            {
                double factor = 1.0 / scaleFactor;
                double share = nFeatures * (1 - factor) / (1 - Math.Pow(factor, nLevels));
                int taken = 0;
                for (int level = 0; level < nLevels; level++)
                {
                    int wanted = level < nLevels - 1 ? (int)Math.Round(share * Math.Pow(factor, level)) : Math.Max(nFeatures - taken, 0);
                    taken += wanted;
                    double scale = Math.Pow(scaleFactor, level);
                    Size size = new Size((int)Math.Round(gray.Width / scale), (int)Math.Round(gray.Height / scale));
                    if (size.Width <= 2 * edgeThreshold || size.Height <= 2 * edgeThreshold)
                        break;
                    using (Mat layer = gray.Resize(size, 0, 0, InterpolationFlags.LinearExact))
                    using (Mat harris = new Mat())
                    {
                        Cv2.CornerHarris(layer, harris, 7, 3, 0.04);
                        found.AddRange(agast.Detect(layer)
                            .Where(k => k.Pt.X >= edgeThreshold && k.Pt.Y >= edgeThreshold
                                && k.Pt.X < size.Width - edgeThreshold && k.Pt.Y < size.Height - edgeThreshold)
                            .Select(k => new KeyPoint(new Point2f((float)(k.Pt.X * scale), (float)(k.Pt.Y * scale)),
                                (float)(patchSize * scale), 0, harris.At<float>((int)k.Pt.Y, (int)k.Pt.X), level))
                            .OrderByDescending(k => k.Response)
                            .Take(wanted));
                    }
                }
                keyPoints = found.ToArray();
                orb.Compute(gray, ref keyPoints, descriptors);
            }
        }

        public void Dispose()
        {
            orb.Dispose();
        }
    }
}
