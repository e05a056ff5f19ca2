/*
 * Converts the option set to and from an XML document with an OptionsList root carrying Version
 * and CreationDate attributes and one Option element per setting. GetAllOptions and ImportOptions
 * both parse that XML and rebuild each element as a typed Option, taking its value from the file
 * but its name, texts, category and hierarchy from the definition GetOption returns. GetAllOptions
 * only returns the parsed copies; ImportOptions filters them and either swaps them into the live
 * dictionaries through ReplaceOption or collects them as the new FactoryOptions. Both hold
 * LockImport, so their parses never overlap. GetExportOptionsAsString writes the XML under a
 * different lock, and ExportOptions stores it encrypted and base64-encoded, which is the form
 * GetAllOptions decodes. GetOptionTextsFromFile fills MyOptionTexts with per-language headers,
 * info texts and choice texts, and GetOptionTexts reads them back.
 */
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;

namespace MCU_VI.Logic.Service
{
    public partial class OptionsManagement
    {
        /// <summary>
        /// Deserialize without change
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public IEnumerable<Option> GetAllOptions(string xml, out string error, out DateTime creationDate)
        {
            // Gives creationDate a value for the return paths that come before the attribute is
            // read; once DateTime.TryParse runs, a failed parse leaves it at DateTime.MinValue.
            creationDate = DateTime.Now;
            List<Option> options = new List<Option>();
            // Same lock as ImportOptions, so this parse cannot run at the same time as an import.
            lock (LockImport)
            {

                try
                {
                    // Anything not starting with the XML declaration is treated as base64 text of
                    // encrypted bytes, the form ExportOptions writes. Leading whitespace or a byte
                    // order mark also sends plain XML down this path. A bad base64 string throws
                    // and comes back through the catch as "Error " plus the message.
                    if (!xml.StartsWith("<?xml "))
                    {
                        xml = Encoding.UTF8.GetString(OptionEncryption.DoDecrypt(Convert.FromBase64String(xml)));
                    }

                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

                    System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                    // With no resolver and DTDs prohibited, a document that contains a DOCTYPE
                    // throws an XmlException while loading, and the catch below turns it into an
                    // error string.
                    settings.XmlResolver = null;
                    settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;

                    using (StringReader strme = new StringReader(xml))
                    {
                        using (System.Xml.XmlReader sr = System.Xml.XmlReader.Create(strme, settings))
                        {
                            doc.Load(sr);
                        }
                    }

                    int version;
                    // A missing Version attribute makes the indexer return null, and the resulting
                    // NullReferenceException is reported through the catch rather than through
                    // this message.
                    if (!int.TryParse(doc.DocumentElement.Attributes["Version"].InnerText, out version))
                    {
                        error = "Error: Cannot read version info of file";
                        return options;
                    }

                    if (!DateTime.TryParse(doc.DocumentElement.Attributes["CreationDate"].InnerText, out creationDate))
                    {
                        error = "Error: Cannot read creation date info of file";
                        return options;
                    }

                    // Only files newer than the expected version are refused; equal and older
                    // versions are read with the same per-type parsing.
                    if (version > this.MyCurrentExpectedVersion)
                    {
                        error = "Error: file version is newer than software. Please update software.";
                        return options;
                    }

                    // GetElementsByTagName matches Option elements at any depth below the root, in
                    // document order.
                    foreach (System.Xml.XmlNode n in doc.DocumentElement.GetElementsByTagName("Option"))
                    {
                        string type = n.Attributes["Type"].InnerText;
                        // An unknown option number makes Enum.Parse throw, which ends the whole
                        // parse through the catch. Options added before that point are still
                        // returned.
                        AvailableOptions number = (AvailableOptions)Enum.Parse(typeof(AvailableOptions), n.Attributes["Number"].InnerText);

                        // Numbers this program has no definition for are skipped without an error.
                        Option def = GetOption(number);
                        if (def != null)
                        {
                            int min = 0;
                            int max = 0;
                            double minDouble = 0;
                            double maxDouble = 0;
                            Option nParsed = null;
                            // The Type attribute must equal a full type name exactly. A name that
                            // matches no case leaves nParsed null and ends the parse below.
                            switch (type)
                            {
                                case "MCU_VI.Logic.Service.OptionMSR":
                                    nParsed = new OptionMSR(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, def.DependingOptions);
                                    ((OptionMSR)nParsed).SetValue(n.InnerText, false);
                                    break;
                                case "MCU_VI.Logic.Service.OptionAcceleration":
                                    Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum accUnit;
                                    var component = 0.0;
                                    // The value, minimum and maximum all use the single unit read
                                    // from the element.
                                    OptionAcceleration.DeSerialize(n, out accUnit, out component, out minDouble, out maxDouble);
                                    nParsed = new OptionAcceleration(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, new BaseUnits.AccelerationValue(component, accUnit), new BaseUnits.AccelerationValue(minDouble, accUnit), new BaseUnits.AccelerationValue(maxDouble, accUnit));
                                    break;
                                case "MCU_VI.Logic.Service.OptionSpeed":
                                    Logic.BaseUnits.SpeedValue speedValue, speedValueMin, speedValueMax;
                                    OptionSpeed.DeSerialize(n, out speedValue, out speedValueMin, out speedValueMax);
                                    nParsed = new OptionSpeed(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, speedValue, speedValueMin, speedValueMax);
                                    break;
                                case "MCU_VI.Logic.Service.OptionElevation":
                                    Logic.BaseUnits.ElevationValue evVal, evValMin, evValMax;
                                    OptionElevation.DeSerialize(n, out evVal, out evValMin, out evValMax);
                                    nParsed = new OptionElevation(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, evVal, evValMin, evValMax);
                                    break;
                                case "MCU_VI.Logic.Service.OptionTime":
                                    int val = OptionTime.DeSerialize(n, out min, out max);
                                    nParsed = new OptionTime(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, val, min, max);
                                    break;
                                case "MCU_VI.Logic.Service.OptionInt":
                                    int val2 = OptionInt.DeSerialize(n, out min, out max);
                                    nParsed = new OptionInt(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, val2, min, max);
                                    break;
                                case "MCU_VI.Logic.Service.OptionDouble":
                                    int ndigits = 1;
                                    double val3 = OptionDouble.DeSerialize(n, out ndigits, out minDouble, out maxDouble);
                                    nParsed = new OptionDouble(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, val3, ndigits, minDouble, maxDouble);
                                    break;
                                case "MCU_VI.Logic.Service.OptionSelection":
                                    Dictionary<int, Dictionary<DisplayOptionsManagement.Language, String>> names;

                                    int selectionValue = OptionSelection.DeSerialize(n, out names);
                                    nParsed = new OptionSelection(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, selectionValue, names);
                                    break;
                                case "MCU_VI.Logic.Service.OptionBool":
                                    nParsed = new OptionBool(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, OptionBool.DeSerialize(n));
                                    break;
                                case "MCU_VI.Logic.Service.OptionString":
                                    // On para control the image version is stored in
                                    // TreadmillImageVersionIfPC6 instead of being returned. The
                                    // continue skips the null check and the Add, so this number
                                    // never appears in the result.
                                    if (number == AvailableOptions.Basic_ImageVersion_004 && IsParaControl(true))//we get the ImageVersion AvailableOptions.Basic_ImageVersion_004 only from PC6
                                    {
                                        TreadmillImageVersionIfPC6 = OptionString.DeSerialize(n);
                                        continue;
                                    }
                                    else
                                        nParsed = new OptionString(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, OptionString.DeSerialize(n));
                                    break;
                            }
                            // For example, Type "X" with number N yields the text "uot (X, no.
                            // N)", and the options parsed so far are returned in file order, not
                            // sorted.
                            if (nParsed == null)
                            {
                                error = "uot (" + type + ", no. " + number.ToString() + ")";
                                return options;
                            }

                            options.Add(nParsed);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from decoding, loading or parsing ends here. The caller
                    // receives the unsorted partial list together with the message.
                    error = "Error " + e.Message;
                    return options;
                }
            }
            error = "";
            // OrderBy is deferred, so sorting happens when the caller enumerates, after the lock
            // is released. The list it sorts is local to this call.
            return options.OrderBy(key => key.OptionNumber);
        }

        /// <summary>
        /// Returns "ImportSuccess " with a trailing space, or an error text that starts with
        /// "Error" or "uot". The input is loaded as XML directly, without the base64 and decryption
        /// step that GetAllOptions applies. restart becomes true only in the device type case
        /// further down.
        /// </summary>
        public string ImportOptions(string xml, bool importOwnerOptions, bool importManufacturerOptions, bool isInternal, bool saveAsFactory,
           bool checkLicense, bool isFromParaControl, out bool restart, List<AvailableOptions> PartsToImport = null)
        {
            lock (LockImport)//only one import at a time -> otherwise indicator can get out of sync
            {
                // restart must be assigned before any return; the catch paths return with it
                // false.
                restart = false;
                // Factory imports are collected here and assigned to FactoryOptions only after the
                // whole loop succeeds. An error return leaves the old factory set in place, but
                // options already passed to ReplaceOption in a normal import stay replaced.
                Dictionary<AvailableOptions, Option> FactoryOptionsTmp = new Dictionary<AvailableOptions, Option>();

                try
                {
                    System.Xml.XmlDocument docTim = new System.Xml.XmlDocument();

                    System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                    settings.XmlResolver = null;
                    settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;

                    using (StringReader strme = new StringReader(xml))
                    {
                        using (System.Xml.XmlReader sr = System.Xml.XmlReader.Create(strme, settings))
                        {
                            docTim.Load(sr);
                        }
                    }

                    int version2;
                    // Unlike GetAllOptions, no CreationDate attribute is required here.
                    if (!int.TryParse(docTim.DocumentElement.Attributes["Version"].InnerText, out version2))
                    {
                        return "Error: Cannot read version info of file";
                    }

                    if (version2 > MyCurrentExpectedVersion)
                    {
                        return "Error: file version is newer than software. Please update software.";
                    }

                    System.Xml.XmlNodeList nl = docTim.DocumentElement.GetElementsByTagName("Option");
                    if (GetInstance.IsParaControl())
                    {
                        // The device type is read from the XML and its options are added before
                        // any Option element is processed. A factory import skips adding them.
                        int deviceType = GetDeviceTypeFromXMLOptionString(docTim);
                        if (!saveAsFactory)
                            AddDeviceTypeOptions(deviceType);
                    }
                    foreach (System.Xml.XmlNode n in nl)
                    {
                        string type = n.Attributes["Type"].InnerText;
                        AvailableOptions number = (AvailableOptions)Enum.Parse(typeof(AvailableOptions), n.Attributes["Number"].InnerText);

                        // A null PartsToImport imports every number; otherwise only the listed
                        // numbers are considered. The list also switches on the MSR value copy
                        // further down.
                        if (PartsToImport != null)
                        {
                            if (!PartsToImport.Contains(number))
                                continue;
                        }

                        Option def = GetOption(number);
                        if (def != null)
                        {
                            // The filters run in order and each skips the option silently. The
                            // operation mode is never taken from a para control import, and owner
                            // or manufacturer options need their import flag.
                            if (def.OptionNumber == AvailableOptions.Basic_Operation_Mode_997 && isFromParaControl) //do not change treadmill operation mode through parapcontrol import
                                continue;
                            if (def.Hierarchy == Option.HierarchyEnum.Owner && !importOwnerOptions)
                                continue;
                            if (def.Hierarchy == Option.HierarchyEnum.Manufacturer && !importManufacturerOptions)
                                continue;
                            // License options are skipped only when the license is to be checked
                            // and License.LicenseCreationPossible is false.
                            if (checkLicense && def.IsLicenseOption && !License.LicenseCreationPossible)
                                continue;
                            if ((number == AvailableOptions.Basic_SoftwareVersionMSR_002) && !isFromParaControl)
                                continue; //must not change currently running SW

                            int min = 0;
                            int max = 0;
                            double minDouble = 0;
                            double maxDouble = 0;
                            Option nParsed = null;
                            // A deserialize exception is logged, leaves nParsed null and then ends
                            // the whole import with the "uot" text below.
                            try
                            {
                                switch (type)
                                {
                                    // Every OptionMSR path ends in continue, so MSR options never
                                    // reach ReplaceOption or FactoryOptionsTmp. setMSR is false
                                    // for factory imports.
                                    case "MCU_VI.Logic.Service.OptionMSR":
                                        if (number == AvailableOptions.Basic_MSR_DisplayBrightness_312)
                                        {
                                            // Display brightness is handled only when the MSR is
                                            // online and the import is internal. The value goes
                                            // into a new OptionMSR built from the definition, not
                                            // into the stored one.
                                            if (MSRInterface.GetInstance.IsOnline & isInternal)
                                            {
                                                nParsed = new OptionMSR(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, def.DependingOptions);
                                                ((OptionMSR)nParsed).SetValue(OptionMSR.DeSerialize(n, false), setMSR: !saveAsFactory);
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            // Other MSR values are written onto the existing
                                            // definition object only when a parts list was given.
                                            // Total distance uses its own distance parser; the
                                            // rest are read as numbers and cast to double.
                                            if (PartsToImport != null)
                                            {
                                                if (number == AvailableOptions.RM_MSR_TotalDistance_114)
                                                {
                                                    ((OptionMSR)def).SetValue(OptionMSR.DeSerializeDistance(n), setMSR: !saveAsFactory);
                                                }
                                                else
                                                {
                                                    ((OptionMSR)def).SetValue((double)OptionMSR.DeSerialize(n, true), setMSR: !saveAsFactory);
                                                }
                                            }
                                        }
                                        continue;
                                    case "MCU_VI.Logic.Service.OptionAcceleration":
                                        Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum accUnit;
                                        var component = 0.0;
                                        OptionAcceleration.DeSerialize(n, out accUnit, out component, out minDouble, out maxDouble);
                                        nParsed = new OptionAcceleration(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, new BaseUnits.AccelerationValue(component, accUnit), new BaseUnits.AccelerationValue(minDouble, accUnit), new BaseUnits.AccelerationValue(maxDouble, accUnit));
                                        break;
                                    case "MCU_VI.Logic.Service.OptionSpeed":
                                        Logic.BaseUnits.SpeedValue speedValue, speedValueMin, speedValueMax;
                                        OptionSpeed.DeSerialize(n, out speedValue, out speedValueMin, out speedValueMax);
                                        nParsed = new OptionSpeed(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, speedValue, speedValueMin, speedValueMax);
                                        break;
                                    case "MCU_VI.Logic.Service.OptionElevation":
                                        Logic.BaseUnits.ElevationValue speedVal, speedValMin, speedValMax;
                                        OptionElevation.DeSerialize(n, out speedVal, out speedValMin, out speedValMax);
                                        nParsed = new OptionElevation(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, speedVal, speedValMin, speedValMax);
                                        break;
                                    case "MCU_VI.Logic.Service.OptionTime":
                                        int val = OptionTime.DeSerialize(n, out min, out max);
                                        nParsed = new OptionTime(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, val, min, max);
                                        break;
                                    case "MCU_VI.Logic.Service.OptionInt":
                                        int val2 = OptionInt.DeSerialize(n, out min, out max);
                                        nParsed = new OptionInt(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, val2, min, max);
                                        break;
                                    case "MCU_VI.Logic.Service.OptionDouble":
                                        int ndigits = 1;
                                        double val3 = OptionDouble.DeSerialize(n, out ndigits, out minDouble, out maxDouble);
                                        nParsed = new OptionDouble(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, val3, ndigits, minDouble, maxDouble);
                                        break;
                                    case "MCU_VI.Logic.Service.OptionSelection":
                                        Dictionary<int, Dictionary<DisplayOptionsManagement.Language, String>> names;
                                        int selectionVal = OptionSelection.DeSerialize(n, out names);
                                        nParsed = new OptionSelection(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, selectionVal, names);
                                        // A non-internal import drops the operation mode, on top
                                        // of the para control skip earlier.
                                        if ((!isInternal) && ((OptionSelection)nParsed).OptionNumber == AvailableOptions.Basic_Operation_Mode_997) //do not change operation mode in usertp
                                            continue;
                                        else if (((OptionSelection)nParsed).OptionNumber == AvailableOptions.Basic_DeviceType_987 && !IsParaControl(false) && ((OptionSelection)nParsed).SelectedIndex != GetDeviceTypeOption() && MSRInterface.GetInstance.IsOnline)
                                        {
                                            restart = true;
                                        }
                                        break;
                                    case "MCU_VI.Logic.Service.OptionBool":
                                        nParsed = new OptionBool(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, OptionBool.DeSerialize(n));
                                        break;
                                    case "MCU_VI.Logic.Service.OptionString":
                                        if(number == AvailableOptions.pc6_Basic_ImageVersion_604 || //nothing to do here, as the read version is genereated dynamically without being stored in Options.
                                            number == AvailableOptions.pc6_Basic_SoftwareVersion_601 ||
                                            number == AvailableOptions.pc6_Basic_SoftwareVersionHBS_603 ||
                                            number == AvailableOptions.pc6_Basic_SoftwareVersionMSR_602)
                                        {
                                            //do not import PC6 options
                                            continue;
                                        }

                                        // On para control with a remote MSR, the image version
                                        // goes into TreadmillImageVersionIfPC6 and is not stored
                                        // as an option. Otherwise it is imported as an ordinary
                                        // string option.
                                        if (number == AvailableOptions.Basic_ImageVersion_004 && IsParaControl(true) && MSRInterface.GetInstance is MSRRemote)//we get the ImageVersion AvailableOptions.Basic_ImageVersion_004 only from PC6
                                        {
                                            TreadmillImageVersionIfPC6 = OptionString.DeSerialize(n);
                                            continue;
                                        }
                                        else
                                            nParsed = new OptionString(number, def.OptionName, def.OptionInfo, def.OptionalUnitString, def.OptionCategory, def.Hierarchy, OptionString.DeSerialize(n));
                                        break;
                                }
                            }
                            catch (Exception e)
                            {
                                // The log entry includes the stack trace; the abort itself happens
                                // at the null check below.
                                Logger.Instance.Log(Logger.LogLevel.LongTermError, "Error importing option deserialize (" + number.ToString() + "): " + e.Message + Environment.NewLine + e.StackTrace);
                            }
                            if (nParsed == null)
                                return "uot (" + type + ", no. " + number.ToString() + ")";

                            // Both software version options are never imported, not even into the
                            // factory set.
                            if ((nParsed.OptionNumber == AvailableOptions.Basic_SoftwareVersion_001) || (nParsed.OptionNumber == AvailableOptions.Basic_SoftwareVersionHBS_003))
                                continue;//do not change this anywhere

                            // A number that appears twice in the file makes Dictionary.Add throw.
                            // The outer catch then returns "Error ..." and FactoryOptions stays
                            // unchanged.
                            if (saveAsFactory)
                                FactoryOptionsTmp.Add(nParsed.OptionNumber, nParsed);
                            else
                                try
                                {
                                    // A failed replacement is only logged, and the import goes on
                                    // with the next option.
                                    ReplaceOption(nParsed, isInternal); //put it into the options
                                }
                                catch (Exception e)
                                {
                                    Logger.Instance.Log(Logger.LogLevel.LongTermError, "Error importing option (" + nParsed.OptionNumber.ToString() + "): " + e.Message);
                                }
                        }
                    }

                }
                catch (Exception e)
                {
                    // Catches load errors, unknown option numbers and anything else thrown outside
                    // the per-option handlers.
                    return "Error " + e.Message;
                }


                //move option values over and save the factory defaults
                if (saveAsFactory)
                {
                    // The factory set is replaced as a whole, so it holds only what this file
                    // supplied and passed the filters. The event is raised while LockImport is
                    // still held.
                    FactoryOptions = FactoryOptionsTmp;
                    if (ManufacturerOptionsChanged != null)
                        ManufacturerOptionsChanged(this, new EventArgs());
                }
                return "ImportSuccess ";
            }
        }


        /// <summary>
        /// Nothing in this method set raises the event; it fires only through
        /// FireOptionsChangedFromPC6.
        /// </summary>
        public event EventHandler<OptionsChangedEventArgs> OptionsChangedFromPC6;

        public void FireOptionsChangedFromPC6(bool restart)
        {
            if (OptionsChangedFromPC6 != null)
            {
                // With no subscribers nothing happens. The restart flag is passed to the handlers
                // inside the event arguments.
                OptionsChangedFromPC6(this, new OptionsChangedEventArgs(restart));
            }
        }

        public string GetAllOptionsForLog()
        {
            // Plain, unencrypted XML of the live manufacturer, owner and free options, with no
            // para-control filtering.
            return GetExportOptionsAsString(false, false);
        }

        public bool ExportOptions(FileInfo file, bool manufacturerOptions = false)
        {
            try
            {
                // Writes base64 of the encrypted UTF-8 XML, which GetAllOptions can decode.
                // Because manufacturerOptions is passed as the factory flag, true exports
                // FactoryOptions instead of the live options.
                File.WriteAllText(file.FullName, Convert.ToBase64String(OptionEncryption.DoEncrypt((System.Text.Encoding.UTF8.GetBytes(GetExportOptionsAsString(false, manufacturerOptions))))));
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error saving options: " + e.Message);
                // Any failure, such as an invalid path or a failed encryption, is logged, and
                // false is returned without throwing.
                return false;
            }
        }

        public string GetExportOptionsAsString(bool paraControlSync, bool factory = false)
        {
            // Locks on the instance, not on LockImport, so an export is not held back by an import
            // in progress.
            lock (this)
            {
                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                settings.Async = false;
                settings.Indent = true;
                StringBuilder theXML = new StringBuilder();
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(theXML, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("OptionsList");
                    // The written version is always 1. GetAllOptions and ImportOptions refuse a
                    // file only when its version is above MyCurrentExpectedVersion.
                    writer.WriteAttributeString("Version", "1");
                    // The "u" format writes a sortable date and time that DateTime.TryParse in
                    // GetAllOptions reads back.
                    writer.WriteAttributeString("CreationDate", DateTime.Now.ToString("u"));

                    if (factory)
                    {
                        // Higher SavePriority is written first. Options with equal priority keep
                        // the dictionary's enumeration order, because OrderByDescending is a
                        // stable sort.
                        foreach (KeyValuePair<AvailableOptions, Option> o in FactoryOptions.OrderByDescending(key => key.Value.SavePriority))
                        {
                            Option opt = o.Value;
                            // LT-only factory options are written only when the para control LT
                            // flag is set. MSR-only options are always left out, and a para
                            // control sync also drops options not marked SyncParaControl.
                            if (!opt.LTOnly || GetInstance.GetOptionBoolValue(AvailableOptions.Basic_ParaControl_IsLT_156))
                            {
                                if (opt.MSROnly) continue;
                                if (paraControlSync)
                                    if (!opt.SyncParaControl) continue;
                                opt.Serialize(writer);
                            }

                        }
                    }
                    else
                    {
                        // Live options are written manufacturer first, then owner, then free, each
                        // sorted by SavePriority on its own. The LT-only check applies only to the
                        // factory branch.
                        foreach (KeyValuePair<AvailableOptions, Option> o in OptionsManufacturer.OrderByDescending(key => key.Value.SavePriority))
                        {
                            Option opt = o.Value;
                            if (opt.MSROnly) continue;
                            if (paraControlSync)
                                if (!opt.SyncParaControl) continue;
                            opt.Serialize(writer);
                        }
                        foreach (KeyValuePair<AvailableOptions, Option> o in OptionsOwner.OrderByDescending(key => key.Value.SavePriority))
                        {
                            Option opt = o.Value;
                            if (opt.MSROnly) continue;
                            if (paraControlSync)
                                if (!opt.SyncParaControl) continue;
                            opt.Serialize(writer);
                        }
                        foreach (KeyValuePair<AvailableOptions, Option> o in OptionsFree.OrderByDescending(key => key.Value.SavePriority))
                        {
                            Option opt = o.Value;
                            if (opt.MSROnly) continue;
                            if (paraControlSync)
                                if (!opt.SyncParaControl) continue;
                            opt.Serialize(writer);
                        }
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    // Flushing before ToString makes sure everything written so far has reached
                    // the StringBuilder.
                    writer.Flush();
                }
                return theXML.ToString();
            }
        }

        /// <summary>
        /// Holds the per-language texts for one option number, kept as a plain int rather than an
        /// AvailableOptions value.
        /// </summary>
        private class OptionInfoTexts
        {
            public int OptionNumber;
            public Dictionary<DisplayOptionsManagement.Language, string> Header;
            public Dictionary<DisplayOptionsManagement.Language, string> InfoText;
            public Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> Choices;

            public OptionInfoTexts(int optionNumber)
            {
                this.OptionNumber = optionNumber;
                Header = new Dictionary<DisplayOptionsManagement.Language, string>();
                InfoText = new Dictionary<DisplayOptionsManagement.Language, string>();
                Choices = new Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>>();
            }
        }

        private void GetOptionTextsFromFile(FileInfo file)
        {
            // The cache is cleared first, so an exception later in this method leaves it partly
            // filled.
            MyOptionTexts.Clear();

            System.Xml.XmlDocument tim = new System.Xml.XmlDocument();

            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            settings.XmlResolver = null;
            settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;

            // Reads the file as plain XML, without the base64 or decryption step.
            using (StringReader strme = new StringReader(File.ReadAllText(file.FullName)))
            {
                using (System.Xml.XmlReader sr = System.Xml.XmlReader.Create(strme, settings))
                {
                    tim.Load(sr);
                }
            }

            foreach (System.Xml.XmlNode n in tim.DocumentElement.GetElementsByTagName("Option"))
            {
                int optNumber = int.Parse(n.Attributes["Number"].InnerText);
                var optTex = new OptionInfoTexts(optNumber);
                // Only direct children are inspected, and elements with other names are ignored. A
                // second InfoText or Header for the same language makes Dictionary.Add throw.
                foreach (System.Xml.XmlNode nc in n.ChildNodes)
                {
                    if (nc.Name.Equals("InfoText"))
                    {
                        optTex.InfoText.Add((DisplayOptionsManagement.Language)Enum.Parse(typeof(DisplayOptionsManagement.Language), nc.Attributes["language"].InnerText), nc.InnerText);
                    }
                    if (nc.Name.Equals("Header"))
                    {
                        optTex.Header.Add((DisplayOptionsManagement.Language)Enum.Parse(typeof(DisplayOptionsManagement.Language), nc.Attributes["language"].InnerText), nc.InnerText);
                    }
                    if (nc.Name.Equals("ChoiceText"))
                    {
                        // Choice texts are grouped by index, then by language. For example, two
                        // ChoiceText elements with index 0 and different languages fill one inner
                        // dictionary with two entries.
                        int idx = int.Parse(nc.Attributes["index"].InnerText);
                        if (!optTex.Choices.ContainsKey(idx))
                            optTex.Choices.Add(idx, new Dictionary<DisplayOptionsManagement.Language, string>());
                        DisplayOptionsManagement.Language lan = (DisplayOptionsManagement.Language)Enum.Parse(typeof(DisplayOptionsManagement.Language), nc.Attributes["language"].InnerText);
                        optTex.Choices[idx].Add(lan, nc.InnerText);
                    }
                }
                MyOptionTexts.Add(optNumber, optTex);
            }
        }

        /// <summary>
        /// Returns the cached dictionaries themselves, so changes made by a caller show up in later
        /// lookups. An unknown number gets new empty dictionaries, never null.
        /// </summary>
        private void GetOptionTexts(AvailableOptions optionNumber, out Dictionary<DisplayOptionsManagement.Language, string> names,
            out Dictionary<DisplayOptionsManagement.Language, string> infos, out Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> choices)
        {
            if (MyOptionTexts.ContainsKey((int)optionNumber))
            {
                names = MyOptionTexts[(int)optionNumber].Header;
                choices = MyOptionTexts[(int)optionNumber].Choices;
                infos = MyOptionTexts[(int)optionNumber].InfoText;
            }
            else
            {
                names = new Dictionary<DisplayOptionsManagement.Language, string>();
                choices = new Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>>();
                infos = new Dictionary<DisplayOptionsManagement.Language, string>();
            }
        }

        private void AddOption(Option o)
        {
            // Each option goes into exactly one dictionary, chosen by its hierarchy. Any other
            // hierarchy value throws.
            if (o.Hierarchy == Option.HierarchyEnum.Free)
                OptionsFree.Add(o.OptionNumber, o);
            else if (o.Hierarchy == Option.HierarchyEnum.Owner)
                OptionsOwner.Add(o.OptionNumber, o);
            else if (o.Hierarchy == Option.HierarchyEnum.Manufacturer)
                OptionsManufacturer.Add(o.OptionNumber, o);
            else throw new Exception("Unknown option hierarchy: " + o.Hierarchy.ToString());
        }

        private void RemoveOption(AvailableOptions o)
        {
            // Removes the number from the first dictionary that contains it, checking free, then
            // owner, then manufacturer. A number found in none is ignored.
            if (OptionsFree.ContainsKey(o))
                OptionsFree.Remove(o);
            else if (OptionsOwner.ContainsKey(o))
                OptionsOwner.Remove(o);
            else if (OptionsManufacturer.ContainsKey(o))
                OptionsManufacturer.Remove(o);
        }

        public void SetDeviceTypeOption(int selectedIndex)
        {
            ((OptionSelection)OptionsManagement.GetInstance.GetOption(AvailableOptions.Basic_DeviceType_987)).SelectedIndex = selectedIndex;
            // ImportOptions compares against this remembered index, not the option itself, when it
            // decides whether a device type change needs a restart.
            LastSetDeviceType = selectedIndex;
        }

        public int GetDeviceTypeOption()
        {
            // Returns only what SetDeviceTypeOption last stored, even if the option's
            // SelectedIndex was changed some other way since.
            return LastSetDeviceType;
        }
    }
}
