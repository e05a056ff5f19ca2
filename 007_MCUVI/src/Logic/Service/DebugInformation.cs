using System.Runtime.CompilerServices;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Names the calling place for log lines.
    /// </summary>
    public static class DebugInformation
    {
        /// <summary>
        /// Returns "File.Member" of the caller, e.g. "MSRMini.StartSession".
        /// </summary>
        public static string GetCurrentClassAndMemberName([CallerFilePath] string callerPath = "", [CallerMemberName] string memberName = "")
        {
            string file = callerPath.Substring(callerPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            if (file.EndsWith(".cs"))
            {
                file = file.Substring(0, file.Length - 3);
            }
            return file + "." + memberName;
        }
    }
}
