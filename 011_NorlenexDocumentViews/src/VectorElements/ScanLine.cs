namespace Norlenex.Document.Views.VectorElements
{
    /// <summary>
    /// 連続した線分の構造体です。
    /// </summary>
    struct ScanLine
    {
        /// <summary>
        /// X座標を表す整数値。
        /// </summary>
        private int x;
        /// <summary>
        /// Y座標を表す整数値。
        /// </summary>
        private int y;
        /// <summary>
        /// 線分の長さを表す整数値。
        /// </summary>
        private int length;

        /// <summary>
        /// X座標を表す整数値です。
        /// </summary>
        public int X { get => x; }
        /// <summary>
        /// Y座標を表す整数値です。
        /// </summary>
        public int Y { get => y; }
        /// <summary>
        /// 線分の長さを表す整数値です。
        /// </summary>
        public int Length { get => length; }

        /// <summary>
        /// ハッシュ値を返します。
        /// </summary>
        /// <returns>ハッシュ値。</returns>
        public override int GetHashCode()
        {
            // This is the sum of the three fields. Equal runs get equal hashes, but different runs
            // can share one, e.g. (1,2,3) and (3,2,1) both give 6.
            return this.length.GetHashCode() + this.x.GetHashCode() + this.y.GetHashCode();
        }

        /// <summary>
        /// 渡されたオブジェクトが等しいかどうかを判定します。
        /// </summary>
        /// <param name="obj">比較するオブジェクト。</param>
        /// <returns>これらが等しければ真。それ以外は偽。</returns>
        public override bool Equals(object obj)
        {
            if (obj is ScanLine)
            {
                var pt = (ScanLine)obj;
                return this.x == pt.x && this.y == pt.y && this.length == pt.length;
            }

            return false;
        }

        /// <summary>
        /// 渡された2つの構造体が等しいかどうかを取得します。
        /// </summary>
        /// <param name="lhs">ScanLineの構造体。</param>
        /// <param name="rhs">ScanLineの構造体。</param>
        /// <returns>これらが等しければ真。それ以外は偽。</returns>
        public static bool operator ==(ScanLine lhs, ScanLine rhs)
        {
            // This must agree with Equals, so all three fields take part.
            return lhs.x == rhs.x && lhs.y == rhs.y && lhs.length == rhs.length;
        }

        /// <summary>
        /// 渡された2つの構造体が等しいかどうかを取得します。
        /// </summary>
        /// <param name="lhs">ScanLineの構造体。</param>
        /// <param name="rhs">ScanLineの構造体。</param>
        /// <returns>これらが等しくなければ真。それ以外は偽。</returns>
        public static bool operator !=(ScanLine lhs, ScanLine rhs)
        {
            return (lhs == rhs) ? false : true;
        }

        /// <summary>
        /// 文字列型の値を返します。
        /// </summary>
        /// <returns> 文字列型の値。</returns>
        public override string ToString()
        {
            // The format is (x,y):[length], e.g. (3,4):[5].
            return $"({this.x.ToString()},{this.y.ToString()}):[{this.length.ToString()}]";
        }

        /// <summary>
        /// 構造体を初期化します。
        /// </summary>
        /// <param name="x">X座標を表す整数値。</param>
        /// <param name="y">Y座標を表す整数値。</param>
        /// <param name="length">線分の長さを表す整数値。</param>
        public ScanLine(int x, int y, int length)
        {
            // The run covers pixels x to x + length - 1 on row y, as SimpleBinaryImage.Invert
            // reads it. There are no setters, so a value never changes after this.
            this.x = x;
            this.y = y;
            this.length = length;
        }
    }
}
