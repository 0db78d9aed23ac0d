using OpenCvSharp;

namespace PaintDotNet.Base
{
    /// <summary>
    /// Holds the function models the jobs take (FunctionModel.PhaseModel).
    /// </summary>
    public class FunctionModel
    {
        /// <summary>
        /// A phase: its pixels as a CV_8UC4 Mat (or null) and its colour as an ARGB int.
        /// </summary>
        public class PhaseModel
        {
            public Mat mat;

            public int color;
        }
    }
}
