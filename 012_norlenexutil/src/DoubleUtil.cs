using System;

namespace norlenex.Util
{
    /// <summary>
    /// 双精度浮点数工具类
    /// </summary>
    public static class DoubleUtil
    {
        /// <summary>
        /// 判断两个双精度浮点数是否在精度范围内相等
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool CompareWithTolerance(this double a, double b, double epsilon)
        {
            // The comparison is strict, so an epsilon of 0 never matches and NaN never matches.
            // 1.0 vs 1.05 with epsilon 0.1 is true.
            return Math.Abs(a - b) < epsilon;
        }
    }
}
