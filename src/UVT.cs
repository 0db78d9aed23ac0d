/*
 * Groups three double fields, u, v and t, into one value.
 */
namespace PaintDotNet.Adjust
{
    public struct UVT
    {
        public double u, v, t;
    }
}
