/*
 * Turns an image into a coloured BGRA mask of pixels whose grey level falls in configured ranges,
 * then measures the blobs, balls or cracked particles in it, depending on imageType. Each public
 * ImageBinaryExtraction overload first copies its key/value settings into static fields. It then
 * calls private helpers whose per-pixel callbacks read those fields and write into shared static
 * Mats such as temp, rgb_ap and temp_ap. Measurement rows go into the shared poList, which is
 * handed back as data. A result and its label image are kept in retMat and labelMatForSel, so a
 * later call with SelPointFs set only highlights one particle. All of this state is static, so two
 * calls running at once would share it.
 */
using PaintDotNet.Base;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using PaintDotNet.Adjust;
using System.Drawing;
using Point = OpenCvSharp.Point;
using Size = OpenCvSharp.Size;

namespace PaintDotNet.Adjust
{
    /// <summary>
    /// 電池ライブラリ
    /// </summary>
    public class Battery
    {
        #region ローカル変数

        /// <summary>
        /// 特定の色のみ抜き出した状態で戻すローカル画像変数
        /// </summary>
        public static Mat temp = null;
        /// <summary>
        /// 特定の色のみ抜き出した状態で戻すローカル画像変数（ビュー用）
        /// </summary>
        public static Mat temp_view = null;
        /// <summary>
        /// ビュー（描画レイヤーの除く）ローカル画像変数
        /// </summary>
        public static Mat alpha = null;
        /// <summary>
        /// 色指定間隔（1:1つだけ抜く　2:2つだけ抜く）
        /// </summary>
        public static int colorInterval;
        /// <summary>
        /// 範囲から色取りだすための最小値1
        /// </summary>
        public static int colorOneStart;
        /// <summary>
        /// 範囲から色取りだすための最大値1
        /// </summary>
        public static int colorOneEnd;
        /// <summary>
        /// FloodFillの塗りつぶし範囲
        /// </summary>
        public static Rect rect;
        /// <summary>
        /// 点リスト
        /// </summary>
        public static List<Point> points;
        /// <summary>
        /// 色画像（アルファなし）
        /// </summary>
        public static Mat rgb_ap;
        /// <summary>
        /// アルファ画像
        /// </summary>
        public static Mat temp_ap;
        /// <summary>
        /// 範囲から色取りだすための最小値2
        /// </summary>
        public static int colorTwoStart = 0;
        /// <summary>
        /// 範囲から色取りだすための最大値2
        /// </summary>
        public static int colorTwoEnd = 0;
        /// <summary>
        /// 範囲から色取りだすための最小値3
        /// </summary>
        public static int colorThreeStart = 0;
        /// <summary>
        /// 範囲から色取りだすための最大値3
        /// </summary>
        public static int colorThreeEnd = 0;
        /// <summary>
        /// デブリ除去最小値
        /// </summary>
        public static int debrisAreaStart = 0;
        /// <summary>
        /// デブリ除去最大値
        /// </summary>
        public static int debrisAreaEnd = 0;
        /// <summary>
        /// 画像処理種類（1:鉱物　2:結晶）
        /// </summary>
        public static int imageType = 1;
        /// <summary>
        /// 識別色
        /// </summary>
        public static Vec4b vec4B = new Vec4b(255, 0, 0, 255);
        /// <summary>
        /// 白色
        /// </summary>
        public static Vec4b vec4Bw = new Vec4b(0, 0, 0, 0);
        /// <summary>
        /// パーティクルのDictionary
        /// </summary>
        public static Dictionary<int, int> keyValuePairs = new Dictionary<int, int>();
        /// <summary>
        /// パーティクルのDictionary
        /// </summary>
        public static Dictionary<int, int> keyValueSel = new Dictionary<int, int>();
        /// <summary>
        /// 総ポーラス面積
        /// </summary>
        public static int poArea = 0;
        /// <summary>
        /// In mineral mode the first circleCount entries count marked pixels per ring, with ring i
        /// covering distances in (i*CircleR, (i+1)*CircleR] from center. GrayForEachAsByte raises
        /// these counts and CommonForEachForInt32 lowers them for removed blobs. poArea and maxArea
        /// are appended afterwards, so with three rings the row reads [ring0, ring1, ring2, poArea,
        /// maxArea].
        /// </summary>
        public static List<int> poAreaList = new List<int>();
        /// <summary>
        /// ポーラスのリスト
        /// </summary>
        public static List<List<int>> poList = new List<List<int>>();
        /// <summary>
        /// ポーラスのリスト
        /// </summary>
        public static List<List<int>> poListHis = new List<List<int>>();
        /// <summary>
        /// 半径数
        /// </summary>
        public static int circleCount = 0;
        /// <summary>
        /// 最大めんせき
        /// </summary>
        public static Point[] maxContour = new Point[0];
        /// <summary>
        /// 半径
        /// </summary>
        public static int CircleR = 0;
        /// <summary>
        /// 中心点
        /// </summary>
        public static Point center = new Point();
        /// <summary>
        /// 删除的点
        /// </summary>
        public static List<PointF> delPointFs = new List<PointF>();
        /// <summary>
        /// 選択したパーティクルのindex
        /// </summary>
        public static int selPointFs = -1;
        /// <summary>
        /// 選択用ラベル画像
        /// </summary>
        public static Mat labelMatForSel = new Mat();
        /// <summary>
        /// 前回の処理結果画像
        /// </summary>
        public static Mat retMat = new Mat();
        /// <summary>
        /// 半径countの円の色
        /// </summary>
        public static List<Scalar> colorList = new List<Scalar>()
        {
            new Scalar(0, 0, 255,255), new Scalar(0, 255, 0, 255), new Scalar(0, 0, 139, 255), new Scalar(128, 0, 128, 255), new Scalar(255, 160, 122, 255)
        };
        /// <summary>
        /// 半径countの円の色
        /// </summary>
        public static List<Vec4b> vec4BList = new List<Vec4b>()
        {
            new Vec4b(0, 0, 255, 255), new Vec4b(0, 255, 0, 255), new Vec4b(0, 0, 139, 255), new Vec4b(128, 0, 128, 255), new Vec4b(255, 160, 122, 255)
        };

        /// <summary>
        /// パーティクルの輪郭点Dictionary
        /// </summary>
        public static Dictionary<int, List<Point>> particlePixles = new Dictionary<int, List<Point>>();
        /// <summary>
        /// パーティクルの最大
        /// </summary>
        public static int maxArea = 0;
        /// <summary>
        /// Row count of the last image given to a data-returning overload. The per-pixel callbacks
        /// cannot take parameters, so they read it to blank or skip the bottom band (rows past
        /// imageHight - 70 or imageHight - 140); it must be set from the same image before they
        /// run.
        /// </summary>
        public static int imageHight = 0;
        /// <summary>
        /// Column count, set only by the overload that also handles imageType 3; BallCutBottor
        /// reads it for the right margin.
        /// </summary>
        public static int imageWidth = 0;
        /// <summary>
        /// Caller-picked points for imageType 3: a blob whose eroded contour contains or touches
        /// one of them is counted as an extra ball in its quadrant.
        /// </summary>
        public static List<PointF> BallPointFs = new List<PointF>();
        /// <summary>
        /// Caller-picked points for imageType 3: any Hough circle whose radius reaches one of them
        /// is dropped from counting, drawing and the blob-near-ball test.
        /// </summary>
        public static List<PointF> CrystalPointFs = new List<PointF>();
        /// <summary>
        /// 結晶線付輪郭取得
        /// </summary>
        public static List<List<PointF>> CrystalLunkuo = new List<List<PointF>>();
        /// <summary>
        /// 蒸着作のメディアンブラーのサイズ
        /// </summary>
        public static int BlurSiaze = 15;
        /// <summary>
        /// 蒸着作のHoughCirclesの法線の閾値
        /// </summary>
        public static int param2 = 24;
        /// <summary>
        /// 蒸着作の最小のradius
        /// </summary>
        public static int minRadius = 33;
        /// <summary>
        /// 蒸着作の最大のradius
        /// </summary>
        public static int maxRadius = 52;
        /// <summary>
        /// 蒸着作の外部境界線区域
        /// </summary>
        public static int boundary = 0;
        /// <summary>
        /// Points for DrwCrackBall_New: a particle outline that strictly contains one of them is
        /// skipped and gets no row.
        /// </summary>
        public static List<PointF> CreackBallPointFs = new List<PointF>();
        /// <summary>
        /// Points that force a particle to be recorded as cracked (flag 1), with -1 in place of the
        /// crack length and width.
        /// </summary>
        public static List<PointF> CreackBallPointFsK = new List<PointF>();
        /// <summary>
        /// Points that force a particle to be recorded as uncracked (flag 0), with the same -1
        /// values as the cracked list.
        /// </summary>
        public static List<PointF> CreackBallPointFsP = new List<PointF>();
        /// <summary>
        /// Lower limit for the crystal filters on the mean rect side scaled by Micron. Sides 40 and
        /// 20 with Micron 0.01 give (40 + 20) * 0.5 * 0.01 = 0.3, which passes a limit of 0.1.
        /// </summary>
        public static double pointsize = 0.1;
        /// <summary>
        /// Factor that turns the mean of the two rect sides, in pixels, into the size compared with
        /// pointsize.
        /// </summary>
        public static double Micron = 0.01;
        /// <summary>
        /// Margin in pixels: DebrisRemoval_Cryst drops a blob whose bounding box comes closer than
        /// this to any image edge.
        /// </summary>
        public static int border = 1;
        /// <summary>
        /// Upper limit in the crystal filters on the long-to-short side ratio of a blob's
        /// minimum-area rectangle. A value of 1 admits only rectangles whose sides, after
        /// truncation to int, are equal.
        /// </summary>
        public static double HW = 1;
        /// <summary>
        /// Factor applied to the rect area (DebrisRemoval_Cryst1) or the convex hull area
        /// (DebrisRemoval_Cryst). A blob with fewer pixels than that product is dropped, so 0.8
        /// demands at least 80% fill.
        /// </summary>
        public static double AreaRatio = 1;
        /// <summary>
        /// 追加のパーティクルの輪郭Point型
        /// </summary>
        public static List<List<Point>> AddPontins = new List<List<Point>>();
        /// <summary>
        /// ラベルごとの画素点リスト
        /// </summary>
        private static List<List<Point>> AllFields = new List<List<Point>>();
        /// <summary>
        /// 判定する輪郭のPoint[型から変換したもの
        /// </summary>
        public static List<Point> Contour = new List<Point>();
        /// <summary>
        /// 判定する輪郭の判別点取得用index
        /// </summary>
        private static int hindex = -1;
        /// <summary>
        /// 白円を塗った後の全体輪郭点取得用白黒画像
        /// </summary>
        private static Mat ground = new Mat();
        /// <summary>
        /// 輪郭数のカウントロック
        /// </summary>
        private static readonly object locker = new object();

        #endregion

        #region パブリック画像処理メソッド（2値化に使用）

