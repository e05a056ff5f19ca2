/*
 * Option is the abstract base for a configurable setting. Each setting carries localized names and
 * help texts, a category, a hierarchy level and an optional device option key. When a key is
 * given, the constructor hooks the connection events of the active MSRInterface instance and
 * attaches a ValueChanged handler, so every value change is pushed to the device. On each new
 * connection, ConnectionChanged either reads the device value into the option or writes the
 * option's value to the device, depending on MSROptionFirstRead. Value changes of the depending
 * options are relayed through this option as MasterOptionChanged. CheckMSRVersion gates nearly
 * every device read and write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using static MCU_VI.Logic.Service.DisplayOptionsManagement;
using static MCU_VI.Logic.Service.OptionsManagement;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.BaseUnits;
using MSR = MCU_VI.Logic.Control.MSR;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Device sync dispatches on the exact runtime type (GetType() == typeof(...)), so a class
    /// derived from OptionSpeed, OptionBool and so on matches no branch and gets no device transfer
    /// at all.
    /// </summary>
    public abstract class Option
    {
        /// <summary>
        /// Fixed once by the constructor and exposed read-only through Hierarchy; the numeric
        /// values are explicit, so reordering the members does not change them.
        /// </summary>
        internal enum HierarchyEnum
        {
            Free     = 0,
            Owner    = 1,
            Manufacturer = 2,
        }

        internal enum Category
        {
            All, Drive, Elevation, HeartRate, Operation, Display, Protocols, TypeInformation, Counter, Service, pc6, InternOnly
        }

        /// <summary>
        /// Raised on the master option and carries the depending option whose ValueChanged fired.
        /// </summary>
        internal class MasterOptionValueChangedEventArgs : EventArgs
        {
            public Option Option;
            public MasterOptionValueChangedEventArgs(Option o)
            {
                Option = o;
            }
        }

        /// <summary>
        /// Derived types raise this through FireValueChangedEvent. When an MSR key is set, the
        /// constructor adds a handler here that pushes the value to the device. Master options also
        /// subscribe here through DependingOptions.
        /// </summary>
        public event EventHandler ValueChanged;

        public abstract void Replace(Option newOption, bool internalReplacement);
        /// <summary>
        /// Assigned from the base constructor, so a derived setter runs before the derived
        /// constructor body and must not rely on fields that body initializes.
        /// </summary>
        internal abstract string OptionalUnitString { get; set; }
        internal abstract void Serialize(XmlWriter wr);
        public abstract string ValueToString();

        //
        // Decides the minimum MSR build with which the variable is applied. With 0 it is always applied, with >0, only if the MSR is bigger than the given build
        internal int MinMSRBuild = 0;

        public Dictionary<Language, string> OptionName = null;
        internal Dictionary<Language, string> OptionInfo = null;
        /// <summary>
        /// Falls back in this order: the requested language, then English, then an empty string.
        /// For example, asking for a language without an entry while an en entry exists returns the
        /// en text. OptionName must be non-null, because ContainsKey is called on it directly.
        /// </summary>
        internal string GetNameOrDefault(Language language)
        {
            if (OptionName.ContainsKey(language))
            {
                return OptionName[language];
            }
            else if (OptionName.ContainsKey(Language.en))
            {
                return OptionName[Language.en];
            }
            return "";
        }
        /// <summary>
        /// Uses the same fallback order as GetNameOrDefault, applied to OptionInfo, which must also
        /// be non-null.
        /// </summary>
        internal string GetDefaultInfo(Language language)
        {
            if (OptionInfo.ContainsKey(language))
            {
                return OptionInfo[language];
            }

            else if (OptionInfo.ContainsKey(Language.en))
            {
                return OptionInfo[Language.en];
            }
            return "";
        }
        public static System.Globalization.CultureInfo SerializeCulture = new System.Globalization.CultureInfo("en");

        internal bool ReadOnly = false;
        internal bool LTOnly = false; // Light treadmills only
        internal bool MSROnly = false;
        internal bool IsLicenseOption = false; // Is used in the license file
        internal  Byte SavePriority = 100;
        public AvailableOptions OptionNumber;

        /// <summary>
        /// Set only in the constructor; Hierarchy has no setter, so the level cannot change after
        /// construction.
        /// </summary>
        private HierarchyEnum MyHierarchy = HierarchyEnum.Free;
        internal HierarchyEnum Hierarchy { get { return MyHierarchy; } }
        internal bool SyncParaControl = true; // Automatically synchronize Option and ParaControl
        internal Category OptionCategory = Category.All;
        /// <summary>
        /// The null check covers the case of no subscribers. A fresh EventArgs is passed on each
        /// call.
        /// </summary>
        protected void FireValueChangedEvent()
        {
            if (ValueChanged != null) ValueChanged(this, new EventArgs());
        }

        private string MyOptionalUnitString = "";
        /// <summary>
        /// A null or empty key means the option has no device link. The constructor checks this
        /// only once, so assigning a key after construction adds neither the connection hook nor
        /// the push handler.
        /// </summary>
        internal string MSROptionToSet = "";

        private List<Option> MyDependingOptions = null;
        /// <summary>
        /// The setter detaches the relay handler from every option in the old list before attaching
        /// it to the new list, so replacing the list never leaves stale relays behind. An option
        /// that appears twice in a list is subscribed twice and relays twice per change.
        /// </summary>
        public List<Option> DependingOptions
        {
            get { return MyDependingOptions; }
            set
            {
                if (MyDependingOptions != null)
                {
                    foreach (Option o in MyDependingOptions)
                    {
                        // Removing a newly created delegate works because delegates compare equal
                        // when they share the same target and method.
                        o.ValueChanged -= new EventHandler(DependingOption_ValueChanged);
                    }
                }
                MyDependingOptions = value;
                if (value != null)
                {
                    foreach (Option o in value)
                    {
                        o.ValueChanged += new EventHandler(DependingOption_ValueChanged);
                    }
                }
            }
        }
        /// <summary>
        /// Raised on this master option, with the changed depending option in the arguments.
        /// </summary>
        internal event EventHandler<MasterOptionValueChangedEventArgs> MasterOptionChanged = null;
        /// <summary>
        /// Lets other code raise MasterOptionChanged on this option with arguments it builds
        /// itself.
        /// </summary>
        internal void CallMasterOptionChanged(MasterOptionValueChangedEventArgs er)
        {
            if (MasterOptionChanged != null) MasterOptionChanged(this, er);
        }

        /// <summary>
        /// On connect, true means read the device value into the option, unless this is the first
        /// app start after an update to a new MSR. False means write the option's value to the
        /// device.
        /// </summary>
        internal bool MSROptionFirstRead = false;
        /// <summary>
        /// Only the OptionBool paths use this flag; it swaps the "1" and "0" that are sent and
        /// read.
        /// </summary>
        public bool InvertMSROptionValue = false;

        /// <summary>
        /// The dependingOptions list is stored directly in the backing field, so the constructor
        /// subscribes the relay itself instead of going through the DependingOptions setter.
        /// </summary>
        internal Option(AvailableOptions number, Dictionary<Language, string> names, Dictionary<Language, string> infos, string unitString, Category optionCategory, HierarchyEnum hierarchy, List<Option> dependingOptions, string msrOptionToSet, bool msrOptionFirstRead)
        {
            MSROptionToSet = msrOptionToSet;
            MSROptionFirstRead = msrOptionFirstRead;
            MyDependingOptions = dependingOptions;
            if (dependingOptions != null)
            {
                foreach (Option o in dependingOptions)
                {
                    o.ValueChanged += new EventHandler(DependingOption_ValueChanged);
                }
            }
            MyHierarchy = hierarchy;

            OptionName = names;
            OptionInfo = infos;
            OptionNumber = number;

            OptionCategory = optionCategory;
            OptionalUnitString = unitString;

            // Device hooks are installed only when a key is present.
            if (MSROptionToSet != null && MSROptionToSet != "")
            {
                // A static event keeps a reference to this option for as long as the handler stays
                // subscribed.
                MSRInterface.ActiveInstanceChanged += new EventHandler<MSRInterface.EventArgsInstanceChanged>(MSRInterface_ActiveInstanceChanged);
                // Called immediately with no old instance, so the current instance's
                // ConnectionChanged is hooked now. MSRInterface.GetInstance must therefore be
                // non-null at construction.
                MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
                // Pushes every value change to the device. Remote and MCU5 instances are skipped,
                // and so are firmware builds below MinMSRBuild; unlike ConnectionChanged, a
                // simulation instance is not excluded here.
                ValueChanged += new EventHandler((o, e) =>
                {
                    
                    if (GetType() == typeof(OptionSpeed))
                    {
                        // Must be set in m/s even if the value is displayed otherwise
                        System.Globalization.NumberFormatInfo ifo1 = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "" };
                        // The value is sent with two decimals, "." as separator and no grouping; a
                        // speed equal to 2.777 m/s is sent as "2.78".
                        if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5) && CheckMSRVersion()) MSRInterface.GetInstance.SetMSROption(msrOptionToSet, (((OptionSpeed)this).Value.GetValue(SpeedValue.UnitType.ms)).ToString("N2", ifo1));
                    }
                    else if (GetType() == typeof(OptionElevation))
                    {
                        // Must be set in percent even if the value is displayed otherwise
                        System.Globalization.NumberFormatInfo ifo1 = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "" };
                        // Converted to percent and formatted with two decimals in the same
                        // invariant style as speed.
                        if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5) && CheckMSRVersion()) MSRInterface.GetInstance.SetMSROption(msrOptionToSet, ((OptionElevation)this).Value.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString("N2", ifo1));
                    }
                    else if (GetType() == typeof(OptionSelection))
                    {
                        System.Globalization.NumberFormatInfo ifo1 = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "" };
                        // Only the selected index is sent, as a plain integer string.
                        if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5) && CheckMSRVersion()) MSRInterface.GetInstance.SetMSROption(msrOptionToSet, ((OptionSelection)this).SelectedIndex.ToString());
                    }
                    else if (GetType() == typeof(OptionInt))
                    {
                        if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5) && CheckMSRVersion()) MSRInterface.GetInstance.SetMSROption(msrOptionToSet, ((OptionInt)this).Value.ToString());
                    }
                    else if (GetType() == typeof(OptionDouble))
                    {
                        // Uses the static ifo, so 1.5 is sent as "1.50".
                        if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5) && CheckMSRVersion()) MSRInterface.GetInstance.SetMSROption(msrOptionToSet, ((OptionDouble)this).Value.ToString("N2", ifo));
                    }
                    else if (GetType() == typeof(OptionString))
                    {
                        if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5) && CheckMSRVersion()) MSRInterface.GetInstance.SetMSROption(msrOptionToSet, ((OptionString)this).Value);
                    }
                    else if (GetType() == typeof(OptionBool))
                    {
                        // True is sent as "1" and false as "0"; with InvertMSROptionValue set,
                        // true is sent as "0".
                        if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5) && CheckMSRVersion()) MSRInterface.GetInstance.SetMSROption(msrOptionToSet, (InvertMSROptionValue ? !((OptionBool)this).Value : ((OptionBool)this).Value) ? "1" : "0");
                    }
                });
            }
        }
        //
        // Checks if the build number of the mSR is at least MinMSRBuild
        internal bool CheckMSRVersion()
        {
            // Defaults to allowed. When MinMSRBuild is 0, the firmware is never queried.
            bool ret = true;
            if (MinMSRBuild != 0)
            {
                String name;
                // The build number is taken as the text after the last '.', so "1.2.345" gives
                // 345, and MinMSRBuild 400 then returns false. Without any '.', LastIndexOf gives
                // -1 and the whole string is parsed.
                String msrver = MSRInterface.GetInstance.GetFirmwareVersion(out name);
                int ver = 0;
                // If the build text is not an integer, the check passes and the transfer is
                // allowed.
                if (Int32.TryParse(msrver.Substring(msrver.LastIndexOf(".") + 1), out ver))
                {
                    if (MinMSRBuild > ver)
                    {
                        ret = false;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Moves the ConnectionChanged hook from the old instance to the new one, so only the
        /// active instance triggers a sync. NewInstance is dereferenced without a null check.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.ConnectionChanged -= new EventHandler<ConnectionChangedEventArgs>(ConnectionChanged);
            }
            e.NewInstance.ConnectionChanged += new EventHandler<ConnectionChangedEventArgs>(ConnectionChanged);
        }

        /// <summary>
        /// Relays a depending option's change as MasterOptionChanged on this option, with the
        /// sender cast to Option.
        /// </summary>
        private void DependingOption_ValueChanged(object sender, EventArgs e)
        {
            if (MasterOptionChanged != null) MasterOptionChanged(this, new MasterOptionValueChangedEventArgs((Option)sender));
        }

        //
        // Read the current option from the MSR or send it to the MSR
        private static System.Globalization.NumberFormatInfo ifo = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "" };
        /// <summary>
        /// Runs on every connection event, but acts only when IsConnected is true. Each type branch
        /// skips Remote, Simulation and MCU5 instances. The else branches write values with more
        /// decimals than the ValueChanged push uses.
        /// </summary>
        private void ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {

            // Only act when a connection is established
            if (e.IsConnected)
            {
                // Read value of current option from MSR and set the option
                if (GetType() == typeof(OptionSpeed))
                {
                    if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote)
                            && !(MSRInterface.GetInstance is MSR.Simulation.MSRSimulation)
                            && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
                    {
                        // Reading happens only when the option is marked read-first and this is
                        // not the first start after an update to a new MSR. Otherwise the local
                        // value is written to the device.
                        if (MSROptionFirstRead == true && Update.Update.FirstAppStartAfterUpdateToNewMSR == false)
                        {     
                            if (CheckMSRVersion())
                            {
                                String s;
                                MSRInterface.GetInstance.GetMSROption(MSROptionToSet, out s, true);
                                if (s != "")
                                {
                                    // The device speed is in m/s with "." as separator. MaxValue
                                    // is raised first so it is at least the value read, and the
                                    // option's unit is then switched to m/s before the number is
                                    // set.
                                    SpeedValue speedmsr = new SpeedValue(double.Parse(s, ifo), SpeedValue.UnitType.ms);
                                    if (((OptionSpeed)this).MaxValue < speedmsr) ((OptionSpeed)this).MaxValue = speedmsr;
                                    
                                    ((OptionSpeed)this).Value.Unit = SpeedValue.UnitType.ms;
                                    ((OptionSpeed)this).Value.SetValue(double.Parse(s, ifo));
                                }
                            }
                        }
                        else
                        {
                            if (CheckMSRVersion())
                            {
                                // The value is written in m/s with four decimals, for example
                                // "2.7778".
                                MSRInterface.GetInstance.SetMSROption(MSROptionToSet, (((OptionSpeed)this).Value.GetValue(SpeedValue.UnitType.ms)).ToString("N4", ifo));
                            }
                        }
                    }
                }
                else if (GetType() == typeof(OptionElevation))
                {
                    if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.Simulation.MSRSimulation) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
                    {                    
                        if (MSROptionFirstRead == true && Update.Update.FirstAppStartAfterUpdateToNewMSR == false)
                        {
                            if (CheckMSRVersion())
                            {
                                String s;
                                MSRInterface.GetInstance.GetMSROption(MSROptionToSet, out s, true);
                                if (s != "")
                                {
                                    ElevationValue elevmsr = new ElevationValue(double.Parse(s, ifo), ElevationValue.ElevationUnitEnum.Percent);
                                    // As with speed, MaxValue is lifted to the device value before
                                    // the new value is assigned.
                                    if (((OptionElevation)this).MaxValue < elevmsr) ((OptionElevation)this).MaxValue = elevmsr;
                                    ((OptionElevation)this).Value = new ElevationValue(double.Parse(s, ifo));
                                }
                            }
                        }
                        else
                        {
                            if (CheckMSRVersion())
                            {
                                // The value is written in percent with four decimals.
                                MSRInterface.GetInstance.SetMSROption(MSROptionToSet, (((OptionElevation)this).Value.GetValue(ElevationValue.ElevationUnitEnum.Percent)).ToString("N4", ifo));
                            }
                        }
                    }
                }
                else if (GetType() == typeof(OptionSelection))
                {
                    if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.Simulation.MSRSimulation) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
                    {                    
                        try
                        // ignore selection, where not avialble in firmware version
                        {
                            // Exception for elevation type with serial motor and linear actor: it is always sent, never read
                            bool elevatorException = OptionNumber == AvailableOptions.RM_ElevatorType_123 && ((OptionSelection)this).SelectedIndex == 16;
                            if (!elevatorException && MSROptionFirstRead == true && Update.Update.FirstAppStartAfterUpdateToNewMSR == false)
                            {
                                if (CheckMSRVersion())
                                {
                                    String s;
                                    MSRInterface.GetInstance.GetMSROption(MSROptionToSet, out s, true);

                                    if (s != "")
                                    {
                                        ((OptionSelection)this).SelectedIndex = int.Parse(s, ifo);
                                    }
                                }
                            }
                            else
                            {
                                if (CheckMSRVersion())
                                {
                                    // The selection is written as its index, also whenever the
                                    // elevator-type exception forces a write.
                                    MSRInterface.GetInstance.SetMSROption(MSROptionToSet, (((OptionSelection)this).SelectedIndex).ToString());
                                }
                            }
                        }
                        catch (XDOP.Core.Exception.XDOPException) { }
                    }
                }
                    else if (GetType() == typeof(OptionInt) || GetType() == typeof(OptionDouble))
                {
                    if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.Simulation.MSRSimulation) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
                    {
                        if (MSROptionFirstRead == true && Update.Update.FirstAppStartAfterUpdateToNewMSR == false)
                        {
                            if (CheckMSRVersion())
                            {
                                String s;
                                MSRInterface.GetInstance.GetMSROption(MSROptionToSet, out s, true);
                                if (s != "")
                                {
                                    // Both types parse as double. An integer option truncates, so
                                    // "3.7" becomes 3.
                                    if (GetType() == typeof(OptionInt)) ((OptionInt)this).Value = (int) double.Parse(s, GUI.Common.GuiHelper.ifo);
                                    else ((OptionDouble)this).Value = double.Parse(s, GUI.Common.GuiHelper.ifo);
                                }
                            }
                        }
                        else
                        {
                            if (CheckMSRVersion())
                            {
                                // Integers are written with their plain ToString(); doubles are
                                // written with six decimals using GuiHelper.ifo.
                                if (GetType() == typeof(OptionInt)) MSRInterface.GetInstance.SetMSROption(MSROptionToSet, ((OptionInt)this).Value.ToString());
                                else MSRInterface.GetInstance.SetMSROption(MSROptionToSet, ((OptionDouble)this).Value.ToString("N6", GUI.Common.GuiHelper.ifo));
                            }
                        }
                    }
                }
                else if (GetType() == typeof(OptionString))
                {
                    if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.Simulation.MSRSimulation) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
                    {
                        if (MSROptionFirstRead == true && Update.Update.FirstAppStartAfterUpdateToNewMSR == false)
                        {
                            if (CheckMSRVersion())
                            {
                                String s;
                                // Unlike the other types, the reply is assigned even when it is
                                // empty, so an empty device value clears the string.
                                MSRInterface.GetInstance.GetMSROption(MSROptionToSet, out s, true);
                                ((OptionString)this).Value = s;
                            }
                        }
                        else
                        {
                            if (CheckMSRVersion())
                            {
                                MSRInterface.GetInstance.SetMSROption(MSROptionToSet, ((OptionString)this).Value);
                            }
                        }
                    }
                }
                else if (GetType() == typeof(OptionBool))
                {
                    if (!(MSRInterface.GetInstance is MSR.Remote.MSRRemote) && !(MSRInterface.GetInstance is MSR.Simulation.MSRSimulation) && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
                    {
                        if (MSROptionFirstRead == true && Update.Update.FirstAppStartAfterUpdateToNewMSR == false)
                        {
                            if (CheckMSRVersion())
                            {
                                String s;
                                MSRInterface.GetInstance.GetMSROption(MSROptionToSet, out s, true);
                                // Reading maps "" to false, regardless of inversion, and treats
                                // "-1" like "0". Any other text goes through bool.Parse, so it
                                // must be "True" or "False" in any casing, or a FormatException is
                                // thrown.
                                if (s == "") ((OptionBool)this).Value = false;
                                else if (s == "-1") ((OptionBool)this).Value = InvertMSROptionValue ? true : false;
                                else if (s == "0") ((OptionBool)this).Value = InvertMSROptionValue ? true : false;
                                else if (s == "1") ((OptionBool)this).Value = InvertMSROptionValue ? false : true;
                                else ((OptionBool)this).Value = InvertMSROptionValue ? !bool.Parse(s) : bool.Parse(s);
                            }
                        }
                        else
                        {
                            if (CheckMSRVersion())
                            {
                                // Uses the same "1"/"0" mapping and inversion as the ValueChanged
                                // push.
                                MSRInterface.GetInstance.SetMSROption(MSROptionToSet, (((OptionBool)this).Value ? (InvertMSROptionValue ? "0" : "1") : (InvertMSROptionValue ? "1" : "0")));
                            }
                        }
                    }
                    //special case: pc6 Autostart option must be transfered to M cockpit also (this is the only way to get this optio from pc6 to m cockpit, as this option has not yet been implemented (?) in the SetCockpitData GUI
                    if (OptionNumber == AvailableOptions.Basic_AutoStart_984 && OptionsManagement.GetInstance.IsPC6(true))
                    {
                        // This write is neither gated by CheckMSRVersion nor by the instance-type
                        // check, so it runs on every connect for this option whenever IsPC6(true)
                        // holds.
                        MSR.MSRMini.GetInstance.SetMSROption(MSROptionToSet, (((OptionBool)this).Value ? (InvertMSROptionValue ? "0" : "1") : (InvertMSROptionValue ? "1" : "0")));
                    }
                }
            }
        }
    }
}
