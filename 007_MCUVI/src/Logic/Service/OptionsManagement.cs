using log4net.DateFormatter;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Service.Update;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using XDOP.Core.Exception;

namespace MCU_VI.Logic.Service
{
    public partial class OptionsManagement
    {

        /// <summary>
        /// Can also be found in optionssettings.set. Choose version number in the way "bugfix.minor.major.build", with MCU, MUI and license always being exact the same.
        /// </summary>
        public static string SoftwareVersion = "1.8.0534";
        public static string OwnerPin = "2070";
        public static string ManufacturerPin = "0702";
        public static string ExitToWindowPin = "646666824246";
        public static string UnlockPin = "1234";
        public static string PerturbationPin = "3996";

        internal static MCU_VI.Logic.BaseUnits.AccelerationValue MyAccelerationOneStepButton = new BaseUnits.AccelerationValue(1, BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
        private static String PROTOCOL_off = "OFF";
        private static String PROTOCOL_coscomv4 = "coscomv4";
        private static String PROTOCOL_paracontrol = "paracontrol";
        private static String PROTOCOL_TMX = "TMX";
        private static String PROTOCOL_MAX1 = "MAX1";
        private static String PROTOCOL_TMX_KMH = "TMX_kmh";

        private String TreadmillImageVersionIfPC6 = "-";
        String ImageVersion = "Unknown";
        public bool IsLTConnection = false;//note: Do not use to decide things, please. This is just used for being able to display that the connection is LT (or not) when RS232 and USB are off, cause in that case we no longer see the ParaControl license
        public static int HR_213_AUTO_HR = 0;
        public static int HR_213_FIXEDID = 1;

        public bool IsMCU5TouchPanelPC = false;

        private bool MyIsDebugVersion = false;
        private ParaControlTypeEnum MyIsParaControl = ParaControlTypeEnum.Off;

        /// <summary>
        /// 1 = MCU has LtController; 21 = has extern LtController (NUC=; 22 = Light version only usable with external LtController.
        /// </summary>
        private int MyCurrentExpectedVersion = 1;

        public static string USBCONNECTIONTYPE = "USBConnectionType";
        public static string RS232CONNECTIONTYPE = "RS232ConnectionType";
        public static string FUFREQUENCYMAX = "FuFrequencyMax";
        public static string SPEEDMAX = "SpeedMax";
        public static string SPEEDMAXREVERSE = "SpeedMin";

        /// <summary>
        /// Represents the Instance of the Singeton OptionsManagement class.
        /// </summary>
        private static OptionsManagement TheInstance = null;
        /// <summary>
        /// Object for locking the GetInstance Method (one by thread allowed)
        /// </summary>
        private static Object LockGetInstance = new Object();

        /// <summary>
        /// MCU or LT controller supports a new statistic
        /// </summary>
        /// <param name="terminal">Terminal is used, so this is is used in the options window</param>
        /// <returns></returns>
        public bool IsPC6(bool terminal = false)
        {
            // False whenever ParaControl is not licensed. Otherwise the result depends on whether
            // the caller asks from the terminal side: true on a terminal when asked for the
            // terminal, and true off a terminal when not.
            if (IsParaControl())
            {
                if (terminal)
                    return IsUT;
                return !IsUT;
            }
            return false;
        }

        /// <summary>
        /// NUC 1 for large screens? 
        /// </summary>
        public bool IsNUC1
        {
            // True whenever the image version text contains "2016" anywhere.
            get { return ImageVersion.Contains("2016"); }
        }

        /// <summary>
        /// Running on an Visu terminal
        /// </summary>
        public bool IsUT
        {
            get
            {
                // "Unknown" is the initial image version and "-" is also treated as "not set". Any
                // other value, or the touch-panel flag, means a terminal.
                return IsMCU5TouchPanelPC || (!ImageVersion.Equals("Unknown") && !ImageVersion.Equals("-"));
            }
        }


        /// <summary>
        /// Checks if the software runs in Debug mode
        /// </summary>
        public bool IsDebugVersion
        {
            get
            {
                // While option 997 exists, it alone decides: values 4 and 5 mean debug, and the
                // setter has no effect. Only without it is the stored flag used.
                if (OptionsManufacturer.ContainsKey(AvailableOptions.Basic_Operation_Mode_997))
                {
                    int value = GetOptionSelectionValue(AvailableOptions.Basic_Operation_Mode_997);
                    return value == 4 || value == 5;
                }
                else
                    return MyIsDebugVersion;
            }
            set
            {
                MyIsDebugVersion = value;
            }
        }



        /// <summary>
        /// Checks if a license for ParaControl has been imported and is valid
        /// </summary>
        /// <returns>True if ParaControl is licenced</returns>
        public Boolean IsParaControl()
        {
            if (OptionsManufacturer.ContainsKey(AvailableOptions.Basic_Operation_Mode_997))
            {
                int value = GetInstance.GetOptionSelectionValue(AvailableOptions.Basic_Operation_Mode_997);
                // Only values 1 and 3 count as licensed here. ParaControlType below also gives a
                // non-Off type for value 2.
                return value == 1 || value == 3;

            }
            else
                return MyIsParaControl != ParaControlTypeEnum.Off;
        }

        /// <summary>
        /// Checks if a license for ParaControl has been imported and is valid
        /// </summary>
        /// <param name="onlyReturnTrueIfNotRunningOnUT">Return TRUE only if ParaControl licensed and not running on a Panel PC (used to determine kcal calculation)</param>
        /// <returns>True if ParaControl licensed and, if requested, NOT running on a Panel PC</returns>
        public Boolean IsParaControl(Boolean onlyReturnTrueIfNotRunningOnUT)
        {
            // Without option 997, onlyReturnTrueIfNotRunningOnUT is ignored and the stored type
            // alone decides.
            if (OptionsManufacturer.ContainsKey(AvailableOptions.Basic_Operation_Mode_997))
            {
                if (IsParaControl())
                {
                    if (onlyReturnTrueIfNotRunningOnUT)
                        return !IsUT;
                    return true;
                }

                return false;
            }
            else
                return MyIsParaControl != ParaControlTypeEnum.Off;
        }

        /// <summary>
        /// Returns the ParaControl type licensed.
        /// </summary>
        public ParaControlTypeEnum ParaControlType
        {
            get
            {
                if (OptionsManufacturer.ContainsKey(AvailableOptions.Basic_Operation_Mode_997))
                {
                    int value = GetInstance.GetOptionSelectionValue(AvailableOptions.Basic_Operation_Mode_997);
                    switch (value)
                    {
                        case (0):
                            return ParaControlTypeEnum.Off;
                        case (1):
                        case (2):
                        case (3):
                            // Values 1 to 3 give Remote on a terminal and Window elsewhere.
                            if (IsUT)
                                return ParaControlTypeEnum.Remote;
                            else
                                return ParaControlTypeEnum.Window;
                        case (4):
                            return ParaControlTypeEnum.Off;
                        case (5):
                            return ParaControlTypeEnum.Off;
                        // Any value not listed above gives Remote. Values 4 and 5, which are the
                        // debug modes, give Off.
                        default:
                            return ParaControlTypeEnum.Remote;
                    }
                }
                else
                {


                    return MyIsParaControl;
                }
            }
        }


        /// <summary>
        /// This is fired when the options have been saved using TheInstance.Save().
        /// </summary>
        public event EventHandler OptionsSaved;


        /// <summary>
        /// Fires when the app is closed.
        /// </summary>
        /// <param name="restart">Is the close due to a restart?</param>
        public void FireShutdown(bool restart)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot cause a null call.
            EventHandler<ShutdownEventArgs> h = Shutdown;
            if (h != null)
                h(this, new ShutdownEventArgs(restart));
        }

