/*
 * Builds a coloured phase layer over an image by marking matching pixels: either every pixel whose
 * three channels lie in configured ranges, or the area flood-filled from a clicked point within a
 * tolerance. Entry methods copy settings from a nested Args tree into static fields, then run an
 * extractor whose per-pixel callbacks paint matches into the shared result Mat phaseTemp1. The
 * range path then traces contours, can fill holes, can drop edge-touching or small objects, and
 * redraws the kept shapes filled or outlined. View variants also test alpha to limit matches to a
 * visible area. Shared static state means extractions must not overlap.
 */
using OpenCvSharp;
using PaintDotNet.Base;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Point = OpenCvSharp.Point;

namespace PaintDotNet.Adjust
{
    public class PhaseExtractionIntent
    {
        /// <summary>
        /// Scratch Mat. In the single paths it is the flood-fill mask, two pixels larger than the
        /// image. In WholeExtractView it is the layer of range matches before the view alpha is
        /// applied.
        /// </summary>
        private static Mat phaseTemp;

        /// <summary>
        /// Result layer in 4-channel BGRA, transparent where nothing matched. The per-pixel
        /// callbacks write into it and the extractors return it, so it must exist at the image's
        /// size before any ForEach call starts.
        /// </summary>
        private static Mat phaseTemp1;

        /// <summary>
        /// 4-channel image whose alpha the 3-channel whole-view callback reads to decide whether a
        /// pixel lies in the view.
        /// </summary>
        private static Mat viewOrigin;

        /// <summary>
        /// Image whose alpha ForeachFunctionByteForChoiseWithView reads, at image coordinates, to
        /// limit the flood-filled region to the view.
        /// </summary>
        private static Mat viewMat;

        /// <summary>
        /// Phase colour in OpenCV's BGRA order with alpha 255. It is rebuilt from phase.color on
        /// each entry call.
        /// </summary>
        private static Vec4b vec4B;

        /// <summary>
        /// All-zero BGRA, used to clear a pixel to fully transparent.
        /// </summary>
        private static Vec4b vec4BTransparent = new Vec4b { Item0 = 0, Item1 = 0, Item2 = 0, Item3 = 0 };

        private static Base.Enum.DefineObjectsParameters defineObjects = Base.Enum.DefineObjectsParameters.manual;

        private static int allowable = 0;

        private static int scopeSize = 0;

        private static Base.Enum.ContourParameters shape = Base.Enum.ContourParameters.minRect;

        private static bool deleteBoundaryObject = false;

        private static bool holeFilling = false;

        private static bool debrisRemoval = false;

        private static int debrisAreaStart = 0;

        private static int debrisAreaEnd = 0;

        /// <summary>
        /// A value of 0 runs the 4-channel range pass and 1 runs the 3-channel pass. It is 0 when
        /// the first option under wholeArg[7] is chosen.
        /// </summary>
        private static int rgborhls = 0;

        /// <summary>
        /// Inclusive per-channel bounds for the range pass: a pixel matches only when all three
        /// channels lie inside their ranges. They are truncated from doubles, so 12.9 becomes 12.
        /// </summary>
        private static int item0L;
        private static int item0R;
        private static int item1L;
        private static int item1R;
        private static int item2L;
        private static int item2R;

        /// <summary>
        /// Per-channel tolerance around the seed pixel for the flood fill; a value of 10 accepts
        /// the seed value ±10 on each channel.
        /// </summary>
        private static int deviation = 0;

        private static Base.Enum.FieldOfViewParameters targetSelection;

        private static Base.Enum.StyleParameters binaryType;

        private static Base.Enum.ProcessingParameters targetProcess;

