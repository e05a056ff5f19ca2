using System.Runtime.CompilerServices;

namespace MCU_VI.Logic.HeartRate.BLED112
{
    /// <summary>
    /// Source file name for log entries.
    /// </summary>
    internal static class _T
    {
        internal static string GetCurrentFile([CallerFilePath] string file = "")
        {
            return file;
        }
    }
}
