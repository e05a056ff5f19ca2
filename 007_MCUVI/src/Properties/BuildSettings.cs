using System;
using System.IO;

namespace MCU_VI
{
    /// <summary>
    /// Facts about the running build, for the start-up log.
    /// </summary>
    internal static class BuildSettings
    {
        /// <summary>
        /// The build date is the time the program file was last written.
        /// </summary>
        public static DateTime GetBuildDate()
        {
            return File.GetLastWriteTime(typeof(BuildSettings).Assembly.Location);
        }
    }
}
