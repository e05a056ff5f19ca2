/*
 * Keeps the option set in line with the device type, reads and rewrites the stored options file,
 * and gives lookup, replacement and save access to the options held in three dictionaries (Free,
 * Owner, Manufacturer) plus a separate factory dictionary. GetTypeSettingFromSettingsFile reads
 * the file before the options are in use. It accepts either plain XML or Base64 text that
 * OptionEncryption decrypts, and returns the device type together with the pc6 mode, LT flag, last
 * MCU5 connection index and operation mode. It also sets IsDebugVersion and MyIsParaControl as it
 * reads. The device type can then drive AddDeviceTypeOptions. Save runs on a worker thread, first
 * copies MSR counters into their options and then exports the dictionaries back to the same file.
 */
using MCU_VI.Logic.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Service.Update;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// The OptionsManagement saves and loads the states of the available options.
    /// </summary>
    public partial class OptionsManagement
    {
        #region public events

        /// <summary>
        /// raised whenever a factory option changed
        /// </summary>
        public event EventHandler ManufacturerOptionsChanged;
        #endregion

        #region public methods

        /// <summary>
        /// change option via o505 click
        /// </summary>
        private void O505_ValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// remove or add the Options oe BE_StartPowerCardio_249 (Start Power) and BE_Wind_250 (Wind) depending on the device type.
        /// </summary>
        /// <param name="deviceType">0: legacy; 1: bike-ergometer; 2: ladder</param>
        private void AddDeviceTypeOptions(int deviceType)
        {
            // Shared out targets for GetOptionTexts, reused by every option built below. Only
            // shortName and longName reach a constructor.
            Dictionary<DisplayOptionsManagement.Language, string> shortName;
            Dictionary<DisplayOptionsManagement.Language, string> longName;
            Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> items;

            #region bike ergometer settings
            // Each block below adds its option only when it is missing and removes it only when it
            // is present. Calling the method again with the same type changes nothing, and calling
            // it with a new type switches the set. For example, deviceType 2 keeps or adds the
            // lock device option, removes every BE_ option and adds both ladder options. Type 0
            // keeps only the lock device option.
            if (deviceType == 1)
            {
                // The lock device option works the opposite way to the bike options: it exists for
                // every device type except 1 and is removed for bike ergometers.
                if (OptionsOwner.ContainsKey(AvailableOptions.Basic_LockDevice_200))
                {
                    RemoveOption(AvailableOptions.Basic_LockDevice_200);
                }
            }
            else
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.Basic_LockDevice_200))
                {
                    GetOptionTexts(AvailableOptions.Basic_LockDevice_200, out shortName, out longName, out items);
                    // The option is created as false and shows "on" for yes and "Off" for no. It
                    // is added to the Owner hierarchy, which is the dictionary checked above.
                    Option O624 = new OptionBool(AvailableOptions.Basic_LockDevice_200, shortName, longName, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                    ((OptionBool)O624).YesValue = "on";
                    ((OptionBool)O624).NoValue = "Off";
                    AddOption(O624);
                }
            }
            // The membership check always uses the dictionary that matches the hierarchy the
            // option is created with. This option is Free, so OptionsFree is checked here, not
            // OptionsOwner.
            if (deviceType == 1)
            {
                if (!OptionsFree.ContainsKey(AvailableOptions.Basic_SoftwareVersionHBS_003))
                {
                    GetOptionTexts(AvailableOptions.Basic_SoftwareVersionHBS_003, out shortName, out longName, out items);
                    Option op003 = new OptionString(AvailableOptions.Basic_SoftwareVersionHBS_003, shortName, longName, "", Option.Category.TypeInformation, Option.HierarchyEnum.Free, "-");
                    op003.ReadOnly = true;
                    AddOption(op003);
                }
            }
            else
            {
                if (OptionsFree.ContainsKey(AvailableOptions.Basic_SoftwareVersionHBS_003))
                {
                    RemoveOption(AvailableOptions.Basic_SoftwareVersionHBS_003);
                }
            }
            if (deviceType == 1)
            {
                // Second read-only software version entry, filed under the pc6 category. Unlike
                // op003, it also has SyncParaControl turned off.
                if (!OptionsFree.ContainsKey(AvailableOptions.pc6_Basic_SoftwareVersionHBS_603))
                {
                    GetOptionTexts(AvailableOptions.pc6_Basic_SoftwareVersionHBS_603, out shortName, out longName, out items);
                    Option op603 = new OptionString(AvailableOptions.pc6_Basic_SoftwareVersionHBS_603, shortName, longName, "", Option.Category.pc6, Option.HierarchyEnum.Free, "-");
                    op603.SyncParaControl = false;
                    op603.ReadOnly = true;
                    AddOption(op603); 
                }
            }
            else
            {
                if (OptionsFree.ContainsKey(AvailableOptions.pc6_Basic_SoftwareVersionHBS_603))
                {
                    RemoveOption(AvailableOptions.pc6_Basic_SoftwareVersionHBS_603);
                }
            }
            // Start power and cooldown power are OptionDouble values in the HeartRate category and
            // are built with the same numeric arguments.
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_StartPowerCardio_249))
                {
                    GetOptionTexts(AvailableOptions.BE_StartPowerCardio_249, out shortName, out longName, out items);
                    Option op249 = new OptionDouble(AvailableOptions.BE_StartPowerCardio_249, shortName, longName, "", Option.Category.HeartRate, Option.HierarchyEnum.Owner, 50, 0, 5, 750);
                    AddOption(op249);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_StartPowerCardio_249))
                {
                    RemoveOption(AvailableOptions.BE_StartPowerCardio_249);
                }
            }
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_CooldownPower_253))
                {
                    GetOptionTexts(AvailableOptions.BE_CooldownPower_253, out shortName, out longName, out items);
                    Option op253 = new OptionDouble(AvailableOptions.BE_CooldownPower_253, shortName, longName, "", Option.Category.HeartRate, Option.HierarchyEnum.Owner, 50, 0, 5, 750);
                    AddOption(op253);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_CooldownPower_253))
                {
                    RemoveOption(AvailableOptions.BE_CooldownPower_253);
                }
            }
            // Wind, roll and the RPM range values are OptionInt entries. Each one is kept only
            // while deviceType is 1.
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_Wind_250))
                {
                    GetOptionTexts(AvailableOptions.BE_Wind_250, out shortName, out longName, out items);
                    Option op250 = new OptionInt(AvailableOptions.BE_Wind_250, shortName, longName, "", Option.Category.TypeInformation, Option.HierarchyEnum.Owner, 190, 100, 250);
                    AddOption(op250);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_Wind_250))
                {
                    RemoveOption(AvailableOptions.BE_Wind_250);
                }
            }
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_Roll_251))
                {
                    GetOptionTexts(AvailableOptions.BE_Roll_251, out shortName, out longName, out items);
                    Option op251 = new OptionInt(AvailableOptions.BE_Roll_251, shortName, longName, "", Option.Category.TypeInformation, Option.HierarchyEnum.Owner, 70, 5, 200);
                    AddOption(op251);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_Roll_251))
                {
                    RemoveOption(AvailableOptions.BE_Roll_251);
                }
            }
            // Minimum and maximum RPM are two independent options. Each is added or removed by
            // itself with the same type test.
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_RPMRangeMin_254))
                {
                    GetOptionTexts(AvailableOptions.BE_RPMRangeMin_254, out shortName, out longName, out items);
                    Option op254 = new OptionInt(AvailableOptions.BE_RPMRangeMin_254, shortName, longName, "RPM", Option.Category.TypeInformation, Option.HierarchyEnum.Owner, 60, 10, 160);
                    AddOption(op254);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_RPMRangeMin_254))
                {
                    RemoveOption(AvailableOptions.BE_RPMRangeMin_254);
                }
            }
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_RPMRangeMax_255))
                {
                    GetOptionTexts(AvailableOptions.BE_RPMRangeMax_255, out shortName, out longName, out items);
                    Option op255 = new OptionInt(AvailableOptions.BE_RPMRangeMax_255, shortName, longName, "RPM", Option.Category.TypeInformation, Option.HierarchyEnum.Owner, 70, 10, 160);
                    AddOption(op255);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_RPMRangeMax_255))
                {
                    RemoveOption(AvailableOptions.BE_RPMRangeMax_255);
                }
            }
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_Efficiency_252))
                {
                    GetOptionTexts(AvailableOptions.BE_Efficiency_252, out shortName, out longName, out items);
                    Option op252 = new OptionDouble(AvailableOptions.BE_Efficiency_252, shortName, longName, "%", Option.Category.TypeInformation, Option.HierarchyEnum.Owner, 25, 0, 10, 50);
                    AddOption(op252);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_Efficiency_252))
                {
                    RemoveOption(AvailableOptions.BE_Efficiency_252);
                }
            }
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_LockPower_256))
                {
                    GetOptionTexts(AvailableOptions.BE_LockPower_256, out shortName, out longName, out items);
                    // The labels here are the reverse of the lock device and start-with-RPM
                    // options: a true value displays as "Off" and false as "on". Lock torque below
                    // uses the same reversed labels.
                    Option O628 = new OptionBool(AvailableOptions.BE_LockPower_256, shortName, longName, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                    ((OptionBool)O628).YesValue = "Off";
                    ((OptionBool)O628).NoValue = "on";
                    AddOption(O628);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_LockPower_256))
                {
                    RemoveOption(AvailableOptions.BE_LockPower_256);
                }
            }
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_StartWithRPM_261))
                {
                    GetOptionTexts(AvailableOptions.BE_StartWithRPM_261, out shortName, out longName, out items);
                    Option O625 = new OptionBool(AvailableOptions.BE_StartWithRPM_261, shortName, longName, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                    ((OptionBool)O625).YesValue = "on";
                    ((OptionBool)O625).NoValue = "Off";
                    AddOption(O625);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_StartWithRPM_261))
                {
                    RemoveOption(AvailableOptions.BE_StartWithRPM_261);
                }
            }
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_LockTorque_257))
                {
                    GetOptionTexts(AvailableOptions.BE_LockTorque_257, out shortName, out longName, out items);
                    Option O629 = new OptionBool(AvailableOptions.BE_LockTorque_257, shortName, longName, "", Option.Category.Operation, Option.HierarchyEnum.Owner, false);
                    ((OptionBool)O629).YesValue = "Off";
                    ((OptionBool)O629).NoValue = "on";
                    AddOption(O629);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_LockTorque_257))
                {
                    RemoveOption(AvailableOptions.BE_LockTorque_257);
                }
            }
            if (deviceType == 1)
            {
                if (!OptionsOwner.ContainsKey(AvailableOptions.BE_ElevationFactor_258))
                {
                    GetOptionTexts(AvailableOptions.BE_ElevationFactor_258, out shortName, out longName, out items);
                    // Unlike the other OptionInt entries, this one uses the longer constructor,
                    // with two null arguments and a trailing false.
                    Option O630 = new OptionInt(AvailableOptions.BE_ElevationFactor_258, shortName, longName, "", Option.Category.Operation, Option.HierarchyEnum.Owner, 0, -5, 5, null, null, false);
                    AddOption(O630);
                }
            }
            else
            {
                if (OptionsOwner.ContainsKey(AvailableOptions.BE_ElevationFactor_258))
                {
                    RemoveOption(AvailableOptions.BE_ElevationFactor_258);
                }
            }
            #endregion

            #region ladder settings
            // The ladder options belong to the Manufacturer hierarchy, so they are looked up in
            // OptionsManufacturer. They exist only while deviceType is 2.
            if (deviceType == 2)
            {
                if (!OptionsManufacturer.ContainsKey(AvailableOptions.LE_LadderStepDistance_369))
                {
                    GetOptionTexts(AvailableOptions.LE_LadderStepDistance_369, out shortName, out longName, out items);
                    Option op369 = new OptionDouble(AvailableOptions.LE_LadderStepDistance_369, shortName, longName, "cm", Option.Category.TypeInformation, Option.HierarchyEnum.Manufacturer, 40, 0, 0, 1500);
                    AddOption(op369);
                }
            }
            else
            {
                if (OptionsManufacturer.ContainsKey(AvailableOptions.LE_LadderStepDistance_369))
                {
                    RemoveOption(AvailableOptions.LE_LadderStepDistance_369);
                }
            }
            if (deviceType == 2)
            {
                if (!OptionsManufacturer.ContainsKey(AvailableOptions.LE_LadderElevation_370))
                {
                    GetOptionTexts(AvailableOptions.LE_LadderElevation_370, out shortName, out longName, out items);
                    Option op370 = new OptionDouble(AvailableOptions.LE_LadderElevation_370, shortName, longName, "%", Option.Category.TypeInformation, Option.HierarchyEnum.Manufacturer, 75, 0, 0, 100);
                    AddOption(op370);
                }
            }
            else
            {
                if (OptionsManufacturer.ContainsKey(AvailableOptions.LE_LadderElevation_370))
                {
                    RemoveOption(AvailableOptions.LE_LadderElevation_370);
                }
            }
            #endregion
        }

        /// <summary>
        /// replace the dictionary of the factory options with the supplied values
        /// </summary>
        /// <param name="temp">new factory options</param>
        /// <param name="fireEvent">do notify listeners about the change</param>
        internal void SetFactoryOptions(Dictionary<AvailableOptions, Option> temp, bool fireEvent)
        {
            // Clear empties the old dictionary object before the reference is replaced, so any
            // code still holding that object sees no entries.
            FactoryOptions.Clear();
            FactoryOptions = temp;
            // Listeners hear about the change only when the caller asks for it. Bulk loads can
            // then swap the dictionary silently.
            if (fireEvent)
            {
                ManufacturerOptionsChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// replace the content of factory option given by type temp with temp
        /// </summary>
        /// <param name="temp">new state for the option</param>
        /// <param name="fireEvent">not evaluated</param>
        internal void SetFactoryOption(Option temp, bool fireEvent)
        {
            // An existing factory option object is kept and updated through Replace with internal
            // replacement set to true. A new number is stored as the given object itself.
            if (FactoryOptions.ContainsKey(temp.OptionNumber))
                FactoryOptions[temp.OptionNumber].Replace(temp, true);
            else
                FactoryOptions.Add(temp.OptionNumber, temp);
        }

        /// <summary>
        /// retrieve the Typesetting encoded in the options file
        /// </summary>
        /// <param name="pc6mode">mode that is determined by the pc6 settings of the file</param>
        /// <param name="isLT">is the path controlled by an lt license file</param>
        /// <param name="op688_index">last connected mcu5 version</param>
        /// <param name="op997">operation mode</param>
        /// <returns></returns>
        internal int GetTypeSettingFromSettingsFile(out ParaControlMode pc6mode, out bool isLT, out int op688_index, out int op997)
        {
            // Defaults are returned whenever the file is missing or unreadable. op997 stays -1
            // until the file supplies it or it is derived below.
            pc6mode = ParaControlMode.Off;
            isLT = false;
            op997 = -1;
            op688_index = -1;
            bool homology = false;
            int HWtype = 0;

            // Same path as OptionFileLocation. It is the file that Save writes and
            // ChangePerturbationOptionInFile edits.
            FileInfo fileInfo = new FileInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, InternalFileName));
            if (fileInfo.Exists)
            {
                int deviceType = -1;
                try
                {
                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        var fileContent = File.ReadAllText(fileInfo.FullName);
                        // The format is chosen from the text itself: a leading XML declaration
                        // means plain XML; anything else is treated as Base64 of encrypted UTF-8
                        // XML.
                        if (fileContent.StartsWith("<?xml "))
                        {
                            //HBS5 options
                            var readerSettings = new XmlReaderSettings();
                            // With no resolver and DTDs prohibited, the reader loads no external
                            // resources and rejects a DTD instead of processing it.
                            readerSettings.XmlResolver = null;
                            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                            using (StringReader stream = new StringReader(File.ReadAllText(fileInfo.FullName)))
                            using (XmlReader reader = XmlReader.Create(stream, readerSettings))
                            {
                                doc.Load(reader);
                            }
                        }
                        else
                        {
                            //HBS6 options

                            var readerSettings = new XmlReaderSettings();
                            readerSettings.XmlResolver = null;
                            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                            // Decode order for the encrypted form: Base64 to bytes, decrypt, then
                            // interpret as UTF-8 text. This is the exact reverse of what
                            // ChangePerturbationOptionInFile writes.
                            using (StringReader stream = new StringReader(Encoding.UTF8.GetString(OptionEncryption.DoDecrypt(Convert.FromBase64String(fileContent)))))
                            using (XmlReader reader = XmlReader.Create(stream, readerSettings))
                            {
                                doc.Load(reader);
                            }
                           
                        }
                    }
                    catch (Exception)
                    {
                        //fallback: HBS5 options with mcu6 ManufSetup
                        string manuContent =
                            File.ReadAllText(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Manu.xxx"));
                        // If the options file cannot be parsed, the file named "Manu.xxx" in the
                        // same folder is read and checked with the same declaration test. Any
                        // further failure here reaches the outer catch, and the method returns its
                        // defaults.
                        if (manuContent.StartsWith("<?xml "))
                        {
                            //HBS5 options
                            doc.LoadXml(File.ReadAllText(fileInfo.FullName));
                        }
                        else
                        {
                            //HBS6 options
                            doc.LoadXml(Encoding.UTF8.GetString(OptionEncryption.DoDecrypt(
                                Convert.FromBase64String(manuContent))));
                        }
                    }

                    // Every Option element is visited, not only the first match. So if a number
                    // appears twice, the later node decides the value.
                    foreach (XmlNode childNode in doc.DocumentElement.GetElementsByTagName("Option"))
                    {
                        // A node without a Type attribute makes this line throw. The outer catch
                        // then ends the read with device type 0.
                        string type = childNode.Attributes["Type"].InnerText;

                        AvailableOptions number;
                        // Enum.Parse accepts a member name or a numeric string. Only text that
                        // does neither reaches the catch.
                        try
                        {
                            number =
                                (AvailableOptions)
                                Enum.Parse(typeof(AvailableOptions), childNode.Attributes["Number"].InnerText);
                        }
                        catch (Exception)
                        {
                            // In the catch, the number is parsed as a plain integer. Text that is
                            // not numeric throws again, and the outer catch turns the whole read
                            // into the default result.
                            var op = int.Parse(childNode.Attributes["Number"].InnerText);

                            // 992 gives the hardware type and 988 the homology flag; the 999 node
                            // is deserialized and its result discarded. These are the only values
                            // taken from nodes that did not parse as an enum.
                            if (op == 992)
                            {
                                Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> items;
                                HWtype = OptionSelection.DeSerialize(childNode, out items);
                            }
                            if (op == 988)
                            {
                                homology = OptionBool.DeSerialize(childNode);
                            }
                            if (op == 999)
                            {
                                OptionBool.DeSerialize(childNode);
                            }
                            // A node that fails enum parsing never reaches the device type,
                            // operation mode, LT or MCU5 checks below.
                            continue;
                        }

                        // The device type is an OptionSelection, so the returned value is its
                        // selected index. The caller passes it to AddDeviceTypeOptions, where 1
                        // means bike ergometer and 2 means ladder.
                        if (number == AvailableOptions.Basic_DeviceType_987)
                        {
                            Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> items;
                            deviceType = OptionSelection.DeSerialize(childNode, out items);
                        }

                        // Same handling of 992, 988 and 999 as in the catch, applied when the
                        // number did parse as an enum value.
                        if (number == (AvailableOptions)992)
                        {
                            Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> items;
                            HWtype = OptionSelection.DeSerialize(childNode, out items);
                        }

                        if (number == (AvailableOptions)988)
                        {
                            homology = OptionBool.DeSerialize(childNode);
                        }
                        if (number == (AvailableOptions)999)
                        {
                            OptionBool.DeSerialize(childNode);
                        }
                        // A stored operation mode sets op997 and skips the derivation after the
                        // loop. It also updates the live 997 option, if it is already registered.
                        if (number == AvailableOptions.Basic_Operation_Mode_997)
                        {
                            Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> items_997;
                            var index = OptionSelection.DeSerialize(childNode, out items_997);

                            op997 = index;

                            var o997 = GetOption(AvailableOptions.Basic_Operation_Mode_997);
                            if (o997 != null) ((OptionSelection)o997).SelectedIndex = index;

                            // Mapping for a stored operation mode: 4 is debug, 1 and 3 turn pc6
                            // on, and every other index turns it off. MyIsParaControl becomes Window
                            // only when pc6 is on and IsUT is false. When pc6 is on and IsUT is
                            // true it becomes Remote, as ParaControlType gives for option 997.
                            IsDebugVersion = index == 4;
                            if (index == 1 || index == 3)
                                pc6mode = ParaControlMode.pc6;
                            else
                                pc6mode = ParaControlMode.Off;

                            // Example: a stored index 3 with IsUT false gives pc6mode pc6 and
                            // MyIsParaControl Window. The same index with IsUT true gives Remote.
                            MyIsParaControl = (pc6mode == ParaControlMode.Off)
                                ? ParaControlTypeEnum.Off
                                : ((pc6mode == ParaControlMode.pc6) && !IsUT ? ParaControlTypeEnum.Window : ParaControlTypeEnum.Remote);
                        }
                        else if (number == AvailableOptions.Basic_ParaControl_IsLT_156)
                            isLT = OptionBool.DeSerialize(childNode);
                        else if (number == AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688)
                        {
                            // A bad 688 node is ignored and leaves op688_index at -1. The rest of
                            // the file is still read.
                            try
                            {
                                Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> items;
                                var mselect = OptionSelection.DeSerialize(childNode, out items);
                                op688_index = mselect;
                            }
                            catch (Exception)
                            {

                            }

                        }
                    }

                    // No operation mode was stored, so one is derived from the homology flag, the
                    // hardware type (992) and IsUT, and then written into the live 997 option.
                    if (op997 == -1)
                    {
                        // Worked cases: homology false, IsUT true and HWtype 3 gives 1 (pc6 on,
                        // not debug, Remote). Homology false with IsUT false gives 4 (debug, pc6
                        // off). HWtype 0 overrides these, giving 4 with homology and 0 without.
                        var index = homology ? 2 : (IsUT ? 1 : 4);
                        if (HWtype == 0)
                        {
                            index = homology ? 4 : 0;
                        }

                        op997 = index;

                        var o997 = GetOption(AvailableOptions.Basic_Operation_Mode_997);
                        if (o997 != null) ((OptionSelection)o997).SelectedIndex = index;



                        // This derived mapping differs from the stored one above. Here index 2
                        // counts as both debug and pc6 on, while a stored index 2 turns pc6 off
                        // and is not debug.
                        IsDebugVersion = index == 2 || index == 4;
                        if (index == 1 || index == 2 || index == 3)
                            pc6mode = ParaControlMode.pc6;
                        else
                            pc6mode = ParaControlMode.Off;

                        MyIsParaControl = (pc6mode == ParaControlMode.Off)
                            ? ParaControlTypeEnum.Off
                            : ((pc6mode == ParaControlMode.pc6) && !IsUT ? ParaControlTypeEnum.Window : ParaControlTypeEnum.Remote);
                    }
                    
                    // Returns -1 when the file parsed but had no device type node. The out values
                    // still carry what was read.
                    return deviceType;
                }
                catch (Exception)
                {
                }
            }
            else //deploy if files are missing
            {
                // When the file does not exist yet, the embedded default settings resource is
                // written to that path, and the method then reads it through the recursive call.
                try
                {
                    var assembly = Assembly.GetExecutingAssembly();
                    string resourceName = "MCU_VI.Assets.Optionsettings.set";
                    using (var stream = assembly.GetManifestResourceStream(resourceName))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string result = reader.ReadToEnd();
                        // After the write the file exists, so the recursive call takes the reading
                        // branch and cannot deploy again. If writing or the resource stream fails,
                        // the catch falls through to the defaults.
                        File.WriteAllText(fileInfo.FullName, result);
                        //retry reading
                        return GetTypeSettingFromSettingsFile(out pc6mode, out isLT, out op688_index, out op997);
                    }
                }
                catch (Exception)
                {
                    //fallback later
                }
            }

            // Reached after any read failure or a failed deployment. op688_index is reported as 0
            // rather than -1. pc6mode, isLT and op997 keep whatever values were assigned before
            // the failure.
            op688_index = 0;
            return 0;
        }


        /// <summary>
        /// retrieve the Typesetting encoded in the xml input string
        /// </summary>
        /// <param name="doc"> xml input string</param>
        /// <returns></returns>
        public int GetDeviceTypeFromXMLOptionString(XmlDocument doc)
        {
            // Unlike the settings file reader, this method has no handling for nodes that
            // Enum.Parse rejects. One such node aborts the search.
            AvailableOptions number;
            int deviceType = 0;
            try
            {

                // The search stops at the first device type node.
                foreach (XmlNode childNode in doc.DocumentElement.GetElementsByTagName("Option"))
                {
                    // A node without a Number attribute, or one holding text that is neither a
                    // name nor a number, throws here. The method then returns 0, even if a device
                    // type node follows later.
                    number = (AvailableOptions)Enum.Parse(typeof(AvailableOptions), childNode.Attributes["Number"].InnerText);
                    if (number == AvailableOptions.Basic_DeviceType_987)
                    {
                        Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> items;
                        deviceType = OptionSelection.DeSerialize(childNode, out items);
                        break;
                    }

                }
                return deviceType;
            }
            catch (Exception)
            {
            }
            return deviceType;
        }


        #endregion

        #region internal properties
        /// <summary>
        /// Full path of the options file inside the user data folder.
        /// </summary>
        internal string OptionFileLocation
        {
            get
            {
                return Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, InternalFileName);
            }
        }

        /// <summary>
        /// lock the perturbation in the com option file without communication channel available.
        /// </summary>
        /// <param name="lockPerturbation"></param>
        internal void ChangePerturbationOptionInFile(bool lockPerturbation)
        {
            // Edits only the perturbation lock value directly in the stored file. The in-memory
            // options are not touched.
            try
            {
                FileInfo fileInfo = new FileInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, InternalFileName));
                if (fileInfo.Exists)
                {
                    string content = File.ReadAllText(fileInfo.FullName);
                    // Accepts both formats, using the same leading XML declaration test as the
                    // reader above.
                    if (!content.StartsWith("<?xml "))
                        content = Encoding.UTF8.GetString(OptionEncryption.DoDecrypt(Convert.FromBase64String(content)));

                    XmlDocument doc = new XmlDocument();
                    var readerSettings = new XmlReaderSettings();
                    readerSettings.XmlResolver = null;
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    using (StringReader stream = new StringReader(content))
                    using (XmlReader reader = XmlReader.Create(stream, readerSettings))
                    {
                        doc.Load(reader);
                    }
                    foreach (XmlNode childNode in doc.DocumentElement.GetElementsByTagName("Option"))
                    {
                        string type = childNode.Attributes["Type"].InnerText;
                        AvailableOptions number = (AvailableOptions)Enum.Parse(typeof(AvailableOptions),
                            childNode.Attributes["Number"].InnerText);
                        // Only the first RM_Pertubation_Locked_209 node is changed, and the file
                        // is written once at that point. If no such node exists, the file stays as
                        // it was.
                        if (number == AvailableOptions.RM_Pertubation_Locked_209)
                        {
                            // The node's whole inner XML is replaced with the literal text "True"
                            // or "False".
                            childNode.InnerXml = lockPerturbation ? "True" : "False";
                            StringBuilder sb = new StringBuilder();
                            XmlWriter xw = new XmlTextWriter(new StringWriter(sb));
                            doc.WriteTo(xw);
                            xw.Close();
                            // The file is always written back encrypted and Base64-encoded, even
                            // if it was read as plain XML.
                            File.WriteAllText(fileInfo.FullName,
                                Convert.ToBase64String(OptionEncryption.DoEncrypt(Encoding.UTF8.GetBytes(sb.ToString()))));
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, such as bad Base64, a failed decrypt or an unparsable number, is
                // only logged. The file is left as it was.
                Logger.Instance.Log(Logger.LogLevel.ShortTerm,
                    "error changing perturbation only to: " + lockPerturbation, "OptionsManagement.cs");
            }
        }

        /// <summary>
        /// writes the options to disk
        /// </summary>
        /// <param name="awaitEnd">wait till the task is finished</param>
        /// <returns></returns>
        internal async Task Save(bool awaitEnd = false)
        {
            // The whole save runs on a thread pool thread. Unless awaitEnd is true, the caller
            // continues at once and exceptions from the task are not observed here.
            var task = Task.Run(() =>
            {

                int index = GetOptionSelectionValue(AvailableOptions.Basic_Operation_Mode_997);
                // With the simulation interface, the save is skipped entirely for operation modes
                // 2, 4 and 5 while ParaControl is active. OptionsSaved is not raised in that case.
                if (MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.Simulation.MSRSimulation && (index == 2 || index == 4 || index == 5) &&
                    IsParaControl())
                {
                        return;
                }

                try
                {
                    // For MSR versions 0065 and 0068, nothing is written. This early return also
                    // skips the OptionsSaved event.
                    if (MSRInterface.GetInstance is MSRInterface && ((MSRInterface)MSRInterface.GetInstance).IsVersion0065or0068)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Skip save options due 0065 or 0068",
                            "OptionsManagement.cs");
                        return;
                    }

                    // this place needs to be synchronized; otherwise it leads to hanging locks etc....
                    lock (this)
                    {
                        #region check time, distance, etc... from msr and save it in the options file for displaying in option page. 
                        // The counters are refreshed from the MSR only for a real MSRInterface,
                        // and only if this is not the first start after an update to a new MSR.
                        // Read errors are ignored, and the save continues with the values already
                        // held.
                        if (MSRInterface.GetInstance is MSRInterface)
                        {
                            try
                            {
                                if (!Update.Update.FirstAppStartAfterUpdateToNewMSR)
                                {

                                    uint remainCount = 0;
                                    // The total run time goes into option 110 whatever its value,
                                    // including zero.
                                    MSRInterface.GetInstance.GetTotalRunTime(ref remainCount);
                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "info runtime at save:" + remainCount, "OptionsManagement.cs");
                                    ((OptionMSR)GetInstance.GetOption(AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110)).SetValue((double)remainCount, true);

                                    bool valid;
                                    uint temp = 0;

                                    MSRInterface.GetInstance.GetTotalUpTime(ref temp);
                                    // On an MCU5, a zero up time or zero elevation time does not
                                    // overwrite the stored value. Other interfaces store zero as
                                    // well. temp is reused for each counter.
                                    if (!(MSRInterface.GetInstance is MSRMCU5) || (temp != 0)) ((OptionMSR)GetInstance.GetOption(AvailableOptions.RM_MSR_TotallUpNUC_111)).SetValue((double)temp, true);              //Load Option MSR Total Up
                                    MSRInterface.GetInstance.GetTotalElevationTime(ref temp);
                                    if (!(MSRInterface.GetInstance is MSRMCU5) || (temp != 0)) ((OptionMSR)GetInstance.GetOption(AvailableOptions.RM_MSR_TotalElevationTime_112)).SetValue((double)temp, true);        //Load Option MSR Total Time

                                    // The distance is stored only when the interface reports it as
                                    // valid. It is wrapped as a DistanceValue in metres.
                                    MSRInterface.GetInstance.GetTotalDistance(ref temp, out valid);

                                    if (valid)
                                        ((OptionMSR)GetInstance.GetOption(AvailableOptions.RM_MSR_TotalDistance_114)).SetValue(new DistanceValue(temp, DistanceValue.DistanceUnitEnum.m), true);        //Load Option MSR Total Distance
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        #endregion

                        FileInfo fileInfo =
                            new FileInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, InternalFileName));
                            
                        // ExportOptions writes all options to the same file that
                        // GetTypeSettingFromSettingsFile reads. A false result is only logged.
                        if (!GetInstance.ExportOptions(fileInfo, false))
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error saving options!", "OptionsManagement.cs");
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error saving options: " + exception.Message, "OptionsManagement.cs");
                }

                // Raised after a save or after a caught save error, but not after either early
                // return above.
                OptionsSaved?.Invoke(this, new EventArgs());
            });

            // When awaitEnd is true, the returned task completes only after the export and the
            // event.
            if (awaitEnd)
                await task;

        }

        /// <summary>
        /// access an option from one of the dictionaries by its identifier
        /// </summary>
        /// <param name="number">the identifier</param>
        /// <returns>null when not found</returns>
        internal Option GetOption(AvailableOptions number)
        {
            // Search order is Free, then Owner, then Manufacturer, matching on OptionNumber rather
            // than the dictionary key. The first match wins, and null is returned when the number
            // is in none of them.
            foreach (Option option in OptionsFree.Values)
            {
                if (option.OptionNumber == number)
                    return option;
            }
            foreach (Option option in OptionsOwner.Values)
            {
                if (option.OptionNumber == number)
                    return option;
            }
            foreach (Option option in OptionsManufacturer.Values)
            {
                if (option.OptionNumber == number)
                    return option;
            }

            return null;
        }

        /// <summary>
        /// update an option with values from that came in from the license file.
        /// whereby, the decryption key will not be replaced.
        /// will notify all subscribers.
        /// </summary>
        /// <param name="option"></param>
        internal void ReplaceOptionFromLicense(Option option)
        {
            // Passes false for internalReplacement, so this replacement sends notifications.
            ReplaceOption(option, false);
        }

        /// <summary>
        /// replace one of the options with the same id with the new option.
        /// if so, it will notify all subscribers.
        /// </summary>
        /// <param name="newOption">option that is used for the update.</param>
        /// <param name="internalReplacement">if yes no notification will be send</param>
        private void ReplaceOption(Option newOption, bool internalReplacement)
        {
            // Replacement is meant to run on the dispatcher thread. Otherwise the method posts
            // itself there asynchronously and returns before the replacement happens.
            if (!Dispatcher.CurrentDispatcher.Thread.Equals(Thread.CurrentThread))
            {
                Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                {
                    ReplaceOption(newOption, internalReplacement);
                }, DispatcherPriority.Normal);
                return;
            }
            AvailableOptions? indexToReplace = null;
            // Only the dictionary named by the new option's hierarchy is searched. An option
            // listed under a different hierarchy, or not present at all, is left unchanged and
            // nothing is added.
            if (newOption.Hierarchy == Option.HierarchyEnum.Free)
            {
                foreach (AvailableOptions item in OptionsFree.Keys)
                {
                    if (OptionsFree[item].OptionNumber == newOption.OptionNumber)
                    {
                        indexToReplace = item;
                        break;
                    }
                }
                // The existing object's Replace is called rather than storing newOption. Code
                // holding a reference to the old option therefore keeps the same instance.
                if (indexToReplace.HasValue) OptionsFree[indexToReplace.Value].Replace(newOption, internalReplacement);
            }
            if (newOption.Hierarchy == Option.HierarchyEnum.Owner)
            {
                foreach (AvailableOptions item in OptionsOwner.Keys)
                {
                    if (OptionsOwner[item].OptionNumber == newOption.OptionNumber)
                    {
                        indexToReplace = item;
                        break;
                    }
                }
                if (indexToReplace.HasValue) OptionsOwner[indexToReplace.Value].Replace(newOption, internalReplacement);
            }
            if (newOption.Hierarchy == Option.HierarchyEnum.Manufacturer)
            {
                foreach (AvailableOptions item in OptionsManufacturer.Keys)
                {
                    if (OptionsManufacturer[item].OptionNumber == newOption.OptionNumber)
                    {
                        indexToReplace = item;
                        break;
                    }
                }
                if (indexToReplace.HasValue) OptionsManufacturer[indexToReplace.Value].Replace(newOption, internalReplacement);
            }
        }
        #endregion

        #region external convenience methods for a faster access.
        /// <summary>
        /// returns the double value of an OptionDouble.
        /// </summary>
        /// <param name="op">identifies the option</param>
        /// <returns>the double value</returns>
        public double GetOptionDoubleValue(OptionsManagement.AvailableOptions op)
        {
            // Uses the type-checked GetOption overload and casts the result. The option must be an
            // OptionDouble; GetOptionIntValue below works the same way for OptionInt.
            return ((OptionDouble)GetOption(op, typeof(OptionDouble))).Value;
        }

        /// <summary>
        /// returns the value as int of an OptionInt.
        /// </summary>
        /// <param name="op">identifies the option</param>
        /// <returns>the int value</returns>
        public int GetOptionIntValue(OptionsManagement.AvailableOptions op)
        {
            return ((OptionInt)GetOption(op, typeof(OptionInt))).Value;
        }
        #endregion
    }
}
