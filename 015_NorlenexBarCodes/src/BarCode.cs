namespace Norlenex.BarCodes
{
    /// <summary>
    /// Base for every symbology here: the text is given at construction and Encode turns it into
    /// one module per array element, true for a dark module.
    /// </summary>
    public abstract class BarCode
    {
        /// <summary>
        /// Encode the barcode
        /// 0 is a white bar and 1 is a black bar
        /// </summary>
        /// <returns></returns>
        public abstract bool[] Encode();

        /// <summary>
        /// Is this barcode valid
        /// Check the string
        /// </summary>
        /// <returns></returns>
        public abstract bool IsValid();

        public BarCode(string text) { Text = text; }

        /// <summary>
        /// the text
        /// </summary>
        public string Text { get; protected set; }
    }
}
