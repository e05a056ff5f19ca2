using System;
using System.Collections.Generic;
using System.Xml;
using MCU_VI.Logic.BaseUnits;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Definition of a selectable MCU5 option
    /// </summary>
	internal class OptionAcceleration : Option
    {
        /// <summary>
        /// The currently selected acceleration value
        /// </summary>
        private AccelerationValue MyAccelerationValue;
        /// <summary>
        /// The currently selected Unit String, used to display 'unitless' values
        /// </summary>
        private string MyOptionalUnitString = "";

        /// <summary>
        /// Constructor of a Physical unit option
        /// </summary>
        /// <param name="number">The number of the option</param>
        /// <param name="names">A Collection of names for this option</param>
        /// <param name="infos">A Collection of informations for this option</param>
        /// <param name="unitString">An optional string to display 'unitless' values</param>
        /// <param name="category">The category of this option</param>
        /// <param name="hierarchy">The hierarchy of this option</param>
        /// <param name="value">The initial value of the option</param>
        /// <param name="min">The minimum value allowed</param>
        /// <param name="max">The maximum value allowed</param>
        /// <param name="dependingOptions"></param>
        /// <param name="msrOptionToSet"></param>
        /// <param name="readOptionFromMSR"></param>
        internal OptionAcceleration(
            OptionsManagement.AvailableOptions number,
            Dictionary<DisplayOptionsManagement.Language, string> names,
            Dictionary<DisplayOptionsManagement.Language, string> infos,
            string unitString,
            Option.Category category,
            Option.HierarchyEnum hierarchy,
            AccelerationValue value, 
            AccelerationValue min, 
            AccelerationValue max,
            List<Option> dependingOptions = null,
            string msrOptionToSet = "",
            bool readOptionFromMSR = false
            ) : base(number, names, infos, unitString, category, hierarchy, dependingOptions, msrOptionToSet, readOptionFromMSR)
        {
            // The field must be set before MinValue and MaxValue, because their setters compare
            // against Value.
            MyAccelerationValue = value;
            MinValue = min;
            MaxValue = max;
            //clamp to valid values
            if (MyAccelerationValue < min) MyAccelerationValue = min;
            if (MyAccelerationValue > max) MyAccelerationValue = max;

        }

        /// <summary>
        /// Value of this Acceleration Option
        /// The value will be clamped to MinValue and MaxValue
        /// </summary>
        public AccelerationValue Value
        {
            get => MyAccelerationValue;
            set
            {
                if (value < MinValue) value = MinValue.Copy();
                if (value > MaxValue) value = MaxValue.Copy();

                // Returns without logging or firing an event when the clamped value equals the
                // current one, so setting an out-of-range value while already at that bound does
                // nothing.
                if (value == MyAccelerationValue) return;
                // The log always shows the exact unit with two decimals, independent of the
                // display unit.
                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Set Option " + OptionNumber + ": " + value.GetValueString(AccelerationValue.AccelerationUnitEnum.Exact, 2) + " m/s²");
                MyAccelerationValue = value;
                FireValueChangedEvent();
            }
        }

        /// <summary>
        /// Creates a copy of this instance with the new given value
        /// </summary>
        /// <param name="newValue">New acceleration value of the copy</param>
        /// <returns>Copy of this instance</returns>
        internal OptionAcceleration Copy(AccelerationValue newValue)
        {
            // The copy never reads from MSR and shares the names, infos and DependingOptions
            // instances with this option.
            return new OptionAcceleration(OptionNumber, OptionName, OptionInfo, OptionalUnitString, OptionCategory, Hierarchy, newValue, MinValue, MaxValue, DependingOptions, MSROptionToSet, /*no read from MSR*/ false);
        }



        #region Overrides of Option

        internal override string OptionalUnitString { get => MyOptionalUnitString; set => MyOptionalUnitString = value; }

        public override void Replace(Option optionToReplace, bool internalReplacement)
        {
            // The exact type is compared, so subclasses of OptionAcceleration are rejected as
            // well.
            if (optionToReplace.GetType() != typeof(OptionAcceleration)) throw new Exception("wrong type");
            if (Value != ((OptionAcceleration)optionToReplace).Value)
            {
                // Internal replacement writes the field directly: it clamps and fires the event
                // but skips the log entry and the equality check of the Value setter.
                if (internalReplacement)
                {
                    //internal changes (at startup) should also clamp to valid values
                    AccelerationValue newVal = ((OptionAcceleration)optionToReplace).Value;
                    if (newVal < MinValue) newVal = MinValue.Copy();
                    if (newVal > MaxValue) newVal = MaxValue.Copy();
                    MyAccelerationValue = newVal;
                    FireValueChangedEvent();
                }
                else
                    Value = ((OptionAcceleration)optionToReplace).Value;
            }

            // Dependent options are notified on every call, even when the value did not change.
            if (DependingOptions != null)
                foreach (var optionValue in DependingOptions)
                {
                    CallMasterOptionChanged(new MasterOptionValueChangedEventArgs(optionValue));
                }
        }

        /// <summary>
        /// Gets or sets the minimum acceptable value for the current option.
        /// If a new value that is lower than the current one is set, it will automatically be adopted. This makes 
        /// sure that <see cref="Value"/> is always greater than <see cref="MinValue"/>
        /// </summary>
        public AccelerationValue MinValue
        {
            get { return MyMinValue; }
            set
            {
                MyMinValue = value;
                // Raising the minimum above the current value pulls Value up through its setter,
                // so the change is logged and the event fires.
                if (MyMinValue > Value) Value = MyMinValue.Copy();
            }
        }
        private AccelerationValue MyMinValue;

        /// <summary>
        /// Gets or sets the maximum acceptable value for the current option.
        /// If a new value that is higher than the current one is set, it will automatically be adopted. This makes 
        /// sure that <see cref="Value"/> is always smaller than <see cref="MaxValue"/>
        /// </summary>
        public AccelerationValue MaxValue
        {
            get { return MyMaxValue; }
            set
            {
                MyMaxValue = value;
                if (MyMaxValue < Value) Value = MyMaxValue.Copy();
            }
        }
        private AccelerationValue MyMaxValue;

        /// <summary>
        /// Creates a string that contains all relevant option data
        /// </summary>
        /// <returns></returns>
        public override string ValueToString()
        {
            // The display uses one decimal in the current display unit, unlike serialization,
            // which keeps the value's own unit.
            return MyAccelerationValue.GetValueStringForCurrentUnit(1) + " " + AccelerationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit);
        }


        /// <summary>
        /// Serializes this option
        /// </summary>
        /// <param name="wr">XML Writer</param>
        internal override void Serialize(XmlWriter wr)
        {
            wr.WriteStartElement("Option");
            wr.WriteAttributeString("Type", GetType().ToString());
            wr.WriteAttributeString("Number", ((int)OptionNumber).ToString());
            //options value
            wr.WriteStartElement("AccelerationType");
            wr.WriteValue(Value.AccelerationType.ToString());
            wr.WriteEndElement();
            wr.WriteStartElement("AccelerationValue");
            // N2 rounds to two decimals, e.g. 1.236 is written as 1.24, so a reloaded value can
            // differ slightly from the saved one.
            wr.WriteValue(Value.Value.ToString("N2", SerializeCulture));
            wr.WriteEndElement();
            //min
            wr.WriteStartElement("Min");
            // Min and Max are converted into the value's own unit, so all three numbers are read
            // in the unit written to AccelerationType.
            wr.WriteValue(MinValue.GetValue(Value.AccelerationType).ToString("N2", SerializeCulture));
            wr.WriteEndElement();
            //max
            wr.WriteStartElement("Max");
            wr.WriteValue(MaxValue.GetValue(Value.AccelerationType).ToString("N2", SerializeCulture));
            wr.WriteEndElement();

            wr.WriteEndElement();

        }

        /// <summary>
        /// DeSerialze Values for an acceleration option
        /// </summary>
        /// <param name="node"></param>
        /// <param name="type">Type of the parsed acceleration value</param>
        /// <param name="value">Value</param>
        /// <param name="min">Min</param>
        /// <param name="max">Max</param>
        internal static void DeSerialize(XmlNode node, out AccelerationValue.AccelerationUnitEnum type, out double value, out double min, out double max)
        {
            // Defaults returned for elements that are not present.
            type = AccelerationValue.AccelerationUnitEnum.Exact;
            value = min = max = 0.0;
            bool readAllProperties = false;
            bool readOnePropertyAtLeast=false;
            // Names are matched case-sensitively; if an element occurs twice, the later one wins.
            foreach (XmlNode node2 in node.ChildNodes)
            {
                if (node2.Name.Equals("AccelerationType"))
                {
                    // Enum.Parse and double.Parse throw on text they cannot parse.
                    type = (AccelerationValue.AccelerationUnitEnum)Enum.Parse(typeof(AccelerationValue.AccelerationUnitEnum), node2.InnerText);
                    readAllProperties = true;
                }
                if (node2.Name.Equals("AccelerationValue"))
                {
                    value = double.Parse(node2.InnerText,SerializeCulture);
                    readOnePropertyAtLeast = true;
                }
                if (node2.Name.Equals("Min"))
                {
                    min = double.Parse(node2.InnerText, SerializeCulture);
                    readOnePropertyAtLeast = true;
                }
                if (node2.Name.Equals("Max"))
                {
                    max = double.Parse(node2.InnerText, SerializeCulture);
                    readOnePropertyAtLeast = true;
                }
            }
            // Throws unless an AccelerationType element and at least one of AccelerationValue, Min
            // or Max were found; any of those three that is absent stays 0.0.
            if (readAllProperties != true || readOnePropertyAtLeast != true)
                throw new Exception();
        }
 

        #endregion Overrides of Option
    }
}
