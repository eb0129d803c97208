/*
 * Holds an image as one byte array per row and compares two such images row by row.
 * GetDifferentRows reports, for each changed row, the span from its first to its last differing
 * byte, taken from the new image, together with the whole new row.
 */
using System;
using System.Collections.Generic;

namespace Print.PrintCmds
{
    /// <summary>
    /// 打印图像信息
    /// </summary>
    public class PrintImageInfo
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public PrintImageInfo(int width, int height)
        {
            // Builds a jagged array of Height rows, each a separate zero-filled array of Width
            // bytes.
            Data = new byte[height][];
            for (int i = 0; i < height; i++)
            {
                Data[i] = new byte[width];
            }
            Height = height;
            Width = width;
        }

        /// <summary>
        /// 打印图像宽度
        /// </summary>
        public Int32 Width { get; private set; }

        /// <summary>
        /// 打印图像高度
        /// </summary>
        public Int32 Height { get; private set; }

        /// <summary>
        /// 打印图像数据
        /// </summary>
        public Byte[][] Data { get; set; }

        /// <summary>
        /// 获取不同行数据
        /// </summary>
        /// <param name="orignalImage"></param>
        /// <param name="newImage"></param>
        /// <returns></returns>
        public static List<DifferentRowInfo> GetDifferentRows(PrintImageInfo orignalImage, PrintImageInfo newImage)
        {
            var result = new List<DifferentRowInfo>();
            // Loop bounds come from the original image, so the new image needs at least as many
            // rows and bytes per row; otherwise an IndexOutOfRangeException is thrown.
            for (int i = 0; i < orignalImage.Height; i++)
            {
                var differentStartIndex = -1;
                var oldRow = orignalImage.Data[i];
                var newRow = newImage.Data[i];
                for (int y = 0; y < orignalImage.Width; y++)
                {
                    if (oldRow[y] != newRow[y])
                    {
                        differentStartIndex = y;
                        break;
                    }
                }
                var differentEndIndex = differentStartIndex;
                if (differentStartIndex > -1)
                {
                    // Scans backward only to just past the start. If no later byte differs, the
                    // end equals the start and the span is one byte long.
                    for (int y = orignalImage.Width - 1; y > differentStartIndex; y--)
                    {
                        if (oldRow[y] != newRow[y])
                        {
                            differentEndIndex = y;
                            break;
                        }
                    }
                    // Example: old {0,1,2,3,4} and new {0,9,2,8,4} give start 1, end 3, length 3
                    // and Data {9,2,8}. Unchanged bytes inside the span are kept. Rows with no
                    // difference are skipped.
                    var differentLength = differentEndIndex - differentStartIndex + 1;
                    var differentRowData = new byte[differentLength];
                    for (int n = 0; n < differentLength; n++)
                    {
                        differentRowData[n] = newRow[differentStartIndex + n];
                    }
                    // NewRow refers to the new image's own row array, so later edits to that image
                    // show up here.
                    var data = new DifferentRowInfo()
                    {
                        RowIndex = i,
                        DifferentStartIndex = differentStartIndex,
                        Data = differentRowData,
                        NewRow = newRow
                    };
                    result.Add(data);
                }
            }
            return result;
        }
    }
}
