using OpenCvSharp;

namespace PaintDotNet.Adjust
{
    public partial class AdjustIntent
    {
        /// <summary>
        /// Edge of an image; the member names are used exactly as written.
        /// </summary>
        public enum Side
        {
            Top,
            Left,
            Right,
            Buttom
        }
    }
}
