namespace norlenex.Util
{
    /// <summary>
    /// 控件文字排版方向 (the current copy of 008's Utils.TextDirection; the values are stored in
    /// label files)
    /// </summary>
    public enum TextDirection
    {
        /// <summary>
        /// 正向水平
        /// </summary>
        Horizontal,
        /// <summary>
        /// 旋转90度
        /// </summary>
        HorizontalRotateNeg90,
        ///竖排文字
        Vertical,
        // Directions the current editor draws (011 CustomTextBlock, TextElementViewModel),
        // numbered after the three stored ones; the stored ones under the names those files give
        // them.
        Normal,
        HorizontalRotate = HorizontalRotateNeg90,
        Rotate90 = HorizontalRotateNeg90,
        Bottom2Top = Vertical,
        IntervalHorizontal = Normal + 1,
        Horizontal180,
        HorizontalLeftToRight,
        HorizontalRightToLeft,
    }
}
