/*
 * Finds local maxima in a BitMap2d. FindMaxima walks the grid row by row and keeps each positive
 * pixel that is at least as large as all eight of its neighbours. It returns them as offset/value
 * pairs sorted by ascending value.
 */
using System.Collections.Generic;
using System;

namespace PaintDotNet.Adjust
{
    public class MaximunFinder
    {
        private BitMap2d bmp;
        private int width;
        private int height;

        public MaximunFinder(BitMap2d bmp)
        {
            this.bmp = bmp;
            width = bmp.width;
            height = bmp.height;
        }

        public List<Int16DoubleWithValue> FindMaxima()
        {
            List<Int16DoubleWithValue> maxima = new List<Int16DoubleWithValue>();
            int offset = 0;
            for (int j = 0; j < height; j++)
            {
                // offset advances together with i, so it always equals i + j * width.
                for (int i = 0; i < width; i++, offset++)
                {
                    if (IsMaxima(i, j, offset))
                    {
                        maxima.Add(new Int16DoubleWithValue(offset, bmp.GetPixel(offset)));
                    }
                }
            }

            // Sorts ascending by V, so the largest maximum ends up last in the list.
            maxima.Sort();

            return maxima;
        }

        private bool IsMaxima(int i, int j, int offset)
        {
            float v0 = bmp.GetPixel(offset);
            if (v0 == 0) return false;

            bool isMaxima = true;
            // Neighbour coordinates are clamped at the border, so an edge pixel is compared with
            // itself in place of each missing neighbour, and >= passes for any ordinary value.
            // Because the test is >=, every pixel on a flat plateau counts as a maximum.
            isMaxima &= v0 >= bmp.GetPixel(Math.Max(0, i - 1), Math.Max(0, j - 1));
            isMaxima &= v0 >= bmp.GetPixel(i, Math.Max(0, j - 1));
            isMaxima &= v0 >= bmp.GetPixel(Math.Min(width - 1, i + 1), Math.Max(0, j - 1));
            isMaxima &= v0 >= bmp.GetPixel(Math.Max(0, i - 1), j);
            isMaxima &= v0 >= bmp.GetPixel(Math.Min(width - 1, i + 1), j);
            isMaxima &= v0 >= bmp.GetPixel(Math.Max(0, i - 1), Math.Min(height - 1, j + 1));
            isMaxima &= v0 >= bmp.GetPixel(i, Math.Min(height - 1, j + 1));
            isMaxima &= v0 >= bmp.GetPixel(Math.Min(width - 1, i + 1), Math.Min(height - 1, j + 1));
            isMaxima &= v0 > 0;
            return isMaxima;
        }
    }
}