        /// <summary>
        /// Fires when something or someone want the app to close. This could be used to close all open windows e.g. when the update installs itself.
        /// </summary>
        public event EventHandler<ShutdownEventArgs> Shutdown;


        /// <summary>
        /// Dictionary of all available options.
        /// </summary>
        internal Dictionary<AvailableOptions, Option> OptionsFree = new Dictionary<AvailableOptions, Option>();
        /// <summary>
        /// Dictionary of all available options, but they are not exporteable.
        /// </summary>
        internal Dictionary<AvailableOptions, Option> OptionsOwner = new Dictionary<AvailableOptions, Option>();
        /// <summary>
        /// Dictionary of all available options, but they are not exporteable.
        /// </summary>
        internal Dictionary<AvailableOptions, Option> OptionsManufacturer = new Dictionary<AvailableOptions, Option>();

        public Dictionary<String, String> LTModelNames = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary of the options that have been value changed.
        /// </summary>
        internal Dictionary<AvailableOptions, Option> FactoryOptions = new Dictionary<AvailableOptions, Option>();

        /// <summary>
        /// To indicate if the default (emtpy) list of options or the imported list is active.
        /// </summary>
        internal Boolean OptionsAreInitialized = false;
        /// <summary>
        /// To indicate that the options have been imported on software startup and no error have been occurred.
        /// </summary>
        internal Boolean InitialOptionImportSucces = false;
        /// <summary>
        /// To indicate that the options have been imported on software startup (owner settings) and no error have been occurred - also indicates that a backup of the owner settings is present
        /// </summary>
        internal Boolean InitialOptionImportBackupSuccess = false;


        /// <summary>
        /// To indicate that the software is during the initialization methode.
        /// </summary>
        private Boolean IsInInitializationMethod = false;

        private Object LockImport = new Object();

        internal event EventHandler OptionsInitialized;

        internal event EventHandler RunningDirectionChanged;

        internal Boolean RunningDirectionIsForward
        {
            get
            {
                // Forward only when index 1 is selected; every other index, including -1, reads as
                // reverse.
                return ((OptionSelection)(GetInstance.GetOption(AvailableOptions.RM_RunningDirectionForward_240, typeof(OptionSelection)))).SelectedIndex == 1;
            }
            set
            {
                // Changing the direction is refused while the lock option is set, except on an
                // MCU5 instance. The stack trace is logged before the throw so the calling path
                // can be found.
                if (((OptionBool)(GetInstance.GetOption(AvailableOptions.RM_LockRunningDirectionChange_150, typeof(OptionBool)))).Value && !(MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5))
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Setting running direction is not allowed. Should not be in this code section." + System.Environment.StackTrace);
                    throw new Exception("Setting running direction is not allowed. Should not be in this code section.");
                }
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Running direction changed:  " + (value ? "forward" : "Reverse"));
                ((OptionSelection)(GetInstance.GetOption(AvailableOptions.RM_RunningDirectionForward_240, typeof(OptionSelection)))).SelectedIndex = value ? 1 : -1;
                // The quick-start speed is reset after every direction change, so the next quick
                // start does not reuse a speed chosen for the old direction.
                BasicProfile.ResetStartSpeedQuickStart();
            }
        }


