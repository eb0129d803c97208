using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using norlenex.Util;

namespace Norlenex.Document.Views.VectorElements
{
    /// <summary>
    /// ピクセルファへアクセスするためのクラスです。
    /// </summary>
    public class SimpleImageData : IImageData
    {
        /// <summary>
        /// /FastBitmapIOクラスのインスタンス。
        /// </summary>
        private  norlenex.Util.FastBitmapIO _fastBitmapIO;

        /// <summary>
        /// 指定したビットマップを元に、SimpleImageDataクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="bitmap">ビットマップ化された画像。</param>
        public SimpleImageData(Bitmap bitmap)
        {
            // The size is cast to int, so a fractional size is cut down, e.g. 100.7 becomes 100.
            Width = (int)bitmap.Size.Width;
            Height = (int)bitmap.Size.Height;
            _fastBitmapIO = new norlenex.Util.FastBitmapIO(bitmap);
            // The bits are locked only while a pixel is read.
        }

        private Color GetPixel(int x, int y)
        {
            _fastBitmapIO.LockBits();
            try
            {
                return _fastBitmapIO.GetPixel(x, y);
            }
            finally
            {
                _fastBitmapIO.UnlockBits();
            }
        }

        /// <summary>
        /// 指定したX,Y座標が表す点の色を取得します。
        /// </summary>
        /// <param name="point">座標を保持する値。</param>
        /// <returns>指定した座標点の色。</returns>
        public Color this[Point point] => GetPixel((int)point.X, (int)point.Y);

        /// <summary>
        /// 指定したX,Y座標が表す点の色を取得します。
        /// </summary>
        /// <param name="x">X座標。</param>
        /// <param name="y">Y座標。</param>
        /// <returns>指定した座標点の色。</returns>
        public Color this[int x, int y] => GetPixel(x, y);

        /// <summary>
        /// 幅を取得または設定する値。
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// 高さを取得または設定する値。
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// SimpleImageDataクラスのインスタンスが破棄されたときに、fastBitmapIOクラスのBitmapDataをnullにして、fastBitmapIOクラスもnullにします。
        /// </summary>
        ~SimpleImageData()
        {
            _fastBitmapIO = null;
        }
    }
}
