using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using MCU_VI.Logic.Control;

namespace MCU_VI.Logic.Service.Update
{
    /// <summary>
    /// Parameters of the frequency inverter (ATV drives), read and written word by word as Modbus
    /// RTU frames that the MSR passes through to the drive, and kept in FI parameter files (.fip).
    /// A .fip file is text: the parameter set's version on the first line, the drive type on the
    /// second, then one "address=value" line for each word.
    /// </summary>
    public class ATV_FU_Update
    {
        private const byte ModbusSlave = 1;

        private const byte ReadHoldingRegisters = 0x03;

        private const byte WriteMultipleRegisters = 0x10;

        private static ATV_FU_Update TheInstance = null;

        private static object LockInstance = new object();

        /// <summary>
        /// The words of each drive type that are read and written, from FiParameterWords.xml beside
        /// the program.
        /// </summary>
        private static Dictionary<string, List<ushort>> DriveWords = null;

        public static ATV_FU_Update Instance
        {
            get
            {
                lock (LockInstance)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new ATV_FU_Update();
                    }
                    return TheInstance;
                }
            }
        }

        public static List<ushort> WordsToRead_ATV320 => GetDriveWords("ATV320U40M3C");

        public static List<ushort> WordsToRead_ATV12 => GetDriveWords("ATV12HU22M2");

        public static List<ushort> WordsToRead_ATV930 => GetDriveWords("ATV930D45N4");

        /// <summary>
        /// The parameter words of the loaded file, or those read from the drive, by address.
        /// </summary>
        public Dictionary<ushort, ushort> MyWords = new Dictionary<ushort, ushort>();

        /// <summary>
        /// The text of the loaded parameter file, as a ParaControl PC hands it on.
        /// </summary>
        public string MyFileContent = "";

        public int NoOfUpdateWords => MyWords.Count;

        private static List<ushort> GetDriveWords(string driveType)
        {
            lock (LockInstance)
            {
                if (DriveWords == null)
                {
                    DriveWords = new Dictionary<string, List<ushort>>(StringComparer.OrdinalIgnoreCase);
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FiParameterWords.xml")));
                        foreach (XmlElement drive in doc.DocumentElement.GetElementsByTagName("Drive"))
                        {
                            DriveWords[drive.GetAttribute("Type")] = drive.InnerText.Split(new[] { ' ', ',', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(w => ushort.Parse(w, CultureInfo.InvariantCulture)).ToList();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "FI parameter words not loaded: " + ex.Message);
                    }
                }
                return DriveWords.TryGetValue(driveType, out List<ushort> words) ? words : new List<ushort>();
            }
        }

        /// <summary>
        /// Splits a parameter file into its version, its drive type and its word lines, and loads it
        /// for the next FI update (also when a ParaControl PC hands it on). False, with nothing
        /// loaded, when it holds no word or a line is not "address=value".
        /// </summary>
        public bool ParseFIUpdateFileContent(string content, out string updateVersion, out string updateInfo, out string updateContent)
        {
            updateVersion = updateInfo = updateContent = "";
            string[] lines = (content ?? "").Replace("\r\n", "\n").Split('\n').Select(l => l.Trim()).Where(l => l != "").ToArray();
            Dictionary<ushort, ushort> words = lines.Length < 3 ? null : ParseWords(lines.Skip(2));
            if (words == null)
            {
                return false;
            }
            updateVersion = lines[0];
            updateInfo = lines[1];
            updateContent = string.Join(Environment.NewLine, lines.Skip(2));
            MyWords = words;
            MyFileContent = content;
            return true;
        }

        private static Dictionary<ushort, ushort> ParseWords(IEnumerable<string> lines)
        {
            Dictionary<ushort, ushort> words = new Dictionary<ushort, ushort>();
            foreach (string line in lines)
            {
                string[] parts = line.Split('=');
                if (parts.Length != 2 || !ushort.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort address) || !ushort.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort value))
                {
                    return null;
                }
                words[address] = value;
            }
            return words.Count > 0 ? words : null;
        }

        /// <summary>
        /// Checks the parameter file of an update package and loads it. fileName and fi_baustein
        /// get the version of the parameter set, ds_type its drive type.
        /// </summary>
        public bool CheckForUpdate(Stream stream, int length, out string fileName, out string ds_type, out string fi_baustein)
        {
            fileName = ds_type = fi_baustein = "";
            try
            {
                byte[] data = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int n = stream.Read(data, read, length - read);
                    if (n <= 0)
                    {
                        break;
                    }
                    read += n;
                }
                if (!ParseFIUpdateFileContent(Encoding.UTF8.GetString(data, 0, read), out string version, out ds_type, out _))
                {
                    return false;
                }
                fileName = fi_baustein = version;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "FI parameter file not read: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks and loads a parameter file: the given one, or the first .fip file on a USB stick
        /// when file is null; file then names the file found. False, with the reason in error, when
        /// there is none or it does not fit the drive.
        /// </summary>
        public bool CheckForUpdate(ref string file, out string bausteinVersion, out string error, out string atv)
        {
            bausteinVersion = error = atv = "";
            try
            {
                string path = file;
                if (path == null)
                {
                    path = CommonFunctions.GetStickPaths().Values.SelectMany(stick => stick.GetFiles("*.fip")).Select(f => f.FullName).FirstOrDefault();
                    if (path == null)
                    {
                        return false;
                    }
                }
                file = Path.GetFileName(path);
                if (!ParseFIUpdateFileContent(File.ReadAllText(path), out bausteinVersion, out atv, out _))
                {
                    error = "Invalid file: " + file;
                    return false;
                }
                string driveType = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiType_161)).Value;
                if (driveType != "" && !driveType.Equals(atv, StringComparison.OrdinalIgnoreCase))
                {
                    error = "File for " + atv + ", drive is " + driveType;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes the words last read from the drive to a parameter file on the selected USB stick
        /// (or the only one). fileName is the name of the written file.
        /// </summary>
        public bool SaveFiParameters(out string fileName)
        {
            fileName = "";
            try
            {
                if (MyWords.Count == 0 || (CommonFunctions.SelectedUSBStick == null && !CommonFunctions.IsRemovableDevicePresent()))
                {
                    return false;
                }
                string version = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiBausteinVersion_160)).Value;
                string driveType = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiType_161)).Value;
                string serial = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103)).Value;
                StringBuilder content = new StringBuilder();
                content.AppendLine(version);
                content.AppendLine(driveType);
                foreach (KeyValuePair<ushort, ushort> word in MyWords)
                {
                    content.AppendLine(word.Key.ToString(CultureInfo.InvariantCulture) + "=" + word.Value.ToString(CultureInfo.InvariantCulture));
                }
                fileName = CommonFunctions.EscapeFileName(DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + "_" + serial + "_" + driveType + ".fip");
                File.WriteAllText(Path.Combine(CommonFunctions.SelectedUSBStick.FullName, fileName), content.ToString());
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "saving FI parameters failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads one word of the drive (Modbus function 3).
        /// </summary>
        public bool ReadParam(ushort address, out ushort value)
        {
            value = 0;
            byte[] answer = Transfer(new byte[] { ModbusSlave, ReadHoldingRegisters, (byte)(address >> 8), (byte)address, 0, 1, 0, 0 });
            if (answer == null || answer.Length < 7 || answer[1] != ReadHoldingRegisters || answer[2] != 2)
            {
                return false;
            }
            value = (ushort)((answer[3] << 8) | answer[4]);
            return true;
        }

        /// <summary>
        /// Writes one word of the drive (Modbus function 16); the drive echoes address and count.
        /// </summary>
        public bool WriteParam(ushort address, ushort value)
        {
            byte[] answer = Transfer(new byte[] { ModbusSlave, WriteMultipleRegisters, (byte)(address >> 8), (byte)address, 0, 1, 2, (byte)(value >> 8), (byte)value, 0, 0 });
            return answer != null && answer.Length >= 8 && answer[1] == WriteMultipleRegisters && answer[2] == (byte)(address >> 8) && answer[3] == (byte)address;
        }

        /// <summary>
        /// Adds the CRC to the frame, passes it to the drive and returns the answer when its CRC
        /// is right, else null.
        /// </summary>
        private static byte[] Transfer(byte[] frame)
        {
            CRC16.crc_init();
            ushort crc = CRC16.CalculateCRC(frame, true);
            frame[frame.Length - 2] = (byte)(crc & 0xFF);
            frame[frame.Length - 1] = (byte)(crc >> 8);
            byte[] answer = null;
            if (!MSRInterface.GetInstance.SendAndReceiveFiData(frame, ref answer) || answer == null || answer.Length < 4)
            {
                return null;
            }
            CRC16.crc_init();
            ushort answerCrc = CRC16.CalculateCRC(answer, true);
            if (answer[answer.Length - 2] != (byte)(answerCrc & 0xFF) || answer[answer.Length - 1] != (byte)(answerCrc >> 8))
            {
                return null;
            }
            return answer;
        }
    }
}