        /// <summary>
        /// Last set type, necessary to get out of MCU errors ?
        /// </summary>
        private int LastSetDeviceType = 0;

        public static BootInfoLog BootInfo = BootInfoLog.None;

        /// <summary>
        /// Constructor for a new instance of OptionsManagement
        /// </summary>
        private OptionsManagement()
        {
            // The instance subscribes to language changes for its whole lifetime and never
            // unsubscribes.
            DisplayOptionsManagement.GetInstance.LanguageChanged += GetInstance_LanguageChanged;
            // These map LT model codes to display names. Add throws on a duplicate key, so each
            // code may appear only once.
            LTModelNames.Add("cos300pl01", "pluto® lt sport");
            LTModelNames.Add("cos300pl02", "pluto® lt med");
            LTModelNames.Add("cos300pl03", "pluto® lt sport OEM");
            LTModelNames.Add("cos300pl04", "pluto® lt med OEM");
            LTModelNames.Add("cos300st31", "stratos® lt sport");
            LTModelNames.Add("cos300st32", "stratos® lt med");
            LTModelNames.Add("cos300st33", "stratos® lt sport OEM");
            LTModelNames.Add("cos300st34", "stratos® lt med OEM");
            LTModelNames.Add("cos300me51", "mercury® lt sport");
            LTModelNames.Add("cos300me52", "mercury® lt med");
            LTModelNames.Add("cos300me53", "mercury® lt sport OEM");
            LTModelNames.Add("cos300me54", "mercury® lt med OEM");
        }

