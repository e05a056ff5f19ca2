/*
 * Provides the serial connection and helpers for a TWN4 reader. It finds the reader's COM port
 * through the Windows registry, opens the port with fixed settings, and converts between byte
 * arrays and the hex text lines sent over it. Port discovery goes from the usbser driver's list of
 * device instances to the matching device's PortName value and then to a "COMn" string, returning
 * an empty string at any missing step.
 */
using System;
using System.IO.Ports;

namespace MCU_VI.Logic.Communication.NFC
{
    class TWN4Basic : IDisposable
    {
        /// <summary>
        /// Created by ConnectTWN4 and null until then; Close and Dispose both handle null.
        /// </summary>
        protected SerialPort TWNPort; //RFID Reader Port

        //Connect to TWN4
        protected void ConnectTWN4(string PortName)
        {
            // Create a new SerialPort object with default settings.
            TWNPort = new SerialPort();
            //set the following settings for TWN4
            TWNPort.PortName = PortName;
            // Uses 115200 baud, 8 data bits, no parity and one stop bit. Reads and writes time out
            // after 3 seconds, and lines end with a carriage return for both WriteLine and
            // ReadLine.
            TWNPort.BaudRate = 115200;
            TWNPort.DataBits = 8; //Remains Constant
            TWNPort.StopBits = StopBits.One; //Remains Constant
            TWNPort.Parity = Parity.None; //Remains Constant
            TWNPort.ReadTimeout = 3000;
            TWNPort.WriteTimeout = 3000;
            TWNPort.NewLine = "\r";
            TWNPort.Open();
        }

        /// <summary>
        /// Disposes the port and swallows any error.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (TWNPort != null)
                    TWNPort.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the port and swallows any error. A later ConnectTWN4 creates a fresh SerialPort.
        /// </summary>
        public void Close()
        {
            try
            {
                if (TWNPort != null)
                {
                    MCU_VI.Logic.Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Closing RFID");
                    TWNPort.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        #region Helper Methods
        /// <summary>
        /// Copies count bytes starting at index; Array.Copy throws when the range runs past the end
        /// of Source.
        /// </summary>
        protected byte[] GetArraySegment(byte[] Source, int index, int count)
        {
            byte[] SegArray = new byte[count];
            //Copy Source array into segment array
            Array.Copy(Source, index, SegArray, 0, count);
            return SegArray;
        }

        //Returns: Byte Array  if Successful; otherwise, null
        protected byte[] GetByteArrayfromString(string bstring)
        {
            // Reads two hex digits per byte, e.g. "0001FF" gives {0x00, 0x01, 0xFF}. An odd
            // trailing character is dropped, and an empty string gives null.
            if (bstring.Length < 1)
                return null;

            byte[] bytes = new byte[bstring.Length / 2];

            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(bstring.Substring(i * 2, 2),
                    System.Globalization.NumberStyles.HexNumber);

            return bytes;
        }

        //Returns: String object  if Successful; otherwise, null
        protected String GetHexString(byte[] array)
        {
            // Each byte becomes two uppercase hex digits, e.g. {0x05, 0x00, 0x10} gives "050010";
            // an empty array gives null.
            if (array.Length < 1)
                return null;

            String HexString = null;

            for (int i = 0; i < array.Length; i++)
                HexString += array[i].ToString("X2");

            return HexString;
        }
        //Helper Reg functions
        private static String RegHKLMQuerySZ(String SubKey, String ValueName)
        {
            // Returns "" when the key or value is missing, when the value is empty, or when it is
            // not a plain string value.
            Microsoft.Win32.RegistryKey RegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SubKey);
            String String;
            if (RegistryKey == null)
                return "";
            if (RegistryKey.GetValue(ValueName) != null)
                String = RegistryKey.GetValue(ValueName).ToString();
            else
                return "";
            if (String == "")
                return "";
            if (RegistryKey.GetValueKind(ValueName) != Microsoft.Win32.RegistryValueKind.String)
                String = "";
            RegistryKey.Close();
            return (String);
        }
        static private String FindUSBDevice(String Driver, String DevicePath)
        {
            // Reads the values named "0", "1", and so on under the driver's Enum key until one
            // starts with DevicePath after upper-casing, so DevicePath must be given in upper
            // case. The first missing value ends the search with "". An entry shorter than
            // DevicePath throws inside Substring, and the catch then returns "".
            int iIndex = 0;
            try
            {
                String DevInstID;

                do
                {
                    DevInstID = RegHKLMQuerySZ("SYSTEM\\CurrentControlSet\\Services\\" + Driver + "\\Enum",
                        iIndex.ToString());
                    iIndex++;

                    if (DevInstID == "")
                        return "";

                } while (DevInstID.Substring(0, DevicePath.Length).ToUpper() != DevicePath);

                return DevInstID;
            }

            catch
            {

            }
            return "";
        }

        static private int GetCOMPortNr(String Device)
        {
            int iCOMPortNr = 0;
            try
            {
                // A PortName such as "COM7" gives 7: the first three characters are skipped and
                // the rest is parsed. A non-numeric rest throws into the catch and leaves the
                // result at 0.
                String DeviceParam = RegHKLMQuerySZ("SYSTEM\\CurrentControlSet\\Enum\\" + Device
                    + "\\Device Parameters", "PortName");
                if (DeviceParam == "")
                    return 0;
                if (DeviceParam.Length < 4)
                    return 0;
                iCOMPortNr = Convert.ToUInt16(DeviceParam.Substring(3));
                // Only 1 to 256 pass, matching the range GetCOMPortString accepts; 0 means no
                // port.
                if (iCOMPortNr < 1 || iCOMPortNr > 256) //0=None, 2 Invalid Range
                    return 0;
            }

            catch
            {

            }
            return iCOMPortNr;
        }
        /// <summary>
        /// For example, 7 gives "COM7"; numbers outside 1..256 give "".
        /// </summary>
        static private String GetCOMPortString(int iPortNr)
        {
            if (iPortNr < 1 || iPortNr > 256) //limit to max Windows Ports
                return "";
            return "COM" + iPortNr.ToString();
        }
        #endregion

        /// <summary>
        /// manufacturing vendor ID: 0x09D8 -
        /// product ID: 0x0420 -
        /// Find and return the Port name to a known device
        /// </summary>
        public static String GetTWNPortName(int PortNr = 0)
        {
            String sCOM;
            // PortNr 0 searches the registry for the reader's USB device. Any other number only
            // builds its COM name, without checking that a device is there. An empty result means
            // no reader was found.
            if (PortNr == 0)
            {
                String sDevice = FindUSBDevice("usbser", "USB\\VID_09D8&PID_0420\\");
                if (sDevice == "")
                    return "";
                int iCOMPortNr = GetCOMPortNr(sDevice);
                if (iCOMPortNr == 0)
                    return "";
                sCOM = GetCOMPortString(iCOMPortNr);
                if (sCOM == "")
                    return "";
            }
            else
            {
                sCOM = GetCOMPortString(PortNr);
                if (sCOM == "")
                    return "";
            }
            return sCOM;
        }
    }
}
