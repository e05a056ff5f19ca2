using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.IO.Ports;
using System.Security.Cryptography;
using System.Xml.Linq;

using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.CompilerServices;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.BaseUnits;
using System.Runtime.Serialization.Formatters;
using log4net.Core;
using MCU_VI.GUI.Common;

namespace MCU_VI.Logic.Service
{
    public partial class OptionsManagement
    {

        /// <summary>
        /// This method builds every option with its defaults, ranges and dependencies, then
        /// restores saved values from the primary file or the backup file. It then loads the
        /// manufacturer settings and marks the options as initialised. Only the first call does any
        /// work.
        /// </summary>
        public async Task Init()
        {
            // Set Flag
            lock (this)
            {
                // Ist Init schon durchgelaufen oder läuft es doch noch? Dann kommen wir nicht nochmal rein!
                // Lock for IsInitializationMethod
                if (OptionsAreInitialized || IsInInitializationMethod)
                {
                    // A second caller returns here even while the first call is still building
                    // options. Returning from Init therefore does not mean the options are ready.
                    // Only OptionsAreInitialized or the OptionsInitialized event says that.
                    return;
                }
                // The flag is tested and set inside the same lock, so exactly one caller gets past
                // this point. The second lock below serialises the option building and import
                // themselves.
                IsInInitializationMethod = true;
            }

            // Second Lock
            // ... is needed because the second thread will stop here (due to Lock-Statement) until the first thread leaves the lock
            lock (LockImport)
            {
                // The three option lists are emptied before the build, so options are not carried
                // over from an earlier run.
                OptionsOwner.Clear();
                OptionsFree.Clear();
                OptionsManufacturer.Clear();

                // first of all read important values that are needed to display the correct options
                if (Directory.Exists("C:\\quasano"))
                {
                    // Any failure while listing or parsing the image file name falls back to "-".
                    try
                    {
                        string prefix = "C:\\quasano\\Image Version";
                        foreach (string file in Directory.GetFiles("C:\\quasano"))
                        {
                            // This match is case-sensitive, unlike the tc_image_version check
                            // below.
                            if (file.StartsWith(prefix))
                            {
                                // GetFiles returns full paths, so the directory prefix is removed
                                // first and then the last four characters. A name that leaves
                                // fewer than four characters makes Substring throw, and the catch
                                // sets "-". The text after the prefix is kept as it is, including
                                // any leading space.
                                ImageVersion = file.Remove(0, prefix.Length);
                                ImageVersion = ImageVersion.Substring(0, ImageVersion.Length - 4);
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        ImageVersion = "-";
                    }

                    // test if it is MCU5-PC
                    try
                    {
                        // This runs after the first search and overwrites ImageVersion on a match,
                        // so when both kinds of file are present the tc_image_version value wins.
                        // An exception here resets ImageVersion to "-" even if the first search
                        // found a value.
                        string prefix = "C:\\quasano\\tc_image_version";
                        foreach (string file in Directory.GetFiles("C:\\quasano"))
                        {
                            if (file.ToLower().StartsWith(prefix.ToLower()))
                            {
                                // The flag is set before the name is parsed, so it stays true even
                                // when parsing fails and ImageVersion falls back to "-".
                                IsMCU5TouchPanelPC = true;

                                ImageVersion = file.Remove(0, prefix.Length);
                                ImageVersion = ImageVersion.Substring(0, ImageVersion.Length - 4);

                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        ImageVersion = "-";
                    }

                }


                // -1 lets any file with a Version of 0 or more win. The empty path means that no
                // versioned texts file was found.
                int maxVersion = -1;
                string maxVersionFilepath = "";

                foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "OptionsTexts*.info", SearchOption.TopDirectoryOnly))
                {
                    // The file is checked again because it can disappear between enumeration and
                    // reading.
                    if (File.Exists(file))
                    {
                        XmlDocument doc = new XmlDocument();

                        XmlReaderSettings settings = new XmlReaderSettings();
                        // External resolution is off and a DTD is prohibited, so a texts file
                        // containing a DOCTYPE makes Load throw an XmlException instead of being
                        // processed.
                        settings.XmlResolver = null;
                        settings.DtdProcessing = DtdProcessing.Prohibit;

                        // The whole file is read into memory first, so the file is closed before
                        // parsing starts.
                        using (StringReader sreader = new StringReader(File.ReadAllText(file)))
                        {
                            using (XmlReader reader = XmlReader.Create(sreader, settings))
                            {
                                doc.Load(reader);
                            }
                        }

                        // A texts file without a Version attribute is never chosen.
                        if (doc.DocumentElement.HasAttribute("Version"))
                        {
                            // int.Parse throws on a Version that is not an integer. That exception
                            // is not caught in this method.
                            int currentVersion = int.Parse(doc.DocumentElement.Attributes["Version"].Value);

                            // Only a strictly greater version replaces the current choice, so
                            // among equal versions the first file enumerated is kept. With
                            // versions 3, 7 and 7 the first file with version 7 is used.
                            if (currentVersion > maxVersion)
                            {
                                maxVersion = currentVersion;
                                maxVersionFilepath = file;
                            }
                        }
                    }

                }

                // Without a versioned texts file no texts are loaded from file. GetOptionTexts is
                // still called for every option below.
                if (maxVersionFilepath != "")
                {
                    GetOptionTextsFromFile(new FileInfo(maxVersionFilepath));
                }

                // These dictionaries are replaced by every GetOptionTexts call through its out
                // parameters, so the instances created here are never used as option texts.
                Dictionary<DisplayOptionsManagement.Language, string> sonderNames = new Dictionary<DisplayOptionsManagement.Language, string>();
                Dictionary<DisplayOptionsManagement.Language, string> sonderDescriptions = new Dictionary<DisplayOptionsManagement.Language, string>();
                Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> sonderValues = new Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>>();

                Logger.Instance.Log(Logger.LogLevel.Internal, "Start Initialising Options");

                GetOptionTexts(AvailableOptions.Basic_DeviceType_987, out sonderNames, out sonderDescriptions, out sonderValues);

                // The device type and control settings are read from the settings file before any
                // option exists. The controller interface below is created from them, and the
                // device type also feeds the device type option, the weight minimum and
                // AddDeviceTypeOptions.
                int ddd = GetTypeSettingFromSettingsFile(out ParaControlMode pm, out bool isPcLt, out int reallySet, out int highest);

                // The controller interface is created and activated before the options are built.
                // Its instance-changed event is wired up only after initialisation, at 1169.
                MSRInterface.CreateInstance(ddd, pm, isPcLt, reallySet);
                MSRInterface.GetInstance.SetActive(true);


                // now create all options manually and add them to the options list
                Option o0058 = new OptionSelection(AvailableOptions.Basic_DeviceType_987, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Manufacturer, ddd, sonderValues, null, "DeviceType", true);
                // The handler captures o0058, so any later change of the device type updates the
                // options that depend on it.
                o0058.ValueChanged += delegate { UpdateActiveSettingDependingOptions(o0058); };
                // This records the device type the options were built for. It is the same value
                // that was passed to MSRInterface.CreateInstance.
                LastSetDeviceType = ddd;
                AddOption(o0058);

                GetOptionTexts(AvailableOptions.Basic_HighFrequency_WorkoutData_360, out sonderNames, out sonderDescriptions, out sonderValues);

                Option basic_0359_HighFrequency = new OptionBool(AvailableOptions.Basic_HighFrequency_WorkoutData_360, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);

                AddOption(basic_0359_HighFrequency);

                GetOptionTexts(AvailableOptions.Basic_MCU5_Connection_IsBeast_175, out sonderNames, out sonderDescriptions, out sonderValues);
                Option basic_MCU5_Connection_IsBeast_175 = new OptionSelection(AvailableOptions.Basic_MCU5_Connection_IsBeast_175, sonderNames, sonderDescriptions, "", Option.Category.Elevation, Option.HierarchyEnum.Free, 0, sonderValues);
                AddOption(basic_MCU5_Connection_IsBeast_175);

                GetOptionTexts(AvailableOptions.Basic_FriendlyName_981, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_useFriendlyName_981 = new OptionString(AvailableOptions.Basic_FriendlyName_981, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Free, "", null, "FriendlyName", true);
                // The friendly name is kept out of ParaControl synchronisation, and the same
                // applies to every option where SyncParaControl is false.
                option_useFriendlyName_981.SyncParaControl = false;
                AddOption(option_useFriendlyName_981);

                GetOptionTexts(AvailableOptions.Basic_ServiceView_986, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_000 = new OptionBool(AvailableOptions.Basic_ServiceView_986, sonderNames, sonderDescriptions, "", Option.Category.Service, Option.HierarchyEnum.Manufacturer, false);
                AddOption(option_000);

                GetOptionTexts(AvailableOptions.Basic_AutoStart_984, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_autoStart_984 = new OptionBool(AvailableOptions.Basic_AutoStart_984, sonderNames, sonderDescriptions, "", Option.Category.Service, Option.HierarchyEnum.Manufacturer, false, null, "AutoStart", null, null, true);
                option_autoStart_984.SyncParaControl = false;
                AddOption(option_autoStart_984);

                GetOptionTexts(AvailableOptions.RM_RunningDirectionForward_240, out sonderNames, out sonderDescriptions, out sonderValues);
                List<Option> masterA240 = new List<Option>();
                Option option_0240 = new OptionSelection(AvailableOptions.RM_RunningDirectionForward_240, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, 1, sonderValues);
                option_0240.ValueChanged += delegate (object op, EventArgs e)
                {
                    // The event is raised only when it has subscribers, and the option itself is
                    // passed as the sender.
                    if (RunningDirectionChanged != null)
                    {
                        RunningDirectionChanged(this, new EventArgs());
                    }
                };
                AddOption(option_0240);

                sonderNames = new Dictionary<DisplayOptionsManagement.Language, string>();
                sonderDescriptions = new Dictionary<DisplayOptionsManagement.Language, string>();
                GetOptionTexts(AvailableOptions.RM_MaxFUSpeed_144, out sonderNames, out sonderDescriptions, out sonderValues);
                // The converter maximum speed defaults to 80 within 0 to 100, is stored under
                // SPEEDMAX and is shown with two decimal digits.
                Option option_0144 = new OptionSpeed(AvailableOptions.RM_MaxFUSpeed_144, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, new SpeedValue(80.0), new SpeedValue(0.0), new SpeedValue(100.0), null, SPEEDMAX, true);


                option_0144.IsLicenseOption = true;

                ((OptionSpeed)option_0144).CountDecimalDigits = 2;
                AddOption(option_0144);

                sonderNames = new Dictionary<DisplayOptionsManagement.Language, string>();
                sonderDescriptions = new Dictionary<DisplayOptionsManagement.Language, string>();
                GetOptionTexts(AvailableOptions.RM_MaxSpeedPerturbation_155, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0155 = new OptionSpeed(AvailableOptions.RM_MaxSpeedPerturbation_155, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, new SpeedValue(10.0), new SpeedValue(0.0), new SpeedValue(100.0));
                option_0155.IsLicenseOption = true;

                ((OptionSpeed)option_0155).CountDecimalDigits = 2;
                AddOption(option_0155);

                sonderNames = new Dictionary<DisplayOptionsManagement.Language, string>();
                sonderDescriptions = new Dictionary<DisplayOptionsManagement.Language, string>();
                GetOptionTexts(AvailableOptions.RM_MaxFUFrequency_145, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0145 = new OptionInt(AvailableOptions.RM_MaxFUFrequency_145, sonderNames, sonderDescriptions, "Hz", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 120, 1, 200, null, FUFREQUENCYMAX, true);
                option_0145.IsLicenseOption = true;

                AddOption(option_0145);


                GetOptionTexts(AvailableOptions.RM_MaxSpeed_142, out sonderNames, out sonderDescriptions, out sonderValues);
                masterA240 = new List<Option>();
                // GetOption finds option 144 only because it was added above. Any option used as a
                // master has to be created and added before the option that lists it, and the same
                // holds at 864, 895, 931 and 1080.
                masterA240.Add(GetOption(AvailableOptions.RM_MaxFUSpeed_144, typeof(OptionSpeed)));
                OptionSpeed option_max_speed_142 = new OptionSpeed(AvailableOptions.RM_MaxSpeed_142, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, new SpeedValue(22), new SpeedValue(0.0), new SpeedValue(22), masterA240);
                option_max_speed_142.IsLicenseOption = true;
                // When option 144 changes and this option's maximum equals the new master value,
                // the value is moved to that maximum. A null master value is ignored.
                option_max_speed_142.MasterOptionChanged += delegate (object obj, Option.MasterOptionValueChangedEventArgs param)
                {
                    if (((OptionSpeed)param.Option).Value == null)
                    {
                        return;
                    }

                    if (option_max_speed_142.MaxValue.Value == ((OptionSpeed)param.Option).Value.Value)
                    {
                        option_max_speed_142.Value = option_max_speed_142.MaxValue;
                    }
                };
                // Option 142 may never exceed the converter maximum speed in option 144. If 144 is
                // 20 and 142 is set to 25, 142 becomes 20. Setting Value inside ValueChanged
                // raises the event again, and that second pass no longer exceeds the limit, so the
                // recursion stops.
                option_max_speed_142.ValueChanged += delegate
                {
                    if (option_max_speed_142.Value.Value > ((OptionSpeed)GetOption(AvailableOptions.RM_MaxFUSpeed_144, typeof(OptionSpeed))).Value.Value)
                    {
                        // The clamped value is built from the number alone, without the unit of
                        // option 144.
                        option_max_speed_142.Value = new SpeedValue(((OptionSpeed)GetOption(AvailableOptions.RM_MaxFUSpeed_144, typeof(OptionSpeed))).Value.Value);
                    }
                };

                AddOption(option_max_speed_142);

                GetOptionTexts(AvailableOptions.RM_StopTime_241, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0241 = new OptionInt(AvailableOptions.RM_StopTime_241, sonderNames, sonderDescriptions, "s", Option.Category.Drive, Option.HierarchyEnum.Owner, 5, 2, 30, null, "StopTime", true);
                AddOption(option_0241);


                GetOptionTexts(AvailableOptions.RM_StartSpeedQuickStart_242, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0242 = new OptionSpeed(AvailableOptions.RM_StartSpeedQuickStart_242, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Owner, new SpeedValue(0.5), new SpeedValue(0.0), new SpeedValue(5.0));
                AddOption(option_0242);

                GetOptionTexts(AvailableOptions.RM_StartSpeedCardio_243, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0243 = new OptionSpeed(AvailableOptions.RM_StartSpeedCardio_243, sonderNames, sonderDescriptions, "", Option.Category.HeartRate, Option.HierarchyEnum.Owner, new SpeedValue(0.5), new SpeedValue(0.0), new SpeedValue(5.0));
                AddOption(option_0243);

                GetOptionTexts(AvailableOptions.RM_StandardAccelerationLevel_248, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0248 = new OptionAcceleration(AvailableOptions.RM_StandardAccelerationLevel_248, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Owner, new AccelerationValue(1.0), new AccelerationValue(1.0), new AccelerationValue(3.0));
                AddOption(option_0248);


                GetOptionTexts(AvailableOptions.RM_ResetElevationSystemAfterStopp_220, out sonderNames, out sonderDescriptions, out sonderValues);
                Option o0220_ResetElevationSystem = new OptionBool(AvailableOptions.RM_ResetElevationSystemAfterStopp_220, sonderNames, sonderDescriptions, "", Option.Category.Elevation, Option.HierarchyEnum.Owner, false, null, "ElevZeroAtStop");
                // The value is read from the controller first, and the option requires controller
                // build 165 or later.
                o0220_ResetElevationSystem.MSROptionFirstRead = true;
                ((OptionBool)o0220_ResetElevationSystem).MinMSRBuild = 165;
                AddOption(o0220_ResetElevationSystem);

                GetOptionTexts(AvailableOptions.RM_DefaultElevationSpeed_221, out sonderNames, out sonderDescriptions, out sonderValues);
                // Elevation speed is given in degrees per second with a default of 0.25.
                Option option_0221 = new OptionDouble(AvailableOptions.RM_DefaultElevationSpeed_221, sonderNames, sonderDescriptions, "°/s", Option.Category.Elevation, Option.HierarchyEnum.Owner, 0.25, 2, 0.25, 1);
                AddOption(option_0221);

                GetOptionTexts(AvailableOptions.RM_MaxSpeedCardio_212, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0212 = new OptionSpeed(AvailableOptions.RM_MaxSpeedCardio_212, sonderNames, sonderDescriptions, "", Option.Category.HeartRate, Option.HierarchyEnum.Owner, new SpeedValue(10.0), new SpeedValue(1.0), new SpeedValue(20.0));
                AddOption(option_0212);

                GetOptionTexts(AvailableOptions.Basic_HeartRateSourceIDSetting_213, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0213 = new OptionSelection(AvailableOptions.Basic_HeartRateSourceIDSetting_213, sonderNames, sonderDescriptions, "", Option.Category.HeartRate, Option.HierarchyEnum.Owner, HR_213_AUTO_HR, sonderValues);
                AddOption(option_0213);

                GetOptionTexts(AvailableOptions.Basic_HeartRateSourceIDString_214, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0214 = new OptionString(AvailableOptions.Basic_HeartRateSourceIDString_214, sonderNames, sonderDescriptions, "", Option.Category.HeartRate, Option.HierarchyEnum.Owner, "");
                AddOption(option_0214);

                GetOptionTexts(AvailableOptions.Basic_HeartRateFTMSLocked_215, out sonderNames, out sonderDescriptions, out sonderValues);
                // On a lock option, true means locked and is shown as "Off", while false is shown
                // as "on". Lock Device (200) and the switches such as TLS (505) use the opposite
                // mapping, where true is shown as "on".
                Option option_0215 = new OptionBool(AvailableOptions.Basic_HeartRateFTMSLocked_215, sonderNames, sonderDescriptions, "", Option.Category.HeartRate, Option.HierarchyEnum.Manufacturer, true);
                ((OptionBool)option_0215).YesValue = "Off";
                ((OptionBool)option_0215).NoValue = "on";
                option_0215.IsLicenseOption = true;
                AddOption(option_0215);


                GetOptionTexts(AvailableOptions.Basic_NFCLocked_226, out sonderNames, out sonderDescriptions, out sonderValues);
                Option o0226 = new OptionBool(AvailableOptions.Basic_NFCLocked_226, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, false);
                ((OptionBool)o0226).YesValue = "Off";
                ((OptionBool)o0226).NoValue = "on";

                o0226.IsLicenseOption = true;
                AddOption(o0226);


                GetOptionTexts(AvailableOptions.Basic_LockDevice_200, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0200 = new OptionBool(AvailableOptions.Basic_LockDevice_200, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                ((OptionBool)option_0200).YesValue = "on";
                ((OptionBool)option_0200).NoValue = "Off";
                AddOption(option_0200);

                GetOptionTexts(AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_internLastConnectionWasMcu5_688 = new OptionSelection(AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, sonderNames, sonderDescriptions, "", Option.Category.InternOnly, Option.HierarchyEnum.Manufacturer, 0, sonderValues);
                option_internLastConnectionWasMcu5_688.SyncParaControl = false;
                AddOption(option_internLastConnectionWasMcu5_688);

                GetOptionTexts(AvailableOptions.pc6_Intern_LastConnectionWasTLS_158, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_intern_lastConnectionWasTls_158 = new OptionBool(AvailableOptions.pc6_Intern_LastConnectionWasTLS_158, sonderNames, sonderDescriptions, "", Option.Category.InternOnly, Option.HierarchyEnum.Manufacturer, true);
                option_intern_lastConnectionWasTls_158.SyncParaControl = false;
                AddOption(option_intern_lastConnectionWasTls_158);

                GetOptionTexts(AvailableOptions.Basic_Remote_TLS_505, out sonderNames, out sonderDescriptions, out sonderValues);

                Option optionTcpTls_505 = new OptionBool(AvailableOptions.Basic_Remote_TLS_505, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, true, null, "TCP_TLS", null, null, true);
                ((OptionBool)optionTcpTls_505).YesValue = "on";
                ((OptionBool)optionTcpTls_505).NoValue = "Off";
                optionTcpTls_505.SyncParaControl = false;
                optionTcpTls_505.ValueChanged += O505_ValueChanged;
                // The TLS switch requires controller build 135 or later and is not synchronised
                // with ParaControl.
                optionTcpTls_505.MinMSRBuild = 135;
                AddOption(optionTcpTls_505);

                GetOptionTexts(AvailableOptions.LT_RS232ConnectionType_500, out sonderNames, out sonderDescriptions, out sonderValues);
                OptionSelection option_LT_rs232ConnectionType_500 = new OptionSelection(AvailableOptions.LT_RS232ConnectionType_500, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Owner, 0, sonderValues);
                AddOption(option_LT_rs232ConnectionType_500);
                option_LT_rs232ConnectionType_500.ValueChanged += Option_LT_rs232ConnectionType_500_ValueChanged;

                GetOptionTexts(AvailableOptions.LT_USBConnectionType_501, out sonderNames, out sonderDescriptions, out sonderValues);
                OptionSelection option_LT_usbConnectionType_501 = new OptionSelection(AvailableOptions.LT_USBConnectionType_501, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Owner, 0, sonderValues);
                AddOption(option_LT_usbConnectionType_501);
                option_LT_usbConnectionType_501.ValueChanged += Option_LT_usbConnectionType_501_ValueChanged;

                GetOptionTexts(AvailableOptions.RM_LockProfiles_201, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0201 = new OptionBool(AvailableOptions.RM_LockProfiles_201, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                ((OptionBool)option_0201).YesValue = "Off";
                ((OptionBool)option_0201).NoValue = "on";
                AddOption(option_0201);


                GetOptionTexts(AvailableOptions.RM_LockTests_202, out sonderNames, out sonderDescriptions, out sonderValues);
                Option _202 = new OptionBool(AvailableOptions.RM_LockTests_202, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                ((OptionBool)_202).YesValue = "Off";
                ((OptionBool)_202).NoValue = "on";
                AddOption(_202);

                GetOptionTexts(AvailableOptions.RM_LockCardio_203, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0203 = new OptionBool(AvailableOptions.RM_LockCardio_203, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                ((OptionBool)option_0203).YesValue = "Off";
                ((OptionBool)option_0203).NoValue = "on";
                AddOption(option_0203);

                GetOptionTexts(AvailableOptions.RM_CognitiveTest_Locked_270, out sonderNames, out sonderDescriptions, out sonderValues);
                // The value is set to true again after the constructor default of true, so the
                // option starts locked whatever the constructor leaves in place.
                Option basic_0201_CognitiveTest_Locked = new OptionBool(AvailableOptions.RM_CognitiveTest_Locked_270, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, true, null, null);
                ((OptionBool)basic_0201_CognitiveTest_Locked).Value = true;
                ((OptionBool)basic_0201_CognitiveTest_Locked).IsLicenseOption = true;
                ((OptionBool)basic_0201_CognitiveTest_Locked).YesValue = "Off";
                ((OptionBool)basic_0201_CognitiveTest_Locked).NoValue = "on";
                AddOption(basic_0201_CognitiveTest_Locked);

                GetOptionTexts(AvailableOptions.RM_Metronom_Locked_271, out sonderNames, out sonderDescriptions, out sonderValues);
                Option basic_0201_Metronom_Locked = new OptionBool(AvailableOptions.RM_Metronom_Locked_271, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, true, null, null);
                ((OptionBool)basic_0201_Metronom_Locked).Value = true;
                ((OptionBool)basic_0201_Metronom_Locked).IsLicenseOption = true;
                ((OptionBool)basic_0201_Metronom_Locked).YesValue = "Off";
                ((OptionBool)basic_0201_Metronom_Locked).NoValue = "on";
                AddOption(basic_0201_Metronom_Locked);

                GetOptionTexts(AvailableOptions.RM_Pertubation_Locked_209, out sonderNames, out sonderDescriptions, out sonderValues);
                // InvertMSROptionValue negates the value exchanged with the controller under
                // "Perturbation". A locked option is therefore sent as the feature being disabled,
                // and 391 does the same for "HighAcceleration".
                Option optionPerturbationLocked209 = new OptionBool(AvailableOptions.RM_Pertubation_Locked_209, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, true, null, "Perturbation", null, null, true);
                ((OptionBool)optionPerturbationLocked209).IsLicenseOption = true;
                ((OptionBool)optionPerturbationLocked209).InvertMSROptionValue = true;
                ((OptionBool)optionPerturbationLocked209).YesValue = "Off";
                ((OptionBool)optionPerturbationLocked209).NoValue = "on";
                AddOption(optionPerturbationLocked209);

                GetOptionTexts(AvailableOptions.RM_HighAcceleration_Locked_210, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionHighAccelerationLocked210 = new OptionBool(AvailableOptions.RM_HighAcceleration_Locked_210, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, true, null, "HighAcceleration", null, null, true);
                ((OptionBool)optionHighAccelerationLocked210).IsLicenseOption = true;
                ((OptionBool)optionHighAccelerationLocked210).InvertMSROptionValue = true;
                ((OptionBool)optionHighAccelerationLocked210).YesValue = "Off";
                ((OptionBool)optionHighAccelerationLocked210).NoValue = "on";
                AddOption(optionHighAccelerationLocked210);

                GetOptionTexts(AvailableOptions.RM_LockQuickstart_204, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0204 = new OptionBool(AvailableOptions.RM_LockQuickstart_204, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                ((OptionBool)option_0204).YesValue = "Off";
                ((OptionBool)option_0204).NoValue = "on";
                AddOption(option_0204);

                GetOptionTexts(AvailableOptions.Basic_DefaultSex_206, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0206 = new OptionSelection(AvailableOptions.Basic_DefaultSex_206, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, 0, sonderValues);
                AddOption(option_0206);

                GetOptionTexts(AvailableOptions.Basic_DipSwitch1_132, out sonderNames, out sonderDescriptions, out sonderValues);
                // DIP switch values come from the controller and are read-only here, as are the
                // counters below.
                Option option_0132 = new OptionMSR(AvailableOptions.Basic_DipSwitch1_132, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, null, "");
                option_0132.ReadOnly = true;
                AddOption(option_0132);

                GetOptionTexts(AvailableOptions.Basic_DipSwitch2_133, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0133 = new OptionMSR(AvailableOptions.Basic_DipSwitch2_133, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, null, "");
                option_0133.ReadOnly = true;
                AddOption(option_0133);

                GetOptionTexts(AvailableOptions.RM_Hydraulic_IP_174, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0174 = new OptionString(AvailableOptions.RM_Hydraulic_IP_174, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, "192.168.2.194");
                AddOption(option_0174);

                GetOptionTexts(AvailableOptions.Basic_DipSwitch3_134, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0134 = new OptionMSR(AvailableOptions.Basic_DipSwitch3_134, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, null, "");
                option_0134.ReadOnly = true;
                AddOption(option_0134);

                GetOptionTexts(AvailableOptions.Basic_QuickStop1_135, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0135 = new OptionSelection(AvailableOptions.Basic_QuickStop1_135, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, 0, sonderValues);
                AddOption(option_0135);

                GetOptionTexts(AvailableOptions.Basic_QuickStop2_136, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0136 = new OptionSelection(AvailableOptions.Basic_QuickStop2_136, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, 1, sonderValues);
                AddOption(option_0136);

                GetOptionTexts(AvailableOptions.Basic_QuickStop3_137, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0137 = new OptionSelection(AvailableOptions.Basic_QuickStop3_137, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, 2, sonderValues);
                AddOption(option_0137);

                GetOptionTexts(AvailableOptions.Basic_SkipCountdowns_138, out sonderNames, out sonderDescriptions, out sonderValues);
                // Countdowns can be skipped for 0 to 5 seconds, with a default of 5.
                Option o138 = new OptionInt(AvailableOptions.Basic_SkipCountdowns_138, sonderNames, sonderDescriptions, "s", Option.Category.Operation, Option.HierarchyEnum.Owner, 5, 0, 5);
                AddOption(o138);

                sonderNames = new Dictionary<DisplayOptionsManagement.Language, string>();
                sonderDescriptions = new Dictionary<DisplayOptionsManagement.Language, string>();
                Option option_0188 = new OptionString(AvailableOptions.Basic_ReportHeaderLines_188, sonderNames, sonderDescriptions, "", Option.Category.InternOnly, Option.HierarchyEnum.Owner, "");
                AddOption(option_0188);

                GetOptionTexts(AvailableOptions.Basic_DefaultWeight_205, out sonderNames, out sonderDescriptions, out sonderValues);
                // The minimum default weight depends on the device type read at startup: 15 kg
                // when ddd is 2 and 8 kg otherwise. The default is 65 kg and the maximum 300 kg.
                Option option_0205 = new OptionDouble(AvailableOptions.Basic_DefaultWeight_205, sonderNames, sonderDescriptions, "KG", Option.Category.Operation, Option.HierarchyEnum.Owner, 65, 1, (ddd == 2 ? 15 : 8), 300);
                AddOption(option_0205);

                GetOptionTexts(AvailableOptions.Basic_WriteAllTimeLogFile_700, out sonderNames, out sonderDescriptions, out sonderValues);
                Option o700 = new OptionBool(AvailableOptions.Basic_WriteAllTimeLogFile_700, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                AddOption(o700);

                GetOptionTexts(AvailableOptions.Basic_CardioRange_218, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0218 = new OptionInt(AvailableOptions.Basic_CardioRange_218, sonderNames, sonderDescriptions, "", Option.Category.HeartRate, Option.HierarchyEnum.Free, 5, 0, 20);
                AddOption(option_0218);

                GetOptionTexts(AvailableOptions.Basic_ResetWeightAndSexAfterRun_207, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0207 = new OptionBool(AvailableOptions.Basic_ResetWeightAndSexAfterRun_207, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, true);
                AddOption(option_0207);

                GetOptionTexts(AvailableOptions.Basic_ChangeableDisplayKeepDefault_199, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0199 = new OptionBool(AvailableOptions.Basic_ChangeableDisplayKeepDefault_199, sonderNames, sonderDescriptions, "", Option.Category.Display, Option.HierarchyEnum.Owner, true);
                AddOption(option_0199);

                GetOptionTexts(AvailableOptions.Basic_InternalRS232_216, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0216 = new OptionBool(AvailableOptions.Basic_InternalRS232_216, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                option_0216.ValueChanged += Option_0216_ValueChanged;
                AddOption(option_0216);

                GetOptionTexts(AvailableOptions.Basic_Beep_208, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0208 = new OptionBool(AvailableOptions.Basic_Beep_208, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                AddOption(option_0208);

                GetOptionTexts(AvailableOptions.Basic_AllowConvertRecords_301, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0301 = new OptionSelection(AvailableOptions.Basic_AllowConvertRecords_301, sonderNames, sonderDescriptions, "", Option.Category.Display, Option.HierarchyEnum.Owner, 1, sonderValues);
                AddOption(option_0301);

                GetOptionTexts(AvailableOptions.RM_CoolDownInterval_302, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0302 = new OptionTime(AvailableOptions.RM_CoolDownInterval_302, sonderNames, sonderDescriptions, "", Option.Category.Display, Option.HierarchyEnum.Owner, 300, 30, 600);
                AddOption(option_0302);

                GetOptionTexts(AvailableOptions.RM_CoolDownSpeed_303, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0303 = new OptionSpeed(AvailableOptions.RM_CoolDownSpeed_303, sonderNames, sonderDescriptions, "", Option.Category.Display, Option.HierarchyEnum.Owner, new SpeedValue(5.0), new SpeedValue(0.5), new SpeedValue(10.0));
                AddOption(option_0303);

                GetOptionTexts(AvailableOptions.Basic_SummaryTimeOut_304, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0304 = new OptionTime(AvailableOptions.Basic_SummaryTimeOut_304, sonderNames, sonderDescriptions, "", Option.Category.Display, Option.HierarchyEnum.Owner, 120, 0, 18000);
                AddOption(option_0304);


                GetOptionTexts(AvailableOptions.Basic_QueryRequestControl_311, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0311 = new OptionBool(AvailableOptions.Basic_QueryRequestControl_311, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Manufacturer, true);
                AddOption(option_0311);

                GetOptionTexts(AvailableOptions.RM_DecimaldigitsSpeed_306, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0306 = new OptionInt(AvailableOptions.RM_DecimaldigitsSpeed_306, sonderNames, sonderDescriptions, "", Option.Category.Display, Option.HierarchyEnum.Free, 1, 0, 2);
                AddOption(option_0306);

                GetOptionTexts(AvailableOptions.RM_DecimaldigitsElevation_308, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0308 = new OptionInt(AvailableOptions.RM_DecimaldigitsElevation_308, sonderNames, sonderDescriptions, "", Option.Category.Display, Option.HierarchyEnum.Free, 1, 0, 2);
                AddOption(option_0308);

                GetOptionTexts(AvailableOptions.Basic_MSR_DisplayBrightness_312, out sonderNames, out sonderDescriptions, out sonderValues);
                OptionMSR option_0312 = new OptionMSR(AvailableOptions.Basic_MSR_DisplayBrightness_312, sonderNames, sonderDescriptions, "", Option.Category.Display, Option.HierarchyEnum.Free, null, "");
                option_0312.ValueChanged += Option_0312_ValueChanged;
                option_0312.SyncParaControl = false;
                AddOption(option_0312);
                GetOptionTexts(AvailableOptions.RM_DecimaldigitsDistance_310, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0310 = new OptionInt(AvailableOptions.RM_DecimaldigitsDistance_310, sonderNames, sonderDescriptions, "", Option.Category.Display, Option.HierarchyEnum.Free, 1, 0, 3);
                AddOption(option_0310);

                GetOptionTexts(AvailableOptions.Basic_SerialNumber_103, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0103 = new OptionString(AvailableOptions.Basic_SerialNumber_103, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Manufacturer, "-", null, "SerialNumber", true);

                option_0103.IsLicenseOption = true;
                ((OptionString)option_0103).MaxLength = 128;
                AddOption(option_0103);

                // The lambda on option_0341 captures this variable, not its current value. It
                // stays null until the assignment at 573, so the model-name comparison inside the
                // handler only works once that line has run.
                OptionString option_0300_ModelName = null;
                GetOptionTexts(AvailableOptions.Basic_SerialNumber_341, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0341 = new OptionString(AvailableOptions.Basic_SerialNumber_341, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Free, "-", new List<Option> { option_0103 });
                option_0341.MasterOptionChanged += delegate (object sender, Option.MasterOptionValueChangedEventArgs e)
                {
                    ((OptionString)sender).Value = ((OptionString)e.Option).Value;
#if LEGACY_VERSION
                    // Written for another version: serial prefixes, handbike and speed display
                    // options that stand nowhere in this one.

                    // Substring(0, 10) below is valid only because the length has already been
                    // checked to be over 10.
                    if (((OptionString)e.Option).Value.Value.Length > 10)
                    {
                        // The handlebar metre count is changed only when PC6 is inactive, the
                        // first ten characters of the serial number match SERIALPREFIX
                        // case-insensitively, and the model name is LAUFBAND or RODELN. It becomes
                        // 1400 with SettingsUse2020Gen2 and 1850 without it.
                        if (!GetInstance.SettingsMCUPC6Active && ((OptionString)e.Option).Value.Value.Substring(0, 10).ToUpper() == SERIALPREFIX)
                        {
                            if ((option_0300_ModelName.Value.ToString().ToUpper() == LAUFBAND) || option_0300_ModelName.Value.ToString().ToUpper() == RODELN)
                            {
                                if (GetInstance.SettingsUse2020Gen2)
                                {
                                    ((OptionDouble)(o818_Handbike_Metercount_per_revolution)).Value = 1400;
                                }
                                else
                                {
                                    ((OptionDouble)(o818_Handbike_Metercount_per_revolution)).Value = 1850;
                                }
                            }
                        }

                    }


                    // A serial number of ten characters or fewer resets the speed display option
                    // to 22 km/h. A longer serial number without the PHX prefix leaves it
                    // unchanged. For example, "ABC" gives 22 km/h.
                    if (((OptionString)e.Option).Value.Value.Length > 10)
                    {
                        {
                            if (!GetInstance.SettingsMCUPC6Active && ((OptionString)e.Option).Value.Value.Substring(0, 10).ToUpper().StartsWith(SERIALPREFIX_PHX))
                            {
                                ((OptionSpeed)o817_SpeedDisplayConfiguration).Value = new SpeedValue(32.2, SpeedValue.UnitType.kmh);
                                o817_SpeedDisplayConfiguration.SetMasterOptionValue(new SpeedValue(32.2, SpeedValue.UnitType.kmh));
                            }
                        }
                    }
                    else
                    {
                        ((OptionSpeed)o817_SpeedDisplayConfiguration).Value = new SpeedValue(22, SpeedValue.UnitType.kmh);
                        o817_SpeedDisplayConfiguration.SetMasterOptionValue(new SpeedValue(22, SpeedValue.UnitType.kmh));
                    }
#endif

                };
                // Option 341 is read-only. Its value comes only from the serial number, option
                // 103, through the master handler above.
                option_0341.ReadOnly = true;
                AddOption(option_0341);

                // Add device name
                GetOptionTexts(AvailableOptions.Basic_ModelName_101, out sonderNames, out sonderDescriptions, out sonderValues);
                List<Option> masterListe = new List<Option>();
                masterListe.Add(option_0103);
                // The model name has the serial number, option 103, as its master, so a serial
                // number change also triggers the handlers below.
                option_0300_ModelName = new OptionString(AvailableOptions.Basic_ModelName_101, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Manufacturer, "insert device name", masterListe);
#if LEGACY_VERSION
                // Written for another version: the GUI name lookup and its string wrapper stand
                // nowhere in this one.
                option_0300_ModelName.MasterOptionChanged += delegate
                {
                    setGUIValues();
                };
                // The displayed model name is taken from o328_ModelName, not from this option's
                // own value. It is passed through getGUIName only when MaxLength is set and
                // device_name_changed is true.
                option_0300_ModelName.MyGetValue = delegate
                {
                    if (option_0300_ModelName.MaxLength != null && device_name_changed)
                    {
                        return new StringValue(getGUIName(o328_ModelName.Value));
                    }

                    return o328_ModelName.Value;
                };
#endif
                // Option 103 is writable from here on, after it has been registered as the master
                // of 341 and of the model name.
                option_0103.ReadOnly = false;
                // A second MasterOptionChanged handler is added. Both handlers run when the serial
                // number changes: the GUI values are refreshed first, then the dependent settings.
                option_0300_ModelName.MasterOptionChanged += delegate
                {
                    UpdateActiveSettingDependingOptions(option_0300_ModelName);
                };
                AddOption(option_0300_ModelName);

                GetOptionTexts(AvailableOptions.Basic_SystemTime_300, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0300 = new OptionMSR(AvailableOptions.Basic_SystemTime_300, sonderNames, sonderDescriptions, "", Option.Category.Counter, Option.HierarchyEnum.Owner, null);
                AddOption(option_0300);

                GetOptionTexts(AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0110 = new OptionMSR(AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110, sonderNames, sonderDescriptions, "", Option.Category.Counter, Option.HierarchyEnum.Manufacturer, null, "");
                option_0110.ReadOnly = true;
                AddOption(option_0110);

                GetOptionTexts(AvailableOptions.RM_MSR_TotallUpNUC_111, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0111 = new OptionMSR(AvailableOptions.RM_MSR_TotallUpNUC_111, sonderNames, sonderDescriptions, "", Option.Category.Counter, Option.HierarchyEnum.Manufacturer, null, "");
                option_0111.ReadOnly = true;
                AddOption(option_0111);

                GetOptionTexts(AvailableOptions.RM_MSR_TotalElevationTime_112, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0112 = new OptionMSR(AvailableOptions.RM_MSR_TotalElevationTime_112, sonderNames, sonderDescriptions, "", Option.Category.Counter, Option.HierarchyEnum.Manufacturer, null, "");
                AddOption(option_0112);


                GetOptionTexts(AvailableOptions.RM_Speed_PID_P0_166, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0166 = new OptionInt(AvailableOptions.RM_Speed_PID_P0_166, sonderNames, sonderDescriptions, "%", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 30, 0, 100, null, "P0", true);
                AddOption(option_0166);


                GetOptionTexts(AvailableOptions.RM_Speed_PID_P1_167, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0167 = new OptionInt(AvailableOptions.RM_Speed_PID_P1_167, sonderNames, sonderDescriptions, "%", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 60, 0, 100, null, "P1", true);
                AddOption(option_0167);

                GetOptionTexts(AvailableOptions.RM_Speed_PID_V0_168, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0168 = new OptionSpeed(AvailableOptions.RM_Speed_PID_V0_168, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, new SpeedValue(0.0), new SpeedValue(0.0), new SpeedValue(80), null, "V0", true);
                AddOption(option_0168);

                GetOptionTexts(AvailableOptions.RM_Speed_PID_V1_169, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0169 = new OptionSpeed(AvailableOptions.RM_Speed_PID_V1_169, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, new SpeedValue(4.0), new SpeedValue(0.0), new SpeedValue(80), null, "V1", true);
                AddOption(option_0169);

                GetOptionTexts(AvailableOptions.RM_FuRotationInverted_162, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0162 = new OptionBool(AvailableOptions.RM_FuRotationInverted_162, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, false, null, "FuRotationInverted", null, null, true);
                option_0162.IsLicenseOption = true;

                ((OptionBool)option_0162).MinMSRBuild = 91;
                ((OptionBool)option_0162).YesValue = "on";
                ((OptionBool)option_0162).NoValue = "Off";
                AddOption(option_0162);

                GetOptionTexts(AvailableOptions.RM_StepDetectionOn_164, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0164 = new OptionBool(AvailableOptions.RM_StepDetectionOn_164, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, true, null, null, null, null, true);
                option_0164.IsLicenseOption = true;
                ((OptionBool)option_0164).YesValue = "on";
                ((OptionBool)option_0164).NoValue = "Off";
                AddOption(option_0164);

                GetOptionTexts(AvailableOptions.RM_Speed_Motorbrake_165, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0165 = new OptionBool(AvailableOptions.RM_Speed_Motorbrake_165, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, false, null, "Motorbrake", null, null, true);
                option_0165.IsLicenseOption = true;
                ((OptionBool)option_0165).YesValue = "on";
                ((OptionBool)option_0165).NoValue = "Off";
                AddOption(option_0165);

                GetOptionTexts(AvailableOptions.RM_MSR_TotalDistance_114, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0114 = new OptionMSR(AvailableOptions.RM_MSR_TotalDistance_114, sonderNames, sonderDescriptions, "", Option.Category.Counter, Option.HierarchyEnum.Manufacturer, null, "");
                ((OptionMSR)option_0114).ReadOnly = true;
                AddOption(option_0114);

                GetOptionTexts(AvailableOptions.RM_ElevatorType_123, out sonderNames, out sonderDescriptions, out sonderValues);
                OptionSelection o123 = new OptionSelection(AvailableOptions.RM_ElevatorType_123, sonderNames, sonderDescriptions, "", Option.Category.Elevation, Option.HierarchyEnum.Manufacturer, 0, sonderValues, null, "ElevationSystemType", true);
                // The elevator type gets save priority 10, so its position in the save order
                // differs from the other options.
                o123.SavePriority = 10;
                o123.IsLicenseOption = true;
                AddOption(o123);
                // The value-changed handler is attached after AddOption, whereas many options
                // above attach theirs before AddOption.
                o123.ValueChanged += O123_ValueChanged;

                GetOptionTexts(AvailableOptions.RM_OilIntervall_130, out sonderNames, out sonderDescriptions, out sonderValues);
                Option o130 = new OptionInt(AvailableOptions.RM_OilIntervall_130, sonderNames, sonderDescriptions, "km", Option.Category.Service, Option.HierarchyEnum.Manufacturer, 1000, 1, 5000);
                o130.ValueChanged += O130_ValueChanged;
                AddOption(o130);

                GetOptionTexts(AvailableOptions.RM_ServiceInterval_131, out sonderNames, out sonderDescriptions, out sonderValues);
                Option o131 = new OptionInt(AvailableOptions.RM_ServiceInterval_131, sonderNames, sonderDescriptions, "Months", Option.Category.Service, Option.HierarchyEnum.Manufacturer, 12, 1, 48);
                o131.ValueChanged += O131_ValueChanged;
                AddOption(o131);



                GetOptionTexts(AvailableOptions.RM_MaxAcceleration_143, out sonderNames, out sonderDescriptions, out sonderValues);
                Option o143 = new OptionInt(AvailableOptions.RM_MaxAcceleration_143, sonderNames, sonderDescriptions, "@Level", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 4, 1, 7);
                o143.ValueChanged += O143_ValueChanged;
                o143.IsLicenseOption = true;
                AddOption(o143);

                GetOptionTexts(AvailableOptions.RM_SpeedIndication_170, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedIndication170 = new OptionSelection(AvailableOptions.RM_SpeedIndication_170, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Owner, 0, sonderValues);
                AddOption(optionSpeedIndication170);

                GetOptionTexts(AvailableOptions.RM_SpeedIndicationExternalInterfaces_171, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedIndicationExternalInterfaces171 = new OptionSelection(AvailableOptions.RM_SpeedIndicationExternalInterfaces_171, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Owner, 0, sonderValues, null, "MeasuredSpeed", true);
                AddOption(optionSpeedIndicationExternalInterfaces171);

                GetOptionTexts(AvailableOptions.RM_SpeedSensor_146, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedSensor146 = new OptionBool(AvailableOptions.RM_SpeedSensor_146, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, false, null, "SpeedSensor1", null, null, true);
                ((OptionBool)optionSpeedSensor146).YesValue = "on";
                ((OptionBool)optionSpeedSensor146).NoValue = "Off";
                AddOption(optionSpeedSensor146);

                GetOptionTexts(AvailableOptions.RM_SpeedSensor_163, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_o163Speedsensor2 = new OptionBool(AvailableOptions.RM_SpeedSensor_163, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, false, null, "SpeedSensor2", null, null, true);
                ((OptionBool)option_o163Speedsensor2).YesValue = "on";
                ((OptionBool)option_o163Speedsensor2).NoValue = "Off";
                AddOption(option_o163Speedsensor2);

                GetOptionTexts(AvailableOptions.RM_SpeedRegulationTime_777, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedRegulationTime777 = new OptionInt(AvailableOptions.RM_SpeedRegulationTime_777, sonderNames, sonderDescriptions, "ms", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 500, 10, 10000, null, "SpeedCorrectionIntervall", true);
                // The four speed regulation options, 777 to 780, all require controller build 83
                // or later.
                optionSpeedRegulationTime777.MinMSRBuild = 83;
                AddOption(optionSpeedRegulationTime777);

                GetOptionTexts(AvailableOptions.RM_SpeedRegulationDivisor_778, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedRegulationDivisor778 = new OptionDouble(AvailableOptions.RM_SpeedRegulationDivisor_778, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 2.5, 2, 1, 10000, null, "SpeedCorrectionDivisor", true);
                optionSpeedRegulationDivisor778.MinMSRBuild = 83;
                AddOption(optionSpeedRegulationDivisor778);

                GetOptionTexts(AvailableOptions.RM_SpeedSpeedUpdateInterval_779, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedSpeedUpdateInterval779 = new OptionInt(AvailableOptions.RM_SpeedSpeedUpdateInterval_779, sonderNames, sonderDescriptions, "ms", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 350, 10, 10000, null, "SpeedAccelMeasIntervall", true);
                optionSpeedSpeedUpdateInterval779.MinMSRBuild = 83;
                AddOption(optionSpeedSpeedUpdateInterval779);

                GetOptionTexts(AvailableOptions.RM_SpeedRegulation_Active_780, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedRegulationActive780 = new OptionBool(AvailableOptions.RM_SpeedRegulation_Active_780, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, true, null, "SpeedCorrectionEnable", "on", "Off", true);
                optionSpeedRegulationActive780.MinMSRBuild = 83;
                AddOption(optionSpeedRegulationActive780);

                GetOptionTexts(AvailableOptions.RM_SpeedControlEnabled_790, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedControlEnabled790 = new OptionBool(AvailableOptions.RM_SpeedControlEnabled_790, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, false, null, "", "on", "Off");
                optionSpeedControlEnabled790.IsLicenseOption = true;
                AddOption(optionSpeedControlEnabled790);

                GetOptionTexts(AvailableOptions.RM_SpeedControlConnectorPosition_791, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedControlEnabledPosition791 = new OptionSelection(AvailableOptions.RM_SpeedControlConnectorPosition_791, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 0, sonderValues);
                AddOption(optionSpeedControlEnabledPosition791);

                GetOptionTexts(AvailableOptions.RM_SpeedControlMaxLength_792, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedControlMaxLength792 = new OptionInt(AvailableOptions.RM_SpeedControlMaxLength_792, sonderNames, sonderDescriptions, "cm", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 0, 0, 8000);
                AddOption(optionSpeedControlMaxLength792);

                GetOptionTexts(AvailableOptions.RM_MaxSpeedTolerance_147, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionMaxSpeedTolerance147 = new OptionInt(AvailableOptions.RM_MaxSpeedTolerance_147, sonderNames, sonderDescriptions, "%", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 5, 0, 10, null, "MaxSpeedTolerance", true);

                AddOption(optionMaxSpeedTolerance147);

                GetOptionTexts(AvailableOptions.RM_SpeedIncrements_149, out sonderNames, out sonderDescriptions, out sonderValues);
                Option optionSpeedIncrement149 = new OptionInt(AvailableOptions.RM_SpeedIncrements_149, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, 4000, 1, 70000, null, "IncrementsFor10M", true);
                AddOption(optionSpeedIncrement149);

                GetOptionTexts(AvailableOptions.RM_LockRunningDirectionChange_150, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0150 = new OptionBool(AvailableOptions.RM_LockRunningDirectionChange_150, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, false);
                ((OptionBool)option_0150).IsLicenseOption = true;
                ((OptionBool)option_0150).YesValue = "Off";
                ((OptionBool)option_0150).NoValue = "on";
                option_0150.ValueChanged += Option_0150_ValueChanged;
                AddOption(option_0150);

                GetOptionTexts(AvailableOptions.Basic_LockRemoteTerminal_152, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0152 = new OptionBool(AvailableOptions.Basic_LockRemoteTerminal_152, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, false);
                // This lock is synchronised with ParaControl, which is set here explicitly.
                option_0152.SyncParaControl = true;

                ((OptionBool)option_0152).YesValue = "Off";
                ((OptionBool)option_0152).NoValue = "on";
                AddOption(option_0152);

                GetOptionTexts(AvailableOptions.Basic_IPAddress_153, out sonderNames, out sonderDescriptions, out sonderValues);
                OptionString option_0153 = new OptionString(AvailableOptions.Basic_IPAddress_153, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Manufacturer, "-");
                option_0153.SyncParaControl = false;
                option_0153.ReadOnly = true;
#if LEGACY_VERSION
                // Written for another version: its string wrapper stands nowhere in this one.
                option_0153.MyGetValue = delegate
                {
                    // A null or empty stored address is returned as it is. Any other address is
                    // formatted by Option_0153_MyGetValue before it is shown.
                    if (option_0153.Value.Value == null || option_0153.Value.Value == "")
                    {
                        return option_0153.Value;
                    }
                    else
                    {
                        return new StringValue(Option_0153_MyGetValue(option_0153.Value.Value));
                    }
                };
#endif
                AddOption(option_0153);

                GetOptionTexts(AvailableOptions.Basic_IPAddress_ParaControl_154, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0154 = new OptionString(AvailableOptions.Basic_IPAddress_ParaControl_154, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Free, "-");
                option_0154.SyncParaControl = false;
                AddOption(option_0154);


                GetOptionTexts(AvailableOptions.Basic_ParaControl_IsLT_156, out sonderNames, out sonderDescriptions, out sonderValues);
                OptionBool option_0156 = new OptionBool(AvailableOptions.Basic_ParaControl_IsLT_156, sonderNames, sonderDescriptions, "", Option.Category.InternOnly, Option.HierarchyEnum.Free, false);
                option_0156.SyncParaControl = false;
                AddOption(option_0156);

                GetOptionTexts(AvailableOptions.Basic_SerialPort_MCU5_157, out sonderNames, out sonderDescriptions, out sonderValues);
                // The selection values read from the texts file are discarded and rebuilt from the
                // serial ports present now. Each non-Bluetooth port yields two consecutive
                // entries, the even index at 9600 baud and the odd index at 115200. With COM1 and
                // COM3 this gives 0 "COM1 9600", 1 "COM1 115200", 2 "COM3 9600" and 3 "COM3
                // 115200". A stored index therefore names a different port once ports are added or
                // removed, and with no ports the list is empty while the default index stays 0.
                sonderValues = new Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>>();
                int i = 0;
                foreach (var port in SerialPort.GetPortNames())
                {
                    if (!NativeMethods.IsBluetoothPort(port))
                    {

                        Dictionary<DisplayOptionsManagement.Language, string> de = new Dictionary<DisplayOptionsManagement.Language, string>();
                        foreach (DisplayOptionsManagement.Language lang in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
                        {
                            // The same port text is stored for every language, because a port name
                            // and baud rate need no translation.
                            de.Add(lang, port + " 9600");
                        }
                        sonderValues.Add(i++, de);

                        de = new Dictionary<DisplayOptionsManagement.Language, string>();
                        foreach (DisplayOptionsManagement.Language lang in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
                        {
                            de.Add(lang, port + " 115200");
                        }
                        sonderValues.Add(i++, de);
                    }
                }
                // The selection defaults to index 0, which is the first port at 9600 baud when any
                // port exists.
                Option option_0157 = new OptionSelection(AvailableOptions.Basic_SerialPort_MCU5_157, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Free, 0, sonderValues);
                option_0157.SyncParaControl = false;
                AddOption(option_0157);


                GetOptionTexts(AvailableOptions.Basic_SoftwareVersion_001, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_001 = new OptionString(AvailableOptions.Basic_SoftwareVersion_001, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Free, SoftwareVersion);

                // On ParaControl the application version is shown as "n/a" instead of
                // SoftwareVersion.
                if (GetInstance.IsParaControl(true))
                {
                    ((OptionString)option_001).Value = "n/a";
                }

                option_001.ReadOnly = true;
                AddOption(option_001);

                GetOptionTexts(AvailableOptions.Basic_Operation_Mode_997, out sonderNames, out sonderDescriptions, out sonderValues);
                // The default operation mode is the highest value returned from the settings file.
                OptionSelection option_0997_OperationMode = new OptionSelection(AvailableOptions.Basic_Operation_Mode_997, sonderNames, sonderDescriptions, "", Option.Category.Operation, Option.HierarchyEnum.Manufacturer, highest, sonderValues);
                option_0997_OperationMode.SyncParaControl = false;
                option_0997_OperationMode.ValueChanged += option_0997_OperationMode_ValueChanged;
                AddOption(option_0997_OperationMode);

                GetOptionTexts(AvailableOptions.RM_FiType_161, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0161 = new OptionString(AvailableOptions.RM_FiType_161, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Free, "");
                ((OptionString)option_0161).MinMSRBuild = 91;
                option_0161.ReadOnly = true;
                AddOption(option_0161);

                GetOptionTexts(AvailableOptions.Basic_SoftwareVersionMSR_002, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_002 = new OptionString(AvailableOptions.Basic_SoftwareVersionMSR_002, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Free, "-");
                option_002.ReadOnly = true;
                AddOption(option_002);

                GetOptionTexts(AvailableOptions.pc6_Basic_SoftwareVersion_601, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_pc601_PCSoftwareVersion = new OptionString(AvailableOptions.pc6_Basic_SoftwareVersion_601, sonderNames, sonderDescriptions, "", Option.Category.pc6, Option.HierarchyEnum.Free, SoftwareVersion);
                option_pc601_PCSoftwareVersion.ReadOnly = true;
                option_pc601_PCSoftwareVersion.SyncParaControl = false;
                AddOption(option_pc601_PCSoftwareVersion);

                GetOptionTexts(AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_pc6612 = new OptionMSR(AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612, sonderNames, sonderDescriptions, "", Option.Category.pc6, Option.HierarchyEnum.Free, null, "");
                option_pc6612.SyncParaControl = false;
                AddOption(option_pc6612);

                GetOptionTexts(AvailableOptions.pc6_Basic_SoftwareVersionMSR_602, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_pc602_MSRSoftwareVersion = new OptionString(AvailableOptions.pc6_Basic_SoftwareVersionMSR_602, sonderNames, sonderDescriptions, "", Option.Category.pc6, Option.HierarchyEnum.Free, "-");
                option_pc602_MSRSoftwareVersion.ReadOnly = true;
                option_pc602_MSRSoftwareVersion.SyncParaControl = false;
                AddOption(option_pc602_MSRSoftwareVersion);


                List<Option> mast = new List<Option>();
                mast.Add(GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed)));
                GetOptionTexts(AvailableOptions.RM_MaxSpeedReverse_140, out sonderNames, out sonderDescriptions, out sonderValues);
                // Reverse speed defaults to -5 within a range of -20 to 0. The handler below keeps
                // it at the negative of option 142. If 142 becomes 18, this option becomes -18,
                // and a master value of 0 or less sets it to 0.
                Option option_0140 = new OptionSpeed(AvailableOptions.RM_MaxSpeedReverse_140, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Manufacturer, new SpeedValue(-5.0), new SpeedValue(-20.0), new SpeedValue(0.0), mast, SPEEDMAXREVERSE, true);
                option_0140.MasterOptionChanged += delegate (object sender, Option.MasterOptionValueChangedEventArgs e)
                {
                    OptionSpeed masterOption = (OptionSpeed)e.Option;
                    OptionSpeed option_0140_MAxSpeedReverse = sender as OptionSpeed;

                    if (masterOption.Value == null)
                    {
                        return;
                    }

                    // While this option's value or either limit is still unset, it takes the
                    // negated master value in the master's unit without further checks.
                    if (option_0140_MAxSpeedReverse.Value == null || option_0140_MAxSpeedReverse.MinValue == null || option_0140_MAxSpeedReverse.MaxValue == null)
                    {
                        option_0140_MAxSpeedReverse.Value = new SpeedValue(masterOption.Value.Value * (-1.0), masterOption.Value.Unit);
                        return;
                    }

                    if (masterOption.Value.Value > 0.0)
                    {
                        option_0140_MAxSpeedReverse.Value = new SpeedValue(masterOption.Value.Value * (-1.0), masterOption.Value.Unit);
                    }
                    else
                    {
                        // The zero keeps this option's own unit, whereas the negated values above
                        // take the master's unit.
                        option_0140_MAxSpeedReverse.Value = new SpeedValue(0, option_0140_MAxSpeedReverse.Value.Unit);
                    }
                };
                AddOption(option_0140);

                mast = new List<Option>();
                mast.Add(GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed)));
                GetOptionTexts(AvailableOptions.RM_MaxSpeed_244, out sonderNames, out sonderDescriptions, out sonderValues);
                OptionSpeed option_max_speed_244 = new OptionSpeed(AvailableOptions.RM_MaxSpeed_244, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Owner, new SpeedValue(22), new SpeedValue(0.0), new SpeedValue(22), mast);
                // This is the owner-level maximum speed with option 142 as its master. An unset
                // value simply takes the master's value. Otherwise the value is moved to the
                // maximum only when the maximum equals the master's new value.
                option_max_speed_244.MasterOptionChanged += delegate (object sender, Option.MasterOptionValueChangedEventArgs e)
                {
                    var masterOption = (OptionSpeed)e.Option;

                    if (masterOption == null || masterOption.Value == null)
                    {
                        return;
                    }

                    OptionSpeed senderOption = sender as OptionSpeed;

                    if (senderOption.Value == null)
                    {
                        senderOption.Value = masterOption.Value;
                        return;
                    }

                    if (senderOption.MaxValue.Value == ((OptionSpeed)e.Option).Value.Value)
                    {
                        senderOption.Value = senderOption.MaxValue;
                    }
                };
                AddOption(option_max_speed_244);
                // Option 244 is clamped to option 142's current value. If 142 is 18 and 244 is set
                // to 22, 244 becomes 18. This handler is attached after AddOption, whereas 142
                // attaches its handler before AddOption.
                option_max_speed_244.ValueChanged += delegate
                {
                    if (option_max_speed_244.Value.Value > ((OptionSpeed)GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed))).Value.Value)
                    {
                        option_max_speed_244.Value = new SpeedValue(((OptionSpeed)GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed))).Value.Value);
                    }
                };


                mast = new List<Option>();
                // Maximum elevation has the elevator type as its master. It starts at 0 % for the
                // value, the minimum and the maximum, and the master handler sets the real limits.
                mast.Add(GetOption(AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection)));

                GetOptionTexts(AvailableOptions.RM_MaxElevation_222, out sonderNames, out sonderDescriptions, out sonderValues);
                OptionElevation option_max_elevation_222 = new OptionElevation(AvailableOptions.RM_MaxElevation_222, sonderNames, sonderDescriptions, "", Option.Category.Elevation, Option.HierarchyEnum.Owner, new ElevationValue(0.0, ElevationValue.ElevationUnitEnum.Percent), new ElevationValue(0.0, ElevationValue.ElevationUnitEnum.Percent), new ElevationValue(0.0, ElevationValue.ElevationUnitEnum.Percent), mast);
                // A missing value, or a value above the current maximum, is replaced by the
                // maximum in its own unit. With a maximum of 15 % and an entry of 20 %, the value
                // becomes 15 %.
                option_max_elevation_222.ValueChanged += delegate
                {
                    if (option_max_elevation_222.Value == null || option_max_elevation_222.Value.Value > option_max_elevation_222.MaxValue.Value)
                    {
                        option_max_elevation_222.Value = new ElevationValue(option_max_elevation_222.MaxValue.Value, option_max_elevation_222.MaxValue.ElevationUnit);
                        return;
                    }
                };
                option_max_elevation_222.MasterOptionChanged += delegate (object sender, Option.MasterOptionValueChangedEventArgs e)
                {
                    // A null master zeroes both the value and the maximum.
                    if (e.Option == null)
                    {
                        option_max_elevation_222.Value = new ElevationValue(0);
                        option_max_elevation_222.MaxValue = new ElevationValue(0);
                        return;
                    }
                    // The master is the elevator type; its maximum elevation is what the value and the maximum follow.
                    ElevationValue masterMax = new ElevationValue(ElevationSystem.Instance.GetMaxElevation((ElevationSystem.ElevationSystemEnum)((OptionSelection)e.Option).SelectedIndex), ElevationValue.ElevationUnitEnum.Percent);

                    if (option_max_elevation_222.Value == null || option_max_elevation_222.MaxValue == null)
                    {
                        option_max_elevation_222.Value = masterMax;
                        option_max_elevation_222.MaxValue = masterMax.Copy();
                        return;
                    }

                    // The value and the maximum are each lowered to the master's value when they
                    // are above it. Neither is ever raised here.
                    if (option_max_elevation_222.Value.Value > masterMax.Value)
                    {
                        option_max_elevation_222.Value = new ElevationValue(masterMax.Value, masterMax.ElevationUnit);
                    }
                    if (option_max_elevation_222.MaxValue.Value > masterMax.Value)
                    {
                        option_max_elevation_222.MaxValue = new ElevationValue(masterMax.Value, masterMax.ElevationUnit);
                    }
                };
                AddOption(option_max_elevation_222);

                // An empty master list: the lag and positioning options below have no master.
                mast = new List<Option>();
                GetOptionTexts(AvailableOptions.RM_LagUPIncrements_223, out sonderNames, out sonderDescriptions, out sonderValues);
                // The unit text is looked up through GuiHelper in the current language, not given
                // as a fixed string.
                Option option_0223 = new OptionInt(AvailableOptions.RM_LagUPIncrements_223, sonderNames, sonderDescriptions, GuiHelper.GetString("Inc"), Option.Category.Elevation, Option.HierarchyEnum.Manufacturer, 1, 0, 10, mast, "LagUpIncrements", true);
                AddOption(option_0223);

                GetOptionTexts(AvailableOptions.RM_LagDOWNIncrements_224, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0224 = new OptionInt(AvailableOptions.RM_LagDOWNIncrements_224, sonderNames, sonderDescriptions, GuiHelper.GetString("Inc"), Option.Category.Elevation, Option.HierarchyEnum.Manufacturer, 2, 0, 10, mast, "LagDownIncrements", true);
                AddOption(option_0224);


                GetOptionTexts(AvailableOptions.Position_Z1_Distance_1001, out sonderNames, out sonderDescriptions, out sonderValues);
                // Each zone has a distance option, default 22 cm within 0 to 800, and an
                // acceleration option, default level 1 within 0 to 7.
                Option option_1001 = new OptionInt(AvailableOptions.Position_Z1_Distance_1001, sonderNames, sonderDescriptions, "cm", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 22, 0, 800, mast);
                AddOption(option_1001);

                GetOptionTexts(AvailableOptions.Position_Z1_Acceleration_1002, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1002 = new OptionInt(AvailableOptions.Position_Z1_Acceleration_1002, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 7, mast);
                AddOption(option_1002);

                GetOptionTexts(AvailableOptions.Position_Z2_Distance_1003, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1003 = new OptionInt(AvailableOptions.Position_Z2_Distance_1003, sonderNames, sonderDescriptions, "cm", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 22, 0, 800, mast);
                AddOption(option_1003);

                GetOptionTexts(AvailableOptions.Position_Z2_Acceleration_1004, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1004 = new OptionInt(AvailableOptions.Position_Z2_Acceleration_1004, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 7, mast);
                AddOption(option_1004);

                GetOptionTexts(AvailableOptions.Position_Z3_Distance_1005, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1005 = new OptionInt(AvailableOptions.Position_Z3_Distance_1005, sonderNames, sonderDescriptions, "cm", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 22, 0, 800, mast);
                AddOption(option_1005);

                GetOptionTexts(AvailableOptions.Position_Z3_Acceleration_1006, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1006 = new OptionInt(AvailableOptions.Position_Z3_Acceleration_1006, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 7, mast);
                AddOption(option_1006);

                GetOptionTexts(AvailableOptions.Position_Z4_Distance_1007, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1007 = new OptionInt(AvailableOptions.Position_Z4_Distance_1007, sonderNames, sonderDescriptions, "cm", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 22, 0, 800, mast);
                AddOption(option_1007);

                GetOptionTexts(AvailableOptions.Position_Z4_Acceleration_1008, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1008 = new OptionInt(AvailableOptions.Position_Z4_Acceleration_1008, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 7, mast);
                AddOption(option_1008);

                GetOptionTexts(AvailableOptions.Position_Z5_Distance_1009, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1009 = new OptionInt(AvailableOptions.Position_Z5_Distance_1009, sonderNames, sonderDescriptions, "cm", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 22, 0, 800, mast);
                AddOption(option_1009);

                GetOptionTexts(AvailableOptions.Position_Z5_Acceleration_1010, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1010 = new OptionInt(AvailableOptions.Position_Z5_Acceleration_1010, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 7, mast);
                AddOption(option_1010);

                GetOptionTexts(AvailableOptions.Position_Z6_Distance_1011, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1011 = new OptionInt(AvailableOptions.Position_Z6_Distance_1011, sonderNames, sonderDescriptions, "cm", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 22, 0, 800, mast);
                AddOption(option_1011);

                GetOptionTexts(AvailableOptions.Position_Z7_Distance_1013, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1013 = new OptionInt(AvailableOptions.Position_Z7_Distance_1013, sonderNames, sonderDescriptions, "cm", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 22, 0, 800, mast);
                AddOption(option_1013);

                GetOptionTexts(AvailableOptions.Position_Z7_Acceleration_1014, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1014 = new OptionInt(AvailableOptions.Position_Z7_Acceleration_1014, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 7, mast);
                AddOption(option_1014);

                GetOptionTexts(AvailableOptions.Position_Z8_Distance_1015, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1015 = new OptionInt(AvailableOptions.Position_Z8_Distance_1015, sonderNames, sonderDescriptions, "cm", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 22, 0, 800, mast);
                AddOption(option_1015);

                GetOptionTexts(AvailableOptions.Position_Z8_Acceleration_1016, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1016 = new OptionInt(AvailableOptions.Position_Z8_Acceleration_1016, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 7, mast);
                AddOption(option_1016);

                GetOptionTexts(AvailableOptions.Position_Z9_Distance_1017, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1017 = new OptionInt(AvailableOptions.Position_Z9_Distance_1017, sonderNames, sonderDescriptions, "cm", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 22, 0, 800, mast);
                AddOption(option_1017);

                GetOptionTexts(AvailableOptions.Position_Z9_Acceleration_1018, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1018 = new OptionInt(AvailableOptions.Position_Z9_Acceleration_1018, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 7, mast);
                AddOption(option_1018);

                GetOptionTexts(AvailableOptions.Position_Fix_AccelFront_1022, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1022 = new OptionInt(AvailableOptions.Position_Fix_AccelFront_1022, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 7, mast);
                AddOption(option_1022);

                GetOptionTexts(AvailableOptions.Position_Fix_AccelRear_1023, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1023 = new OptionInt(AvailableOptions.Position_Fix_AccelRear_1023, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 7, mast);
                AddOption(option_1023);

                GetOptionTexts(AvailableOptions.Position_Fix_BaseSpeed_1024, out sonderNames, out sonderDescriptions, out sonderValues);
                // The fixed base speed and the two speed difference options below default to 4
                // within 0 to 100 and are shown with two decimal digits.
                Option option_1024 = new OptionSpeed(AvailableOptions.Position_Fix_BaseSpeed_1024, sonderNames, sonderDescriptions, "", Option.Category.InternOnly, Option.HierarchyEnum.Owner, new SpeedValue(4), new SpeedValue(0.0), new SpeedValue(100));
                ((OptionSpeed)option_1024).CountDecimalDigits = 2;
                AddOption(option_1024);

                GetOptionTexts(AvailableOptions.Position_Fix_BeginDeadCM_1025, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1025 = new OptionInt(AvailableOptions.Position_Fix_BeginDeadCM_1025, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 1000, mast);
                AddOption(option_1025);

                GetOptionTexts(AvailableOptions.Position_Fix_EndDeadCM_1026, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1026 = new OptionInt(AvailableOptions.Position_Fix_EndDeadCM_1026, sonderNames, sonderDescriptions, "level", Option.Category.InternOnly, Option.HierarchyEnum.Owner, 1, 0, 1000, mast);
                AddOption(option_1026);

                GetOptionTexts(AvailableOptions.Position_Fix_SpeedDiffMeterFront_1020, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1020 = new OptionSpeed(AvailableOptions.Position_Fix_SpeedDiffMeterFront_1020, sonderNames, sonderDescriptions, "", Option.Category.InternOnly, Option.HierarchyEnum.Owner, new SpeedValue(4), new SpeedValue(0.0), new SpeedValue(100));
                ((OptionSpeed)option_1020).CountDecimalDigits = 2;
                AddOption(option_1020);

                GetOptionTexts(AvailableOptions.Position_Fix_SpeedDiffMeterRear_1021, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_1021 = new OptionSpeed(AvailableOptions.Position_Fix_SpeedDiffMeterRear_1021, sonderNames, sonderDescriptions, "", Option.Category.InternOnly, Option.HierarchyEnum.Owner, new SpeedValue(4), new SpeedValue(0.0), new SpeedValue(100));
                ((OptionSpeed)option_1021).CountDecimalDigits = 2;
                AddOption(option_1021);

                mast = new List<Option>();
                mast.Add(GetOption(AvailableOptions.RM_MaxAcceleration_143, typeof(OptionInt)));

                GetOptionTexts(AvailableOptions.RM_MaxAccelerationLevel_246, out sonderNames, out sonderDescriptions, out sonderValues);
                OptionInt option_max_acceleration_246 = new OptionInt(AvailableOptions.RM_MaxAccelerationLevel_246, sonderNames, sonderDescriptions, "@Level", Option.Category.Drive, Option.HierarchyEnum.Owner, 4, 1, 7, mast);
                // This owner-level acceleration has option 143 as its master. Whenever this
                // option's maximum equals the new master level, the value follows that maximum.
                option_max_acceleration_246.MasterOptionChanged += delegate (object sender, Option.MasterOptionValueChangedEventArgs param)
                {
                    if (((OptionInt)param.Option).Value == null)
                    {
                        return;
                    }

                    if (option_max_acceleration_246.MaxValue == ((OptionInt)param.Option).Value)
                    {
                        option_max_acceleration_246.Value = option_max_acceleration_246.MaxValue;
                    }
                };
                AddOption(option_max_acceleration_246);


                GetOptionTexts(AvailableOptions.pc6_Basic_ImageVersion_604, out sonderNames, out sonderDescriptions, out sonderValues);
                OptionString option_pc604_imageVersion = new OptionString(AvailableOptions.pc6_Basic_ImageVersion_604, sonderNames, sonderDescriptions, "", Option.Category.pc6, Option.HierarchyEnum.Free, "-");
                option_pc604_imageVersion.ReadOnly = true;
                option_pc604_imageVersion.SyncParaControl = false;
                // The image version shown comes from GetImageVersion, not
                // from the stored "-".
                option_pc604_imageVersion.MyGetValue = GetImageVersion;
                AddOption(option_pc604_imageVersion);

                GetOptionTexts(AvailableOptions.RM_FiVersion_159, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0159 = new OptionString(AvailableOptions.RM_FiVersion_159, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Free, "-");
                option_0159.ReadOnly = true;
                AddOption(option_0159);

                GetOptionTexts(AvailableOptions.RM_FiBausteinVersion_160, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_0160 = new OptionString(AvailableOptions.RM_FiBausteinVersion_160, sonderNames, sonderDescriptions, "", Option.Category.Drive, Option.HierarchyEnum.Free, "-");
                option_0160.ReadOnly = true;
                AddOption(option_0160);

                GetOptionTexts(AvailableOptions.Basic_ImageVersion_004, out sonderNames, out sonderDescriptions, out sonderValues);
                Option option_004 = new OptionString(AvailableOptions.Basic_ImageVersion_004, sonderNames, sonderDescriptions, "", Option.Category.TypeInformation, Option.HierarchyEnum.Free, "-");
                option_004.ReadOnly = true;
                ((OptionString)option_004).MyGetValue = GetTreadmillImageVersion;
                AddOption(option_004);

                // Device-type specific options are added after the generic ones and before the
                // saved settings are imported, so the import can also set those options.
                AddDeviceTypeOptions(ddd);

                Logger.Instance.Log(Logger.LogLevel.Internal, "Done Initialising Options");

                // The primary settings file is InternalFileName in the user data folder, and the
                // backup file "Manu.xxx" is in the same folder.
                FileInfo autoStoreFile = new FileInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, InternalFileName));

                string importStatusText;
                bool isTLSExport;

                if (autoStoreFile.Exists)
                {
                    Logger.Instance.Log(Logger.LogLevel.Internal, "Start Importing Options");

                    importStatusText = ImportOptions(autoStoreFile, true, true, true, false, false, false, out isTLSExport);
                    // The import result is compared with the exact text "ImportSuccess ",
                    // including the trailing space. Any other status text, even one that differs
                    // only by whitespace, counts as a failure and triggers the backup import.
                    InitialOptionImportSucces = importStatusText.Equals("ImportSuccess ");

                    Logger.Instance.Log(Logger.LogLevel.Internal, "Done importing initial options. Result: " + importStatusText);

                    if (!InitialOptionImportSucces)
                    {
                        // The backup file is read only when the primary file exists but did not
                        // import successfully. A successful primary import leaves
                        // InitialOptionImportBackupSuccess untouched.
                        importStatusText = ImportOptions(new FileInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Manu.xxx")), true, true, true, false, false, false, out isTLSExport);
                        InitialOptionImportBackupSuccess = importStatusText.Equals("ImportSuccess ");

                        Logger.Instance.Log(Logger.LogLevel.Internal, "Done importing initial backup. Result: " + importStatusText);
                    }

                }
                else
                {
                    // With no primary file, the primary result is recorded as a failure and the
                    // backup file in the same user data folder is the only source of saved
                    // settings.
                    InitialOptionImportSucces = false;
                    importStatusText = ImportOptions(new FileInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Manu.xxx")), true, true, true, false, false, false, out isTLSExport);
                    Logger.Instance.Log(Logger.LogLevel.Internal, "Done importing initial backup. Result: " + importStatusText);
                    InitialOptionImportBackupSuccess = importStatusText.Equals("ImportSuccess ");
                }
            }//lock


            // LoadManufacturerSettings runs after LockImport is released, because C# does not
            // allow await inside a lock statement. IsInInitializationMethod is still true while it
            // runs, so a second Init call that arrives during this await returns at once instead
            // of rebuilding the options.
            await LoadManufacturerSettings(true);

            // Both flags change inside one lock, so other callers never see a state where
            // initialisation is neither done nor running.
            lock (this)
            {
                OptionsAreInitialized = true;

                // Clear Flag
                IsInInitializationMethod = false;
            }

            // The handler is subscribed first and then called once by hand, with a null old
            // instance and the current one. This way the startup instance is handled, and an
            // instance change that happens after this point is not missed.
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));

            // OptionsInitialized fires only after the flags are set and the controller hook is in
            // place, on the thread that finished Init.
            if (OptionsInitialized != null)
            {
                OptionsInitialized(this, new EventArgs());
            }
        }
    };
}