        /// <summary>
        /// The increment unit text is translated again on every language change, because the
        /// options keep a fixed string.
        /// </summary>
        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            ((OptionInt)GetOption(AvailableOptions.RM_LagUPIncrements_223, typeof(OptionInt))).OptionalUnitString = GuiHelper.GetString("Inc");
            ((OptionInt)GetOption(AvailableOptions.RM_LagDOWNIncrements_224, typeof(OptionInt))).OptionalUnitString = GuiHelper.GetString("Inc");
        }

        public Boolean UseHydraulic
        {
            get
            {
                // Index 16 of the elevator type selection is the hydraulic one. Every other index
                // reads as false.
                return ((OptionSelection)(GetOption(AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection)))).SelectedIndex == 16;
            }
        }

        #region import from file
        private async Task LoadManufacturerSettings(Boolean init)
        {
            // If the file is missing, nothing is imported and nothing is saved.
            FileInfo fi = new FileInfo(System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Manu.xxx"));
            if (fi.Exists)
            {
                Boolean tmpRestart;
                String s = System.IO.File.ReadAllText(fi.FullName);
                // A file starting with "<?xml " is read as plain XML. Anything else must be Base64
                // of encrypted UTF-8 text, or the decryption or decoding throws.
                if (s.StartsWith("<?xml "))
                {
                    ImportOptions(s, true, true, true, true, false, false, out tmpRestart);
                    // Only the plain XML branch saves with Save(true) right after the import.
                    Save(true);
                }
                else
                    ImportOptions(Encoding.UTF8.GetString(OptionEncryption.DoDecrypt(System.Convert.FromBase64String(System.IO.File.ReadAllText(fi.FullName)))), true, true, true, true, false, false, out tmpRestart);
                // At initialization the extra Save(false) is skipped.
                if (!init)
                    GetInstance.Save(false);
            }
        }

        internal Boolean SpeedSensorActive
        {
            get
            {
                return GetOptionBoolValue(AvailableOptions.RM_SpeedSensor_146);
            }
        }
        #endregion

        #region Interface method for manufacturer
        internal String ResetToManufacturer()
        {
            Boolean tmpRestart;
            // Re-imports owner and manufacturer options from the same Manu.xxx file, without a
            // licence check.
            return ImportOptions(new System.IO.FileInfo(System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Manu.xxx")), true, true, true, true, false, false, out tmpRestart);
        }

        internal async Task<String> SetManufacturerOptions(List<Option> optionsToSet)
        {
            // The options are first collected as factory options. FactoryOptions is cleared only
            // after a successful export, so after a failure they remain.
            foreach (Option oToSet in optionsToSet)
                SetFactoryOption(oToSet, false);
            // "Success" and "Failure" are returned as text, so callers have to compare the exact
            // strings.
            if (ExportOptions(new System.IO.FileInfo(System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Manu.xxx")), true))
            {
                FactoryOptions.Clear();
                await LoadManufacturerSettings(false);
                // Listeners are notified only after the file has been reloaded, so they see the
                // new values.
                ManufacturerOptionsChanged?.Invoke(this, new EventArgs());
                return "Success";
            }
            return "Failure";
        }

        internal async Task<String> SetToManufacturer()
        {
            if (ExportOptions(new System.IO.FileInfo(System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Manu.xxx")), false))
            {
                FactoryOptions.Clear();
                await LoadManufacturerSettings(false);
                ManufacturerOptionsChanged?.Invoke(this, new EventArgs());
                return "Success";
            }
            return "Failure";
        }
        #endregion
        

        public Boolean ImportSomeOptions(System.IO.FileInfo file, List<AvailableOptions> optionsToImport, Boolean isFromParaControl = false)
        {
            try
            {
                String exportString;
                Boolean restart;
                String s = System.IO.File.ReadAllText(file.FullName);
                if (s.StartsWith("<?xml "))
                    exportString = ImportOptions(s, true, true, true, false, false, isFromParaControl, out restart, optionsToImport);
                else
                {
                    s = Encoding.UTF8.GetString(OptionEncryption.DoDecrypt(System.Convert.FromBase64String(s)));
                    exportString = ImportOptions(s, true, true, true, false, false, isFromParaControl, out restart, optionsToImport);
                }
                // Success means the import returned exactly "ImportSuccess ", including the
                // trailing space. Any exception returns false.
                return exportString == "ImportSuccess ";
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public String ImportOptions(System.IO.FileInfo file, Boolean importOwnerOptions, Boolean importManufacturerOptions, Boolean isInternal, Boolean saveOptions, Boolean checkLicense, Boolean isFromParaControl, out Boolean restart)
        {
            restart = false;
            try
            {
                String exportString;
                String s = System.IO.File.ReadAllText(file.FullName);
                if (s.StartsWith("<?xml "))
                {
                    // The inner import always gets false for saving, so saving is decided only
                    // here: Save(true) for plain XML, then Save(false) when saveOptions is set.
                    exportString = ImportOptions(s, importOwnerOptions, importManufacturerOptions, isInternal, false, checkLicense, isFromParaControl, out restart);
                    Save(true);
                }
                else
                {
                    s = Encoding.UTF8.GetString(OptionEncryption.DoDecrypt(System.Convert.FromBase64String(s)));
                    exportString = ImportOptions(s, importOwnerOptions, importManufacturerOptions, isInternal, false, checkLicense, isFromParaControl, out restart);
                }
                if (saveOptions)
                    GetInstance.Save(false);


                return exportString;
            }
            catch (Exception e)
            {
                // Exceptions do not propagate. The caller gets "Error " followed by the message.
                return "Error " + e.Message;
            }
        }

        internal static String InternalFileName = "Optionsettings.set";

        /// <summary>
        /// A structure with all texts displayed in the options window together with option IDs.
        /// </summary>
        private Dictionary<int, OptionsManagement.OptionInfoTexts> MyOptionTexts = new Dictionary<int, OptionInfoTexts>();
        public double DefaultElevationSpeed = 1;
        private uint MyLastOilIntervalKm = uint.MaxValue;
        private Boolean WriteServiceFileToDisk = true;
        private Object LockServiceFile = new object();

        private DateTime MyLastServiceInterval = DateTime.MinValue;

        private PowerValue MyMaxPower = new PowerValue(1000);
        private double MyMaxTorque = 90;
            
        private const int LadderIndex = 2;
        private const int BicycleIndex = 1;
        private const int TreadmillIndex = 0;

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {

            // OldInstance is null on the first change. NewInstance is always subscribed, so it
            // must not be null.
            if (e.OldInstance != null)
                e.OldInstance.ConnectionChanged -= ConnectionChanged;
            e.NewInstance.ConnectionChanged += ConnectionChanged;

        }

        private async void ConnectionChanged(object sender, Logic.Control.ConnectionChangedEventArgs e)
        {
            // Device sync runs only for a real connection. Remote, simulation and MCU5 instances
            // are skipped, because their values are not read from or written to the device here.
            if (e.IsConnected && !(MSRInterface.GetInstance is MSRRemote) && !(MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.Simulation.MSRSimulation) && !(MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5))
            {
                try
                {
                    // FirstAppStartAfterUpdateToNewMSR reverses the sync direction. Normally the
                    // device value overwrites the option. On the first start after the update, the
                    // option is written to the device instead.
                    if (!Update.Update.FirstAppStartAfterUpdateToNewMSR)
                    {
                        String s = "";
                        MSRInterface.GetInstance.GetMSROption("AccelerationMax", out s, true);

                        if (s != "")
                        {
                            ((OptionInt)GetOption(AvailableOptions.RM_MaxAcceleration_143, typeof(OptionInt))).Value =
                                (int)MCU_VI.Logic.BaseUnits.AccelerationValue.GetValue(double.Parse(s, MCU_VI.GUI.Common.GuiHelper.ifo),
                                    MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact,
                                    MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
                        }
                    }
                    else
                    {
                        // Written back in Exact units with two decimals, using the GuiHelper.ifo
                        // format, which is the same format the read path parses with.
                        MSRInterface.GetInstance.SetMSROption("AccelerationMax",
                            MCU_VI.Logic.BaseUnits.AccelerationValue.GetValue(((OptionInt)GetOption(AvailableOptions.RM_MaxAcceleration_143, typeof(OptionInt))).Value,
                                    MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level,
                                    MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact).ToString("N2", MCU_VI.GUI.Common.GuiHelper.ifo));
                    }
                }
                catch (Exception ee)
                {
                }


                // Each value has its own try block, so one failing read or write does not stop the
                // values after it.
                try
                {
                    Byte b = MSRInterface.GetInstance.DisplayBrightness;
                    // Brightness above 70 is pushed back to 70 on the device. If that write
                    // throws, b keeps the device value and the option shows the uncapped
                    // brightness.
                    if (b > 70)
                    {
                        try
                        {
                            MSRInterface.GetInstance.DisplayBrightness = 70;
                            b = 70;
                        }
                        catch (Exception exc)
                        {
                        }
                    }

                    ((OptionMSR)GetOption(AvailableOptions.Basic_MSR_DisplayBrightness_312, typeof(OptionMSR))).SetValue(b, false);
                }
                catch (Exception ex)
                {
                }


                try
                {
                    String s = "";
                    MSRInterface.GetInstance.GetMSROption(RS232CONNECTIONTYPE, out s, false);

                    // An empty reply leaves the selection as it was, and so does an unrecognized
                    // protocol name. The order of the checks defines the index: OFF=0, coscomv4=1,
                    // paracontrol=2, TMX=3, MAX1=4, TMX_kmh=5.
                    if (s != "")
                    {
                        if (s.Equals(PROTOCOL_off))
                            ((OptionSelection)GetOption(AvailableOptions.LT_RS232ConnectionType_500, typeof(OptionSelection))).SelectedIndex = 0;
                        else if (s.Equals(PROTOCOL_coscomv4))
                            ((OptionSelection)GetOption(AvailableOptions.LT_RS232ConnectionType_500, typeof(OptionSelection))).SelectedIndex = 1;
                        else if (s.Equals(PROTOCOL_paracontrol))
                            ((OptionSelection)GetOption(AvailableOptions.LT_RS232ConnectionType_500, typeof(OptionSelection))).SelectedIndex = 2;
                        else if (s.Equals(PROTOCOL_TMX))
                            ((OptionSelection)GetOption(AvailableOptions.LT_RS232ConnectionType_500, typeof(OptionSelection))).SelectedIndex = 3;
                        else if (s.Equals(PROTOCOL_MAX1))
                            ((OptionSelection)GetOption(AvailableOptions.LT_RS232ConnectionType_500, typeof(OptionSelection))).SelectedIndex = 4;
                        else if (s.Equals(PROTOCOL_TMX_KMH))
                            ((OptionSelection)GetOption(AvailableOptions.LT_RS232ConnectionType_500, typeof(OptionSelection))).SelectedIndex = 5;

                    }

                }
                catch (Exception ex)
                {
                }



                try
                {
                    String s = "";
                    MSRInterface.GetInstance.GetMSROption(USBCONNECTIONTYPE, out s, false);

                    if (s != "")
                    {
                        // The USB chain maps only indices 0 to 4. A "TMX_kmh" reply leaves the USB
                        // selection unchanged.
                        if (s.Equals(PROTOCOL_off))
                            ((OptionSelection)GetOption(AvailableOptions.LT_USBConnectionType_501, typeof(OptionSelection))).SelectedIndex = 0;
                        else if (s.Equals(PROTOCOL_coscomv4))
                            ((OptionSelection)GetOption(AvailableOptions.LT_USBConnectionType_501, typeof(OptionSelection))).SelectedIndex = 1;
                        else if (s.Equals(PROTOCOL_paracontrol))
                            ((OptionSelection)GetOption(AvailableOptions.LT_USBConnectionType_501, typeof(OptionSelection))).SelectedIndex = 2;
                        else if (s.Equals(PROTOCOL_TMX))
                            ((OptionSelection)GetOption(AvailableOptions.LT_USBConnectionType_501, typeof(OptionSelection))).SelectedIndex = 3;
                        else if (s.Equals(PROTOCOL_MAX1))
                            ((OptionSelection)GetOption(AvailableOptions.LT_USBConnectionType_501, typeof(OptionSelection))).SelectedIndex = 4;

                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    if (!Update.Update.FirstAppStartAfterUpdateToNewMSR)
                    {
                        String s = "";
                        MSRInterface.GetInstance.GetMSROption("OilInterval", out s, true);
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "oilinterval in changed: " + s);
                        if (s != "")
                        {
                            try
                            {
                                ((OptionInt)GetOption(AvailableOptions.RM_OilIntervall_130, typeof(OptionInt))).Value =
                                   (int)(int.Parse(s) / 1000.0);
                            }
                            catch (Exception ex)
                            {
                                ((OptionInt)GetOption(AvailableOptions.RM_OilIntervall_130, typeof(OptionInt))).Value = 0;
                            }
                        }
                    }
                    else
                    {
                        if (MSRInterface.GetInstance is MSRInterface)
                        {
                            ((MSRInterface)MSRInterface.GetInstance).DoSetMSROption("OilInterval", ((((OptionInt)GetOption(AvailableOptions.RM_OilIntervall_130, typeof(OptionInt))).Value * 1000).ToString("N0", MCU_VI.GUI.Common.GuiHelper.ifo)));
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set OilInterval: " +( ((OptionInt)GetOption(AvailableOptions.RM_OilIntervall_130, typeof(OptionInt))).Value * 1000).ToString("N0", MCU_VI.GUI.Common.GuiHelper.ifo));
                        }
                        else
                            MSRInterface.GetInstance.SetMSROption("OilInterval", ((((OptionInt)GetOption(AvailableOptions.RM_OilIntervall_130, typeof(OptionInt))).Value * 1000).ToString("N0", MCU_VI.GUI.Common.GuiHelper.ifo)));
                        UInt32 temp;
                        // After a new oil interval is written, the system errors selected by 256
                        // are reset. The returned value is not used.
                        MSRInterface.GetInstance.ResetSystemErrors(256, out temp);
                    }


                }
                catch (Exception ex)
                {
                }
                try
                {

                    String s = "";
                    if (!MCU_VI.Logic.Service.Update.Update.FirstAppStartAfterUpdateToNewMSR)
                    {
                        MSRInterface.GetInstance.GetMSROption("ServiceInterval", out s, true);


                        if (s != "")
                        {

                            // These are the largest 32-bit unsigned and signed values. Either one
                            // shows as 0 in the option instead of being divided.
                            if (s.Equals("4294967295") || s.Equals("2147483647"))
                                ((OptionInt)GetOption(AvailableOptions.RM_ServiceInterval_131, typeof(OptionInt))).Value = 0;
                            else
                                ((OptionInt)GetOption(AvailableOptions.RM_ServiceInterval_131, typeof(OptionInt))).Value = int.Parse(s) / 30;
                        }
                    }
                    else
                    {
                        if (MSRInterface.GetInstance is MSRInterface)
                        {
                            ((MSRInterface)MSRInterface.GetInstance).DoSetMSROption("ServiceInterval", (((OptionInt)GetOption(AvailableOptions.RM_ServiceInterval_131, typeof(OptionInt))).Value * 30).ToString("N0"));
                        }
                        else
                            MSRInterface.GetInstance.SetMSROption("ServiceInterval", (((OptionInt)GetOption(AvailableOptions.RM_ServiceInterval_131, typeof(OptionInt))).Value * 30).ToString("N0"));

                        UInt32 temp;
                        // The same reset as for the oil interval, using 512, after the service
                        // interval is written.
                        MSRInterface.GetInstance.ResetSystemErrors(512, out temp);
                    }



                }
                catch (Exception ex)
                {
                }

                try
                {
                    if (MCU_VI.Logic.Service.Update.Update.FirstAppStartAfterUpdateToNewMSR)
                    {
                        try
                        {
                            // These counters are only taken from the internal settings file on the
                            // first start after the update. All other options stay as they are.
                            List<AvailableOptions> options = new List<AvailableOptions>();
                            options.Add(AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110);
                            options.Add(AvailableOptions.RM_MSR_TotallUpNUC_111);
                            options.Add(AvailableOptions.RM_MSR_TotalElevationTime_112);
                            options.Add(AvailableOptions.RM_MSR_TotalDistance_114);


                            ImportSomeOptions(new FileInfo(System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, InternalFileName)), options, MSRInterface.GetInstance is MSRRemote);
                        }
                        catch (DeviceErrorException exc)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    string sMaxSpeed = "";
                    try
                    {
                        // A DeviceErrorException leaves sMaxSpeed empty, which skips the update of
                        // both speed options below.
                        MSRInterface.GetInstance.GetMSROption("SpeedMaxUser", out sMaxSpeed, false);
                    }
                    catch (DeviceErrorException exc)
                    {

                    }
                    string sMaxSpeedManufacturer = "";
                    try
                    {
                        MSRInterface.GetInstance.GetMSROption("SpeedMaxManufacturer", out sMaxSpeedManufacturer, false);
                        // A manufacturer maximum of 0 is replaced by the current RM_MaxSpeed_142
                        // value in m/s. That value is also written to the device with four
                        // decimals, so later reads no longer return 0. A reply that is not numeric
                        // throws, and the outer catch then ends this whole block.
                        if (double.Parse(sMaxSpeedManufacturer, GuiHelper.ifo) == 0)
                        {
                            double d = ((OptionSpeed)GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed))).Value.GetValue(SpeedValue.UnitType.ms);
                            sMaxSpeedManufacturer = d.ToString("N4", GuiHelper.ifo);
                            MSRInterface.GetInstance.SetMSROption("SpeedMaxManufacturer", d.ToString("N4", GuiHelper.ifo));
                        }
                    }
                    catch (DeviceErrorException exc)
                    {
                        // If the manufacturer limit cannot be read, the user limit is used for
                        // both options.
                        sMaxSpeedManufacturer = sMaxSpeed;
                    }

                        // Bicycle ergometers keep their own speed options. Nothing is taken from
                        // the device for them.
                        if (sMaxSpeed != "" && IsBicycleErgometer==false)
                        {
                            // Both device values are interpreted as m/s.
                            SpeedValue ssMax = new SpeedValue(double.Parse(sMaxSpeed, GuiHelper.ifo), SpeedValue.UnitType.ms);
                            SpeedValue ssMaxM = new SpeedValue(double.Parse(sMaxSpeedManufacturer, GuiHelper.ifo), SpeedValue.UnitType.ms);
                            // The option's upper limit is raised to the device value before Value
                            // is set, and it is never lowered here. A device value above the old
                            // limit is therefore kept.
                            if (((OptionSpeed)GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed))).MaxValue < ssMaxM)
                                ((OptionSpeed)GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed))).MaxValue = ssMaxM.Copy();
                            ((OptionSpeed)GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed))).Value = ssMaxM;
                            if (((OptionSpeed)GetOption(AvailableOptions.RM_MaxSpeed_244, typeof(OptionSpeed))).MaxValue < ssMax)
                                ((OptionSpeed)GetOption(AvailableOptions.RM_MaxSpeed_244, typeof(OptionSpeed))).MaxValue = ssMax.Copy();
                            ((OptionSpeed)GetOption(AvailableOptions.RM_MaxSpeed_244, typeof(OptionSpeed))).Value = ssMax;

                        }
                
                }
                catch (Exception ex)
                {
                }

#if LEGACY_VERSION
                // Written for another version: trace reports, voice messages and dialogs that
                // stand nowhere in this one.
                // The check messages run on a pool thread and are not awaited. The connection
                // handler returns before they finish, and their exceptions end in the catch below.
                Task.Run(async () =>
                {
                    try
                    {
                        // New and older MSR software report the same checks under different option
                        // names and replies: "OK" versus "1", and a reset flag versus a counter.
                        if (OptionsManagement.GetInstance.IsNewMSR(false))
                        {
                            String s = "";
                            if (!MCU_VI.Logic.Service.Update.Update.FirstAppStartAfterUpdateToNewMSR)
                            {
                                MSRInterface.GetInstance.GetMSROption("ServO", out s, false);
                                if (s.Equals("OK"))
                                {
                                    // Selection 0 sends a trace report with the serial number,
                                    // software versions, user name and stack trace.
                                    if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_ServOCheck_994, typeof(OptionSelection))).SelectedIndex == 0)
                                    {
                                        Trace.GetInstance.SendCodeReview(MSRInterface.GetInstance.MSRSerialNumber, "ServO OK", e.MSRSoftwareVersion, SkinManager.GetInstance.CurrentSkin.ToString(), DisplayOptionsManagement.GetInstance.CurrentDisplayVersion.ToString(), "Messages"+Environment.NewLine+"User: "+CommonFunctions.UserName()+Environment.NewLine+"Stacktrace: "+Environment.StackTrace);
                                    }
                                    else if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_ServOCheck_994, typeof(OptionSelection))).SelectedIndex == 0)
                                    {
                                        String backmessage = "";
                                        try
                                        {
                                        MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "ServO" }, null);
                                        MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("regularMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "ServO" }, null);
                                        MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationSection", new List<string>() { "Sections" }, null);
                                        backmessage = await Dialog.ShowMessage(GuiHelper.GetString("Information"), GuiHelper.StringNamespaceMessages, "ServO", true);

                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                        if (backmessage.Equals("no"))
                                            ((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_ServOCheck_994, typeof(OptionSelection))).SelectedIndex = -1;
                                    }
                                }
                            }
                            // The checks for SoftwareReset and LoadDevice run whether or not this
                            // is the first start after the update. Only the ServO check is skipped
                            // then.
                            MSRInterface.GetInstance.GetMSROption("SoftwareReset", out s, false);
                            if (s.Equals("OK"))
                            {
                                if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_SoftwareResetCheck_995, typeof(OptionSelection))).SelectedIndex == 0)
                                {
                                    Trace.GetInstance.SendCodeReview(MSRInterface.GetInstance.MSRSerialNumber, "SoftwareReset OK", e.MSRSoftwareVersion, SkinManager.GetInstance.CurrentSkin.ToString(), DisplayOptionsManagement.GetInstance.CurrentDisplayVersion.ToString(), "Messages" + Environment.NewLine + "User: " + CommonFunctions.UserName() + Environment.NewLine + "Stacktrace: " + Environment.StackTrace);
                                }
                                else if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_SoftwareResetCheck_995, typeof(OptionSelection))).SelectedIndex == 0)
                                {
                                    String backmessage = "";
                                    try
                                    {
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "SoftwareReset" }, null);
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("regularMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "SoftwareReset" }, null);
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationSection", new List<string>() { "Sections" }, null);
                                    backmessage = await Dialog.ShowMessage(GuiHelper.GetString("Information"), GuiHelper.StringNamespaceMessages, "SoftwareReset", true);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    if (backmessage.Equals("no"))
                                        ((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_SoftwareResetCheck_995, typeof(OptionSelection))).SelectedIndex = -1;
                                }
                            }

                            MSRInterface.GetInstance.GetMSROption("LoadDevice", out s, false);
                            if (s.Equals("OK"))
                            {
                                if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_LoadDeviceCheck_993, typeof(OptionSelection))).SelectedIndex == 0)
                                {
                                    Trace.GetInstance.SendCodeReview(MSRInterface.GetInstance.MSRSerialNumber, "LoadDevice OK", e.MSRSoftwareVersion, SkinManager.GetInstance.CurrentSkin.ToString(), DisplayOptionsManagement.GetInstance.CurrentDisplayVersion.ToString(), "Messages" + Environment.NewLine + "User: " + CommonFunctions.UserName() + Environment.NewLine + "Stacktrace: " + Environment.StackTrace);
                                }
                                else if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_LoadDeviceCheck_993, typeof(OptionSelection))).SelectedIndex == 0)
                                {
                                    String backmessage = "";
                                    try
                                    {
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "LoadDeviceCheck" }, null);
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("regularMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "LoadDeviceCheck" }, null);
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationSection", new List<string>() { "Sections" }, null);
                                    backmessage = await Dialog.ShowMessage(GuiHelper.GetString("Information"), GuiHelper.StringNamespaceMessages, "LoadDeviceCheck", true);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    if (backmessage.Equals("no"))
                                        ((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_LoadDeviceCheck_993, typeof(OptionSelection))).SelectedIndex = -1;
                                }
                            }
                        }
                        else
                        {
                            String s = "";
                            if (!MCU_VI.Logic.Service.Update.Update.FirstAppStartAfterUpdateToNewMSR)
                            {
                                MSRInterface.GetInstance.GetMSROption("ServOCheckDone", out s, false);
                                if (s.Equals("1"))
                                {
                                    if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_ServOCheck_994, typeof(OptionSelection))).SelectedIndex == 0)
                                    {
                                        Trace.GetInstance.SendCodeReview(MSRInterface.GetInstance.MSRSerialNumber, "ReadServoOk", e.MSRSoftwareVersion, e.MCUSoftwareVersion, "Messages" + Environment.NewLine + "User: " + CommonFunctions.UserName() + Environment.NewLine + "Stacktrace: " + Environment.StackTrace);
                                    }
                                    else if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_ServOCheck_994, typeof(OptionSelection))).SelectedIndex == 0)
                                    {
                                        String backmessage = "";
                                        try
                                        {
                                        MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "ServO" }, null);
                                        MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("regularMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "ServO" }, null);
                                        MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationSection", new List<string>() { "Sections" }, null);
                                        backmessage = await Dialog.ShowMessage(GuiHelper.GetString("Information"), GuiHelper.StringNamespaceMessages, "ServO", true);
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                        if (backmessage.Equals("no"))
                                            ((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_ServOCheck_994, typeof(OptionSelection))).SelectedIndex = -1;
                                    }
                                }
                            }
                            MSRInterface.GetInstance.GetMSROption("SoftwareResetCounter", out s, false);
                            // Any counter value other than "0" counts as a reset. After the report
                            // the counter is set back to "0", so the same resets are reported only
                            // once.
                            if (!s.Equals("0"))
                            {
                                if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_SoftwareResetCheck_995, typeof(OptionSelection))).SelectedIndex == 0)
                                {
                                    Trace.GetInstance.SendCodeReview(MSRInterface.GetInstance.MSRSerialNumber, "Reads SoftwareResetCounterOk", e.MSRSoftwareVersion, e.MCUSoftwareVersion, "Messages" + Environment.NewLine + "User: " + CommonFunctions.UserName() + Environment.NewLine + "Stacktrace: " + Environment.StackTrace);
                                    MSRInterface.GetInstance.SetMSROption("SoftwareResetCounter", "0");
                                }
                                else if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_SoftwareResetCheck_995, typeof(OptionSelection))).SelectedIndex == 0)
                                {
                                    String backmessage = "";
                                    try
                                    {
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "SoftwareReset" }, null);
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("regularMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "SoftwareReset" }, null);
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationSection", new List<string>() { "Sections" }, null);
                                    backmessage = await Dialog.ShowMessage(GuiHelper.GetString("Information"), GuiHelper.StringNamespaceMessages, "SoftwareReset", true);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    if (backmessage.Equals("no"))
                                        ((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_SoftwareResetCheck_995, typeof(OptionSelection))).SelectedIndex = -1;
                                }
                            }

                            MSRInterface.GetInstance.GetMSROption("LoadDevice", out s, false);
                            if (s.Equals("1"))
                            {
                                if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_LoadDeviceCheck_993, typeof(OptionSelection))).SelectedIndex == 0)
                                {
                                    Trace.GetInstance.SendCodeReview(MSRInterface.GetInstance.MSRSerialNumber, "ReadLoadDeviceOk", e.MSRSoftwareVersion, e.MCUSoftwareVersion, "Messages" + Environment.NewLine + "User: " + CommonFunctions.UserName() + Environment.NewLine + "Stacktrace: " + Environment.StackTrace);
                                }
                                else if (((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_LoadDeviceCheck_993, typeof(OptionSelection))).SelectedIndex == 0)
                                {
                                    String backmessage = "";
                                    try
                                    {
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "LoadDeviceCheck" }, null);
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("regularMessage", new List<string>() { GuiHelper.StringNamespaceMessages, "LoadDeviceCheck" }, null);
                                    MCU_VI.Logic.Control.Voice.VoiceDataHolder.GetInstance.AddEntryAtBegin("translationSection", new List<string>() { "Sections" }, null);
                                    backmessage = await Dialog.ShowMessage(GuiHelper.GetString("Information"), GuiHelper.StringNamespaceMessages, "LoadDeviceCheck", true);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    if (backmessage.Equals("no"))
                                        ((OptionSelection)GetOption(AvailableOptions.DebugSupport_Infopopup_LoadDeviceCheck_993, typeof(OptionSelection))).SelectedIndex = -1;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {}
                });
#endif
            }

            // This runs for every instance type, including those skipped above. When ParaControl
            // runs off a panel PC and the device disconnects, the software version shows "n/a".
            if (!e.IsConnected && GetInstance.IsParaControl(true))
                ((OptionString)GetInstance.GetOption(AvailableOptions.Basic_SoftwareVersion_001, typeof(OptionString))).Value = "n/a";
        }
    }
}
