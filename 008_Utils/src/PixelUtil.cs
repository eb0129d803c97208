namespace Utils
{
    public static class PixelUtil
    {
        /// <summary>
        /// Assumes 96 pixels per inch, so 96 px gives 25.4 mm.
        /// </summary>
        public static double ConvertToMM(double pixelValue)
        {
            return 25.4 * pixelValue / 96;
        }
        public static double ConvertToPixel(double mmValue)
        { 
            // Inverse of ConvertToMM: 25.4 mm gives 96 px.
            return 96 *mmValue/25.4;
        }
    }
}