        /// <summary>
        /// 2値化してから汚れを取る（2値化に使用）
        /// </summary>
        /// <param name="src">ターゲット画像</param>
        /// <param name="lists">設定値リスト</param>
        /// <returns></returns>
        public static Mat ImageBinaryExtraction(Mat src, List<Args> lists, bool findContours = false)
        {
            // Every range starts at 0..0, so a scope key left out of lists matches only grey value
            // 0. circleCount is zeroed so GrayForEachAsByte skips its ring logic on this path.
            colorInterval = 1;
            colorOneStart = 0;
            colorOneEnd = 0;
            colorTwoStart = 0;
            colorTwoEnd = 0;
            colorThreeStart = 0;
            colorThreeEnd = 0;
            circleCount = 0;
            var deleteBoundaryObject = false;
            var holeFilling = false;
            var debrisRemoval = false;
            debrisAreaStart = 0;
            debrisAreaEnd = 0;
            var binaryStyle = 0;
            var phaseColor = System.Drawing.Color.Red;
            var targetSelection = 1;
            // Keys are matched exactly and unknown keys are ignored. A repeated key overwrites the
            // earlier value, and a value of the wrong type makes the cast throw
            // InvalidCastException.
            foreach (var item in lists)
            {
                switch (item.Key)
                {
                    // A bool maps true to 2 (scope2 or scope3 is tested) and false to 1 (scope1
                    // only); an int is taken as it is.
                    case "colorInterval":
                        if (item.Value is bool)
                        {
                            colorInterval = (bool)item.Value ? 2 : 1;
                        }
                        else
                        {
                            colorInterval = (int)item.Value;
                        }
                        break;
                    // Range values arrive as List<double> and are truncated: [12.7, 200.9] becomes
                    // 12..200. Both ends are inclusive in the per-pixel tests.
                    case "scope1":
                        colorOneStart = (int)((List<double>)item.Value)[0];
                        colorOneEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "scope2":
                        colorTwoStart = (int)((List<double>)item.Value)[0];
                        colorTwoEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "scope3":
                        colorThreeStart = (int)((List<double>)item.Value)[0];
                        colorThreeEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "deleteBoundaryObject":
                        deleteBoundaryObject = (bool)item.Value;
                        break;
                    case "holeFilling":
                        holeFilling = (bool)item.Value;
                        break;
                    case "debrisRemoval":
                        debrisRemoval = (bool)item.Value;
                        break;
                    case "binaryStyle":
                        binaryStyle = (int)item.Value;
                        break;
                    case "phaseColor":
                        phaseColor = System.Drawing.Color.FromArgb((int)item.Value);
                        break;
                    case "targetSelection":
                        targetSelection = (int)item.Value;
                        break;
                    // scope4 carries the debris area limits. On this path DebrisRemoval_New uses
                    // only its lower end, together with a fixed upper end of 3 pixels.
                    case "scope4":
                        debrisAreaStart = (int)((List<double>)item.Value)[0];
                        debrisAreaEnd = (int)((List<double>)item.Value)[1];
                        findContours = true;
                        //数量計数の際にbreakを抜けて解析終了する必要がない為、その判定flagをTrueにする
                        break;
                    case "imageType":
                        imageType = (int)item.Value;
                        break;
                }
            }
            // Marked pixels are found later by labelling the alpha channel. A fully transparent
            // phase colour is therefore lifted to alpha 1, which keeps marked pixels non-zero
            // there.
            if (phaseColor.A < 1)
            {
                phaseColor = System.Drawing.Color.FromArgb(1, (int)phaseColor.R, (int)phaseColor.G, (int)phaseColor.B);
            }
            // Mats hold channels in B, G, R, A order, so the default Red (A 255, R 255) becomes
            // vec4B (0, 0, 255, 255).
            vec4B.Item0 = phaseColor.B;
            vec4B.Item1 = phaseColor.G;
            vec4B.Item2 = phaseColor.R;
            vec4B.Item3 = phaseColor.A;
            // Binarization rebuilds the shared temp and returns a copy. DebrisRemoval_New then
            // drops specks and very large blobs and appends the rest to poList.
            src = Binarization(src);
            src = DebrisRemoval_New(src);
            // Erode reuses temp as its output. Subtracting that one-step erosion from src leaves
            // only a one-pixel rim of each blob, which is then combined with vec4B by
            // MergeMatFromMatArr.
            Cv2.Erode(src, temp, null, null, 1, BorderTypes.Constant, new Scalar?());
            src = (Mat)(src - temp);
            src = BaseImage.BaseTools.MergeMatFromMatArr(src, vec4B);

            return src;
        }
        /// <summary>
        /// 2値化してから汚れを取る（2値化に使用）
        /// </summary>
        /// <param name="src">ターゲット画像</param>
        /// <param name="lists">設定値リスト</param>
        /// <param name="data">解析結果</param>
        /// <returns></returns>
        public static Mat ImageBinaryExtraction(Mat src, List<Args> lists,out List<List<int>> data, bool findContours = false)
        {
            // The Hough settings, crystal filter limits and point lists are not reset here, unlike
            // the fields below. They keep their values from earlier calls unless lists sends them
            // again.
            colorInterval = 1;
            colorOneStart = 0;
            colorOneEnd = 0;
            colorTwoStart = 0;
            colorTwoEnd = 0;
            colorThreeStart = 0;
            colorThreeEnd = 0;
            boundary = 0;
            circleCount = 0;
            CircleR = 0;
            center = new Point();
            var deleteBoundaryObject = false;
            var holeFilling = false;
            var debrisRemoval = false;
            debrisAreaStart = 0;
            debrisAreaEnd = 0;
            var binaryStyle = 0;
            var phaseColor = System.Drawing.Color.Red;
            var targetSelection = 1;
            foreach (var item in lists)
            {
                switch (item.Key)
                {
                    case "colorInterval":
                        if (item.Value is bool)
                        {
                            colorInterval = (bool)item.Value ? 2 : 1;
                        }
                        else
                        {
                            colorInterval = (int)item.Value;
                        }
                        break;
                    case "scope1":
                        colorOneStart = (int)((List<double>)item.Value)[0];
                        colorOneEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "scope2":
                        colorTwoStart = (int)((List<double>)item.Value)[0];
                        colorTwoEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "scope3":
                        colorThreeStart = (int)((List<double>)item.Value)[0];
                        colorThreeEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "deleteBoundaryObject":
                        deleteBoundaryObject = (bool)item.Value;
                        break;
                    case "holeFilling":
                        holeFilling = (bool)item.Value;
                        break;
                    case "debrisRemoval":
                        debrisRemoval = (bool)item.Value;
                        break;
                    case "binaryStyle":
                        binaryStyle = (int)item.Value;
                        break;
                    case "phaseColor":
                        phaseColor = System.Drawing.Color.FromArgb((int)item.Value);
                        break;
                    case "targetSelection":
                        targetSelection = (int)item.Value;
                        break;
                    case "scope4":
                        debrisAreaStart = (int)((List<double>)item.Value)[0];
                        debrisAreaEnd = (int)((List<double>)item.Value)[1];
                        findContours = true;
                        //数量計数の際にbreakを抜けて解析終了する必要がない為、その判定flagをTrueにする
                        break;
                    // CircleCount, CircleR and Center drive the concentric rings of mineral mode;
                    // maxContour is the outline drawn there.
                    case "CircleCount":
                        circleCount = (int)item.Value;
                        break;
                    case "maxContour":
                        maxContour = (Point[])item.Value;
                        break;
                    case "CircleR":
                        CircleR = (int)item.Value;
                        break;
                    case "Center":
                        center = (Point)item.Value;
                        break;
                    // List-valued keys such as DelPointFs store the caller's list object itself in
                    // the static field, not a copy.
                    case "DelPointFs":
                        delPointFs = (List<PointF>)item.Value;
                        break;
                    case "imageType":
                        imageType = (int)item.Value;
                        break;
                    // SelPointFs names one label to highlight on the kept retMat instead of
                    // reprocessing the image. For imageType 14 it is a 1-based particle key
                    // instead.
                    case "SelPointFs":
                        selPointFs = (int)item.Value;
                        break;
                    // imageTypes is a second spelling that sets the same imageType field.
                    case "imageTypes":
                        imageType = (int)item.Value;
                        break;
                    // BlurSiaze, param2, minRadius and maxRadius feed the median blur and
                    // HoughCircles of imageType 3. BlurSiaze must be odd and greater than 1 for
                    // that blur.
                    case "BlurSiaze":
                        BlurSiaze = (int)item.Value;
                        break;
                    case "param2":
                        param2 = (int)item.Value;
                        break;
                    case "minRadius":
                        minRadius = (int)item.Value;
                        break;
                    case "maxRadius":
                        maxRadius = (int)item.Value;
                        break;
                    // boundary is the margin in pixels trimmed from each quadrant in imageType 3;
                    // 0 turns the trimming off.
                    case "boundary":
                        boundary = (int)item.Value;
                        break;
                    case "BallPointFs":
                        BallPointFs = (List<PointF>)item.Value;
                        break;
                    case "CrystalPointFs":
                        CrystalPointFs = (List<PointF>)item.Value;
                        break;
                    case "CrystalLunkuo":
                        CrystalLunkuo = (List<List<PointF>>)item.Value;
                        break;
                    case "AddPontins":
                        AddPontins = (List<List<Point>>)item.Value;
                        break;
                    // pointsize, Micron, border, HW and AreaRatio are the crystal shape limits
                    // read by DebrisRemoval_Cryst and DebrisRemoval_Cryst1.
                    case "pointsize":
                        pointsize = (double)item.Value;
                        break;
                    case "Micron":
                        Micron = (double)item.Value;
                        break;
                    case "border":
                        border = (int)item.Value;
                        break;
                    case "HW":
                        HW = (double)item.Value;
                        break;
                    case "AreaRatio":
                        AreaRatio = (double)item.Value;
                        break;
                    // Contour is the polygon that all four bounding box corners of a crystal blob
                    // must lie inside.
                    case "Contour":
                        Contour = (List<Point>)item.Value;
                        break;
                }
            }
            if (phaseColor.A < 1)
            {
                phaseColor = System.Drawing.Color.FromArgb(1, (int)phaseColor.R, (int)phaseColor.G, (int)phaseColor.B);
            }
            vec4B.Item0 = phaseColor.B;
            vec4B.Item1 = phaseColor.G;
            vec4B.Item2 = phaseColor.R;
            vec4B.Item3 = phaseColor.A;
            //ポーラス面積を初期化
            poArea = 0;
            //パーティクルの最大サイズ初期化
            maxArea = 0;
            // data is the same object as poList, and every call clears it. A caller that keeps
            // data across calls therefore sees it emptied and refilled.
            poList.Clear();
            poAreaList = new List<int>();
            data = poList;
            // Image size for the per-pixel callbacks, which read these fields instead of
            // parameters.
            imageHight = src.Rows;
            imageWidth = src.Cols;
            if (imageType == 1)//鉱物
            {
                // Selection path: the previous result and its label image (labelMatForSel) are
                // reused, so a selection call must follow a full run on the same image. data stays
                // empty because poList was just cleared.
                if (selPointFs != -1 && retMat != null)
                {
                    keyValueSel.Add(selPointFs, 1);
                    src = SelectPoint(retMat.Clone());
                }
                else
                {
                    //初期化
                    for (var i = 0; i < circleCount; i++)
                    {
                        poAreaList.Add(0);
                    }
                    src = Binarization(src);
                    //デブリ除去処理
                    src = DebrisRemoval_New(src);
                    //指定した輪郭リストから、輪郭の抽出。(種輪郭描画）
                    Point[][] maxc = new Point[][] { maxContour };
                    Cv2.DrawContours(image: src, contours: maxc, contourIdx: 0,
                                                color: new Scalar(255, 0, 255, 255),
                                                thickness: 2, lineType: LineTypes.Link8);
                    //輪郭の中心点からの半径で円を描く
                    if (circleCount > 1)
                    {
                        for (var i = 0; i < circleCount; i++)
                        {
                            Cv2.Circle(src, center, CircleR * (i + 1), colorList[i], 2, LineTypes.Link8);
                        }
                    }
                    // The per-ring counts are followed by poArea and maxArea. Inserting this row
                    // at index 0 puts it ahead of the particle rows that DebrisRemoval_New added.
                    poAreaList.Add(poArea);
                    poAreaList.Add(maxArea);
                    data.Insert(0, poAreaList);
                    // Kept so that later selection calls can paint on this result.
                    retMat = src.Clone();
                }
                //--------選択回転ジェネレートクリア------
                keyValueSel.Clear();
                selPointFs = -1;
            }
            else if (imageType == 2)//結晶
            {
                // Same selection path as mineral mode; its labels come from whichever call last
                // set labelMatForSel.
                if (selPointFs != -1 && retMat != null)
                {
                    var clonemat = retMat.Clone();
                    keyValueSel.Add(selPointFs, 1);
                    src = SelectPoint(clonemat);
                    //--------選択回転ジェネレートクリア------
                    keyValueSel.Clear();
                    selPointFs = -1;
                }
                else
                {
                    // WhirtBinarization keeps the image but zeroes pixels brighter than 240 and
                    // the rows of the bottom band before edge detection.
                    src = WhirtBinarization(src);
                    var bgr = src.CvtColor(ColorConversionCodes.BGRA2BGR);
                    var filtered = new Mat();
                    //双边滤波
                    Cv2.BilateralFilter(bgr, filtered, 21, 132, 181, BorderTypes.Default);
                    Mat blurred = new Mat();
                    Mat pic = new Mat();
                    Mat pic2 = new Mat();
                    //高斯滤波
                    Cv2.GaussianBlur(filtered, blurred, new Size(3, 3), 40, 0, BorderTypes.Default);
                    //灰度化
                    Cv2.CvtColor(blurred, pic, ColorConversionCodes.BGR2GRAY);
                    // pic2 keeps the blurred grey image before Canny overwrites pic in place; it
                    // becomes the intensity mask further down.
                    pic2 = pic.Clone();
                    //边缘检测
                    Cv2.Canny(pic, pic, 100, 100, 3);
                    //扩张
                    Cv2.Dilate(pic, pic, null, null, 1, BorderTypes.Constant);
                    Cv2.Dilate(pic, pic, null, null, 1, BorderTypes.Constant);
                    //腐蚀
                    Cv2.Erode(pic, pic, null, null, 1, BorderTypes.Constant);
                    Cv2.GaussianBlur(pic, pic, new Size(3, 3), 10, 0, BorderTypes.Default);
                    // Edge fragments of 500 pixels or fewer are cleared in place. This call also
                    // replaces labelMatForSel with the edge labels.
                    pic = DebrisRemoval_CrystCanny(pic);
                    Mat pic3 = pic.Clone();
                    // Inverting gives the remaining edges low values and the empty areas 255, so
                    // pic3 works as a cutting mask.
                    Cv2.BitwiseNot(pic3, pic3);

                    // Threshold sets pixels above colorOneStart to colorOneEnd and the rest to 0.
                    // With 100..255, grey 120 becomes 255 and grey 80 becomes 0.
                    Cv2.Threshold(pic2, pic2, colorOneStart, colorOneEnd, ThresholdTypes.Binary);
                    // Four dilations followed by four erosions with the default 3x3 kernel close
                    // gaps and holes a few pixels wide without growing the regions overall.
                    for (var i = 0; i < 4; i++)
                    {
                        Cv2.Dilate(pic2, pic2, null, null, 1, BorderTypes.Constant);
                    }

                    for (var i = 0; i < 4; i++)
                    {
                        Cv2.Erode(pic2, pic2, null, null, 1, BorderTypes.Constant);
                    }
                    // ANDing with the inverted edges splits the closed regions along the detected
                    // edges; the size-9 median then removes stray pixels left by the cut.
                    Cv2.BitwiseAnd(pic3, pic2, pic2);
                    Cv2.MedianBlur(pic2, pic2, 9);

                    // With colorInterval 1, pic2 now holds only 0 and colorOneEnd, so Binarization
                    // marks the colorOneEnd pixels. If colorOneStart is 0, the 0 pixels fall in
                    // range too and the whole image is marked.
                    src = Binarization(pic2);
                }
            }
            else if (imageType == 12)
            {
                // imageType 12 marks pixels of grey 240 and above, adds the caller's AddPontins
                // outlines, and filters blobs by position, shape and size in DebrisRemoval_Cryst.
                if (selPointFs != -1 && retMat != null)
                {
                    var clonemat = retMat.Clone();
                    keyValueSel.Add(selPointFs, 1);
                    src = SelectPoint(clonemat);
                    //--------選択回転ジェネレートクリア------
                    keyValueSel.Clear();
                    selPointFs = -1;
                }
                else
                {
                    //デブリ除去処理
                    src = DebrisRemoval_Cryst(src);
                    retMat = src.Clone();
                }
            }
            else if (imageType == 3)
            {
                // imageType 3 counts balls and measures the remaining blob area in four quadrants
                // of the image above its bottom 70 rows; three result rows are appended to data.
                src = WhirtBinarization(src);
                var ballCounts = new List<int>();
                var ballAreas = new List<int>();
                var temp1 = new Mat();
                var temp2 = new Mat();
                Cv2.MedianBlur(src, temp2, BlurSiaze);
                var ballMask = new Mat(src.Rows, src.Cols, MatType.CV_8UC1, new Scalar(0));
                var temp3 = temp2.Clone();
                Cv2.CvtColor(temp2, temp3, ColorConversionCodes.BGR2GRAY);
                // HoughCircles runs with accumulator resolution 1, centres at least 80 px apart
                // and a Canny upper threshold of 70. param2 is the accumulator threshold, so a
                // lower value finds more, weaker circles.
                CircleSegment[] circles = Cv2.HoughCircles(temp3, HoughModes.Gradient, 1, 80, 70, param2, minRadius, maxRadius);
                src.CopyTo(temp1);
                var sceX = 0;
                var sceX1 = 0;
                var sceX2 = 0;
                var sceX3 = 0;
                var areaX = 0.0;
                var areaX1 = 0.0;
                var areaX2 = 0.0;
                var areaX3 = 0.0;
                // The quadrants split the area above the 70-row bottom band: a 1280 x 1030 image
                // gives centerX 640 and centerY 480.
                var centerX = src.Cols / 2;
                var centerY = (src.Rows - 70) / 2;
                List<int> delBallCounts = new List<int>();
                List<List<PointF>> unmatchedOutlines = new List<List<PointF>>();
                // This working copy of the caller's outlines lets an outline matched to a Hough
                // circle be removed without touching CrystalLunkuo.
                CrystalLunkuo.ForEach(s => unmatchedOutlines.Add(s));
                for (int i = 0; i < circles.Length; i++)
                {
                    // A circle is dropped if any CrystalPointFs point lies strictly within its
                    // radius. Its index goes into delBallCounts so later loops skip it too, and it
                    // is neither counted nor drawn.
                    if (CrystalPointFs.Count > 0)
                    {
                        var flag = 0;
                        foreach (var item in CrystalPointFs)
                        {
                            var onePoint = new Point2f(item.X, item.Y);
                            if (onePoint.DistanceTo(circles[i].Center) < circles[i].Radius)
                            {
                                flag = 1;
                                break;
                            }
                        }
                        if (flag == 1)
                        {
                            delBallCounts.Add(i);
                            continue;
                        }
                    }
                    //特殊の時真中の円の心の位置変更
                    if (unmatchedOutlines.Count > 0)
                    {
                        // The first remaining outline whose minimum enclosing circle has its
                        // centre inside this Hough circle replaces the circle's centre and radius
                        // in the array. All later tests therefore use the outline-based values.
                        int matchedIndex = -1;
                        for (int j = 0; j < unmatchedOutlines.Count; j++)
                        {
                            var outlinePoints = new List<Point>();
                            unmatchedOutlines[j].ForEach(pp => outlinePoints.Add(new Point(pp.X, pp.Y)));
                            Point2f center = new Point2f();
                            float radius = 0;
                            Cv2.MinEnclosingCircle(outlinePoints, out center, out radius);
                            if (center.DistanceTo(circles[i].Center) < circles[i].Radius)
                            {
                                circles[i].Center = center;
                                circles[i].Radius = radius;
                                matchedIndex = j;
                                break;
                            }
                        }
                        // Removing the matched outline lets each outline replace at most one
                        // circle; whatever is left is added as separate balls below.
                        if(matchedIndex>=0)
                        {
                            unmatchedOutlines.RemoveAt(matchedIndex);
                        }
                    }
                    // The quadrant tests are strict. A ball whose truncated centre lies exactly on
                    // centerX or centerY is counted in no quadrant, though it is still drawn and
                    // masked.
                    var areas = Math.PI * circles[i].Radius * circles[i].Radius;
                    if ((int)circles[i].Center.X < centerX && (int)circles[i].Center.Y < centerY)
                    {
                        sceX++;
                        areaX += areas;
                    }
                    if ((int)circles[i].Center.X < centerX && (int)circles[i].Center.Y > centerY)
                    {
                        sceX1++;
                        areaX1 += areas;
                    }
                    if ((int)circles[i].Center.X > centerX && (int)circles[i].Center.Y < centerY)
                    {
                        sceX2++;
                        areaX2 += areas;
                    }
                    if ((int)circles[i].Center.X > centerX && (int)circles[i].Center.Y > centerY)
                    {
                        sceX3++;
                        areaX3 += areas;
                    }
                    // On temp1 the ball is filled black, so only non-ball material remains for the
                    // blob measurement. ballMask gets the same disc in 255 for the boundary
                    // correction.
                    Cv2.Circle(temp1, (int)circles[i].Center.X, (int)circles[i].Center.Y, (int)circles[i].Radius, new Scalar(0, 0, 0), -1, LineTypes.AntiAlias);
                    Cv2.Circle(temp1, (int)circles[i].Center.X, (int)circles[i].Center.Y, 3, new Scalar(0, 0, 0), 2, LineTypes.AntiAlias);
                    Cv2.Circle(ballMask, (int)circles[i].Center.X, (int)circles[i].Center.Y, (int)circles[i].Radius, new Scalar(255), -1, LineTypes.AntiAlias);
                }
                // Outlines that matched no Hough circle are added as balls from their minimum
                // enclosing circles, with the same quadrant counting and drawing.
                if (unmatchedOutlines.Count > 0)
                {
                    for (var i = 0; i < unmatchedOutlines.Count; i++)
                    {
                        var outlinePoints = new List<Point>();
                        unmatchedOutlines[i].ForEach(pp => outlinePoints.Add(new Point(pp.X, pp.Y)));
                        Point2f center = new Point2f();
                        float radius = 0;
                        Cv2.MinEnclosingCircle(outlinePoints, out center, out radius);
                        Cv2.Circle(temp1, (int)center.X, (int)center.Y, 3, colorList[0], 2, LineTypes.AntiAlias);
                        Cv2.Circle(temp1, (int)center.X, (int)center.Y, (int)radius, new Scalar(0, 0, 0), -1, LineTypes.AntiAlias);
                        Cv2.Circle(ballMask, (int)center.X, (int)center.Y, (int)radius, new Scalar(255), -1, LineTypes.AntiAlias);
                        var areas = Math.PI * radius * radius;
                        if ((int)center.X < centerX && center.Y < centerY)
                        {
                            sceX++;
                            areaX += areas;
                        }
                        if ((int)center.X < centerX && (int)center.Y > centerY)
                        {
                            sceX1++;
                            areaX1 += areas;
                        }
                        if ((int)center.X > centerX && (int)center.Y < centerY)
                        {
                            sceX2++;
                            areaX2 += areas;
                        }
                        if ((int)center.X > centerX && (int)center.Y > centerY)
                        {
                            sceX3++;
                            areaX3 += areas;
                        }
                    }
                }
                var temp4 = temp1.Clone();
                // With a boundary margin, temp1 loses everything outside the margin and the bottom
                // 140-row band. Each quadrant's ball area is also reduced by the ball pixels lying
                // in its outer strips.
                if(boundary>0)
                {
                    temp1 = BallCutBottor(temp1);
                    Mat temp5, temp6;
                    // aa1 counts ball pixels in the whole quadrant and bb1 those away from its
                    // outer edges, so their difference is the ball area inside the strips. With
                    // boundary 20, the 640 x 480 top-left quadrant is compared with the 620 x 460
                    // rectangle starting at (20, 20).
                    temp5 = new Mat(ballMask, new Rect(0, 0, centerX, centerY));
                    var aa1 = temp5.CountNonZero();
                    temp6 = new Mat(ballMask, new Rect(boundary, boundary, centerX - boundary, centerY - boundary));
                    var bb1 = temp6.CountNonZero();
                    var cb = aa1 - bb1;
                    areaX -= cb;
                    temp5 = new Mat(ballMask, new Rect(0, centerY, centerX, centerY));
                    var aa2 = temp5.CountNonZero();
                    temp6 = new Mat(ballMask, new Rect(boundary, centerY, centerX - boundary, centerY - boundary));
                    var bb2 = temp6.CountNonZero();
                    var cb2 = aa2 - bb2;
                    areaX1 -= cb2;
                    temp5 = new Mat(ballMask, new Rect(centerX, 0, centerX, centerY));
                    var aa3 = temp5.CountNonZero();
                    temp6 = new Mat(ballMask, new Rect(centerX, boundary, centerX - boundary, centerY - boundary));
                    var bb3 = temp6.CountNonZero();
                    var cb3 = aa3 - bb3;
                    areaX2 -= cb3;
                    temp5 = new Mat(ballMask, new Rect(centerX, centerY, centerX, centerY));
                    var aa4 = temp5.CountNonZero();
                    temp6 = new Mat(ballMask, new Rect(centerX, centerY, centerX - boundary, centerY - boundary));
                    var bb4 = temp6.CountNonZero();
                    var cb4 = aa4 - bb4;
                    areaX3 -= cb4;

                    // The trimmed counting area is outlined on the result in colorList[1].
                    var rect = new Rect(boundary, boundary, src.Cols - boundary * 2, src.Rows - 70 - boundary * 2);
                    Cv2.Rectangle(src, rect, colorList[1], 1, LineTypes.Link8, 0);
                }
                Point[][] contours = new Point[0][];
                // A 25 x 25 blur followed by Binarization merges nearby fragments of the remaining
                // material into blobs, using the configured grey range.
                Cv2.GaussianBlur(temp1, temp1, new Size(25, 25), 0, 0, BorderTypes.Default);
                temp1 = Binarization(temp1);
                List<double> area = new List<double>() { 0, 0, 0, 0 };
                List<int> number = new List<int>() { 0, 0, 0, 0 };
                var areaindex = 0;
                // Outer i walks columns and inner j walks rows, so areaindex runs top-left,
                // bottom-left, top-right, bottom-right, the same order as sceX, sceX1, sceX2 and
                // sceX3.
                for (var i = 0; i < 2; i++)
                {
                    for (var j = 0; j < 2; j++)
                    {
                        var rect = new Rect(i * centerX, j * centerY, centerX, centerY);
                        var temp4_2 = new Mat(temp1, rect);
                        Cv2.CvtColor(temp4_2, temp4_2, ColorConversionCodes.BGR2GRAY);
                        // The offset puts contour points back in full-image coordinates so they
                        // can be compared with circle centres.
                        Cv2.FindContours(temp4_2, out contours, out HierarchyIndex[] h, RetrievalModes.List, ContourApproximationModes.ApproxSimple, new Point(i * centerX, j * centerY));
                        for (int n = 0; n < contours.Length; n++)
                        {
                            var onerect = Cv2.MinAreaRect(contours[n]);
                            var width = onerect.Size.Width;
                            var height = onerect.Size.Height;
                            var ratio = 0.0f;
                            var flag = false;
                            // A blob whose points lie on average within radius + 20 px of a
                            // remaining circle centre is treated as part of that ball and left out
                            // of the area.
                            for (var m = 0; m < circles.Count(); m++)
                            {
                                if (delBallCounts.Contains(m))
                                {
                                    continue;
                                }
                                var circlecenter = new Point2f(circles[m].Center.X, circles[m].Center.Y);
                                var dis = 0.0;
                                for (var k = 0; k < contours[n].Length; k++)
                                {
                                    var aaa = new Point2f(contours[n][k].X, contours[n][k].Y);
                                    dis += aaa.DistanceTo(circlecenter);
                                }
                                var distance = dis / contours[n].Length;
                                ratio = width / height;

                                if (distance < circles[m].Radius + 20)
                                {
                                    //ここで見つかったらreturn
                                    flag = true;
                                    break;
                                }
                            }
                            if(flag)
                            {
                                continue;
                            }
                            area[areaindex] += Cv2.ContourArea(contours[n], false);
                        }
                        // The summed contour area of each quadrant is rounded to int here; the
                        // BallPointFs step below subtracts from these values.
                        number[areaindex] =Convert.ToInt32(area[areaindex]);
                        areaindex++;
                    }
                }
                // The bottom 70 rows are left out, and six erosions shrink every blob and split
                // thin joins before contouring.
                var rectb = new Rect(0, 0, temp1.Cols, temp1.Rows - 70);
                var temp3jj = new Mat(temp1, rectb);
                Cv2.CvtColor(temp3jj, temp3jj, ColorConversionCodes.BGR2GRAY);
                for (var i = 0; i < 6; i++)
                {
                    Cv2.Erode(temp3jj, temp3jj, null, null, 1, BorderTypes.Constant);
                }

                Cv2.FindContours(temp3jj, out contours, out HierarchyIndex[] h1, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
                for (var i = 0; i < contours.Length; i++)
                {
                    var rect = Cv2.BoundingRect(contours[i]);
                    var area0 = Cv2.ContourArea(contours[i], false);
                    var ArcLength = Cv2.ArcLength(contours[i], true);
                    // A blob containing a BallPointFs point is reclassified as a ball. It is
                    // counted in the quadrant of its bounding-box centre, its area moves from
                    // number to the ball area, and it is marked with a dot.
                    if (BallPointFs.Count > 0)
                    {
                        var flag = 0;
                        foreach (var pp in BallPointFs)
                        {
                            Point pk = new Point(pp.X, pp.Y);
                            var ppst = Cv2.PointPolygonTest(contours[i], pk, false);
                            // PointPolygonTest without distance returns 1 inside, 0 on the edge
                            // and -1 outside, so > -1 also accepts points on the outline.
                            if (ppst > -1)
                            {
                                Point poo = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
                                Cv2.Circle(src, poo.X, poo.Y, 3, colorList[0], 2, LineTypes.AntiAlias);
                                // This area is that of the eroded contour, so it is smaller than
                                // the same blob measured before the erosion.
                                var targetare = area0;
                                if (poo.X < centerX && poo.Y < centerY)
                                {
                                    sceX++;
                                    areaX += targetare;
                                    number[0] = number[0] - Convert.ToInt32(targetare);
                                }
                                if (poo.X < centerX && poo.Y > centerY)
                                {
                                    sceX1++;
                                    areaX1 += targetare;
                                    number[1] = number[1] - Convert.ToInt32(targetare);
                                }
                                if (poo.X > centerX && poo.Y < centerY)
                                {
                                    sceX2++;
                                    areaX2 += targetare;
                                    number[2] = number[2] - Convert.ToInt32(targetare);
                                }
                                if (poo.X > centerX && poo.Y > centerY)
                                {
                                    sceX3++;
                                    areaX3 += targetare;
                                    number[3] = number[3] - Convert.ToInt32(targetare);
                                }
                                flag = 1;
                                break;
                            }
                        }
                        if (flag == 1)
                        {
                            continue;
                        }
                    }
                    // Same near-ball test as above, now on the eroded contours; blobs that pass it
                    // are drawn into the result.
                    var onerect = Cv2.MinAreaRect(contours[i]);
                    var width = onerect.Size.Width;
                    var height = onerect.Size.Height;
                    var ratio = 0.0f;
                    var flag1 = false;
                    for (var n = 0; n < circles.Count(); n++)
                    {
                        if(delBallCounts.Contains(n))
                        {
                            continue;
                        }

                        var circlecenter = new Point2f(circles[n].Center.X, circles[n].Center.Y);
                        var dis = 0.0;
                        for (var k = 0; k < contours[i].Length; k++)
                        {
                            var aaa = new Point2f(contours[i][k].X, contours[i][k].Y);
                            dis += aaa.DistanceTo(circlecenter);
                        }
                        var distance = dis / contours[i].Length;
                        ratio = width / height;
                        if (distance < circles[n].Radius+20)
                        {
                            //ここで見つかったらreturn
                            flag1 = true;
                            break;
                        }
                    }
                    if(flag1)
                    {
                        continue;
                    }
                    //判定が要らないの滴下気泡は下にまとめる
                    var cone = new Mat(src.Size(), MatType.CV_8UC1, new Scalar(0));
                    // The blob is filled in its own mask and dilated six times, matching the six
                    // erosions. Only the first contour found there is filled onto src in the mask
                    // colour.
                    Cv2.DrawContours(cone, contours, i, new Scalar(255), -1, LineTypes.Link8, h1, 4, new Point(0, 0));
                    for (var j = 0; j < 6; j++)
                    {
                        Cv2.Dilate(cone, cone, null, null, 1, BorderTypes.Constant);
                    }
                    Point[][] contours1 = new Point[0][];
                    Cv2.FindContours(cone, out contours1, out var hh, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
                    Cv2.DrawContours(src, contours1, 0, new Scalar(vec4B.Item0, vec4B.Item1, vec4B.Item2, vec4B.Item3), -1, LineTypes.Link8, hh, 4, new Point(0, 0));
                }
                // Centre dots are drawn for every circle not dropped by CrystalPointFs.
                for (var i = 0; i < circles.Length; i++)
                {
                    if (delBallCounts.Contains(i))
                    {
                        continue;
                    }
                    else
                        Cv2.Circle(src, (int)circles[i].Center.X, (int)circles[i].Center.Y, 3, colorList[0], 2, LineTypes.AntiAlias);
                }
                // Centre dots are also drawn for every caller outline, whether it matched a circle
                // or not.
                if (CrystalLunkuo.Count > 0)
                {
                    for (int i = 0; i < CrystalLunkuo.Count; i++)
                    {
                        var outlinePoints = new List<Point>();
                        CrystalLunkuo[i].ForEach(pp => outlinePoints.Add(new Point(pp.X, pp.Y)));
                        Point2f center = new Point2f();
                        float radius = 0;
                        Cv2.MinEnclosingCircle(outlinePoints, out center, out radius);
                        Cv2.Circle(src, (int)center.X, (int)center.Y, 3, colorList[0], 2, LineTypes.AntiAlias);
                    }
                }

                // The quadrant dividers stop at the top of the 70-row bottom band.
                Cv2.Line(src, new Point { X = 0, Y = centerY }, new Point { X = src.Cols, Y = centerY }, colorList[1], 1, LineTypes.Link8);
                Cv2.Line(src,new Point { X = centerX, Y = 0 }, new Point { X = centerX, Y = src.Rows-70 }, colorList[1], 1, LineTypes.Link8);

                // data receives three rows, each ordered top-left, bottom-left, top-right,
                // bottom-right: ball counts, non-ball blob areas, and ball areas in pixels
                // truncated to int.
                ballCounts.Add(sceX);
                ballCounts.Add(sceX1);
                ballCounts.Add(sceX2);
                ballCounts.Add(sceX3);
                ballAreas.Add((int)areaX);
                ballAreas.Add((int)areaX1);
                ballAreas.Add((int)areaX2);
                ballAreas.Add((int)areaX3);

                data.Add(ballCounts);
                data.Add(number);
                data.Add(ballAreas);
            }
            else if (imageType == 4)
            {
                if (selPointFs != -1 && retMat != null)
                {
                    var clonemat = retMat.Clone(); keyValueSel.Add(selPointFs, 1);
                    // This run lists no balls, so there is no outline to mark: the kept mask is returned.
                    src = clonemat;
                }
                else
                {
                    // imageType 4 drops alpha, blurs with a 17 x 17 Gaussian and a size-15 median,
                    // then marks pixels in the grey range without any ring logic.
                    Cv2.CvtColor(src, src, ColorConversionCodes.BGRA2BGR);
                    var dd = new Mat();
                    Cv2.GaussianBlur(src, src, new Size(17, 17), 0, 0, BorderTypes.Default);
                    Cv2.MedianBlur(src, src, 15);
                    src = BinarizationBall(src);
                    retMat = src.Clone();
                    var element = (InputArray)Cv2.GetStructuringElement(MorphShapes.Rect, new Size(3, 3), new Point(-1, -1));
                }
                keyValueSel.Clear();
                selPointFs = -1;
            }
            else if (imageType == 14)
            {
                // The selection is a 1-based particlePixles key from the last crack run. A key
                // that is absent makes SelectBallInt throw KeyNotFoundException.
                if (selPointFs != -1 && retMat != null)
                {
                    var clonemat = retMat.Clone(); keyValueSel.Add(selPointFs, 1);
                    src = SelectBallInt(clonemat, selPointFs);
                }
                else
                {
                    // DrwCrackBall fills poList with one row per measured ball, and that list
                    // becomes data.
                    src = DrwCrackBall(src);
                    retMat = src.Clone();
                    // poListHis keeps the same row objects as poList, so they outlive the next
                    // call's Clear of poList.
                    poListHis.Clear();
                    poList.ForEach(i => poListHis.Add(i));
                }
                keyValueSel.Clear();
                selPointFs = -1;
            }
            else if (imageType == 5)
            {
                // imageType 5 marks only scope1 pixels above the bottom band, then runs the same
                // debris removal as mineral mode.
                if (selPointFs != -1 && retMat != null)
                {
                    var clonemat = retMat.Clone();
                    keyValueSel.Add(selPointFs, 1);
                    src = SelectPoint(clonemat);
                }
                else
                {
                    src = BinarizationForM(src);
                    //デブリ除去処理
                    src = DebrisRemoval_New(src);

                    // Unlike mineral mode, poAreaList is placed after the particle rows, not
                    // before them.
                    data.Add(poAreaList);
                    retMat = src.Clone();
                }
                //--------選択回転ジェネレートクリア------
                keyValueSel.Clear();
                selPointFs = -1;
            }
            return src;
        }
        /// <summary>
        /// 2値化してから汚れを取る（2値化に使用）
        /// </summary>
        /// <param name="src">ターゲット画像</param>
        /// <param name="source">元画像</param>
        /// <param name="lists">設定値リスト</param>
        /// <param name="data">解析結果</param>
        /// <returns></returns>
        public static Mat ImageBinaryExtraction(Mat src, Mat source, List<Args> lists, out List<List<int>> data, bool findContours = false)
        {
            //画像処理構造体リスト初期化（表示属性項目初期フラグ状態：TrueもFalseも保存取得できる状態のため、全て保存）
            colorInterval = 1;
            // circleCount, CircleR, center and the Hough settings are not reset in this overload,
            // so they keep earlier values unless lists sends them.
            colorOneStart = 0;
            colorOneEnd = 0;
            colorTwoStart = 0;
            colorTwoEnd = 0;
            colorThreeStart = 0;
            colorThreeEnd = 0;
            var deleteBoundaryObject = false;
            var holeFilling = false;
            var debrisRemoval = false;
            debrisAreaStart = 0;
            debrisAreaEnd = 0;
            var binaryStyle = 0;
            var phaseColor = System.Drawing.Color.Red;
            var targetSelection = 1;
            foreach (var item in lists)
            {
                switch (item.Key)
                {
                    case "colorInterval":
                        if (item.Value is bool)
                        {
                            colorInterval = (bool)item.Value ? 2 : 1;
                        }
                        else
                        {
                            colorInterval = (int)item.Value;
                        }
                        break;
                    case "scope1":
                        colorOneStart = (int)((List<double>)item.Value)[0];
                        colorOneEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "scope2":
                        colorTwoStart = (int)((List<double>)item.Value)[0];
                        colorTwoEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "scope3":
                        colorThreeStart = (int)((List<double>)item.Value)[0];
                        colorThreeEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "deleteBoundaryObject":
                        deleteBoundaryObject = (bool)item.Value;
                        break;
                    case "holeFilling":
                        holeFilling = (bool)item.Value;
                        break;
                    case "debrisRemoval":
                        debrisRemoval = (bool)item.Value;
                        break;
                    case "binaryStyle":
                        binaryStyle = (int)item.Value;
                        break;
                    case "phaseColor":
                        phaseColor = System.Drawing.Color.FromArgb((int)item.Value);
                        break;
                    case "targetSelection":
                        targetSelection = (int)item.Value;
                        break;
                    case "scope4":
                        debrisAreaStart = (int)((List<double>)item.Value)[0];
                        debrisAreaEnd = (int)((List<double>)item.Value)[1];
                        findContours = true;
                        //数量計数の際にbreakを抜けて解析終了する必要がない為、その判定flagをTrueにする
                        break;
                    case "CircleCount":
                        circleCount = (int)item.Value;
                        break;
                    case "maxContour":
                        maxContour = (Point[])item.Value;
                        break;
                    case "CircleR":
                        CircleR = (int)item.Value;
                        break;
                    case "Center":
                        center = (Point)item.Value;
                        break;
                    case "DelPointFs":
                        delPointFs = (List<PointF>)item.Value;
                        break;
                    case "imageType":
                        imageType = (int)item.Value;
                        break;
                    case "SelPointFs":
                        selPointFs = (int)item.Value;
                        break;
                    case "imageTypes":
                        imageType = (int)item.Value;
                        break;
                    // The three crack point lists read by DrwCrackBall_New.
                    case "CreackBallPointFs":
                        CreackBallPointFs = (List<PointF>)item.Value;
                        break;
                    case "CreackBallPointFsK":
                        CreackBallPointFsK = (List<PointF>)item.Value;
                        break;
                    case "CreackBallPointFsP":
                        CreackBallPointFsP = (List<PointF>)item.Value;
                        break;
                }
            }

            if (phaseColor.A < 1)
            {
                phaseColor = System.Drawing.Color.FromArgb(1, (int)phaseColor.R, (int)phaseColor.G, (int)phaseColor.B);
            }
            vec4B.Item0 = phaseColor.B;
            vec4B.Item1 = phaseColor.G;
            vec4B.Item2 = phaseColor.R;
            vec4B.Item3 = phaseColor.A;
            //ポーラス面積を初期化
            poArea = 0;
            //パーティクルの最大サイズ初期化
            maxArea = 0;
            poList.Clear();
            poAreaList = new List<int>();
            data = poList;
            // Only the height is refreshed here; imageWidth keeps the value from the last call
            // that set it.
            imageHight = src.Rows;
            // Only imageType 14 is processed here; any other type returns src unchanged and leaves
            // data empty.
            if (imageType == 14)
            {
                if (selPointFs != -1 && retMat != null)
                {
                    var clonemat = retMat.Clone(); keyValueSel.Add(selPointFs, 1);
                    src = SelectBallInt(clonemat, selPointFs);
                }
                else
                {
                    // src is the mask whose contours become particles. source is the image the
                    // crack threshold reads and on which the outlines are drawn.
                    src = DrwCrackBall_New(src,source);
                    retMat = src.Clone();
                    poListHis.Clear();
                    poList.ForEach(i => poListHis.Add(i));
                }
                keyValueSel.Clear();
                selPointFs = -1;
            }
            return src;
        }
        #endregion

        #region プライベート画像処理メソッド(becauseここから下のメソッドはこのクラスの外から呼ばれていない)
        /// <summary>
        /// 帯を取る(before Mat detail:Point:x.row y.col)
        /// </summary>
        /// <param name="source">ターゲット画像</param>
        /// <returns></returns>
        private unsafe static Mat RemoveBottm(Mat source)
        {
            Mat src;
            // A single-channel input is used directly. Any other input is converted to grey, which
            // OpenCV accepts for three- or four-channel images.
            if (source.Type() == MatType.CV_8UC1)
            {
                src = source;
            }
            else
            {
                src = source.CvtColor(ColorConversionCodes.BGR2GRAY);
            }
            //グレーベースのレイヤーを作る
            temp = new Mat(src.Rows, src.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
            //操作画像
            src.ForEachAsByte((value, position) => RemoveBottmForEachAsByte(value, position));
            //返り値がtempだと面倒なのでCloneしておく
            return temp.Clone();
        }
        /// <summary>
        /// 帯を取る共通処理
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void RemoveBottmForEachAsByte(byte* value, int* position)
        {
            // position holds the row first and the column second, as the ForEach helpers pass
            // them.
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            // Only rows below imageHight - 140 are written, with vec4Bw, which is all zero.
            if (row > imageHight - 140)
            { //下帯切り取り機能のループ内容
                temp.Set<Vec4b>(row, col, vec4Bw);//設定した値の色（白）をセットする
            }
        }
        /// <summary>
        /// 2値化する(before GrayScale image Mat detail:Point:x.col y.row Size:x.Width y.Height)
        /// </summary>
        /// <param name="source">ターゲット画像</param>
        /// <returns></returns>
        private unsafe static Mat Binarization(Mat source)
        {
            // The per-pixel callback writes into the shared temp, so temp is replaced here and a
            // clone is returned. Without the clone, the next helper that rebuilds temp would
            // change the returned image.
            Mat src;
            if (source.Type() == MatType.CV_8UC1)
            {
                src = source;
            }
            else
            {
                src = source.CvtColor(ColorConversionCodes.BGR2GRAY);
            }
            //グレーベースのレイヤーを作る
            temp = new Mat(src.Rows, src.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));

            //操作画像
            try
            {
                // ForEachAsByte may call GrayForEachAsByte on several threads at once, which is
                // why its counter updates take the lock.
                src.ForEachAsByte((value, position) => GrayForEachAsByte(value, position));

            }
            catch (Exception)
            {
                throw;
            }

            //返り値がtempだと面倒なのでCloneしておく
            return temp.Clone();
        }
        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void GrayForEachAsByte(byte* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            // colorInterval 1 tests scope1 only. Any other value tests scope2 or scope3 and never
            // touches the ring counters.
            if (colorInterval == 1)
            {
                if (temp_value >= colorOneStart && temp_value <= colorOneEnd)
                {
                    temp.Set<Vec4b>(row, col, vec4B);//設定した値の色をセットする
                    if (circleCount > 1)
                    {
                        // With rings, the pixel first takes the outermost ring colour. The loop
                        // then runs from outer to inner and overwrites it for each ring whose
                        // radius exceeds the distance, so the innermost containing ring wins.
                        temp.Set<Vec4b>(row, col, vec4BList[circleCount - 1]);//設定した値の色をセットする
                        // The distance is rounded with Convert.ToInt32, which rounds halves to
                        // even.
                        var distance = Convert.ToInt32(Math.Sqrt((col - center.X) * (col - center.X)
                                                            + (row - center.Y) * ((row - center.Y))));
                        // Worked example with CircleR 50, three rings and distance 70: i = 2 (70 <
                        // 150) and i = 1 (70 < 100) set their colours, while i = 0 (70 < 50) does
                        // not, so vec4BList[1] stays.
                        for (var i = circleCount - 1; i >= 0; i--)
                        {
                            int r = CircleR * (i + 1);
                            if (distance < r)
                            {
                                temp.Set<Vec4b>(row, col, vec4BList[i]);
                            }
                        }
                        // Counting uses the half-open band (i*CircleR, (i+1)*CircleR]. Distance 70
                        // counts in ring 1, the exact centre (distance 0) counts nowhere, and
                        // pixels beyond the outer ring are not counted.
                        for (int i = 0; i < circleCount; i++)
                        {
                            int r = CircleR * (i + 0);
                            int R = CircleR * (i + 1);

                            if (r < distance && distance <= R)
                            {
                                // The lock keeps parallel increments of the same ring from being
                                // lost.
                                lock (locker) poAreaList[i]++;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Either range may match; an unset range of 0..0 still matches grey 0.
                if ((temp_value >= colorTwoStart && temp_value <= colorTwoEnd) ||
                    (temp_value >= colorThreeStart && temp_value <= colorThreeEnd))
                {
                    temp.Set<Vec4b>(row, col, vec4B);//設定した値の色をセットする
                }
            }
        }

        /// <summary>
        /// 2値化する(before GrayScale image Mat detail:Point:x.col y.row Size:x.Width y.Height)
        /// </summary>
        /// <param name="source">ターゲット画像</param>
        /// <returns></returns>
        private unsafe static Mat BinarizationBall(Mat source)
        {
            // Same flow as Binarization, but its callback has no ring colouring or counting.
            Mat src;
            if (source.Type() == MatType.CV_8UC1)
            {
                src = source;
            }
            else
            {
                src = source.CvtColor(ColorConversionCodes.BGR2GRAY);
            }
            //グレーベースのレイヤーを作る
            temp = new Mat(src.Rows, src.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));

            //操作画像
            src.ForEachAsByte((value, position) => GrayForEachAsByteBall(value, position));

            //返り値がtempだと面倒なのでCloneしておく
            return temp.Clone();
        }
        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void GrayForEachAsByteBall(byte* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            if (colorInterval == 1)
            {
                if (temp_value >= colorOneStart && temp_value <= colorOneEnd)
                {
                    temp.Set<Vec4b>(row, col, vec4B);//設定した値の色をセットする
                }
            }
            else
            {
                if ((temp_value >= colorTwoStart && temp_value <= colorTwoEnd) ||
                    (temp_value >= colorThreeStart && temp_value <= colorThreeEnd))
                {
                    temp.Set<Vec4b>(row, col, vec4B);//設定した値の色をセットする
                }
            }
        }
        /// <summary>
        /// 輪郭の2値化する(before GrayScale image Mat detail:Point:x.col y.row Size:x.Width y.Height)
        /// </summary>
        /// <param name="source">ターゲット画像</param>
        /// <returns></returns>
        private unsafe static Mat WhirtBinarization(Mat source)
        {
            // temp starts as a copy of the source rather than an empty layer, so unmatched pixels
            // keep their colours. The source must be four-channel because the callback writes
            // Vec4b.
            Mat src;
            if (source.Type() == MatType.CV_8UC1)
            {
                src = source;
            }
            else
            {
                src = source.CvtColor(ColorConversionCodes.BGR2GRAY);
            }
            //グレーベースのレイヤーを作る
            temp = source.Clone();
            //操作画像
            src.ForEachAsByte((value, position) => WhirtForEachAsByte(value, position));
            //返り値がtempだと面倒なのでCloneしておく
            return temp.Clone();
        }
        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void WhirtForEachAsByte(byte* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            // Pixels brighter than 240 and rows past imageHight - 70 become all zero. With 1030
            // rows this is rows 961 and up, since the test is strict.
            if (temp_value > 240 || row > imageHight - 70)
            {
                temp.Set<Vec4b>(row, col, vec4Bw);//設定した値の色をセットする
            }
        }

        /// <summary>
        /// 輪郭の2値化する(before GrayScale image Mat detail:Point:x.col y.row Size:x.Width y.Height)
        /// </summary>
        /// <param name="source">ターゲット画像</param>
        /// <returns></returns>
        private unsafe static Mat BallCutBottor(Mat source)
        {
            // Keeps the source and zeroes everything outside the boundary margin and above the
            // bottom 140-row band; the source must be four-channel.
            Mat src;
            if (source.Type() == MatType.CV_8UC1)
            {
                src = source;
            }
            else
            {
                src = source.CvtColor(ColorConversionCodes.BGR2GRAY);
            }
            //グレーベースのレイヤーを作る
            temp = source.Clone();
            //操作画像
            src.ForEachAsByte((value, position) => BallCutBottorForEachAsByte(value, position));
            //返り値がtempだと面倒なのでCloneしておく
            return temp.Clone();
        }
        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void BallCutBottorForEachAsByte(byte* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            // The kept area includes both ends: boundary 20 on a 1280 x 1030 image keeps columns
            // 20 to 1260 and rows 20 to 870.
            if (col >= boundary && row >= boundary && col <= imageWidth -boundary && row <= imageHight - boundary-140)
            {
                
            }
            else
            {
                temp.Set<Vec4b>(row, col, vec4Bw);//設定した値の色をセットする
            }
        }
        /// <summary>
        /// 境界に接するオブジェクトを削除する
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static Mat DeleteContours_New(Mat src)
        {
            //色とアルファ画像のみに分離して行う
            Mat[] srcmats = src.Split();
            // Colour and alpha are filled separately from the same seeds, so blobs touching an
            // edge vanish from both and the channels stay consistent when merged back.
            var color = BaseImage.BaseTools.MergeMatFromMatArr(srcmats);
            var newMat = srcmats[3].Clone();
            // Top edge: every non-zero alpha pixel seeds a fill with 0 that clears its connected
            // blob. The bounding box output goes into the shared rect field.
            for (int x = 0; x < newMat.Width; ++x)
            {
                byte B = newMat.At<byte>(0, x);
                if (B > 0)
                {
                    Cv2.FloodFill(color, new Point(x, 0), new Scalar(0), out rect);
                    Cv2.FloodFill(newMat, new Point(x, 0), new Scalar(0), out rect);
                }
            }
            // Bottom edge, scanned along the width.
            for (int y = 0; y < newMat.Width; ++y)
            {
                byte B = newMat.At<byte>(newMat.Height - 1, y);
                if (B > 0)
                {
                    Cv2.FloodFill(color, new Point(y, newMat.Height - 1), new Scalar(0), out rect);
                    Cv2.FloodFill(newMat, new Point(y, newMat.Height - 1), new Scalar(0), out rect);

                }
            }
            for (int x = 0; x < newMat.Height; ++x)
            {
                var B = newMat.At<Vec4b>(x, 0).Item3;
                if (B > 0)
                {
                    Cv2.FloodFill(color, new Point(0, x), new Scalar(0), out rect);
                    Cv2.FloodFill(newMat, new Point(0, x), new Scalar(0), out rect);

                }
            }
            // Right edge, scanned along the height.
            for (int y = 0; y < newMat.Height; ++y)
            {
                byte B = newMat.At<byte>(y, newMat.Width - 1);
                if (B > 0)
                {
                    Cv2.FloodFill(color, new Point(newMat.Width - 1, y), new Scalar(0), out rect);
                    Cv2.FloodFill(newMat, new Point(newMat.Width - 1, y), new Scalar(0), out rect);

                }
            }
            var colorChannels = color.Split();
            srcmats[0] = colorChannels[0];
            srcmats[1] = colorChannels[1];
            srcmats[2] = colorChannels[2];
            srcmats[3] = newMat;
            Cv2.Merge(srcmats, src);
            return src;
        }
        /// <summary>
        /// 穴埋め処理
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static unsafe Mat HoleFilling_New(Mat src)
        {
            //色とアルファ画像のみに分離して行う
            Mat[] srcmats = src.Split();
            var newMat = srcmats[3];
            var color = src.CvtColor(ColorConversionCodes.BGRA2BGR);
            // The fill colour handed to FillHole is the complement of the mask colour, for example
            // (255, 255, 0) for vec4B (0, 0, 255).
            color = BaseImage.BaseTools.FillHole(color, new Scalar(255 - vec4B.Item0, 255 - vec4B.Item1, 255 - vec4B.Item2));
            newMat = BaseImage.BaseTools.FillHole(newMat, new Scalar(255));
            // Any pixel that is exactly (255, 255, 255) after the fill is recoloured to the mask
            // colour.
            color.ForEachAsVec3b((value, position) => RGBForEachAsByteForHoleFillingNew(value, position));
            var colorChannels = color.Split();
            srcmats[0] = colorChannels[0];
            srcmats[1] = colorChannels[1];
            srcmats[2] = colorChannels[2];
            srcmats[3] = newMat;
            Cv2.Merge(srcmats, src);
            return src;
        }
        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void RGBForEachAsByteForHoleFillingNew(Vec3b* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            if ((*value).Item0 == 255 && (*value).Item1 == 255 && (*value).Item2 == 255)
            {
                (*value).Item0 = vec4B.Item0;
                (*value).Item1 = vec4B.Item1;
                (*value).Item2 = vec4B.Item2;
            }
        }
        /// <summary>
        /// 選択したパーティクルを着色する
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static unsafe Mat SelectPoint(Mat src)
        {
            //色とアルファ画像のみに分離して行う
            Mat[] srcmats = src.Split();
            // rgb_ap and temp_ap are the shared colour and alpha layers that the selection
            // callback writes to, so they must be set before it runs.
            rgb_ap = BaseImage.BaseTools.MergeMatFromMatArr(srcmats);
            temp_ap = srcmats[3].Clone();
            // labelMatForSel comes from the last labelling run and must match src in size. Pixels
            // whose label is in keyValueSel are painted (255, 255, 0) in BGR order.
            labelMatForSel.ForEachAsInt32((value, position) => CommonForEachForSel(value, position));
            var dd = rgb_ap.Split();
            srcmats[0] = dd[0];
            srcmats[1] = dd[1];
            srcmats[2] = dd[2];
            // Alpha is merged back unchanged, so a painted pixel that was transparent stays
            // invisible.
            srcmats[3] = temp_ap;
            Cv2.Merge(srcmats, src);
            return src;
        }
        /// <summary>
        /// デブリ除去処理
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static unsafe Mat DebrisRemoval_New(Mat src)
        {
            //色とアルファ画像のみに分離して行う
            Mat[] srcmats = src.Split();
            // Blobs are labelled on the alpha channel alone; the colour layer is changed only
            // where a blob is removed.
            rgb_ap = BaseImage.BaseTools.MergeMatFromMatArr(srcmats);
            temp_ap = srcmats[3].Clone();
            var labels = new Mat();
            var stats = new Mat();
            var centroids = new Mat();
            //8近傍でラベリングする
            var n = Cv2.ConnectedComponentsWithStats(temp_ap, labels, stats, centroids, PixelConnectivity.Connectivity8);
            //背景も一塊と見なされて要素数に加えられる
            keyValuePairs.Clear();
            keyValueSel.Clear();
            // stats has one row per label, with columns left, top, width, height and area. Row 0
            // is the background, so the loop starts at 1.
            for (int i = 1; i < stats.Height; i++)
            {
                var size = stats.At<int>(i, 4);
                var _x = stats.At<int>(i, 0);
                var _y = stats.At<int>(i, 1);
                int _width = stats.At<int>(i, 2);
                int _height = stats.At<int>(i, 3);
                // There are three outcomes. Blobs of debrisAreaStart to 3 pixels are removed as
                // specks (none if debrisAreaStart exceeds 3), and blobs over 30% of the image are
                // removed with their size kept in maxArea. The rest are kept unless a delete point
                // falls in their box.
                if (size >= debrisAreaStart && size <= 3)
                {
                    keyValuePairs.Add(i, 1);
                }
                else if (size > src.Rows * src.Cols * 0.3)
                {
                    // maxArea ends as the size of the last such blob in label order.
                    keyValuePairs.Add(i, 1);
                    maxArea = size;
                }
                else
                {
                    //削除点判定
                    int t = 0;
                    if (delPointFs != null && delPointFs.Count > 0)
                    {
                        for (int x = 0; x < delPointFs.Count; x++)
                        {
                            double x0 = delPointFs[x].X;
                            double y0 = delPointFs[x].Y;
                            // The box test is strict on all sides, so a point on the box edge does
                            // not remove the blob.
                            if (x0 > _x && x0 < (_x + _width) && y0 > _y && y0 < (_y + _height))
                            {
                                keyValuePairs.Add(i, 1);
                                t = 1;
                                break;
                            }
                        }
                    }
                    if (t==1)
                    {
                        continue;
                    }
                    // Kept blobs add to poArea and get a row [left, top, width, height, area,
                    // label]. The label lets a later selection call find the blob in
                    // labelMatForSel.
                    poArea += size;
                    poList.Add(new List<int>() { _x, _y, _width, _height, size, i });
                }
            }
            // labelMatForSel now refers to this label image, which later selection calls reuse.
            labelMatForSel = labels;
            // The first pass clears removed labels from colour and alpha. The second pass paints
            // selected labels, but keyValueSel was cleared above, so here it paints nothing.
            labels.ForEachAsInt32((value, position) => CommonForEachForInt32(value, position));
            labels.ForEachAsInt32((value, position) => CommonForEachForSel(value, position));
            var dd = rgb_ap.Split();
            srcmats[0] = dd[0];
            srcmats[1] = dd[1];
            srcmats[2] = dd[2];
            srcmats[3] = temp_ap;
            Cv2.Merge(srcmats, src);
            return src;
        }
        /// <summary>
        /// 結晶用の2値化
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private unsafe static Mat CrystBinarization(Mat source)
        {
            // Marks pixels of grey 240 and above in the mask colour on an empty four-channel
            // layer; the grey range settings play no part.
            Mat src;
            if (source.Type() == MatType.CV_8UC1)
            {
                src = source;
            }
            else
            {
                src = source.CvtColor(ColorConversionCodes.BGR2GRAY);
            }
            //グレーベースのレイヤーを作る
            temp = new Mat(src.Rows, src.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));

            //操作画像
            src.ForEachAsByte((value, position) => CrystForEachAsByte(value, position));

            //返り値がtempだと面倒なのでCloneしておく
            return temp.Clone();
        }
        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void CrystForEachAsByte(byte* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            if (temp_value >= 240)
            {
                temp.Set<Vec4b>(row, col, vec4B);//設定した値の色をセットする
            }
        }

        /// <summary>
        /// Contour-based crystal filter. It marks bright pixels, then removes each contour that
        /// touches a 5-pixel edge margin, is tiny, or fails the size, elongation or fill test. The
        /// rest are recorded in poList with a circularity score.
        /// </summary>
        private static Mat DebrisRemoval_Cryst1(Mat src)
        {
            // AddPontins outlines are filled white in the source first, so their areas pass the
            // 240 threshold and become blobs.
            if (AddPontins != null && AddPontins.Count > 0)
            {
                Cv2.DrawContours(src, AddPontins, -1, new Scalar(255, 255, 255, 255), -1);
            }
            src = CrystBinarization(src);
            //色とアルファ画像のみに分離して行う
            Mat[] srcmats = src.Split();
            rgb_ap = BaseImage.BaseTools.MergeMatFromMatArr(srcmats);
            temp_ap = srcmats[3].Clone();
            // Contours come in List mode, so holes and outer outlines are treated alike. The loop
            // starts at index 1, which leaves the first contour unchecked and unrecorded.
            Cv2.FindContours(temp_ap, out Point[][] contours2, out HierarchyIndex[] hierarchyIndexes, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
            for (var i = 1; i < contours2.Length; i++)
            {
                Rect rectt = Cv2.BoundingRect(contours2[i]);
                int areat = Convert.ToInt32(Cv2.ContourArea(contours2[i]));
                int x = rectt.X;//x1
                int y = rectt.Y;//y1
                int width = rectt.Width;//x2
                int height = rectt.Height;//y2
                // The bounding box must stay at least 5 pixels from every edge.
                if (x < 5 || (x + width) > src.Cols - 5 || y < 5 || (y + height) > src.Rows - 5)
                {
                    temp_ap.DrawContours(contours2, i, new Scalar(0), -1);
                    continue;
                }
                if (areat < 2)
                {
                    temp_ap.DrawContours(contours2, i, new Scalar(0), -1);
                    continue;
                }
                poArea += areat;
                OpenCvSharp.Mat matx = new OpenCvSharp.Mat(temp_ap,
                    new Rect(x, y, width, height));
                var longLength = 0;
                var shortLength = 0;
                var i1 = i - 1;
                // longLength and shortLength are simply the rect's width and height truncated to
                // int; longone and shortone sort them.
                RotatedRect areadt = Cv2.MinAreaRect(contours2[i]);
                if (longLength < areadt.Size.Width)
                {
                    longLength = (int)areadt.Size.Width;
                }
                if (shortLength < areadt.Size.Height)
                {
                    shortLength = (int)areadt.Size.Height;
                }
                // (longLength + shortLength) / 2 scaled by Micron is compared with pointsize. The
                // fill test then needs areat to reach width * height * AreaRatio of the rect.
                var pointsizet = (Convert.ToDouble(longLength + shortLength) * 0.5 * Micron);
                double longone = (longLength > shortLength) ? longLength : shortLength;
                double shortone = (longLength < shortLength) ? longLength : shortLength;
                var areaRatiot = longLength * shortLength * AreaRatio;
                if (shortone > 0)
                {
                    var HWt = longone / shortone;
                    if (pointsizet < pointsize)
                    {
                        temp_ap.DrawContours(contours2, i, new Scalar(0), -1);
                        continue;
                    }
                    else if ((HWt > HW))
                    {
                        temp_ap.DrawContours(contours2, i, new Scalar(0), -1);
                        continue;
                    }
                    else if (areat < areaRatiot)
                    {
                        temp_ap.DrawContours(contours2, i, new Scalar(0), -1);
                        continue;
                    }
                    else
                    {
                        // The stored score is the equivalent diameter over the convex-hull
                        // diameter, times 1000. A circle of radius 10 (area 314, hull perimeter
                        // 62.8) scores 1000, and a 20 x 20 square (area 400, perimeter 80) scores
                        // about 886.
                        var area23t = Convert.ToDouble(areat);
                        var length23 = (contours2[i] as System.Collections.IList).Count;
                        var tmpdata = Math.Sqrt(4 * Math.PI * area23t / ((double)length23 * length23));
                        var circul = (Convert.ToInt32((tmpdata) * 1000));
                        //凸包周長から求めた直径と円相当直径の比
                        var convexHull = InputArray.Create(contours2[i]);
                        List<Point> resultHull = new List<Point>();
                        OutputArray hullOutput = OutputArray.Create(resultHull);
                        Cv2.ConvexHull(convexHull, hullOutput, true);
                        var hullDiameter = Cv2.ArcLength(resultHull.ToArray(), true) / Math.PI;
                        var equivDiameter = Math.Sqrt(areat / Math.PI) * 2;
                        circul = Convert.ToInt32(equivDiameter / hullDiameter * 1000);
                        // Row layout: [left, top, width, height, area, contour index, rect width,
                        // rect height, score]. The sixth value is a contour index, not a label.
                        poList.Add(new List<int>()
                        {
                            x,y,width,height,areat,i,longLength,shortLength,circul
                        });
                    }
                }
                else
                {
                    // A degenerate rect with a zero side is removed.
                    temp_ap.DrawContours(contours2, i, new Scalar(0), -1);
                    continue;
                }
            }
            var dd = rgb_ap.Split();
            srcmats[0] = dd[0];
            srcmats[1] = dd[1];
            srcmats[2] = dd[2];
            srcmats[3] = temp_ap;
            Cv2.Merge(srcmats, src);
            return src;
        }
        /// <summary>
        /// 結晶の汚れ除去と輪郭判定
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static unsafe Mat DebrisRemoval_Cryst(Mat src)
        {
            if (AddPontins != null && AddPontins.Count > 0)
            {
                // Each AddPontins outline is filled white, so its area passes the 240 threshold in
                // CrystBinarization.
                for (int jj = 0; jj < AddPontins.Count; jj++)
                {
                    Cv2.DrawContours(src, AddPontins, jj, new Scalar(255, 255, 255, 255), -1);
                }
            }
            src = CrystBinarization(src);
            //色とアルファ画像のみに分離して行う
            Mat[] srcmats = src.Split();
            rgb_ap = BaseImage.BaseTools.MergeMatFromMatArr(srcmats);
            temp_ap = srcmats[3].Clone();
            var labels = new Mat();
            var stats = new Mat();
            var centroids = new Mat();
            // Labels on alpha with 8-connectivity; n counts the background as label 0.
            var n = Cv2.ConnectedComponentsWithStats(temp_ap, labels, stats, centroids, PixelConnectivity.Connectivity8);
            //ラベルごとの画素点を取得
            AllFields = new List<List<Point>>();
            // There is one list per label, including the background slot. The callback puts label
            // L's pixels into AllFields[L - 1], so AllFields[i - 1] belongs to label i and the
            // last list stays empty.
            for (int i = 0; i < centroids.Height; i++)
            {
                AllFields.Add(new List<Point>());
            }
            labels.ForEachAsInt32((value, position) => CommonForEachForCon(value, position));
            keyValuePairs.Clear();
            keyValueSel.Clear();
            // Ring counters must exist before CommonForEachForInt32 runs, since it decrements
            // poAreaList[i] when circleCount > 1.
            for (var i = 0; i < circleCount; i++)
            {
                poAreaList.Add(0);
            }
            //削除点判定
            if (delPointFs != null && delPointFs.Count > 0)
            {
                // Each delete point removes the label under it, and a point on the background
                // (label 0) does nothing. ContainsKey stops two points on one blob from adding the
                // same key twice, which Dictionary.Add would reject with an exception.
                for (int j = 0; j < delPointFs.Count; j++)
                {
                    // At takes the row first and the column second, hence Y before X in the lookup
                    // below.
                    var _xt = (int)delPointFs[j].X;
                    var _yt = (int)delPointFs[j].Y;
                    var matValue = labels.At<int>(_yt, _xt);
                    if (matValue > 0 && !keyValuePairs.ContainsKey(matValue))
                    {
                        keyValuePairs.Add(matValue, 1);

                    }
                }
            }
            //背景を除くため１から
            for (var i = 1; i < stats.Height; i++)
            {
                var area23 = stats.At<int>(i, 4);
                var x = stats.At<int>(i, 0);
                var y = stats.At<int>(i, 1);
                int width = stats.At<int>(i, 2);
                int height = stats.At<int>(i, 3);

                if (keyValuePairs.ContainsKey(i))
                {
                    continue;
                }
                // With a Contour polygon, all four box corners must lie inside or on it. The
                // corners use x + width and y + height, one pixel past the blob's last column and
                // row.
                if (Contour != null && Contour.Count > 0)
                {
                    Point corner = new Point(x, y);
                    var test = Cv2.PointPolygonTest(Contour, corner, false);
                    if (test < 0)
                    {
                        keyValuePairs.Add(i, 1);
                        continue;
                    }
                    corner = new Point(x + width, y);
                    test = Cv2.PointPolygonTest(Contour, corner, false);
                    if (test < 0)
                    {
                        keyValuePairs.Add(i, 1);
                        continue;
                    }
                    corner = new Point(x + width, y + height);
                    test = Cv2.PointPolygonTest(Contour, corner, false);
                    if (test < 0)
                    {
                        keyValuePairs.Add(i, 1);
                        continue;
                    }
                    corner = new Point(x, y + height);
                    test = Cv2.PointPolygonTest(Contour, corner, false);
                    if (test < 0)
                    {
                        keyValuePairs.Add(i, 1);
                        continue;
                    }
                }
                // The box must stay at least border pixels from every edge.
                if (x >= border && (x + width) <= src.Cols - border && y >= border && (y + height) <= src.Rows - border)
                {

                }
                else
                {
                    keyValuePairs.Add(i, 1);
                    continue;
                }
                // This is integer division: width 25 with height 10 gives 2 and passes, while
                // width 30 with height 10 gives 3 and is removed. The cut-off is therefore a ratio
                // of 3 or more.
                if (width / height > 2)
                {
                    keyValuePairs.Add(i, 1);
                    continue;
                }
                else if (height / width > 2)
                {
                    keyValuePairs.Add(i, 1);
                    continue;
                }
                else if (area23 > src.Rows * src.Cols * 0.3)
                {
                    // Blobs over 30% of the image are removed, and their size is recorded in
                    // maxArea.
                    keyValuePairs.Add(i, 1);
                    maxArea = area23;
                }
                else
                {
                    // poArea is added before the shape tests below, so it also includes blobs that
                    // those tests remove.
                    poArea += area23;
                    OpenCvSharp.Mat matx = new OpenCvSharp.Mat(temp_ap,
                        new Rect(x, y, width, height));
                    var longLength = 0;
                    var shortLength = 0;
                    var i1 = i - 1;
                    // The minimum-area rect is fitted to all pixels of the label; longLength and
                    // shortLength are just its width and height.
                    RotatedRect areadt = Cv2.MinAreaRect(AllFields[i1]);
                    if (longLength < areadt.Size.Width)
                    {
                        longLength = (int)areadt.Size.Width;
                    }
                    if (shortLength < areadt.Size.Height)
                    {
                        shortLength = (int)areadt.Size.Height;
                    }
                    var pointsizet = (Convert.ToDouble(longLength + shortLength) * 0.5 * Micron);
                    double longone = (longLength > shortLength) ? longLength : shortLength;
                    double shortone = (longLength < shortLength) ? longLength : shortLength;
                    var areaRatio = longLength * shortLength * AreaRatio;
                    var convexHull = InputArray.Create(AllFields[i1]);
                    // 接收区域所需的输出数组（OutputArray）
                    List<Point> resultHull = new List<Point>();
                    OutputArray hullOutput = OutputArray.Create(resultHull);
                    // The convex hull of the pixels drives the fill test and the score: AreaRatio
                    // 0.8 removes a blob whose pixel count is below 80% of its hull area.
                    Cv2.ConvexHull(convexHull, hullOutput, true);
                    areaRatio = Cv2.ContourArea(resultHull, false) * AreaRatio;
                    var area23t = Cv2.ContourArea(resultHull, false);
                    var length23t = Cv2.ArcLength(resultHull, true);
                    // The score is 4*pi*area / perimeter squared of the hull, times 10000, so a
                    // circle scores about 10000 and a square about 7854.
                    var data1 = 4 * Math.PI * area23t / (length23t * length23t);
                    data1 *= 10000;
                    // A zero-width rect, as from a single pixel or a one-pixel line, is removed.
                    if (shortone > 0)
                        {
                            var HW0 = longone / shortone;
                            if (pointsizet < pointsize)
                            {
                                keyValuePairs.Add(i, 1);
                                continue;
                            }
                            else if (HW0 > HW)
                            {
                                keyValuePairs.Add(i, 1);
                                continue;
                            }
                            else if (area23 < areaRatio)
                            {
                                keyValuePairs.Add(i, 1);
                                continue;
                            }
                            else
                            {
                            var circul = (int)data1;
                            // Same row layout as DebrisRemoval_Cryst1, except that the sixth value
                            // is the label, which selection calls can find in labelMatForSel.
                            poList.Add(new List<int>() { x, y, width, height, area23, i, longLength, shortLength, circul });
                            }
                    }
                    else
                    {
                        keyValuePairs.Add(i, 1);
                        continue;
                    }
                }
            }
            // As in DebrisRemoval_New, the first pass clears removed labels, and the second finds
            // keyValueSel empty.
            labelMatForSel = labels;
            labels.ForEachAsInt32((value, position) => CommonForEachForInt32(value, position));
            labels.ForEachAsInt32((value, position) => CommonForEachForSel(value, position));
            var dd = rgb_ap.Split();
            srcmats[0] = dd[0];
            srcmats[1] = dd[1];
            srcmats[2] = dd[2];
            srcmats[3] = temp_ap;
            Cv2.Merge(srcmats, src);
            return src;
        }
        /// <summary>
        /// Estimates the roundness of the first contour in ground. The radius of the largest
        /// inscribed circle is found by brute force and corners come from GoodFeaturesToTrack; the
        /// mean reciprocal corner radius is then divided by that inscribed radius. It shows ground
        /// in a window and blocks until a key is pressed.
        /// </summary>
        private static double GetRoundness1(int width, int height, int x, int y)
        {
            //输入轮廓配准
            Cv2.FindContours(ground, out Point[][] contours2, out HierarchyIndex[] hierarchyIndexes, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
            Mat ground222 = Mat.Zeros(ground.Size(), MatType.CV_8UC3);
            var dist = 0.0;
            var maxDist = 0.0;
            Point innerCenter = new Point();
            // Every pixel of the given box is tested by signed distance to the outline. maxDist
            // ends as the inscribed radius, and stays 0 if no box pixel lies inside.
            for (var z = 0; z < width; z++)
            {
                for (var z2 = 0; z2 < height; z2++)
                {
                    Point z1 = new Point(x + z, y + z2);
                    dist = Cv2.PointPolygonTest(contours2[0], z1, true);
                    if (dist > maxDist)
                    {
                        maxDist = dist;
                        innerCenter = z1;
                    }
                }
            }
            Cv2.Circle(ground, Convert.ToInt16(innerCenter.X), Convert.ToInt16(innerCenter.Y), Convert.ToInt32(maxDist),
                Scalar.Black, 2, LineTypes.Link8);
            var result = 0.0;
            var convexHull = InputArray.Create(contours2[0]);
            List<Point> resultHull = new List<Point>();
            OutputArray hullOutput = OutputArray.Create(resultHull);
            Cv2.ConvexHull(convexHull, hullOutput, true);
            // Finds up to 100 corners with quality level 0.01, at least 30 px apart, block size 7,
            // without the Harris measure.
            var cornerPoints = Cv2.GoodFeaturesToTrack(
                    // 输入图像，必须是 8 位还是浮点数的单通道图像
                    InputArray.Create(ground), // 输入图像
                    100,  // 最多检测角点数量
                    0.01, // 角点特征值最小值系数（按比例）, 不能有负的，好像会浮点异常。
                    30,   // 最小欧几里得距离（角点间距离最小值）
                    InputArray.Create(new Mat()),  // 掩码
                    7,             // 角点周边区域参考大小值，它会影响自相关矩阵的特征值计算方式
                    false,         // 不使用 Harris 角点检测
                    0.04
                );
            foreach (var p in cornerPoints)
            {
                Cv2.Circle(ground, Convert.ToInt16(p.X), Convert.ToInt16(p.Y), 10,
                Scalar.White, 2, LineTypes.Link8);
                // The corner is matched to the first outline point within 3 px. FindIndex returns
                // -1 if there is none, which lands in the else branch below.
                var index = contours2[0].ToList().FindIndex(u => Math.Abs(u.X - p.X) < 3 && Math.Abs(u.Y - p.Y) < 3);
                List<Point2f> ss = new List<Point2f>();
                ss.Add(p);
                var count = 10;
                // Neighbours are taken 10 outline points before and after the corner, wrapping
                // past the end for the following one.
                if (index > count)
                {
                    ss.Add(contours2[0][index - count]);

                }
                else
                {
                    var m = count - index;
                    ss.Add(contours2[0][contours2[0].Length - count - 1]);

                }
                if (index + count < contours2[0].Length)
                {
                    ss.Add(contours2[0][index + count]);
                }
                else
                {
                    ss.Add(contours2[0][index + count - contours2[0].Length]);

                }
                var aa = ss[0];
                var bb = ss[1];
                var cc = ss[2];
                // Side a joins the corner to the earlier neighbour, b joins the two neighbours,
                // and h joins the corner to the later neighbour.
                var a = Math.Sqrt((aa.X - bb.X) * (aa.X - bb.X) + ((aa.Y - bb.Y) * (aa.Y - bb.Y)));
                var h = Math.Sqrt((aa.X - cc.X) * (aa.X - cc.X) + ((aa.Y - cc.Y) * (aa.Y - cc.Y)));
                var b = Math.Sqrt((bb.X - cc.X) * (bb.X - cc.X) + ((bb.Y - cc.Y) * (bb.Y - cc.Y)));
                // The law of cosines gives the angle at the earlier neighbour, and h / (2 sin of
                // that angle) is the circumradius of the three points. area1 therefore becomes 1 /
                // radius, the corner's curvature.
                var x44 = a * a + b * b - h * h;
                var costheta = x44 / (2 * a * b);
                var sintheta = Math.Sqrt(1 - costheta * costheta);
                var area1 = 0.5 * h / sintheta;
                area1 = 1 / area1;
                result += area1;
            }
            // The sum of curvatures is divided by maxDist and then by the corner count. With no
            // corners this is 0 / 0, which gives NaN in double.
            var ratio = result / maxDist;
            ratio = ratio / cornerPoints.Length;
            // The window stays open until a key is pressed, so this call blocks.
            using (new Window("ss", ground, WindowFlags.AutoSize))
            {
                Cv2.WaitKey(0);
            }
            return ratio;
        }
        /// <summary>
        /// Uses the same inscribed-radius search as GetRoundness1, but its corners are the convex
        /// hull vertices, each with its two neighbouring hull vertices. It shows the hull and
        /// ground in windows and blocks until a key is pressed.
        /// </summary>
        private static double GetRoundness2(int width, int height, int x, int y)
        {
            //输入轮廓配准
            Cv2.FindContours(ground, out Point[][] contours2, out HierarchyIndex[] hierarchyIndexes, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
            Mat ground222 = Mat.Zeros(ground.Size(), MatType.CV_8UC3);
            var dist = 0.0;
            var maxDist = 0.0;
            Point innerCenter = new Point();
            for (var z = 0; z < width; z++)
            {
                for (var z2 = 0; z2 < height; z2++)
                {
                    Point z1 = new Point(x + z, y + z2);
                    dist = Cv2.PointPolygonTest(contours2[0], z1, true);
                    if (dist > maxDist)
                    {
                        maxDist = dist;
                        innerCenter = z1;
                    }
                }
            }
            var convexHull = InputArray.Create(contours2[0]);
            List<Point> resultHull = new List<Point>();
            OutputArray hullOutput = OutputArray.Create(resultHull);
            Cv2.ConvexHull(convexHull, hullOutput, true);
            Cv2.Circle(ground, Convert.ToInt16(innerCenter.X), Convert.ToInt16(innerCenter.Y), Convert.ToInt32(maxDist),
                Scalar.Black, 2, LineTypes.Link8);
            var result = 0.0;
            var rrr = new List<List<Point>>();
            rrr.Add(resultHull);
            Cv2.DrawContours(ground222, rrr, 0, Scalar.White, 2, LineTypes.Link8);
            // Neighbours wrap: vertex 0 pairs with the last vertex, and the last vertex pairs with
            // vertex 0.
            for (var i = 0; i < resultHull.Count(); i++)
            {
                List<Point2f> ss = new List<Point2f>();
                ss.Add(resultHull[i]);
                if (i == 0)
                {
                    ss.Add(resultHull[resultHull.Count() - 1]);
                }
                else
                {
                    ss.Add(resultHull[i - 1]);
                }
                if (i == resultHull.Count() - 1)
                {
                    ss.Add(resultHull[0]);
                }
                else
                {
                    ss.Add(resultHull[i + 1]);
                }
                var aa = ss[0];
                var bb = ss[1];
                var cc = ss[2];
                var a = Math.Sqrt((aa.X - bb.X) * (aa.X - bb.X) + ((aa.Y - bb.Y) * (aa.Y - bb.Y)));
                var h = Math.Sqrt((aa.X - cc.X) * (aa.X - cc.X) + ((aa.Y - cc.Y) * (aa.Y - cc.Y)));
                var b = Math.Sqrt((bb.X - cc.X) * (bb.X - cc.X) + ((bb.Y - cc.Y) * (bb.Y - cc.Y)));
                var x44 = a * a + b * b - h * h;
                var costheta = x44 / (2 * a * b);
                var sintheta = Math.Sqrt(1 - costheta * costheta);
                var area1 = 0.5 * h / sintheta;
                area1 = 1 / area1;
                result += area1;
            }
            // Mean curvature over the hull vertices, divided by the inscribed radius.
            var ratioOut = result / maxDist;
            ratioOut = ratioOut / resultHull.Count();
            using (new Window("open", ground222, WindowFlags.AutoSize))
            {
                using (new Window("ss", ground, WindowFlags.AutoSize))
                {
                    Cv2.WaitKey(0);
                }
            }
            return ratioOut;
        }


        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void CommonForEachForCon(int* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var label = *value;
            if (label > 0)
            {
                try
                {
                    // The lock serialises adds to the shared lists, since List<T> does not support
                    // parallel writes and the callback may run on several threads.
                    lock (locker)
                    {
                        AllFields[label - 1].Add(new Point(col, row));
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Zeroes every labelled pixel of ground that does not belong to label hindex, leaving only
        /// that one blob.
        /// </summary>
        private static unsafe void CommonForEachForArc(int* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var label = *value;
            if (label > 0 && !(hindex == label))
            {
                ground.Set<int>(row, col, 0);
            }
        }

        /// <summary>
        /// Removes edge fragments of 500 pixels or fewer from a single-channel edge image. It
        /// returns the same Mat it was given, changed in place.
        /// </summary>
        private static unsafe Mat DebrisRemoval_CrystCanny(Mat src)
        {
            temp_ap = src;
            var labels = new Mat();
            var stats = new Mat();
            var centroids = new Mat();
            var n = Cv2.ConnectedComponentsWithStats(temp_ap, labels, stats, centroids, PixelConnectivity.Connectivity8);
            keyValuePairs.Clear();
            for (int i = 1; i < stats.Height; i++)
            {
                var size = stats.At<int>(i, 4);
                var _x = stats.At<int>(i, 0);
                var _y = stats.At<int>(i, 1);
                int _width = stats.At<int>(i, 2);
                int _height = stats.At<int>(i, 3);
                if (size <= 500)
                {
                    keyValuePairs.Add(i, 1);
                }
            }
            // labelMatForSel is replaced by these edge labels.
            labelMatForSel = labels;
            labels.ForEachAsInt32((value, position) => CommonForEachForInt32_CrystCanny(value, position));
            return temp_ap;
        }

        /// <summary>
        /// Writes one byte per pixel, so temp_ap must be single-channel here.
        /// </summary>
        private static unsafe void CommonForEachForInt32_CrystCanny(int* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            if (temp_value > 0)
            {
                if (keyValuePairs.ContainsKey(temp_value))
                {
                    temp_ap.Set<byte>(row, col, 0);
                }
            }
        }
        #endregion

        #region パブリック画像処理メソッド（境界線抽出に使用）
        /// <summary>
        /// Builds a boundary-extraction mask with the view helpers. It marks pixels in range, keeps
        /// or drops blobs by how they meet the transparent area (targetSelection), and removes
        /// blobs in the scope4 area range. It can then fill holes and, for binaryStyle 2, keep only
        /// blob rims.
        /// </summary>
        public static Mat ImageBinaryExtraction(Mat source, Mat mat, List<Args> lists, bool findContours = false)
        {
            // circleCount is zeroed so the shared callbacks skip their ring logic.
            colorInterval = 1;
            colorOneStart = 0;
            colorOneEnd = 0;
            colorTwoStart = 0;
            colorTwoEnd = 0;
            colorThreeStart = 0;
            colorThreeEnd = 0;
            circleCount = 0;
            var deleteBoundaryObject = false;
            var holeFilling = false;
            var debrisRemoval = false;
            debrisAreaStart = 0;
            debrisAreaEnd = 0;
            var binaryStyle = 0;
            var phaseColor = System.Drawing.Color.Red;
            var targetSelection = 1;
            var src = new Mat();
            foreach (var item in lists)
            {
                switch (item.Key)
                {
                    case "colorInterval":
                        if (item.Value is bool)
                        {
                            colorInterval = (bool)item.Value ? 2 : 1;
                        }
                        else
                        {
                            colorInterval = (int)item.Value;
                        }
                        break;
                    case "scope1":
                        colorOneStart = (int)((List<double>)item.Value)[0];
                        colorOneEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "scope2":
                        colorTwoStart = (int)((List<double>)item.Value)[0];
                        colorTwoEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "scope3":
                        colorThreeStart = (int)((List<double>)item.Value)[0];
                        colorThreeEnd = (int)((List<double>)item.Value)[1];
                        break;
                    case "deleteBoundaryObject":
                        deleteBoundaryObject = (bool)item.Value;
                        break;
                    case "holeFilling":
                        holeFilling = (bool)item.Value;
                        break;
                    case "debrisRemoval":
                        debrisRemoval = (bool)item.Value;
                        break;
                    case "binaryStyle":
                        binaryStyle = (int)item.Value;
                        break;
                    case "phaseColor":
                        phaseColor = System.Drawing.Color.FromArgb((int)item.Value);
                        break;
                    case "targetSelection":
                        targetSelection = (int)item.Value;
                        break;
                    case "scope4":
                        debrisAreaStart = (int)((List<double>)item.Value)[0];
                        debrisAreaEnd = (int)((List<double>)item.Value)[1];
                        break;
                }
            }
            // Target selection 1 and 3 tell a blob from the zero background by its colour, so a
            // black mask colour is raised to the nearest colour that is not black.
            if (targetSelection != 2 && phaseColor.R == 0 && phaseColor.G == 0 && phaseColor.B == 0)
                phaseColor = System.Drawing.Color.FromArgb(phaseColor.A, 0, 0, 1);
            vec4B.Item0 = phaseColor.B;
            vec4B.Item1 = phaseColor.G;
            vec4B.Item2 = phaseColor.R;
            vec4B.Item3 = phaseColor.A;
            ////画像処理で使用する画像を初期化
            src = BinarizationWithView(source);
            // For target selection 1 or 3 the result is rebuilt from temp_view, replacing the mask
            // returned by BinarizationWithView.
            if (targetSelection != 2) src = CalcContoursByTargetSelection_New(temp_view, targetSelection, source);
            // Debris removal runs only when it is enabled and scope4 has a positive upper end.
            // Blobs of debrisAreaStart to debrisAreaEnd pixels are then removed.
            if (debrisRemoval && debrisAreaEnd > 0) src = DebrisRemoval_NewWithView(src);
            if (holeFilling) src = HoleFilling_NewWithView(src);
            if (binaryStyle == 2)
            {
                // Outline style: temp still holds the BinarizationWithView layer and becomes the
                // erosion output, so src minus its erosion leaves a one-pixel rim.
                Cv2.Erode(src, temp, null, null, 1, BorderTypes.Constant, new Scalar?());
                src = (Mat)(src - temp);
                src = BaseImage.BaseTools.MergeMatFromMatArr(src, vec4B);
            }

            return src;
        }
        /// <summary>
        /// 2値化する(before GrayScale image Mat detail:Point:x.col y.row Size:x.Width y.Height)
        /// </summary>
        /// <param name="source">ターゲット画像</param>
        /// <returns></returns>
        private unsafe static Mat BinarizationWithView(Mat source)
        {
            var srcmats = source.Split();
            // alpha keeps the source's own alpha channel, so the callback can tell opaque pixels
            // from transparent ones.
            alpha = srcmats[3];
            Mat src;
            if (source.Type() == MatType.CV_8UC1)
            {
                src = source;
            }
            else
            {
                src = source.CvtColor(ColorConversionCodes.BGR2GRAY);
            }
            // Both layers start fully transparent. temp_view stays available after return for
            // CalcContoursByTargetSelection_New.
            temp_view = new Mat(src.Rows, src.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
            temp = new Mat(src.Rows, src.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));
            src.ForEachAsByte((value, position) => GrayForEachAsByteWithView(value, position));
            return temp.Clone();
        }
        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void GrayForEachAsByteWithView(byte* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            if (colorInterval == 1)
            {
                if (temp_value >= colorOneStart && temp_value <= colorOneEnd)
                {
                    // An in-range pixel that is opaque in the source is marked in both layers. A
                    // transparent one is marked only in temp_view, with alpha 0, so its colour is
                    // stored there but not visible.
                    if (alpha.At<byte>(row, col) > 0)
                    {
                        temp.Set<Vec4b>(row, col, vec4B);//設定した値の色をセットする
                        temp_view.Set<Vec4b>(row, col, vec4B);//設定した値の色をセットする
                    }
                    else
                    {
                        temp_view.Set<Vec4b>(row, col, new Vec4b(vec4B.Item0, vec4B.Item1, vec4B.Item2, 0));
                    }
                }
            }
            else
            {
                if ((temp_value >= colorTwoStart && temp_value <= colorTwoEnd) ||
                    (temp_value >= colorThreeStart && temp_value <= colorThreeEnd))
                {
                    if (alpha.At<byte>(row, col) > 0)
                    {
                        temp.Set<Vec4b>(row, col, vec4B);//設定した値の色をセットする
                        temp_view.Set<Vec4b>(row, col, vec4B);//設定した値の色をセットする
                    }
                    else
                    {
                        temp_view.Set<Vec4b>(row, col, new Vec4b(vec4B.Item0, vec4B.Item1, vec4B.Item2, 0));
                    }
                }
            }
        }
        /// <summary>
        /// デブリ除去処理（ビュー用）
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static unsafe Mat DebrisRemoval_NewWithView(Mat src)
        {
            //色とアルファ画像のみに分離して行う
            Mat[] srcmats = src.Split();
            rgb_ap = BaseImage.BaseTools.MergeMatFromMatArr(srcmats);
            temp_ap = srcmats[3].Clone();
            var labels = new Mat();
            var stats = new Mat();
            var centroids = new Mat();
            var n = Cv2.ConnectedComponentsWithStats(temp_ap, labels, stats, centroids, PixelConnectivity.Connectivity8);
            keyValuePairs.Clear();
            for (int i = 1; i < stats.Height; i++)
            {
                var size = stats.At<int>(i, 4);
                // Here the whole scope4 range decides removal: with [0, 50], every blob of 50
                // pixels or fewer is cleared. Nothing is recorded in poList.
                if (size >= debrisAreaStart && size <= debrisAreaEnd)
                {
                    keyValuePairs.Add(i, 1);
                }
            }
            labels.ForEachAsInt32((value, position) => CommonForEachForInt32(value, position));
            var dd = rgb_ap.Split();
            srcmats[0] = dd[0];
            srcmats[1] = dd[1];
            srcmats[2] = dd[2];
            srcmats[3] = temp_ap;
            Cv2.Merge(srcmats, src);
            return src;
        }

        /// <summary>
        /// 穴埋め処理（ビュー用）
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static unsafe Mat HoleFilling_NewWithView(Mat src)
        {
            //色とアルファ画像のみに分離して行う
            Mat[] srcmats = src.Split();
            // Same steps as HoleFilling_New, used on the boundary path.
            var newMat = srcmats[3];
            var color = src.CvtColor(ColorConversionCodes.BGRA2BGR);
            color = BaseImage.BaseTools.FillHole(color, new Scalar(255 - vec4B.Item0, 255 - vec4B.Item1, 255 - vec4B.Item2));
            newMat = BaseImage.BaseTools.FillHole(newMat, new Scalar(255));
            color.ForEachAsVec3b((value, position) => RGBForEachAsByteForHoleFillingNewWithView(value, position));
            var colorChannels = color.Split();
            srcmats[0] = colorChannels[0];
            srcmats[1] = colorChannels[1];
            srcmats[2] = colorChannels[2];
            srcmats[3] = newMat;
            Cv2.Merge(srcmats, src);
            return src;
        }
        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void RGBForEachAsByteForHoleFillingNewWithView(Vec3b* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            if ((*value).Item0 == 255 && (*value).Item1 == 255 && (*value).Item2 == 255)
            {
                (*value).Item0 = vec4B.Item0;
                (*value).Item1 = vec4B.Item1;
                (*value).Item2 = vec4B.Item2;
            }
        }
        /// <summary>
        /// ターゲットの色に合わせて2値化する
        /// </summary>
        /// <param name="src"></param>
        /// <param name="targetSelection"></param>
        /// <returns></returns>
        public static Mat CalcContoursByTargetSelection_New(Mat src, int targetSelection, Mat source)
        {
            //色とアルファ画像のみに分離して行う
            Mat[] srcmats = src.Split();
            // Works on temp_view, where in-range pixels carry the mask colour everywhere but have
            // alpha only where the source was opaque.
            alpha = srcmats[3].Clone();
            var tmp1 = BaseImage.BaseTools.MergeMatFromMatArr(srcmats);
            var tmp2 = srcmats[3].Clone();
            // FloodFill with a mask needs the mask two pixels larger than the image in each
            // dimension. It records every pixel that the targetSelection 3 fills reach.
            Mat mask = Mat.Zeros(tmp1.Rows + 2, tmp1.Cols + 2, MatType.CV_8UC1);
            var cloneTemp = tmp1.Clone();
            var pixelList = new List<Point>();
            /*色塗り範囲指定*/
            for (int i = 0; i < tmp2.Height; i++)
            {
                // Each opaque blob is found once: filling tmp2 from its first pixel clears the
                // rest of it, so later pixels of the same blob read 0.
                for (int j = 0; j < tmp2.Width; j++)
                {
                    int pixel = tmp2.At<byte>(i, j);
                    if (pixel > 0)
                    {
                        // FloodFill returns the number of pixels it changed. Filling the alpha
                        // copy counts the blob's opaque pixels, while filling the colour copy
                        // counts all connected pixels of the seed's colour, which can include
                        // transparent ones.
                        var result1 = Cv2.FloodFill(tmp2, new Point(j, i), new Scalar(0), out rect); var result2 = Cv2.FloodFill(cloneTemp, new Point(j, i), new Scalar(0, 0, 0), out rect);
                        // A different count means the blob runs on into the source's transparent
                        // area, so its seed is kept.
                        if (result1 != result2)
                        {
                            pixelList.Add(new Point(j, i));
                        }
                    }
                }
            }
            if (pixelList.Count > 0)
            {
                foreach (var item in pixelList)
                {
                    // Target 1 removes such blobs by clearing their alpha.
                    if (targetSelection == 1)
                    {
                        Cv2.FloodFill(alpha, item, new Scalar(0), out rect);
                    }
                    else if (targetSelection == 3)
                    {
                        // Target 3 refills them through the mask, so the mask marks their full
                        // extent, including the transparent part.
                        Cv2.FloodFill(tmp1, mask, item, new Scalar(vec4B.Item0, vec4B.Item1, vec4B.Item2), out rect);
                    }
                }
            }
            if (targetSelection == 3)
            {
                // The mask is offset by one pixel, so the image-sized window starts at (1, 1).
                // Filled mask pixels are 1, and 1 * 255 added to alpha saturates at 255, which
                // makes the whole blob opaque.
                var mask2 = new Mat(mask, new Rect(1, 1, tmp1.Width, tmp1.Height));
                alpha = (Mat)(alpha + mask2 * 255);
            }
            var colorChannels = tmp1.Split();
            srcmats[0] = colorChannels[0];
            srcmats[1] = colorChannels[1];
            srcmats[2] = colorChannels[2];
            srcmats[3] = alpha;
            Cv2.Merge(srcmats, src);
            return src;
        }
        #endregion

        #region プライベート画像処理メソッド（ここから下のメソッドは使用しないもしくは使用せずに使われない可能性）
        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void CommonForEachForInt32(int* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            // Label 0 is the background and is never touched.
            if (temp_value > 0)
            {
                if (keyValuePairs.ContainsKey(temp_value))
                {
                    rgb_ap.Set<Vec3b>(row, col, new Vec3b(0, 0, 0));
                    //アルファもゼロにしないとだめ
                    temp_ap.Set<byte>(row, col, 0);
                    // Mirrors GrayForEachAsByte: a removed pixel is taken off the same (r, R] ring
                    // in which it was counted, so the ring totals cover kept blobs only.
                    if (circleCount > 1)
                    {
                        var distance = Convert.ToInt32(Math.Sqrt((col - center.X) * (col - center.X)
                                                            + (row - center.Y) * ((row - center.Y))));
                        for (int i = 0; i < circleCount; i++)
                        {
                            int r = CircleR * (i + 0);
                            int R = CircleR * (i + 1);
                            if (r < distance && distance <= R)
                            {
                                lock (locker) poAreaList[i]--;
                                break;
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// 各画像処理を効率よく処理する為の共通メソッド
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static unsafe void CommonForEachForSel(int* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            if (temp_value > 0)
            {
                // Selected labels are painted in rgb_ap only; alpha is left as it is.
                if (keyValueSel.ContainsKey(temp_value))
                {
                    rgb_ap.Set<Vec3b>(row, col, new Vec3b(255, 255, 0));
                }
            }

        }

        /// <summary>
        /// Finds balls with HoughCircles on a median-filtered copy, then looks for dark cracks
        /// inside each one. Each disc is cropped, inverse-thresholded with scope1 and trimmed 15 px
        /// inside its rim, and its contours are summed into a crack length and width. A ball not
        /// near an edge gets a row in poList and its outline in particlePixles, drawn in
        /// colorList[1] if cracked and colorList[0] if not.
        /// </summary>
        public static unsafe Mat DrwCrackBall(Mat src)
        {
            temp = src.Clone();
            particlePixles.Clear();
            var index = 1;
            Mat aa = new Mat();
            Mat gray1 = new Mat();
            Cv2.MedianBlur(temp, gray1, 3);
            Mat gray = gray1.Clone();
            Cv2.CvtColor(gray1, gray, ColorConversionCodes.BGR2GRAY);
            // HoughCircles parameters: dp 1, centres at least 130 px apart, Canny upper threshold
            // 60, accumulator threshold 25, radius 35 to 80.
            CircleSegment[] circles = Cv2.HoughCircles(gray, HoughModes.Gradient, 1, 130, 60, 25, 35, 80);
            temp.CopyTo(aa);
            for (int i = 0; i < circles.Length; i++)
            {
                Cv2.Circle(aa, (int)circles[i].Center.X, (int)circles[i].Center.Y, (int)circles[i].Radius, new Scalar(0, 0, 255), 2, LineTypes.AntiAlias);
                Cv2.Circle(aa, (int)circles[i].Center.X, (int)circles[i].Center.Y, 3, new Scalar(0, 0, 255), 2, LineTypes.AntiAlias);
            }
            for (int k = 0; k < circles.Length; k++)
            {
                var left = (int)circles[k].Center.X - (int)circles[k].Radius;
                var right = (int)circles[k].Center.X + (int)circles[k].Radius;
                var top = (int)circles[k].Center.Y - (int)circles[k].Radius;
                var bottom = (int)circles[k].Center.Y + (int)circles[k].Radius;
                // Circles within 10 px of an edge or of the bottom 140-row band are skipped.
                if (left < 10 || right + 10 > temp.Width || top < 10 || bottom + 10 > temp.Height - 140)
                {
                    continue;
                }
                // photo is a filled disc for this ball; contours[0] is its outline, which is also
                // what particlePixles stores.
                Mat photo = new Mat(temp.Height, temp.Width, MatType.CV_8UC1, new Scalar(0));
                Cv2.Circle(photo, (int)circles[k].Center.X, (int)circles[k].Center.Y, (int)circles[k].Radius, Scalar.White, -1, LineTypes.AntiAlias);
                Cv2.FindContours(photo, out Point[][] contours, out HierarchyIndex[] hierarchyIndexes, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
                Cv2.DrawContours(photo, contours, -1, Scalar.White, -1, LineTypes.Link8, hierarchyIndexes, 4, new Point(0, 0));
                var srcll = new List<Point>();
                int row = photo.Height;
                int col = photo.Width;
                // Every disc pixel is collected and then given the byte value read from temp at
                // that spot, so photo holds image values inside the disc and 0 outside.
                for (int i = 0; i < row; i++)
                {
                    IntPtr ptr = photo.Ptr(i);
                    byte* pixel = (byte*)ptr.ToPointer();
                    for (int j = 0; j < col; j++)
                    {
                        if (pixel[j] != 0)
                        {
                            srcll.Add(new Point(j, i));
                        }
                    }
                }
                for (int jj = 0; jj < srcll.Count; jj++)
                {
                    var value = temp.Get<byte>(srcll[jj].Y, srcll[jj].X);
                    photo.Set<byte>(srcll[jj].Y, srcll[jj].X, value);
                }
                //切り取りサイズ
                var rect = Cv2.BoundingRect(contours[0]);
                // The crop is the disc's bounding box, and aa is reused as the blur output.
                var abb = new Mat(photo, rect);
                Cv2.GaussianBlur(abb, aa, new Size(3, 3), 0, 0, BorderTypes.Default);
                // BinaryInv sets pixels at or below colorOneStart to colorOneEnd and the rest to
                // 0, so dark cracks become foreground. The zeroed corners outside the disc become
                // foreground too.
                var abb2 = aa.Threshold(colorOneStart, colorOneEnd, ThresholdTypes.BinaryInv);
                Cv2.FindContours(abb2, out Point[][] contours1, out HierarchyIndex[] hierarchyIndexes1, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
                //円の中心
                var circleCenter = new Point2f(abb2.Cols / 2, abb2.Rows / 2);
                var circlebig = new Mat(abb2.Height, abb2.Width, MatType.CV_8UC1, new Scalar(0));
                // The inner disc is 15 px smaller than the ball and centred on the crop; a radius
                // of 50 keeps a disc of radius 35.
                Cv2.Circle(circlebig, (int)circleCenter.X, (int)circleCenter.Y, (int)circles[k].Radius - 15, Scalar.White, -1, LineTypes.AntiAlias);
                Cv2.FindContours(circlebig, out Point[][] contours3, out HierarchyIndex[] hierarchyIndexes3, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
                var srcll1 = new List<Point>();
                for (int i = 0; i < contours3.Length; i++)
                {
                    for (int j = 0; j < contours3[i].Length; j++)
                    {
                        srcll1.Add(contours3[i][j]);
                    }
                }
                //点切り取り
                var srcrect = new Rect(0, 0, abb.Width, abb.Height);
                // Pixels that are neither inside nor on the inner disc outline are cleared, which
                // drops the rim and the corners of the crop.
                for (var w = srcrect.X; w < srcrect.Right; w++)
                {
                    for (var h = srcrect.Y; h < srcrect.Bottom; h++)
                    {
                        //小的获胜，就是说内接圆比外部阈值小的时候，判定为边缘
                        var ii = Cv2.PointPolygonTest(srcll1, new Point2f(w, h), false);
                        if (ii == 1 || ii == 0)
                        {
                            continue;
                        }
                        else
                        {
                            abb2.Set<byte>(h, w, 0);
                        }
                    }
                }
                Cv2.FindContours(abb2, out Point[][] contours2, out HierarchyIndex[] hierarchyIndexes2, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
                //circle is max sort
                var contours6 = contours2.OrderByDescending(t => t.Count()).ToList();
                var crackArea = 0.0;
                var longSideTotal = 0f;
                var crackWidth = 0f;
                // Each crack contour is judged by its mean distance from the crop centre and by
                // its perimeter, in the order the contours were found.
                for (int i = 0; i < contours2.Length; i++)
                {
                    RotatedRect box = Cv2.MinAreaRect(contours2[i]);
                    var areabb3 = Cv2.BoundingRect(contours2[i]);
                    // cc2 is the longer side of the contour's minimum-area rect and is summed as
                    // the crack length.
                    var cc2 = box.Size.Width >= box.Size.Height ? box.Size.Width : box.Size.Height;
                    var d2 = box.Size.Width < box.Size.Height ? box.Size.Width : box.Size.Height;
                    d2 = d2 == 0 ? 1 : d2;
                    //輪郭点と円の中心との平均距離
                    var meanDistance = 0.0;
                    for (int jj = 0; jj < contours2[i].Count(); jj++)
                    {
                        var contourPoint = new Point2f(contours2[i][jj].X, contours2[i][jj].Y);
                        meanDistance += contourPoint.DistanceTo(circleCenter);
                    }
                    meanDistance /= contours2[i].Count();
                    var endPoints = new Point[2];
                    // Contours whose points lie on average more than 55 px from the centre are
                    // ignored.
                    if (meanDistance > 55)
                    {
                        continue;
                    }
                    // Contours with a perimeter under 15 px are ignored.
                    if (Cv2.ArcLength(contours2[i], true) < 15)
                    {
                        continue;
                    }
                    longSideTotal += cc2;
                    crackArea += Cv2.ContourArea(contours2[i], false);
                    // A single contour over 30% of the disc area stops the loop. It is already in
                    // crackArea, so the check after the loop then skips the whole ball; radius 50
                    // gives a limit of about 2356 pixels.
                    if (Cv2.ContourArea(contours2[i], false) > Math.PI * circles[k].Radius * circles[k].Radius * 0.3)
                    {
                        break;
                    }
                    // Contour points are shifted by the crop origin, so the crack is drawn in
                    // place on temp.
                    List<Point> pp = new List<Point>();
                    foreach (var item in contours2[i])
                    {
                        pp.Add(new Point() { X = item.X + rect.X, Y = item.Y + rect.Y });
                    }
                    var pp1 = new List<List<Point>>();
                    pp1.Add(pp);
                    Cv2.DrawContours(temp, pp1, 0, colorList[1], 1, LineTypes.Link8, null, 4, new Point(0, 0));
                }
                // A ball whose total crack area exceeds 30% of the disc gets no row and no
                // particlePixles entry.
                if (crackArea > Math.PI * circles[k].Radius * circles[k].Radius * 0.3)
                {
                    continue;
                }
                if (crackArea > 0)
                {
                    // Mean crack width is the area over the summed length, with a minimum of 1:
                    // area 120 over length 60 gives 2.
                    crackWidth = (float)crackArea / longSideTotal;
                    crackWidth = crackWidth < 1 ? 1 : crackWidth;
                    Cv2.Circle(temp, (int)circles[k].Center.X, (int)circles[k].Center.Y, (int)circles[k].Radius,
                        colorList[1], 2, LineTypes.AntiAlias);
                    Cv2.Circle(temp, (int)circles[k].Center.X, (int)circles[k].Center.Y, 3, colorList[1], 6, LineTypes.AntiAlias);
                }
                else
                {
                    Cv2.Circle(temp, (int)circles[k].Center.X, (int)circles[k].Center.Y, (int)circles[k].Radius,
                    colorList[0], 2, LineTypes.AntiAlias);
                    Cv2.Circle(temp, (int)circles[k].Center.X, (int)circles[k].Center.Y, 3, colorList[0], 6, LineTypes.AntiAlias);
                }
                //特徴表示
                var tmpArray = new List<int>() { (int)circles[k].Center.X, (int)circles[k].Center.Y,
                                                 (int)circles[k].Radius, (int)longSideTotal, (int)crackWidth, crackArea > 0?1:0 };
                // Keys start at 1 and follow poList order, so row k (counting from 0) belongs to
                // key k + 1.
                particlePixles.Add(index++, contours[0].ToList());
                poList.Add(tmpArray);
            }
            return temp.Clone();
        }
        /// <summary>
        /// 割れ粒子の輪郭を判定して描画する
        /// </summary>
        /// <param name="src"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public unsafe static Mat DrwCrackBall_New(Mat src, Mat source)
        {
            // Draws on a copy of source while taking its particles from the contours of the mask
            // src.
            temp = source.Clone();
            Mat abb3 = new Mat();
            Mat abb4 = new Mat();
            Cv2.CvtColor(src, abb3, ColorConversionCodes.BGR2GRAY);
            // Contours are taken in List mode, so inner hole outlines are also treated as
            // particles.
            Cv2.FindContours(abb3, out Point[][] contours5, out HierarchyIndex[] hierarchyIndexes5, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
            particlePixles.Clear();
            var index = 1;
            //下帯の割合
            var bottomRatio = 0.07291666666666667;
            for (int nn = 0; nn < contours5.Length; nn++)
            {
                //画像の端に接する点の数
                int num = 0;
                // A point counts as on the border if x or y is 0, if it lies within 5 px of the
                // right edge, or if it lies past the bottom band less 5 px. With 960 rows,
                // 0.0729166... * 960 = 70, so any y above 885 counts.
                for (int mm = 0; mm < contours5[nn].Length; mm++)
                {
                    var x = contours5[nn][mm].X;
                    var y = contours5[nn][mm].Y;
                    if (x == 0 || y == 0 || x > src.Cols - 5 || y > src.Rows - bottomRatio * src.Rows - 5)
                    {
                        num++;
                    }
                }
                // A contour with more than five such points, or an area below 4000 pixels, is
                // dropped.
                if (num > 5)
                {
                    continue;
                }
                if (Cv2.ContourArea(contours5[nn], false) < 4000)
                {
                    continue;
                }
                var srcRect = Cv2.BoundingRect(contours5[nn]);
                // Only points strictly inside count (m2 > 0), so a point on the outline does not
                // exclude the particle.
                if (CreackBallPointFs.Count > 0)
                {
                    var excluded = false;
                    foreach (var item in CreackBallPointFs)
                    {
                        var m2 = Cv2.PointPolygonTest(contours5[nn], new Point2f(item.X, item.Y), false);
                        if (m2 > 0)
                        {
                            excluded = true;
                            break;
                        }
                    }
                    if (excluded)
                    {
                        continue;
                    }
                }
                //形状係数
                var area23 = Cv2.ContourArea(contours5[nn], false);
                // The shape score is |4*pi*area / perimeter^2 - 1| * 1000: a circle scores about 0
                // and a square about 215.
                var length23 = Cv2.ArcLength(contours5[nn], true);
                var data = 4 * Math.PI * area23 / (length23 * length23);
                data = Math.Abs(data - 1);
                data *= 1000;
                // A K point forces the cracked flag, giving a row of left, top, height, -1, -1, 1,
                // score. These rows get no particlePixles entry, so from then on particlePixles
                // keys no longer line up with poList rows.
                if (CreackBallPointFsK.Count > 0)
                {
                    var flag = false;
                    foreach (var item in CreackBallPointFsK)
                    {
                        var m2 = Cv2.PointPolygonTest(contours5[nn], new Point2f(item.X, item.Y), false);
                        if (m2 > 0)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        Cv2.DrawContours(temp, contours5, nn, new Scalar(0, 0, 255, 255), 2, LineTypes.Link8, null, 4, new Point(0, 0));
                        poList.Add(new List<int>() { srcRect.X, srcRect.Y, srcRect.Height, -1, -1, 1, (int)data });
                        continue;
                    }
                }
                // A P point forces the uncracked flag, with the same row form and flag 0.
                if (CreackBallPointFsP.Count > 0)
                {
                    var flag = false;
                    foreach (var item in CreackBallPointFsP)
                    {
                        var m2 = Cv2.PointPolygonTest(contours5[nn], new Point2f(item.X, item.Y), false);
                        if (m2 > 0)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        Cv2.DrawContours(temp, contours5, nn, new Scalar(255, 0, 0, 255), 2, LineTypes.Link8, null, 4, new Point(0, 0));
                        poList.Add(new List<int>() { srcRect.X, srcRect.Y, srcRect.Height, -1, -1, 0, (int)data });
                        continue;
                    }
                }
                // The contour is filled into a blank mask, and each filled pixel then takes the
                // byte read from source. photo thus holds source values inside the particle and 0
                // outside.
                var photo = new Mat(abb3.Height, abb3.Width, MatType.CV_8UC1, new Scalar(0));
                Cv2.DrawContours(photo, contours5, nn, Scalar.White, -1, LineTypes.Link4, hierarchyIndexes5, 2, new Point(0, 0));
                var srcll = new List<Point>();
                int row = photo.Height;
                int col = photo.Width;
                for (int i = 0; i < row; i++)
                {
                    IntPtr ptr = photo.Ptr(i);
                    byte* pixel = (byte*)ptr.ToPointer();
                    for (int j = 0; j < col; j++)
                    {
                        if (pixel[j] != 0)
                        {
                            srcll.Add(new Point(j, i));
                        }
                    }
                }
                for (int jj = 0; jj < srcll.Count; jj++)
                {
                    var value = source.Get<byte>(srcll[jj].Y, srcll[jj].X);
                    photo.Set<byte>(srcll[jj].Y, srcll[jj].X, value);
                }
                //最大内接円
                var equivRadius = Math.Sqrt(area23 / Math.PI) * 0.5;
                // Signed-distance search over all filled pixels for the point farthest inside the
                // outline; maxDist ends as the inscribed radius.
                var dist = 0.0;
                var maxDist = 0.0;
                var innerCenter = new Point();
                foreach (var item in srcll)
                {
                    dist = Cv2.PointPolygonTest(contours5[nn], item, true);
                    if (dist > maxDist)
                    {
                        maxDist = dist;
                        innerCenter = item;
                    }
                }
                var contourPoints = new List<Point>();
                for (int i = 0; i < contours5[nn].Length; i++)
                {
                    contourPoints.Add(contours5[nn][i]);
                }
                //切り取りサイズ
                var abb = new Mat(photo, srcRect);
                // The particle's bounding box is cropped, blurred and inverse-thresholded with
                // scope1, so dark pixels inside become foreground.
                Cv2.GaussianBlur(abb, abb4, new Size(3, 3), 0, 0, BorderTypes.Default);
                var abb2 = abb4.Threshold(colorOneStart, colorOneEnd, ThresholdTypes.BinaryInv);
                // Crop pixels outside the particle outline are cleared. The coordinates are
                // shifted by the box origin because the outline is in full-image coordinates.
                for (var j = 0; j < abb2.Cols; j++)
                {
                    for (var j1 = 0; j1 < abb2.Rows; j1++)
                    {
                        var test = Cv2.PointPolygonTest(contourPoints, new Point2f(j + srcRect.X, j1 + srcRect.Y), false);
                        if (test == 1 || test == 0)
                        {
                            continue;
                        }
                        else
                        {
                            abb2.Set<byte>(j1, j, 0);
                        }
                    }
                }
                // One 3 x 3 dilation joins crack fragments that are a pixel apart before
                // contouring.
                var element = (InputArray)Cv2.GetStructuringElement(MorphShapes.Rect, new Size(3, 3), new Point(-1, -1));
                Cv2.MorphologyEx(abb2, abb2, MorphTypes.Dilate, element, new Point(-1, -1), 1, BorderTypes.Constant);
                Cv2.FindContours(abb2, out Point[][] contours2, out HierarchyIndex[] hierarchyIndexes1, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
                //面積、長さ、最小輪郭矩形判定（斜めの長さ判定）
                var contours4 = contours2.OrderByDescending(t => t.Count()).ToList();
                var area_ = 0.0;
                var feret1 = 0f;
                var ratio = 0.0;
                var arclength1 = 0.0;
                var centroid = new Point2f(abb2.Cols / 2, abb2.Rows / 2);
                var area23_1 = Cv2.ContourArea(contours5[nn], false);
                var mmin = abb2.Cols < abb2.Rows ? abb2.Cols / 2 : abb2.Rows / 2;
                for (int i = 0; i < contours4.Count(); i++)
                {
                    var area23_2 = Cv2.ContourArea(contours4[i], false);
                    RotatedRect box = Cv2.MinAreaRect(contours4[i]);
                    var rect = Cv2.BoundingRect(contours4[i]);
                    var cc2 = box.Size.Width >= box.Size.Height ? box.Size.Width : box.Size.Height;
                    var d2 = box.Size.Width < box.Size.Height ? box.Size.Width : box.Size.Height;
                    d2 = d2 == 0 ? 1 : d2;
                    List<Point> crackPoints = new List<Point>();
                    var shiftedPoints = new List<Point>();
                    var count = 0;
                    // Each point is shifted to image coordinates and counted if it lies less than
                    // 5 px inside the particle outline, or outside it.
                    foreach (var item in contours4[i])
                    {
                        Point p = new Point() { X = item.X + srcRect.X, Y = item.Y + srcRect.Y };
                        var o = Cv2.PointPolygonTest(contours5[nn], p, true);
                        shiftedPoints.Add(p);
                        if (o < 5)
                        {
                            ++count;
                        }

                    }
                    // This is an integer percentage: 30 of 40 points near the rim gives 75, so the
                    // contour is taken as rim and gets no crack points. 20 of 40 gives 50, and the
                    // points are kept.
                    if (count * 100 / contours4[i].Count() < 70)
                    {
                        shiftedPoints.ForEach(p => crackPoints.Add(p));
                    }
                    var innerArea = Cv2.ContourArea(contours4[i], false);
                    var innerLength = Cv2.ArcLength(contours4[i], true);
                    var data1 = 4 * Math.PI * area23 / (length23 * length23);
                    data1 = Math.Abs(data1 -1);
                    // A contour with fewer than 25 crack points (which covers every rim contour)
                    // or a perimeter under 30 px is not treated as a crack.
                    if (crackPoints.Count < 25)
                    {
                        continue;
                    }
                    if (innerLength < 30)
                    {
                        continue;
                    }
                    // Accepted cracks add their perimeter, longer rect side and area to the
                    // particle totals and are filled on temp in colorList[1].
                    arclength1 += Cv2.ArcLength(contours4[i], true);
                    feret1 += cc2;
                    area_ += Cv2.ContourArea(contours4[i], false);
                    List<List<Point>> tmp2 = new List<List<Point>>();
                    tmp2.Add(crackPoints);
                    Cv2.DrawContours(temp, tmp2, 0, colorList[1], -1, LineTypes.Link8, null, 2, new Point(0, 0));
                }
                if (area_ > 0)
                {
                    // ratio is the crack area over the crack perimeter, with a minimum of 1.
                    ratio = area_ / arclength1;
                    ratio = ratio < 1 ? 1 : ratio;
                    Cv2.DrawContours(temp, contours5, nn, new Scalar(0, 0, 255, 255), 2, LineTypes.Link8, null, 4, new Point(0, 0));
                }
                else
                {
                    Cv2.DrawContours(temp, contours5, nn, new Scalar(255, 0, 0, 255), 2, LineTypes.Link8, null, 4, new Point(0, 0));
                }
                // Keys start at 1 and count only the particles that reach this point. Row layout:
                // left, top, box height, summed long side, ratio, cracked flag, shape score.
                particlePixles.Add(index++, contourPoints);
                poList.Add(new List<int>() { srcRect.X, srcRect.Y, srcRect.Height, (int)feret1, (int)ratio, area_ > 0 ? 1 : 0, (int)data });
            }
            return temp.Clone();
        }
        /// <summary>
        /// This is JUST lineary Marked. There is not process in it.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static Mat SelectBall(Mat src, int x, int y, int r)
        {
            // Draws a marker of radius 8 at (x + r / 2, y + r / 2) on a copy.
            temp = src.Clone();
            Cv2.Circle(temp, x + r / 2, y + r / 2, 8, colorList[4], 6, LineTypes.AntiAlias);
            return temp;
        }
        /// <summary>
        /// This is JUST lineary Marked. There is not process in it.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static Mat SelectBallInt(Mat src, int index)
        {
            // Outlines the particle stored under the given key in colorList[4], at thickness 4, on
            // a copy. A key not in particlePixles throws KeyNotFoundException.
            temp = src.Clone();
            List<List<Point>> aa = new List<List<Point>>();
            aa.Add(particlePixles[index]);
            Cv2.DrawContours(temp, aa, 0, colorList[4], 4, LineTypes.Link8, null, 4, new Point(0, 0));
            var bb = Cv2.MinAreaRect(particlePixles[index]);
            var bc = Cv2.ContourArea(particlePixles[index]);
            return temp;
        }
        /// <summary>
        /// This is fast judjement.
        /// </summary>
        /// <param name="color"></param>
        private static void GetHalfCircles(Mat color)
        {
            // Draws Hough circles on color and checks each one against Canny edges. About 63
            // points are sampled round each circle, 0.1 rad apart, and marked green where an edge
            // lies within d pixels and blue otherwise. The result is shown in a window that blocks
            // until a key is pressed.
            Mat edges = new Mat();
            Mat gray = new Mat();
            Cv2.CvtColor(color, gray, ColorConversionCodes.BGRA2GRAY);
            Cv2.Canny(gray, edges, 200, 20);
            CircleSegment[] circles = Cv2.HoughCircles(gray, HoughModes.Gradient, 1, 80, 70, 24, 33, 52);
            for (int i = 0; i < circles.Length; i++)
            {
                Cv2.Circle(color, (int)circles[i].Center.X, (int)circles[i].Center.Y, 3, new Scalar(0, 255, 255), -1, LineTypes.AntiAlias);
                Cv2.Circle(color, (int)circles[i].Center.X, (int)circles[i].Center.Y, (int)circles[i].Radius, new Scalar(0, 0, 255), 1, LineTypes.AntiAlias);
            }
            Mat dist = new Mat();
            Cv2.BitwiseNot(edges, edges);
            // Inverting the edges makes edge pixels 0, so the distance transform gives each
            // pixel's distance to the nearest edge.
            Cv2.DistanceTransform(edges, dist, DistanceTypes.L2, DistanceTransformMasks.Mask3);
            float minR = 2;
            for (int i = 0; i < circles.Length; ++i)
            {
                int n = 0, match = 0;
                float radius = circles[i].Radius;
                // The tolerance is radius / 25 but never under 2: radius 40 gives 1.6, which is
                // raised to 2.
                float d = radius / 25;
                if (d < minR) d = minR;
                for (float th = 0; th < 2 * Math.PI; th += 0.1f)
                {
                    ++n;
                    float x = radius * (float)Math.Cos(th) + circles[i].Center.X;
                    float y = radius * (float)Math.Sin(th) + circles[i].Center.Y;
                    // Negative sample coordinates are clamped to 0 before dist is read.
                    if (x < 0) { x = 0; }
                    if (y < 0) { y = 0; }
                    if (dist.At<float>((int)y, (int)x) < d)
                    {
                        ++match;
                        Cv2.Circle(color, (int)x, (int)y, 3, new Scalar(0, 255, 0), 1, LineTypes.Link8);
                    }
                    else
                    {
                        Cv2.Circle(color, (int)x, (int)y, 3, new Scalar(255, 0, 0), 1, LineTypes.Link8);
                    }
                }
            }
            using (new Window("color", color, WindowFlags.AutoSize))
            {
                Cv2.WaitKey(0);
            }
        }

        /// <summary>
        /// Like Binarization, but its callback tests scope1 only, whatever colorInterval is, and
        /// leaves the bottom band unmarked.
        /// </summary>
        private unsafe static Mat BinarizationForM(Mat source)
        {
            Mat src;
            if (source.Type() == MatType.CV_8UC1)
            {
                src = source;
            }
            else
            {
                src = source.CvtColor(ColorConversionCodes.BGR2GRAY);
            }
            //グレーベースのレイヤーを作る
            temp = new Mat(src.Rows, src.Cols, MatType.CV_8UC4, new Scalar(0, 0, 0, 0));

            //操作画像
            try
            {
                src.ForEachAsByte((value, position) => GrayForEachAsByteForM(value, position));

            }
            catch (Exception)
            {
                throw;
            }

            //返り値がtempだと面倒なのでCloneしておく
            return temp.Clone();
        }

        private static unsafe void GrayForEachAsByteForM(byte* value, int* position)
        {
            var row = *position;
            var col = *(position + 1);
            var temp_value = *value;
            if (temp_value >= colorOneStart && temp_value <= colorOneEnd)
            {
                // Rows 0 to imageHight - 71 are marked: with 1030 rows, that is rows 0 to 959.
                if (row < imageHight - 70)//行が小さい(上にいる)
                {
                    temp.Set<Vec4b>(row, col, vec4B);//設定した値の色をセットする
                }
            }
        }
        #endregion
    }
}
