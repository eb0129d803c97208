using System;
using Avalonia;
using Avalonia.Media;

namespace Norlenex.Document.Views.VectorElements
{
    /// <summary>
    /// 画像の2値化を表すクラスです。
    /// </summary>
    internal class SimpleBinaryImage : IBinaryImage
    {
        /// <summary>
        /// 二値化されたbool型2次元配列。
        /// </summary>
        private bool[,] _data;

        /// <summary>
        /// SimpleBinaryImageクラスを初期化します。
        /// </summary>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public SimpleBinaryImage(int width, int height)
        {
            Width = width;
            Height = height;
            // The array is indexed [x, y], column first. Zero width or height gives an array with
            // no cells, which IsEmpty reports.
            _data = new bool[Width, Height];
        }

        /// <summary>
        /// 指定した*x*,*y*座標が黒く塗られているかどうかを表す bool 値を取得または設定します。
        /// </summary>
        /// <param name="pt">座標を保持する値。</param>
        /// <returns>指定した座標が黒く塗られている場合は true。それ以外の場合は false。</returns>
        public bool this[Point pt]
        {
            get
            {
                // Coordinates are cut toward zero, so 2.9 reads cell 2 and -0.5 reads cell 0.
                // Anything outside the array throws IndexOutOfRangeException.
                return _data[(int)pt.X, (int)pt.Y];
            }

            set
            {
                _data[(int)pt.X, (int)pt.Y] = value;
            }
        }

        /// <summary>
        /// 指定した*x*,*y*座標が黒く塗られているかどうかを表す bool 値を取得または設定します。
        /// </summary>
        /// <param name="x">X座標を表す整数値。</param>
        /// <param name="y">Y座標を表す整数値。</param>
        /// <returns>指定した座標が黒く塗られている場合は true。それ以外の場合は false。</returns>
        public bool this[int x, int y]
        {
            get
            {
                return _data[x, y];
            }

            set
            {
                _data[x, y] = value;
            }
        }

        /// <summary>
        /// 幅を取得または設定する値。
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// 高さを取得または設定する値。
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// 情報を持っているかどうかを Boolean 値で取得します。
        /// true であれば空、false であれば空でない。
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Width <= 0 || Height <= 0;
            }
        }

        /// <summary>
        /// 新しいbool値を指定して、全ピクセルを塗りつぶします。
        /// </summary>
        /// <param name="newValue">塗りつぶす対象のbool値。</param>
        public void Clear(bool newValue)
        {
            for (int x = 0; x < this.Width; ++x)
            {
                for (int y = 0; y < this.Height; ++y)
                {
                    _data[x, y] = newValue;
                }
            }
        }

        /// <summary>
        /// 指定したスキャンラインの範囲のピクセルの色を反転させます。
        /// </summary>
        /// <param name="scan">反転させる範囲。</param>
        public void Invert(ScanLine scan)
        {
            // This touches X to X + Length - 1 on row Y. A length of zero or less changes nothing,
            // and inverting the same run twice restores it.
            for (int i = scan.X; i < scan.X + scan.Length; ++i)
            {
                this[i, scan.Y] = !this[i, scan.Y];
            }
        }

        /// <summary>
        /// SimpleBinaryImageクラスのインスタンスが破棄されたときに、2値化されたbool型2次元配列もnullにします。
        /// </summary>
        ~SimpleBinaryImage()
        {
            _data = null;
        }
    }
}
