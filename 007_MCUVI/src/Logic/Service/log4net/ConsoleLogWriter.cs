using System;

namespace MCU_VI.Logic.Service.log4net
{
    /// <summary>
    /// Writes start-up progress to the console and to the short term log.
    /// </summary>
    public static class ConsoleLogWriter
    {
        public static void WriteLine(string text)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, text);
        }
    }
}
