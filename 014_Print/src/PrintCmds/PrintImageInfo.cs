/*
 * Stores a one-bit-per-byte raster and compares two rasters row by row. For each row that changed,
 * GetDifferentRows records the narrowest span that covers every differing pixel. It returns the
 * rows in ascending order and skips rows that are identical.
 */
using System.Collections.Generic;

namespace Print.PrintCmds
{
    public class PrintImageInfo
    {
        /// <summary>
        /// Allocates height rows of width bytes each, all zero, meaning nothing is printed. Zero
        /// height gives an empty array.
        /// </summary>
        public PrintImageInfo(int width, int height)
        {
            Data = new byte[height][];
            for (int i = 0; i < height; i++)
            {
                Data[i] = new byte[width];
            }
            this.Height = height;
            this.Width = width;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }
        /// <summary>
        /// 打印数据,行索引=>行数据=>单个像素点值（0或1，0表示不打印，1表示打印）
        /// </summary>
        public byte[][] Data { get; set; }

        /// <summary>
        /// 找到两张图片中不一致的行数据
        /// </summary>
        /// <param name="orignalImage"></param>
        /// <param name="newImage"></param>
        /// <returns></returns>
        public static List<DifferentRowInfo> GetDifferentRows(PrintImageInfo orignalImage, PrintImageInfo newImage)
        {
            List<DifferentRowInfo> result = new List<DifferentRowInfo>();
            // Loops use the original image's Height and Width to index both images, so newImage
            // needs at least as many rows and row bytes.
            for (int i = 0; i < orignalImage.Height; i++)
            {
                int firstDifferentIndex = -1;
                byte[] orignalRow = orignalImage.Data[i];
                byte[] newRow = newImage.Data[i];
                for (int j = 0; j < orignalImage.Width; j++)
                {
                    if (orignalRow[j] != newRow[j])
                    {
                        firstDifferentIndex = j;
                        break;
                    }
                }
                // If nothing differs after the first mismatch, the span stays one pixel wide.
                int lastDifferentIndex = firstDifferentIndex;
                if (firstDifferentIndex > -1)
                {
                    // Scans back from the right edge to find the last mismatch. Example: original
                    // {0,1,1,0,0} and new {0,0,1,1,0} give first 1 and last 3, so Data is {0,1,1}
                    // with DifferentStartIndex 1.
                    for (int j = orignalImage.Width - 1; j > firstDifferentIndex; j--)
                    {
                        if (orignalRow[j] != newRow[j])
                        {
                            lastDifferentIndex = j;
                            break;
                        }
                    }
                    int differentWidth = lastDifferentIndex - firstDifferentIndex + 1;
                    byte[] differentData = new byte[differentWidth];
                    for (int k = 0; k < differentWidth; k++)
                    {
                        differentData[k] = newRow[firstDifferentIndex + k];
                    }
                    DifferentRowInfo differentRow = new DifferentRowInfo()
                    {
                        RowIndex = i,
                        DifferentStartIndex = firstDifferentIndex,
                        Data = differentData,
                        NewRow = newRow
                    };
                    result.Add(differentRow);
                }
            }
            return result;
        }
    }
}
