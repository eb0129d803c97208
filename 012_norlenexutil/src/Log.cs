namespace norlenex.Util
{
    /// <summary>
    /// The current parts' log calls. Every entry goes to the one log writer, Utils.LogUtil.
    /// </summary>
    public static class Log
    {
        public static void Debug(string message)
        {
            Utils.LogUtil.Debug(message);
        }

        public static void Info(string message)
        {
            Utils.LogUtil.Info(message);
        }

        public static void Warning(string message)
        {
            Utils.LogUtil.Warning(message);
        }

        public static void Error(string message)
        {
            Utils.LogUtil.Error(message);
        }
    }
}
