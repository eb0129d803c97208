namespace Norlenex.Document.Views.NinePatch
{
    /// <summary>
    /// The data of a PNG's nine-patch (npTc) chunk, as NinePatchResolver reads it: the stretch
    /// divisions on each axis, the padding and the region colours.
    /// </summary>
    public struct NinePatchChunk
    {
        public byte wasDeserialized;
        public byte numXDivs;
        public byte numYDivs;
        public byte numColors;
        public int[] xDivs;
        public int[] yDivs;
        public uint[] colors;
        public int paddingLeft;
        public int paddingRight;
        public int paddingTop;
        public int paddingBottom;
    }
}
