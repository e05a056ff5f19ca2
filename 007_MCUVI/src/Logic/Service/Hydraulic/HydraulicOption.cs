/*
 * Holds one numbered hydraulic option with its localized names and infos, display flags, range and
 * current integer value. Assigning Value raises ValueChanged only on a real change. For options
 * that can fail, it also recomputes IsInFail against GoodValueRedGreen, which logs and raises
 * IsInFailChanged. SetNewValue updates the local value first and then, unless running in
 * simulation only, sends it to one of two channels. GetPC6SyncString and PC6Sync turn the value
 * into text and back as a three-digit number prefix followed by the value.
 */
using System;
using System.Collections.Generic;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;

namespace MCU_VI.Logic.Service.Hydraulic
{
    public class HydraulicOption
    {
        public static string CatAll = "All";
        public static string CatFaulty = "Faulty";

        internal enum OptionLen
        {
            BOOL,
            BYTE,
            SHORT,
            DSHORT
        };

        internal bool IsReadOnly;

        internal OptionLen Len;
        internal bool ShowRedGreen = true;
        public string YesValue = "yes";
        public string NoValue = "no";

        private uint MyOptionNumber;
        internal uint Number => MyOptionNumber;

        internal bool IsButton;
        internal bool CanFail;
        internal string OptionalUnitString { get; set; }
        private bool MyIsInFail;
        internal Double? Factor;
        internal int ButtonActiveValue;
        internal int ButtonPassiveValue;
        internal int GoodValueRedGreen;
        internal bool IsGreyRedGreenLED;
        internal bool IsWarning;

        internal Dictionary<DisplayOptionsManagement.Language, string> OptionName;
        internal Dictionary<DisplayOptionsManagement.Language, string> OptionInfo;

        internal HydraulicOption(uint number, Dictionary<DisplayOptionsManagement.Language, string> names, Dictionary<DisplayOptionsManagement.Language, string> infos, string unitString, string optionCategory,
            int minValue, int maxValue, int value, bool isBoolValue, bool isReadonly, OptionLen len, bool showRedGreen,
            string yesValue, string noValue, bool isButton, int buttonActiveValue, int buttonPassiveValue, int goodValueRedGreen,
            bool canFail, double? factor, bool isGreyRedGreenLED, bool isWarning)
        {

            IsWarning = isWarning;
            IsGreyRedGreenLED = isGreyRedGreenLED;
            Factor = factor;
            IsButton = isButton;
            CanFail = canFail;
            ButtonActiveValue = buttonActiveValue;
            ButtonPassiveValue = buttonPassiveValue;

            IsBoolValue = isBoolValue;
            YesValue = yesValue;
            NoValue = noValue;

            ShowRedGreen = showRedGreen;
            GoodValueRedGreen = goodValueRedGreen;
            
            Len = len;
            IsReadOnly = isReadonly;
            MinValue = minValue;
            // MyValue is set before Value, so the setter below sees no change: construction raises
            // no ValueChanged and leaves IsInFail false, even when value differs from
            // GoodValueRedGreen.
            MyValue = value;
            MaxValue = maxValue;
            OptionName = names;
            OptionInfo = infos;
            MyOptionNumber = number;
            Category = optionCategory;
            OptionalUnitString = unitString;
            Value = value;
        }

        internal bool ReadOnly
        {
            get { return IsReadOnly; }
        }

        public event EventHandler IsInFailChanged;
        public bool IsInFail
        {
            get { return MyIsInFail; }
            set
            {
                // Only a real change logs and raises the event, so assigning the same state again
                // is silent.
                if (MyIsInFail != value)
                {
                    MyIsInFail = value;
                    // Value already holds the new value here, because the Value setter stores
                    // MyValue before it sets IsInFail.
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic fail: " + Number + ", " + Value);
                    if (IsInFailChanged != null)
                    {
                        IsInFailChanged(this, new EventArgs());
                    }
                }
            }
        }

        public event EventHandler ValueChanged;

        internal string ValueToString()
        {
            if (IsBoolValue)
            {
                // Any nonzero value counts as true, so a value of 2 shows YesValue.
                return BoolValue ? YesValue : NoValue;
            }
            return Value.ToString();
        }

        public bool IsBoolValue; // bool or number

        public int MinValue;

        internal string Category;

        public bool BoolValue
        {
            get { return MyValue != 0; }
        }

        public void SetNewValue(int newValue)
        {
            Value = newValue; // sets local copy
            // In simulation only the local value changes, though ValueChanged and IsInFail updates
            // still happen.
            if (HydraulicManagement.SimulationOnly) return;

            // Writes through HydraulicCommunication when para control is off, or when the MSR
            // interface is MSRMCU5 and Basic_MCU5_Connection_IsBeast_175 is nonzero; otherwise the
            // number, cast to ushort, goes to MSRRemote.
            if (!OptionsManagement.GetInstance.IsParaControl(false)
                || ( MSRInterface.GetInstance is MSRMCU5 && OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175) != 0))
            { 
                HydraulicCommunication.Instance.WriteOption(this);
            }
            else
            {
                MSRRemote.Instance.SetHydraulicOption((ushort)MyOptionNumber, newValue);
            }
        }

        private int MyValue = int.MaxValue;

        public int Value
        {
            get
            {
                return MyValue;
            }

            set
            {
                if (value != MyValue)
                {
                    MyValue = value;

                    // With CanFail false, every change clears IsInFail; with CanFail true, any
                    // value other than GoodValueRedGreen sets it.
                    if (CanFail && (value != GoodValueRedGreen))
                    {
                        IsInFail = true;
                    }
                    else
                    {
                        IsInFail = false;
                    }

                    if (ValueChanged != null)
                    {
                        ValueChanged(this, new EventArgs());
                    }
                }
            }
        }

        public int MaxValue = 1;

        internal string GetPC6SyncString()
        {
            // The number is zero-padded to three digits and the value is appended, so number 7
            // with value 42 gives "00742".
            return ((int)MyOptionNumber).ToString("000") + Value;
        }

        internal void PC6Sync(string syncString)
        {
            // Skips the first three characters and parses the rest, so "00742" sets 42 through the
            // Value setter and raises its events. A string shorter than three characters makes
            // Substring throw, and a non-numeric rest makes int.Parse throw.
            Value = int.Parse(syncString.Substring(3));
        }
    }
}