        /// <summary>
        /// Entry point for the plain image: copies settings from lists into the static fields and
        /// runs the chosen extractor. A null phase returns src itself. If neither mode is on, the
        /// result is an empty Mat; if both are on, the single result replaces the whole one.
        /// </summary>
        public static Mat ImagePhaseExtraction(Mat src, Base.FunctionModel.PhaseModel phase, System.Drawing.Point point, List<Args> lists)
        {
            if (phase == null) return src;
            Mat newMat = new Mat();
            // Color.FromArgb splits the packed ARGB integer. The channels are stored B, G, R to
            // match OpenCV's order, and alpha is forced to 255.
            Color color = Color.FromArgb(phase.color);
            vec4B = new Vec4b { Item0 = color.B, Item1 = color.G, Item2 = color.R, Item3 = 255 };

            // The layout of lists is fixed: choiseList[0] holds whole-mode settings, choiseList[1]
            // single-mode settings and choiseList[2] the view selection. The casts throw if an
            // entry holds another type.
            List<Args> wholeArg = lists[0].choiseList[0].Lists;
            List<Args> singleArg = lists[0].choiseList[1].Lists;

            bool whole = (bool)lists[0].choiseList[0].Value;
            bool single = (bool)lists[0].choiseList[1].Value;
            targetSelection = (Base.Enum.FieldOfViewParameters)lists[0].choiseList[2].Value;
            binaryType = (Base.Enum.StyleParameters)lists[0].choiseList[0].Lists[1].Value;
            targetProcess = (Base.Enum.ProcessingParameters)lists[0].choiseList[0].Lists[2].Value;

            // Whole-mode fields are read only when whole is on; otherwise they keep the values
            // from the previous call.
            if (whole)
            {
                defineObjects = (bool)lists[0].choiseList[0].Lists.Find(a => a.Key.Equals("defineObject")).choiseList[1].Value ? Base.Enum.DefineObjectsParameters.auto : Base.Enum.DefineObjectsParameters.manual;

                allowable = (int)lists[0].choiseList[0].Lists[0].choiseList[0].Lists[0].Value;
                scopeSize = (int)lists[0].choiseList[0].Lists[0].choiseList[0].Lists[1].Value;
                shape = (Base.Enum.ContourParameters)lists[0].choiseList[0].Lists[0].choiseList[1].Lists[0].Value;

                deleteBoundaryObject = (bool)wholeArg[3].Value;
                holeFilling = (bool)wholeArg[4].Value;
                debrisRemoval = (bool)wholeArg[5].Value;
                debrisAreaStart = (int)((List<double>)lists[0].choiseList[0].Lists[6].Value)[0];
                debrisAreaEnd = (int)((List<double>)lists[0].choiseList[0].Lists[6].Value)[1];
                rgborhls = (bool)wholeArg[7].choiseList[0].Value ? 0 : 1;
                // The first range list bounds Item2 and the third bounds Item0, so the lists run
                // in reverse of the Vec channel order.
                item2L = (int)((List<double>)wholeArg[7].choiseList[0].Lists[0].Value)[0];
                item2R = (int)((List<double>)wholeArg[7].choiseList[0].Lists[0].Value)[1];
                item1L = (int)((List<double>)wholeArg[7].choiseList[0].Lists[1].Value)[0];
                item1R = (int)((List<double>)wholeArg[7].choiseList[0].Lists[1].Value)[1];
                item0L = (int)((List<double>)wholeArg[7].choiseList[0].Lists[2].Value)[0];
                item0R = (int)((List<double>)wholeArg[7].choiseList[0].Lists[2].Value)[1];
            }

            if (single)
            {
                deviation = (int)singleArg[0].Value;
            }

            if (whole)
            {
                newMat = WholeExtract(src);
            }

            if (single)
            {
                newMat = SingleExtract(src, phase.mat, point);
            }

            return newMat;
        }

        /// <summary>
        /// 计算全局一致区域
        /// </summary>
        public static unsafe Mat WholeExtract(Mat source)
        {
            List<int> deleteIndexs = new List<int>();
            // Each call starts from a fully transparent layer the size of source. The callbacks
            // paint matches into it, and each writes only its own pixel.
            phaseTemp1 = new Mat(source.Rows, source.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));

            // The 4-channel pass reads source as Vec4b, so source must be CV_8UC4. The 3-channel
            // pass reads it as Vec3b, so source must be CV_8UC3.
            if (rgborhls == 0)
            {
                source.ForEachAsVec4b(new MatForeachFunctionVec4b(ForeachFunctionByteForWhole4B));
            }
            else
            {
                source.ForEachAsVec3b(new MatForeachFunctionVec3b(ForeachFunctionByteForWhole3B));
            }

            // FindContours treats any nonzero gray value as foreground. Tree retrieval keeps the
            // full nesting, so Parent is -1 only for outermost contours. A phase colour that
            // converts to gray 0 gives no contours at all.
            Cv2.FindContours(phaseTemp1.CvtColor(ColorConversionCodes.BGR2GRAY), out Point[][] contours, out HierarchyIndex[] hierachy, RetrievalModes.Tree, ContourApproximationModes.ApproxNone);
            phaseTemp1 = HoleFilling(holeFilling, hierachy, contours, phaseTemp1);
            // Contours are found again after hole filling. Filled holes then no longer appear as
            // inner contours, and the indexes given to DeleteContours match the updated image.
            Cv2.FindContours(phaseTemp1.CvtColor(ColorConversionCodes.BGR2GRAY), out contours, out hierachy, RetrievalModes.Tree, ContourApproximationModes.ApproxNone);
            DeleteContours(deleteBoundaryObject, debrisRemoval, contours, hierachy, debrisAreaStart, debrisAreaEnd, deleteIndexs, phaseTemp1);

            // Only the contours survive this step. FillOrDrawContours starts from a blank layer,
            // so the pixel mask, including the colour used for hole filling, is replaced by the
            // redrawn shapes.
            phaseTemp1 = FillOrDrawContours(phaseTemp1, contours, deleteIndexs, binaryType, vec4B, hierachy);

            return phaseTemp1;
        }

