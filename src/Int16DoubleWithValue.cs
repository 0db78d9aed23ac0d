/*
 * Pairs an array offset with its value and orders instances by value alone, so sorting a list of
 * them gives ascending value order.
 */
namespace PaintDotNet.Adjust
{
    public struct Int16DoubleWithValue : System.IComparable<Int16DoubleWithValue>
    {
        public int O;
        public float V;

        public Int16DoubleWithValue(int offset, float value)
        {
            O = offset;
            V = value;
        }

        public int CompareTo(Int16DoubleWithValue other)
        {
            return V.CompareTo(other.V);
        }
    }
}
