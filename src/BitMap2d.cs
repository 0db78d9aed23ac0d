/*
 * Holds a width-by-height grid of floats in one row-major array, where pixel (x, y) sits at x + y
 * * width. It can be filled with a constant or copied from an OpenCvSharp Mat. MakeBmp renders it
 * as an inverted grayscale bitmap, stretched between the grid's own minimum and maximum.
 */
namespace PaintDotNet.Adjust
{
    public class BitMap2d
    {
        public float[] data;
        public int width;
        public int height;

        public BitMap2d(int width, int height, float v)
        {
            this.width = width;
            this.height = height;
            data = new float[width * height];
            for (int i = 0; i < width * height; i++)
                data[i] = v;
        }

        public unsafe BitMap2d(OpenCvSharp.Mat mat)
        {
            width = mat.Width;
            height = mat.Height;
            data = new float[width * height];
            // Calls FunctionForEachAsFloat once per element, so data and width must be set before
            // this call.
            mat.ForEachAsFloat(FunctionForEachAsFloat);
        }

        unsafe void FunctionForEachAsFloat(float* value, int* position)
        {
            // position[0] is taken as the row and position[1] as the column, which gives the same
            // row-major index that GetPixel uses.
            data[*position * width + position[1]] = *value;
        }

        public void SetPixel(int x, int y, byte v)
        {
            data[x + y * width] = v;
        }

        public float GetPixel(int x, int y)
        {
            return data[x + y * width];
        }

        public void SetPixel(int offset, byte v)
        {
            data[offset] = v;
        }

        public float GetPixel(int offset)
        {
            return data[offset];
        }

        public System.Drawing.Bitmap MakeBmp()
        {
            float minV = float.MaxValue;
            float maxV = float.MinValue;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    float v = GetPixel(i, j);
                    if (v > maxV) maxV = v;
                    if (v < minV) minV = v;
                }
            }

            // Zero when every value is equal; it then counts as 1, so every pixel maps to 255.
            float allV = maxV - minV;
            if (allV == 0) allV = 1;
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    float v = GetPixel(i, j);
                    // Inverts the stretch, so the minimum gives 255 and the maximum gives 0. With
                    // min 2, max 10 and v 6, 255 * 4 / 8 is 127.5, which truncates to 127, so cv
                    // is 128.
                    int cv = 255 - (int)(255f * (v - minV) / allV);
                    byte b = unchecked((byte)cv);
                    System.Drawing.Color c = System.Drawing.Color.FromArgb(b, b, b);
                    bmp.SetPixel(i, j, c);
                }
            }

            return bmp;
        }
    }
}