        /// <summary>
        /// Draws every contour whose index is not in deleteIndexs onto a new transparent Mat of
        /// src's size and type. Repeated indexes do no harm because only membership is tested.
        /// </summary>
        private static Mat FillOrDrawContours(Mat src, Point[][] contours, List<int> deleteIndexs, Base.Enum.StyleParameters binaryStyle, Vec4b phaseColor, HierarchyIndex[] hierachy)
        {
            src = new Mat(src.Size(), src.Type(), new Scalar(0, 0, 0, 0));

            List<Point[]> drawContours = contours.ToList();
            if (deleteIndexs.Count > 0)
            {
                drawContours.Clear();
                for (int i = 0; i < contours.Length; i++)
                {
                    if (!deleteIndexs.Exists(a => a == i))
                    {
                        drawContours.Add(contours[i]);
                    }
                }
            }
            if (binaryStyle == Base.Enum.StyleParameters.fill)
            {
                Cv2.FillPoly(src, drawContours, new Scalar(phaseColor.Item0, phaseColor.Item1, phaseColor.Item2, 255));
            }
            else
            {
                // The outline style draws with DrawContours' default thickness of one pixel.
                Cv2.DrawContours(src, drawContours, -1, new Scalar(phaseColor.Item0, phaseColor.Item1, phaseColor.Item2, 255));
            }

            return src;
        }

        /// <summary>
        /// Range test for a 4-channel source. With extraction selected, the pixel is first cleared.
        /// It is then painted in the phase colour if Item0, Item1 and Item2 all lie within their
        /// inclusive bounds; alpha is not tested. Example: bounds 100–150 on every channel accept
        /// (120,140,100) and reject (120,151,100).
        /// </summary>
        public static unsafe void ForeachFunctionByteForWhole4B(Vec4b* t, int* position)
        {
            // position holds the row, then the column, of the current pixel.
            int row = *position;
            int col = *(position + 1);
            if (targetProcess == Base.Enum.ProcessingParameters.extraction)
            {
                phaseTemp1.Set(row, col, vec4BTransparent);
            }
            if (t->Item0 >= item0L && t->Item0 <= item0R && t->Item1 >= item1L && t->Item1 <= item1R && t->Item2 >= item2L && t->Item2 <= item2R)
            {
                phaseTemp1.Set(row, col, vec4B);
            }
        }

        /// <summary>
        /// Same test for a 3-channel source; the result is still written as 4-channel BGRA.
        /// </summary>
        public static unsafe void ForeachFunctionByteForWhole3B(Vec3b* t, int* position)
        {
            int row = *position;
            int col = *(position + 1);
            if (targetProcess == Base.Enum.ProcessingParameters.extraction)
            {
                phaseTemp1.Set(row, col, vec4BTransparent);
            }
            if (t->Item0 >= item0L && t->Item0 <= item0R && t->Item1 >= item1L && t->Item1 <= item1R && t->Item2 >= item2L && t->Item2 <= item2R)
            {
                phaseTemp1.Set(row, col, vec4B);
            }
        }



