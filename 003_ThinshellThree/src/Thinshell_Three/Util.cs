namespace Thinshell_Three
{
    static class Util
    {
        /// <summary>
        /// Levels for Logger.Log: a line is written when its level is at or below the configured one.
        /// </summary>
        public static class LogLevel
        {
            public const int SEVERE = 1;
        }
    }
}
