namespace norlenex.Print;

/// <summary>
/// Commands of the printers with their own command set (PrintCmdMode.Custom: tube marking
/// printers, PT66DC's version query). Every getter returns a new array, so callers may set the
/// parameter byte at the end. Where a value is not found in the code, the README ("Printer
/// command bytes") says so.
/// </summary>
public static class CustomCommandBytes
{
    /// <summary>
    /// One raster row: this byte, the byte count, then the row (16 01 00 is a blank row).
    /// </summary>
    public static byte[] PrintLine => new byte[] { 0x16 };

    /// <summary>
    /// 半切深度: 1B 37 13 depth (from the command noted in HalfCutAutoTubeMarkingPrinter).
    /// </summary>
    public static byte[] SetHalfCutDepth => new byte[] { 0x1B, 0x37, 0x13, 0x00 };

    /// <summary>
    /// 前进到切割位置 (0D, as NorlenexPrintCmdBytes.GoToFullCut)
    /// </summary>
    public static byte[] GoToFullCutPosition => new byte[] { 0x0D };

    // Not in the code: placeholders (see the README). Those ending in 0x00 carry a value there.
    public static byte[] Forward => new byte[] { 0x1F, 0x3E, 0x01 };
    public static byte[] HalfCut => new byte[] { 0x1F, 0x3E, 0x02 };
    public static byte[] GetState => new byte[] { 0x1F, 0x3E, 0x03 };
    public static byte[] GetError => new byte[] { 0x1F, 0x3E, 0x04 };
    public static byte[] GetHardwareVersionCmd => new byte[] { 0x1F, 0x3E, 0x05 };
    public static byte[] GetRibbonInfo => new byte[] { 0x1F, 0x3E, 0x06 };
    public static byte[] GetMataril => new byte[] { 0x1F, 0x3E, 0x07 };
    public static byte[] SetLabelParameters => new byte[] { 0x1F, 0x3E, 0x08 };
    public static byte[] SetPaperType_Continuous => new byte[] { 0x1F, 0x3E, 0x09, 0x00 };
    public static byte[] SetPaperType_Black => new byte[] { 0x1F, 0x3E, 0x09, 0x01 };
    public static byte[] SetPaperType_Gap => new byte[] { 0x1F, 0x3E, 0x09, 0x02 };
    public static byte[] SetPrintDensity => new byte[] { 0x1F, 0x3E, 0x0A, 0x00 };
    public static byte[] SetPrintSpeed => new byte[] { 0x1F, 0x3E, 0x0B, 0x00 };
    public static byte[] SetHalfCutMode => new byte[] { 0x1F, 0x3E, 0x0C, 0x00 };
    public static byte[] SetMirrorPrint => new byte[] { 0x1F, 0x3E, 0x0D, 0x00 };
    public static byte[] SetMataril => new byte[] { 0x1F, 0x3E, 0x0E, 0x00 };
}