        /// <summary>
        /// 计算局部一致区域
        /// </summary>
        public static unsafe Mat SingleExtract(Mat source, Mat phase, System.Drawing.Point point)
        {
            try
            {
                // Starting from a clone of the existing phase layer lets each click add a region
                // to what is already marked. Without a layer, a blank one is used.
                if (phase == null)
                {
                    phaseTemp1 = new Mat(source.Rows, source.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
                }
                else
                {
                    phaseTemp1 = phase.Clone();
                }

                // FloodFill needs a mask two pixels wider and taller than the image. Nonzero mask
                // pixels block the fill, so the mask starts zeroed.
                phaseTemp = new Mat(source.Rows + 2, source.Cols + 2, MatType.CV_8UC1, Scalar.All(0));
                Mat copyMat = new Mat();
                source.CopyTo(copyMat);
                // source must be 4-channel for RGBA2RGB, and the remaining three channels are
                // compared with the seed. The using block disposes the intermediate copy once its
                // converted replacement has been assigned.
                using (Mat copy = copyMat) copyMat = copy.CvtColor(ColorConversionCodes.RGBA2RGB);
                Rect rect = new Rect();
                // FixedRange compares each pixel with the seed pixel rather than with its
                // neighbour, allowing ±deviation on every channel. MaskOnly leaves the image
                // unchanged and, in OpenCvSharp 4.13, writes 255 into the mask, which is why the
                // callback looks for 255.
                Cv2.FloodFill(copyMat, phaseTemp, new Point(point.X, point.Y), new Scalar(255), out rect, new Scalar(deviation, deviation, deviation), new Scalar(deviation, deviation, deviation), FloodFillFlags.Link8 | FloodFillFlags.FixedRange | FloodFillFlags.MaskOnly);
                copyMat.Dispose();
                // Outline style: the new region is first painted into phaseTemp1. Then outlines of
                // everything in the layer, earlier regions included, replace its whole content,
                // because outline is copied over phaseTemp1.
                if (binaryType == Base.Enum.StyleParameters.drawLine)
                {
                    Mat outline = new Mat(source.Rows, source.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
                    phaseTemp.ForEachAsByte(new MatForeachFunctionByte(ForeachFunctionByteForChoise));
                    Cv2.FindContours(phaseTemp1.CvtColor(ColorConversionCodes.BGRA2GRAY), out Point[][] contours, out HierarchyIndex[] hierachy, RetrievalModes.Tree, ContourApproximationModes.ApproxNone);
                    Cv2.DrawContours(outline, contours, -1, new Scalar(vec4B.Item0, vec4B.Item1, vec4B.Item2, 255));
                    outline.CopyTo(phaseTemp1);
                }
                else
                {
                    phaseTemp.ForEachAsByte(new MatForeachFunctionByte(ForeachFunctionByteForChoise));
                }
            }
            catch (Exception)
            { }
            finally
            {
                // The mask is released only after the callback that reads it has finished. Any
                // exception above is swallowed, and phaseTemp1 is returned as it stood.
                if (phaseTemp != null && !phaseTemp.IsDisposed) phaseTemp.Dispose();
            }
            return phaseTemp1;
        }

        /// <summary>
        /// Callback over the flood-fill mask. Example: for a 480×640 image the mask is 482×642.
        /// Mask pixel (1,1) paints image pixel (0,0), while mask row 0, row 481, column 0 and
        /// column 641 are skipped.
        /// </summary>
        public static unsafe void ForeachFunctionByteForChoise(byte* value, int* position)
        {
            int row = *position;
            int col = *(position + 1);
            byte b = *value;
            // Skips the 1-pixel border that exists only in the mask, then shifts by -1 to map the
            // mask pixel back to image coordinates.
            if (b == 255 && col > 0 && row > 0 && col < phaseTemp.Width - 1 && row < phaseTemp.Height - 1)
            {
                phaseTemp1.Set(row - 1, col - 1, vec4B);
            }
        }

        /// <summary>
        /// 填充孔洞
        /// </summary>
        /// <param name="holeFilling">是否进行填充</param>
        /// <param name="hierachy">外围轮廓，内部轮廓索引</param>
        /// <param name="contours">外围轮廓</param>
        /// <param name="src">源图像</param>
        private static Mat HoleFilling(bool holeFilling, HierarchyIndex[] hierachy, Point[][] contours, Mat src)
        {
            // With Tree retrieval, any contour that has a parent is nested inside another, whether
            // it bounds a hole or an object lying inside a hole. Filling each one on its own
            // paints the area it encloses. The fixed (255,0,0,255) only needs to be nonzero for
            // the next FindContours.
            if (holeFilling && hierachy != null)
            {
                List<List<Point>> listContours;
                for (int i = 0; i < hierachy.Length; i++)
                {
                    if (hierachy[i].Parent > -1)
                    {
                        listContours = new List<List<Point>>();
                        listContours.Add(contours[i].ToList());
                        Cv2.FillPoly(src, listContours, new Scalar(255, 0, 0, 255));
                    }
                }
            }
            return src;
        }

        /// <summary>
        /// 确认需要删除的子轮廓元素
        /// </summary>
        public static void DeleteContours(bool deleteBoundaryObject, bool debrisRemoval, Point[][] contours, HierarchyIndex[] hierachy, int debrisAreaStart, int debrisAreaEnd, List<int> deleteIndexs, Mat src)
        {
            // Collects the indexes of contours to drop into deleteIndexs. Nothing is drawn, and
            // src supplies only its size.
            if ((deleteBoundaryObject || debrisRemoval) && contours != null)
            {
                if (contours.Length != 0)
                {
                    for (int i = 0; i < contours.Length; i++)
                    {
                        bool removedAsDebris = false;
                        if (debrisRemoval)
                        {
                            // Debris is judged only for outermost contours, by an area inside the
                            // inclusive range, and its descendants go with it. Example: with range
                            // 0–100, an outer contour of area 100 is dropped together with its
                            // holes, while one of area 101 stays.
                            double area = Cv2.ContourArea(contours[i]);
                            if (area >= debrisAreaStart && area <= debrisAreaEnd)
                            {
                                if (hierachy[i].Parent == -1)
                                {
                                    deleteIndexs.Add(i);
                                    RecursiveFindChildContours(contours.ToList(), hierachy, i, deleteIndexs);
                                    removedAsDebris = true;
                                }
                            }
                        }
                        // removedAsDebris prevents a contour that was already removed as debris from
                        // being tested and added again for touching the edge.
                        if (deleteBoundaryObject && !removedAsDebris)
                        {
                            // A contour touches the edge when any of its points lies in row 0,
                            // column 0, the last row or the last column; in a 640-wide image, an X
                            // of 639 counts. Any contour may match here, and a child can also be
                            // added through its parent, so deleteIndexs may hold repeats.
                            for (int j = 0; j < contours[i].Length; j++)
                            {
                                if (contours[i][j].X == 0 || contours[i][j].X == src.Width - 1 || contours[i][j].Y == 0 || contours[i][j].Y == src.Height - 1)
                                {
                                    deleteIndexs.Add(i);
                                    RecursiveFindChildContours(contours.ToList(), hierachy, i, deleteIndexs);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// View entry point: reads the same settings as ImagePhaseExtraction, stores hls as viewMat
        /// and runs the view extractors. phase must not be null, because phase.color is read at
        /// once. The caller's rgb image arrives as WholeExtractView's origin parameter, and
        /// phase.mat arrives as its rgb parameter.
        /// </summary>
        public static Mat ImagePhaseExtractionWithView(Mat hls, Mat rgb, Mat origin, Base.FunctionModel.PhaseModel phase, System.Drawing.Point point, List<Args> lists)
        {
            viewMat = hls;
            Mat newMat = new Mat();
            Color color = Color.FromArgb(phase.color);
            vec4B = new Vec4b { Item0 = color.B, Item1 = color.G, Item2 = color.R, Item3 = 255 };

            List<Args> wholeArg = lists[0].choiseList[0].Lists;
            List<Args> singleArg = lists[0].choiseList[1].Lists;

            bool whole = (bool)lists[0].choiseList[0].Value;
            bool single = (bool)lists[0].choiseList[1].Value;
            targetSelection = (Base.Enum.FieldOfViewParameters)lists[0].choiseList[2].Value;
            binaryType = (Base.Enum.StyleParameters)lists[0].choiseList[0].Lists[1].Value;
            targetProcess = (Base.Enum.ProcessingParameters)lists[0].choiseList[0].Lists[2].Value;

            if (whole)
            {
                defineObjects = (bool)lists[0].choiseList[0].Lists.Find(a => a.Key.Equals("defineObject")).choiseList[1].Value ? Base.Enum.DefineObjectsParameters.auto : Base.Enum.DefineObjectsParameters.manual;

                allowable = (int)lists[0].choiseList[0].Lists[0].choiseList[0].Lists[0].Value;
                scopeSize = (int)lists[0].choiseList[0].Lists[0].choiseList[0].Lists[1].Value;
                shape = (Base.Enum.ContourParameters)lists[0].choiseList[0].Lists[0].choiseList[1].Lists[0].Value;

                deleteBoundaryObject = (bool)wholeArg[3].Value;
                holeFilling = (bool)wholeArg[4].Value;
                debrisRemoval = (bool)wholeArg[5].Value;
                debrisAreaStart = (int)((List<double>)lists[0].choiseList[0].Lists[6].Value)[0];
                debrisAreaEnd = (int)((List<double>)lists[0].choiseList[0].Lists[6].Value)[1];
                rgborhls = (bool)wholeArg[7].choiseList[0].Value ? 0 : 1;
                item2L = (int)((List<double>)wholeArg[7].choiseList[0].Lists[0].Value)[0];
                item2R = (int)((List<double>)wholeArg[7].choiseList[0].Lists[0].Value)[1];
                item1L = (int)((List<double>)wholeArg[7].choiseList[0].Lists[1].Value)[0];
                item1R = (int)((List<double>)wholeArg[7].choiseList[0].Lists[1].Value)[1];
                item0L = (int)((List<double>)wholeArg[7].choiseList[0].Lists[2].Value)[0];
                item0R = (int)((List<double>)wholeArg[7].choiseList[0].Lists[2].Value)[1];
            }
            if (single)
            {
                deviation = (int)singleArg[0].Value;
            }

            if (whole)
            {
                newMat = WholeExtractView(hls, phase.mat, rgb);
            }

            // In single mode, hls is both the image that is flooded and, through viewMat, the
            // source of view alpha, so hls must be 4-channel here.
            if (single)
            {
                newMat = SingleExtractView(hls, phase.mat, point);
            }

            return newMat;
        }


        /// <summary>
        /// 计算全局一致区域
        /// </summary>
        public static unsafe Mat WholeExtractView(Mat hls, Mat rgb, Mat origin)
        {
            List<int> deleteIndexs = new List<int>();
            // phaseTemp collects every range match, while phaseTemp1 collects only matches whose
            // view alpha is above 0. Contours of the first therefore show whole objects, and
            // contours of the second show objects clipped to the view.
            phaseTemp = new Mat(hls.Rows, hls.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
            phaseTemp1 = new Mat(hls.Rows, hls.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
            // The 3-channel callback reads view alpha from viewOrigin, so origin must be 4-channel
            // and the same size as hls.
            viewOrigin = origin;

            // The 4-channel pass tests origin's colour and its own alpha. The 3-channel pass tests
            // hls and takes alpha from viewOrigin at the same position.
            if (rgborhls == 0)
            {
                origin.ForEachAsVec4b(new MatForeachFunctionVec4b(ForeachFunctionByteForWholeWithView4B));
            }
            else
            {
                hls.ForEachAsVec3b(new MatForeachFunctionVec3b(ForeachFunctionByteForWholeWithView3B));
            }

            // originContours come from the unclipped layer. They are used only to compare each
            // clipped object with its full extent.
            Cv2.FindContours(phaseTemp.CvtColor(ColorConversionCodes.BGR2GRAY), out Point[][] originContours, out HierarchyIndex[] originHierachy, RetrievalModes.Tree, ContourApproximationModes.ApproxNone);
            Cv2.FindContours(phaseTemp1.CvtColor(ColorConversionCodes.BGR2GRAY), out Point[][] contours, out HierarchyIndex[] hierachy, RetrievalModes.Tree, ContourApproximationModes.ApproxNone);
            // Holes are filled only in the clipped layer, and then its contours are found again.
            phaseTemp1 = HoleFillingWithView(holeFilling, hierachy, contours, phaseTemp1, vec4B);
            Cv2.FindContours(phaseTemp1.CvtColor(ColorConversionCodes.BGR2GRAY), out contours, out hierachy, RetrievalModes.Tree, ContourApproximationModes.ApproxNone);
            DeleteContoursWithView(deleteBoundaryObject, debrisRemoval, contours, hierachy, debrisAreaStart, debrisAreaEnd, deleteIndexs, phaseTemp1);

            phaseTemp1 = FillOrDrawContoursWithView(holeFilling, null, contours, originContours, deleteIndexs, binaryType, vec4B, hierachy, originHierachy, targetSelection);

            return phaseTemp1;
        }

        /// <summary>
        /// 计算局部一致区域
        /// </summary>
        public static unsafe Mat SingleExtractView(Mat source, Mat phase, System.Drawing.Point point)
        {
            try
            {
                if (phase == null)
                {
                    phaseTemp1 = new Mat(source.Rows, source.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
                }
                else
                {
                    phaseTemp1 = phase.Clone();
                }
                // As in SingleExtract, the mask is two pixels larger than the image. Here source
                // is hls, which must be 4-channel both for RGBA2RGB and for the alpha read in the
                // callback.
                phaseTemp = new Mat(source.Rows + 2, source.Cols + 2, MatType.CV_8UC1, Scalar.All(0));
                Mat copyMat = new Mat();
                source.CopyTo(copyMat);
                using (Mat copy = copyMat) copyMat = copy.CvtColor(ColorConversionCodes.RGBA2RGB);
                Cv2.FloodFill(copyMat, phaseTemp, new Point(point.X, point.Y), new Scalar(255), out Rect rect, new Scalar(deviation, deviation, deviation), new Scalar(deviation, deviation, deviation), FloodFillFlags.Link8 | FloodFillFlags.FixedRange | FloodFillFlags.MaskOnly);
                copyMat.Dispose();
                // Unlike SingleExtract, there is no outline branch; flooded pixels are marked only
                // where the view is visible.
                phaseTemp.ForEachAsByte(new MatForeachFunctionByte(ForeachFunctionByteForChoiseWithView));
            }
            catch (Exception)
            { }
            finally
            {
                if (phaseTemp != null && !phaseTemp.IsDisposed) phaseTemp.Dispose();
            }
            return phaseTemp1;
        }

        /// <summary>
        /// Marks a flooded pixel only if viewMat's alpha at the matching image position is above 0.
        /// Fully transparent pixels stay unmarked even when their colour is within tolerance.
        /// </summary>
        public static unsafe void ForeachFunctionByteForChoiseWithView(byte* value, int* position)
        {
            int row = *position;
            int col = *(position + 1);
            byte b = *value;
            if (b == 255 && col > 0 && row > 0 && col < phaseTemp.Width - 1 && row < phaseTemp.Height - 1)
            {
                if(viewMat.At<Vec4b>(row - 1, col - 1).Item3 > 0) phaseTemp1.Set(row - 1, col - 1, vec4B);
            }
        }

        /// <summary>
        /// With a 4-channel origin, the pixel's own alpha decides visibility. A match always goes
        /// into phaseTemp, and into phaseTemp1 only if Item3 is above 0.
        /// </summary>
        public static unsafe void ForeachFunctionByteForWholeWithView4B(Vec4b* t, int* position)
        {
            int row = *position;
            int col = *(position + 1);
            if (targetProcess == Base.Enum.ProcessingParameters.extraction)
            {
                phaseTemp1.Set(row, col, vec4BTransparent);
            }
            if (t->Item0 >= item0L && t->Item0 <= item0R && t->Item1 >= item1L && t->Item1 <= item1R && t->Item2 >= item2L && t->Item2 <= item2R)
            {
                phaseTemp.Set(row, col, vec4B);
                if (t->Item3 > 0) phaseTemp1.Set(row, col, vec4B);
            }
        }

        /// <summary>
        /// Alpha is read from viewOrigin because a 3-channel pixel carries none.
        /// </summary>
        public static unsafe void ForeachFunctionByteForWholeWithView3B(Vec3b* t, int* position)
        {
            int row = *position;
            int col = *(position + 1);
            if (targetProcess == Base.Enum.ProcessingParameters.extraction)
            {
                phaseTemp1.Set(row, col, vec4BTransparent);
            }
            Vec4b viewPixel = viewOrigin.At<Vec4b>(row, col);
            if (t->Item0 >= item0L && t->Item0 <= item0R && t->Item1 >= item1L && t->Item1 <= item1R && t->Item2 >= item2L && t->Item2 <= item2R)
            {
                phaseTemp.Set(row, col, vec4B);
                if (viewPixel.Item3 > 0) phaseTemp1.Set(row, col, vec4B);
            }
        }

        /// <summary>
        /// 填充孔洞
        /// </summary>
        /// <param name="holeFilling">是否进行填充</param>
        /// <param name="hierachy">外围轮廓，内部轮廓索引</param>
        /// <param name="contours">外围轮廓</param>
        /// <param name="src">源图像</param>
        private static Mat HoleFillingWithView(bool holeFilling, HierarchyIndex[] hierachy, Point[][] contours, Mat src, Vec4b phaseColor)
        {
            // Same walk as HoleFilling, but it fills with the phase colour at alpha 255.
            if (holeFilling && hierachy != null)
            {
                List<List<Point>> listContours;
                for (int i = 0; i < hierachy.Length; i++)
                {
                    if (hierachy[i].Parent > -1)
                    {
                        listContours = new List<List<Point>>();
                        listContours.Add(contours[i].ToList());
                        Cv2.FillPoly(src, listContours, new Scalar(phaseColor.Item0, phaseColor.Item1, phaseColor.Item2, 255));
                    }
                }
            }
            return src;
        }

        /// <summary>
        /// 确认需要删除的子轮廓元素
        /// </summary>
        public static void DeleteContoursWithView(bool deleteBoundaryObject, bool debrisRemoval, Point[][] contours, HierarchyIndex[] hierachy, int debrisAreaStart, int debrisAreaEnd, List<int> deleteIndexs, Mat src)
        {
            // Same selection as DeleteContours, except the debris range is exclusive. With range
            // 0–100, an outer contour of area exactly 0 or 100 is kept here but dropped by
            // DeleteContours.
            if ((deleteBoundaryObject || debrisRemoval) && contours != null)
            {
                if (contours.Length != 0)
                {
                    for (int i = 0; i < contours.Length; i++)
                    {
                        bool removedAsDebris = false;
                        if (debrisRemoval)
                        {
                            double area = Cv2.ContourArea(contours[i]);
                            if (area > debrisAreaStart && area < debrisAreaEnd)
                            {
                                if (hierachy[i].Parent == -1)
                                {
                                    deleteIndexs.Add(i);
                                    RecursiveFindChildContours(contours.ToList(), hierachy, i, deleteIndexs);
                                    removedAsDebris = true;
                                }
                            }
                        }
                        if (deleteBoundaryObject && !removedAsDebris)
                        {
                            for (int j = 0; j < contours[i].Length; j++)
                            {
                                if (contours[i][j].X == 0 || contours[i][j].X == src.Width - 1 || contours[i][j].Y == 0 || contours[i][j].Y == src.Height - 1)
                                {
                                    deleteIndexs.Add(i);
                                    RecursiveFindChildContours(contours.ToList(), hierachy, i, deleteIndexs);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the contours chosen by CalcContoursByTargetSelection onto src in the phase colour,
        /// either filled or as one-pixel outlines.
        /// </summary>
        private static Mat FillOrDrawContoursWithView(bool holeFilling, Mat src, Point[][] contours, Point[][] originContours, List<int> deleteIndexs, Base.Enum.StyleParameters binaryStyle, Vec4b phaseColor, HierarchyIndex[] hierachy, HierarchyIndex[] originHierachy, Base.Enum.FieldOfViewParameters targetSelection)
        {
            // Called with null, as FillOrDrawContours is, so only the selected contours are drawn
            // onto a cleared mask.
            if (src == null) src = new Mat(phaseTemp1.Size(), phaseTemp1.Type(), new Scalar(0, 0, 0, 0));
            List<Point[]> drawContours = contours.ToList();
            drawContours = CalcContoursByTargetSelection(holeFilling, deleteIndexs, drawContours, hierachy, originContours, originHierachy, targetSelection);
            if (binaryStyle == Base.Enum.StyleParameters.fill)
            {
                Cv2.FillPoly(src, drawContours, new Scalar(phaseColor.Item0, phaseColor.Item1, phaseColor.Item2, 255));
            }
            else
            {
                Cv2.DrawContours(src, drawContours, -1, new Scalar(phaseColor.Item0, phaseColor.Item1, phaseColor.Item2, 255));
            }

            return src;
        }

        /// <summary>
        /// 计算目标视野区域
        /// </summary>
        private static List<Point[]> CalcContoursByTargetSelection(bool holeFilling, List<int> deleteIndexs, List<Point[]> drawContours, HierarchyIndex[] hierachy, Point[][] originContours, HierarchyIndex[] originHierachy, Base.Enum.FieldOfViewParameters targetSelection)
        {
            // Picks the contours to draw by view mode. Clipped objects (drawContours) are compared
            // with their unclipped versions (originContours), and deleted indexes are skipped. Any
            // other mode returns an empty list.
            List<Point[]> newContours = new List<Point[]>();
            List<Point[]> originContours2 = originContours.ToList();
            // An outermost clipped contour is kept, with all its descendants, when some unclipped
            // contour contains its first point and has exactly the same area, meaning the view did
            // not cut the object. Example: an object of area 400 clipped to 250 fails the test and
            // is dropped.
            if (targetSelection == Base.Enum.FieldOfViewParameters.insideFieldOfView)
            {
                int drawContoursC = 0;
                foreach (Point[] drawps in drawContours)
                {
                    if (deleteIndexs.Count > 0)
                    {
                        if (deleteIndexs.Exists(a => a == drawContoursC))
                        {
                            drawContoursC++;
                            continue;
                        }
                    }
                    foreach (Point[] originp in originContours2)
                    {
                        // PointPolygonTest without distance returns 1 inside, 0 on the edge and -1
                        // outside, so a point on the border also passes.
                        if (Cv2.PointPolygonTest(originp, drawps[0], false) >= 0)
                        {
                            if (Cv2.ContourArea(drawps) == Cv2.ContourArea(originp))
                            {
                                if (hierachy[drawContoursC].Parent == -1)
                                {
                                    newContours.Add(drawps);
                                    List<Point[]> child = new List<Point[]>();
                                    RecursiveFindChildContours(drawContours, hierachy, drawContoursC, child);
                                    newContours.AddRange(child);
                                }
                            }
                        }
                    }
                    drawContoursC++;
                }
            }
            else if (targetSelection == Base.Enum.FieldOfViewParameters.selectOut)
            {
                // Keeps the clipped contours themselves, dropping deleted ones and those whose
                // direct parent was deleted. With no deletions, the list is returned as is.
                if (deleteIndexs.Count > 0)
                {
                    for (int i = 0; i < drawContours.Count; i++)
                    {
                        if (!deleteIndexs.Exists(a => a == i) && !deleteIndexs.Exists(a => a == hierachy[i].Parent))
                        {
                            newContours.Add(drawContours[i]);
                        }
                    }
                }
                else
                {
                    newContours = drawContours;
                }
            }
            else if (targetSelection == Base.Enum.FieldOfViewParameters.deleteOut)
            {
                // For each outermost clipped contour, every outermost unclipped contour around its
                // first point is compared. Equal area keeps the clipped contour. A different area
                // keeps the unclipped one instead, so an object cut by the view edge is restored
                // to its full shape. The two added-index lists stop a contour from being added
                // twice when several matches occur.
                List<int> addedDrawIndexs = new List<int>();
                List<int> addedOriginIndexs = new List<int>();
                int drawContoursC = 0;
                foreach (Point[] drawps in drawContours)
                {
                    int originContoursC = 0;
                    if (deleteIndexs.Count > 0)
                    {
                        if (deleteIndexs.Exists(a => a == drawContoursC))
                        {
                            drawContoursC++;
                            continue;
                        }
                    }
                    foreach (Point[] originp in originContours2)
                    {
                        if (Cv2.PointPolygonTest(originp, drawps[0], false) >= 0 && hierachy[drawContoursC].Parent == -1)
                        {
                            if (Cv2.ContourArea(drawps) == Cv2.ContourArea(originp))
                            {
                                if (originHierachy[originContoursC].Parent == -1)
                                {
                                    if (!addedDrawIndexs.Exists(a => a == drawContoursC))
                                    {
                                        addedDrawIndexs.Add(drawContoursC);
                                        newContours.Add(drawps);
                                        // Children are skipped when holes were filled. The clipped
                                        // contours no longer have hole children, and adding the
                                        // unclipped layer's inner contours would bring back the
                                        // holes.
                                        if (!holeFilling)
                                        {
                                            List<Point[]> child = new List<Point[]>();
                                            RecursiveFindChildContours(drawContours, hierachy, drawContoursC, child);
                                            newContours.AddRange(child);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (originHierachy[originContoursC].Parent == -1)
                                {
                                    if (!addedOriginIndexs.Exists(a => a == originContoursC))
                                    {
                                        addedOriginIndexs.Add(originContoursC);
                                        newContours.Add(originp);
                                        if (!holeFilling)
                                        {
                                            List<Point[]> child = new List<Point[]>();
                                            RecursiveFindChildContours(originContours2, originHierachy, originContoursC, child);
                                            newContours.AddRange(child);
                                        }
                                    }
                                }
                            }
                        }
                        originContoursC++;
                    }
                    drawContoursC++;
                }
            }
            return newContours;
        }

        /// <summary>
        /// 获取子轮廓
        /// </summary>
        private static void RecursiveFindChildContours(List<Point[]> drawContours, HierarchyIndex[] hierachy, int position, List<Point[]> points)
        {
            // Adds every descendant of the contour at position to points, depth first. Each level
            // scans the whole hierarchy for entries whose Parent equals position, so a call costs
            // one full pass per descendant plus one. The tree produced by FindContours ensures the
            // walk ends.
            int i = 0;
            foreach (HierarchyIndex hierarchyIndex in hierachy)
            {
                if (hierarchyIndex.Parent == position)
                {
                    points.Add(drawContours[i]);
                    RecursiveFindChildContours(drawContours, hierachy, i, points);
                }
                i++;
            }
        }

        /// <summary>
        /// 获取子轮廓索引
        /// </summary>
        private static void RecursiveFindChildContours(List<Point[]> drawContours, HierarchyIndex[] hierachy, int position, List<int> points)
        {
            // Same walk, collecting indexes instead of contours. For example, an outer contour
            // with three nested holes adds their three indexes after its own.
            int i = 0;
            foreach (HierarchyIndex hierarchyIndex in hierachy)
            {
                if (hierarchyIndex.Parent == position)
                {
                    points.Add(i);
                    RecursiveFindChildContours(drawContours, hierachy, i, points);
                }
                i++;
            }
        }
    }
}
