using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Helpers used program-wide: the user data folder, the removable drives (USB sticks) and
    /// file name escaping. The data folder and stick search follow the update program's rules.
    /// </summary>
    public static class CommonFunctions
    {
        /// <summary>
        /// Layout of the Win32 SYSTEMTIME structure that SetSystemTime takes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }

        private static string MyBasicUserDataFolderPath = "";

        /// <summary>
        /// The folder holding settings, logs and workouts: ../data/mcu6 beside the program, unless
        /// ../mcuvi/BasicUserFolder.txt names another one. The full path is cached after the first
        /// lookup.
        /// </summary>
        public static string GetBasicUserDataFolderPath
        {
            get
            {
                if (MyBasicUserDataFolderPath != "")
                {
                    return MyBasicUserDataFolderPath;
                }
                string redirect = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../mcuvi/BasicUserFolder.txt");
                string path = File.Exists(redirect) ? File.ReadAllText(redirect).Trim() : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../data/mcu6");
                MyBasicUserDataFolderPath = new DirectoryInfo(path).FullName;
                return MyBasicUserDataFolderPath;
            }
        }

        /// <summary>
        /// The folder that the file dialogs and exports write to: a USB stick or an internal folder.
        /// </summary>
        public static DirectoryInfo SelectedUSBStick { get; set; }

        /// <summary>
        /// The ready removable drives larger than 5 MB, keyed by their label and drive name.
        /// </summary>
        public static Dictionary<string, DirectoryInfo> GetStickPaths()
        {
            Dictionary<string, DirectoryInfo> ret = new Dictionary<string, DirectoryInfo>();
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                try
                {
                    if (d.DriveType == DriveType.Removable && d.IsReady && d.TotalSize > 1024 * 1024 * 5)
                    {
                        string name = string.IsNullOrEmpty(d.VolumeLabel) ? d.Name : d.VolumeLabel + " (" + d.Name + ")";
                        ret[name] = d.RootDirectory;
                    }
                }
                catch (Exception)
                {
                    // a drive that vanishes while it is read is skipped
                }
            }
            return ret;
        }

        /// <summary>
        /// True when a stick is present. With exactly one stick, that stick becomes SelectedUSBStick,
        /// so the callers can write to it without asking.
        /// </summary>
        public static bool IsRemovableDevicePresent()
        {
            Dictionary<string, DirectoryInfo> sticks = GetStickPaths();
            if (sticks.Count == 1)
            {
                foreach (DirectoryInfo stick in sticks.Values)
                {
                    SelectedUSBStick = stick;
                }
            }
            return sticks.Count > 0;
        }

        /// <summary>
        /// Replaces the characters a file name may not hold by "_". With isPath only the last part
        /// of the path is escaped and the folders stay as they are.
        /// </summary>
        public static string EscapeFileName(this string fileName, bool isPath = false)
        {
            string folder = "";
            string name = fileName ?? "";
            if (isPath)
            {
                folder = Path.GetDirectoryName(name) ?? "";
                name = Path.GetFileName(name);
            }
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            foreach (char c in new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' })
            {
                name = name.Replace(c, '_');
            }
            return folder == "" ? name : Path.Combine(folder, name);
        }

        /// <summary>
        /// The name of the account the program runs under.
        /// </summary>
        public static string UserName()
        {
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>
        /// Text from a remote client that is shown on the display: control characters are dropped
        /// and a null becomes empty.
        /// </summary>
        public static string SanitizeInput(string input)
        {
            if (input == null)
            {
                return "";
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder(input.Length);
            foreach (char c in input)
            {
                if (!char.IsControl(c) || c == '\r' || c == '\n')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
