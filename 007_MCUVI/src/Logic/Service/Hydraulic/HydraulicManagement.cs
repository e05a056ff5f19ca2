using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Simulation;

namespace MCU_VI.Logic.Service.Hydraulic
{
    /// <summary>
    /// The data points of the hydraulic lift's PLC, their categories and faults. They are defined in
    /// HydraulicOptions.xml beside the program; HydraulicCommunication fills in their values.
    /// </summary>
    public class HydraulicManagement
    {
        internal static string FileName = "HydraulicOptions.xml";

        private static HydraulicManagement TheInstance = null;

        private static object LockInstance = new object();

        /// <summary>
        /// Raised when the lift's service key switch is turned.
        /// </summary>
        public static event EventHandler ServiceKeyChanged;

        /// <summary>
        /// Values are only kept here, nothing is written to a PLC, while the MSR is simulated.
        /// </summary>
        internal static bool SimulationOnly => MSRInterface.GetInstance is MSRSimulation;

        /// <summary>
        /// The data points by number (byte offset * 10 + bit).
        /// </summary>
        internal Dictionary<uint, HydraulicOption> MyHydraulics = new Dictionary<uint, HydraulicOption>();

        /// <summary>
        /// The category names with their texts by language.
        /// </summary>
        internal Dictionary<string, Dictionary<DisplayOptionsManagement.Language, string>> MyCategories = new Dictionary<string, Dictionary<DisplayOptionsManagement.Language, string>>();

        /// <summary>
        /// The data points in fault; lock it while reading.
        /// </summary>
        internal List<HydraulicOption> OptionsInFail = new List<HydraulicOption>();

        internal event EventHandler OptionsInFailChanged;

        internal ElevationValue MaxElevation = new ElevationValue(25, ElevationValue.ElevationUnitEnum.Percent);

        internal ElevationValue MinElevation = new ElevationValue(-4, ElevationValue.ElevationUnitEnum.Percent);

        /// <summary>
        /// The data point of the service key switch, if the file names one.
        /// </summary>
        private HydraulicOption ServiceKey = null;

        public static HydraulicManagement Instance
        {
            get
            {
                lock (LockInstance)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new HydraulicManagement();
                        TheInstance.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName));
                    }
                    return TheInstance;
                }
            }
        }

        internal bool ServiceKeyActive => ServiceKey != null && ServiceKey.BoolValue;

        /// <summary>
        /// Reads the categories and data points. A missing or broken file leaves the lift without
        /// data points; the error is logged.
        /// </summary>
        private void Load(string path)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(File.ReadAllText(path));
                XmlElement root = doc.DocumentElement;
                if (root.HasAttribute("MaxElevation"))
                {
                    MaxElevation = new ElevationValue(double.Parse(root.GetAttribute("MaxElevation"), CultureInfo.InvariantCulture), ElevationValue.ElevationUnitEnum.Percent);
                }
                if (root.HasAttribute("MinElevation"))
                {
                    MinElevation = new ElevationValue(double.Parse(root.GetAttribute("MinElevation"), CultureInfo.InvariantCulture), ElevationValue.ElevationUnitEnum.Percent);
                }
                foreach (XmlElement category in root.GetElementsByTagName("Category"))
                {
                    MyCategories[category.GetAttribute("Name")] = ReadTexts(category, "Text");
                }
                foreach (XmlElement node in root.GetElementsByTagName("Option"))
                {
                    HydraulicOption option = ReadOption(node);
                    MyHydraulics[option.Number] = option;
                    option.IsInFailChanged += Option_IsInFailChanged;
                    if (node.GetAttribute("ServiceKey") == "true")
                    {
                        ServiceKey = option;
                        option.ValueChanged += (s, e) => ServiceKeyChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "hydraulic options not loaded: " + ex.Message);
            }
        }

        private static Dictionary<DisplayOptionsManagement.Language, string> ReadTexts(XmlElement parent, string tag)
        {
            Dictionary<DisplayOptionsManagement.Language, string> texts = new Dictionary<DisplayOptionsManagement.Language, string>();
            foreach (XmlElement text in parent.GetElementsByTagName(tag))
            {
                texts[(DisplayOptionsManagement.Language)Enum.Parse(typeof(DisplayOptionsManagement.Language), text.GetAttribute("Language"))] = text.InnerText;
            }
            return texts;
        }

        /// <summary>
        /// One data point; attributes left out take the value of a plain number read from the PLC.
        /// </summary>
        private static HydraulicOption ReadOption(XmlElement node)
        {
            Func<string, string, string> text = (name, fallback) => node.HasAttribute(name) ? node.GetAttribute(name) : fallback;
            Func<string, int, int> number = (name, fallback) => node.HasAttribute(name) ? int.Parse(node.GetAttribute(name), CultureInfo.InvariantCulture) : fallback;
            Func<string, bool> flag = name => node.GetAttribute(name) == "true";
            return new HydraulicOption(
                uint.Parse(node.GetAttribute("Number"), CultureInfo.InvariantCulture),
                ReadTexts(node, "Name"), ReadTexts(node, "Info"), text("Unit", ""), text("Category", HydraulicOption.CatAll),
                number("Min", 0), number("Max", 1), number("Value", 0), flag("IsBool"), flag("ReadOnly"),
                (HydraulicOption.OptionLen)Enum.Parse(typeof(HydraulicOption.OptionLen), text("Len", "BOOL")), flag("ShowRedGreen"),
                text("YesValue", "yes"), text("NoValue", "no"), flag("IsButton"), number("ButtonActive", 1), number("ButtonPassive", 0),
                number("GoodValue", 0), flag("CanFail"), node.HasAttribute("Factor") ? double.Parse(node.GetAttribute("Factor"), CultureInfo.InvariantCulture) : (double?)null,
                flag("GreyRedGreenLED"), flag("IsWarning"));
        }

        private void Option_IsInFailChanged(object sender, EventArgs e)
        {
            HydraulicOption option = (HydraulicOption)sender;
            lock (OptionsInFail)
            {
                if (option.IsInFail && !OptionsInFail.Contains(option))
                {
                    OptionsInFail.Add(option);
                }
                else if (!option.IsInFail)
                {
                    OptionsInFail.Remove(option);
                }
            }
            OptionsInFailChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets both feedback lines of the MSR, e.g. high while the device stands by.
        /// </summary>
        internal void SetFeedBackLines(bool high)
        {
            HydraulicCommunication.Instance.FeedBackLine = high;
            MSRInterface.GetInstance.SetFeedBackLines(high, high);
        }

        /// <summary>
        /// The PLC data a ParaControl PC sent: the data points take their values from it.
        /// </summary>
        internal void SetPC6Sync(byte[] plcData)
        {
            HydraulicCommunication.Instance.GetData(out ElevatorStateEnum state, out double actual, out double target, out double speed, out int errors, plcData);
        }
    }
}
