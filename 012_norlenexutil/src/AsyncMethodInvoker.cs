namespace norlenex.Util
{
    /// <summary>
    /// Named by 006 (PrintTask, RFIDPrinter) as the alias AI; no member of it is called.
    /// </summary>
    public static class AsyncMethodInvoker
    {
    }
}
