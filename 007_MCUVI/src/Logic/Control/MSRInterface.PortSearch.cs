/*
 * Scans the Windows registry's USB enumeration tree for device instances whose key name matches a
 * VID/PID pair and collects their COM port names. GetPortName formats two fixed IDs as four-digit
 * hex, calls ComPortNames and returns the first port found, or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;
using Microsoft.Win32;

using log4net;

namespace MCU_VI.Logic.Control
{
    public partial class MSRInterface : IMSRInterface
    {
        /// <summary>
        /// Finds all the device ports from the USB Enum Registry key that match the given VID and PID pair.
        /// </summary>
        internal static List<string> ComPortNames(String vid, String pid)
        {

            // The unescaped '.' matches any separator, so vid "1234" and pid "ABCD" match a key
            // named "VID_1234&PID_ABCD", with case ignored.
            String pattern = String.Format("^VID_{0}.PID_{1}", vid, pid);
            Regex _rx = new Regex(pattern, RegexOptions.IgnoreCase);
            List<string> comports = new List<string>();

            RegistryKey rk1 = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB");
            // A missing USB key yields an empty list.
            if (rk1 != null)
            {
                foreach (String s3 in rk1.GetSubKeyNames())
                {
                    // An instance lacking "Device Parameters" makes rk4 null and throws. The catch
                    // then skips every remaining instance under that VID/PID key.
                    try
                    {
                        if (_rx.Match(s3).Success)
                        {
                            RegistryKey rk2 = rk1.OpenSubKey(s3);
                            if (rk2 == null) continue;
                            foreach (String s in rk2.GetSubKeyNames())
                            {
                                RegistryKey rk3 = rk2.OpenSubKey(s);
                                RegistryKey rk4 = rk3.OpenSubKey("Device Parameters");
                                if ((string)rk4.GetValue("PortName") != null)
                                    comports.Add((string)rk4.GetValue("PortName"));
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return comports;
        }

        public static string GetPortName()
        {
            ushort mswipeVID = 0x00DD;
            ushort mswipePID = 0x04D8;
            try
            {
                // Returns on the first match, so the registry's enumeration order decides which
                // port wins.
                foreach (string portName in ComPortNames(mswipePID.ToString("X4"), mswipeVID.ToString("X4")))
                {
                    return portName;
                }
            }
            catch (Exception)
            {

            }
            // An empty string means no match or a failed lookup.
            return "";

        }
    }
}
