namespace norlenex.Print;

/// <summary>
/// Commands of the ESC label printers (ESCPrinter and its kin). Every getter returns a new array,
/// so callers may set the parameter byte at the end. Where a value is not found in the code,
/// the README ("Printer command bytes") says so.
/// </summary>
public static class ESCCommandBytes
{
    /// <summary>
    /// 初始化 ESC @ (1B 40, the "clear buffer" command of NorlenexPrintCmdBytes)
    /// </summary>
    public static byte[] Initialize => new byte[] { 0x1B, 0x40 };

    /// <summary>
    /// 前进到间隙 (0C, as NorlenexPrintCmdBytes.GoToGap)
    /// </summary>
    public static byte[] GoToNextGap => new byte[] { 0x0C };

    /// <summary>
    /// One raster row: this byte, the byte count, then the row (16 01 00 is a blank row).
    /// </summary>
    public static byte[] PrintLine => new byte[] { 0x16 };

    /// <summary>
    /// Density, speed and paper type: GS ( K, as ESCPrinter2 sends them; the last byte is the
    /// value (paper: 0 continuous, 1 black mark, 2 gap, 3 hole).
    /// </summary>
    public static byte[] SetPrintDensity => new byte[] { 0x1D, 0x28, 0x4B, 0x03, 0x00, 0x30, 0x30, 0x00 };
    public static byte[] SetPrintSpeed => new byte[] { 0x1D, 0x28, 0x4B, 0x03, 0x00, 0x31, 0x30, 0x00 };
    public static byte[] SetPaperType_Continuous => new byte[] { 0x1D, 0x28, 0x4B, 0x03, 0x00, 0x51, 0x48, 0x00 };
    public static byte[] SetPaperType_Black => new byte[] { 0x1D, 0x28, 0x4B, 0x03, 0x00, 0x51, 0x48, 0x01 };
    public static byte[] SetPaperType_Gap => new byte[] { 0x1D, 0x28, 0x4B, 0x03, 0x00, 0x51, 0x48, 0x02 };
    public static byte[] SetPaperType_Hole => new byte[] { 0x1D, 0x28, 0x4B, 0x03, 0x00, 0x51, 0x48, 0x03 };

    /// <summary>
    /// Printer state, one byte: bit 4 out of paper, bit 5 printing (not in the code: DLE EOT 1).
    /// </summary>
    public static byte[] GetState => new byte[] { 0x10, 0x04, 0x01 };

    /// <summary>
    /// Error bits, bit i standing for PrinterError i (not in the code: DLE EOT 3).
    /// </summary>
    public static byte[] GetError => new byte[] { 0x10, 0x04, 0x03 };

    /// <summary>
    /// Label header: followed by rows, margin, bytes per row, offset, page total, page number and
    /// the data length (not in the code: placeholder).
    /// </summary>
    public static byte[] SetLabelParameters => new byte[] { 0x1F, 0x3F, 0x01 };

    /// <summary>
    /// Rows the printer's buffer holds, and its size in bytes (not in the code: placeholders).
    /// </summary>
    public static byte[] GetBufferRowCount => new byte[] { 0x1F, 0x3F, 0x02 };
    public static byte[] GetBufferSize => new byte[] { 0x1F, 0x3F, 0x03 };

    /// <summary>
    /// Factory mode and the name query of the 60/68 models (not in the code: placeholders).
    /// </summary>
    public static byte[] FactoryEnableCmd => new byte[] { 0x1F, 0x3F, 0x04 };
    public static byte[] Get6068NameCmd => new byte[] { 0x1F, 0x3F, 0x05 };
}
