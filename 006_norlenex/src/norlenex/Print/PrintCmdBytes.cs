namespace norlenex.Print;

/// <summary>
/// Queries the recognizers send before they know the printer's type. Every getter returns a new
/// array. The README ("Printer command bytes") says where the values come from.
/// </summary>
public static class PrintCmdBytes
{
    /// <summary>
    /// Model name: GS I C (1D 49 43, the GS I query the GarviMex printers also use); the reply is
    /// the name ending in NUL.
    /// </summary>
    public static byte[] GetNameCmd => new byte[] { 0x1D, 0x49, 0x43 };

    /// <summary>
    /// The same query after ESC @ (initialize).
    /// </summary>
    public static byte[] GetNameCmd2 => new byte[] { 0x1B, 0x40, 0x1D, 0x49, 0x43 };

    /// <summary>
    /// ESCPrinter2's job setting, byte 7 the copy count (not in the code: a GS ( K placeholder).
    /// </summary>
    public static byte[] ESCBackCmd => new byte[] { 0x1D, 0x28, 0x4B, 0x03, 0x00, 0x3F, 0x30, 0x00 };
}
