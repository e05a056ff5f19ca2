/*
 * Accumulates statistics for one workout step from repeated samples: running sums for averages,
 * running minima and maxima, and latest totals such as distance and energy. One AddValues overload
 * takes elevation, speed, cadence and step-length samples, and the other takes power, torque, rpm
 * and optional speed samples. Both add heart rate and RR values. The properties divide the sums by
 * the matching counter when they are read and turn untouched minimum sentinels back into 0. ToXML
 * stores the raw sums and counters rather than the averages, so an instance rebuilt by FromXML
 * keeps averaging the same way.
 */
using System;
using System.Xml;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.Logic.Recording
{
  internal class CurrentWorkoutValuesType
  {
    /// <summary>
    /// Number of AddValues calls since the last Reset. It is the divisor for most averaged
    /// properties, and a value of zero makes most getters return 0 instead of dividing.
    /// </summary>
    int countValues;

    /// <summary>
    /// Overwritten with the caller's timeInStep on every AddValues call, so it always holds the
    /// latest sample's value.
    /// </summary>
    public int TimeInStep;

    /// <summary>
    /// AddValues never changes this; only Reset, FromXML or outside assignment set it.
    /// </summary>
    public int StartTimeOfStep;

    /// <summary>
    /// Grows once per RR value rather than once per call, so it can differ from countValues.
    /// </summary>
    int countValuesRR;//number values from which average was calculated

    /// <summary>
    /// Counts individual step-length entries across every array received and is the only divisor
    /// for AvgStepLength.
    /// </summary>
    int countValuesStepLength;

    // speed

    SpeedValue MyAvgSpeed = new SpeedValue(0, SpeedValue.UnitType.ms);

    // power

    PowerValue MyAvgPower = new PowerValue(0);

    // torque

    double MyAvgTorque;

    // rpm

    double MyAvgRPM;

    /// <summary>
    /// Replaced on each sample, not summed: the first overload copies the caller's distance, and
    /// the second reads BEControl's current distance.
    /// </summary>
    public double MyDistance_m;

    public double MyAltitudeDistance_m;

    public double MyEnergyConsumption_kcal;

    // steps

    uint MyMinStepLength = 10000;

    /// <summary>
    /// AddValues never changes this; Reset zeroes it, and otherwise only FromXML or outside code
    /// set it.
    /// </summary>
    public uint StepsInStep;

    /// <summary>
    /// Holds the sum of all step lengths; AvgStepLength divides it by countValuesStepLength.
    /// </summary>
    uint MyAvgStepLength;

    uint MyMaxStepLength;

    // cadence

    uint MyAvgCadence;

    // min cadence
    uint MyMinCadence = 10000;

    // max cadence
    uint MyMaxCadence;

    // power
    PowerValue MyMaxPower = new PowerValue(0);

    // max torque
    double MyMaxTorque;

    // max rpm
    double MyMaxRPM;

    /// <summary>
    /// When the running direction is forward this keeps the largest speed; otherwise it keeps the
    /// smallest, starting from 0. For example, -1.5 and then -2.0 m/s give 0, then -1.5, then -2.0.
    /// </summary>
    SpeedValue MyMaxSpeed = new SpeedValue(0, SpeedValue.UnitType.ms);

    /// <summary>
    /// Used as a running sum of elevation in percent; AvgElevation divides it by countValues.
    /// </summary>
    ElevationValue MyAvgElevation = new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent);

    ElevationValue MyMaxElevation = new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent);

    // heart rate

    uint MyAvgHeartRate;

    /// <summary>
    /// Sum of all RR values received; AvgHRV divides it by countValuesRR.
    /// </summary>
    uint MyAvgHRV;

    uint MyMaxHeartRate;

    uint MyMaxHRV;

    /// <summary>
    /// The 1000 start value acts as an "unset" marker that MinHeartRate reports as 0.
    /// </summary>
    uint MyMinHeartRate = 1000; // init heart rate

    /// <summary>
    /// The 10000 start value acts as an "unset" marker that MinHRV reports as 0.
    /// </summary>
    uint MyMinHRV = 10000; // init hrv

    /// <summary>
    /// Stays DateTime.MinValue until the StartTimeRecording setter or FromXML assigns it. ToXML
    /// writes it as an OLE Automation date.
    /// </summary>
    DateTime MyStarTimeRecording = DateTime.MinValue;

    /// <summary>
    /// Sum of MET values; AvgMET divides it by countValues.
    /// </summary>
    double MyAvgMET;

    /// <summary>
    /// reset all values
    /// </summary>
    public void Reset()
    {
      // Restores the same start values the field initializers use, including the 10000 and 1000
      // minimum sentinels, so one instance can be reused for the next step.
      countValues = 0;

      TimeInStep = 0;

      StartTimeOfStep = 0;

      MyEnergyConsumption_kcal = 0;

      MyDistance_m = 0;

      MyAltitudeDistance_m = 0;

      countValuesRR = 0;

      countValuesStepLength = 0;

      MyAvgElevation = new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent);

      MyAvgHeartRate = 0;

      MyAvgHRV = 0;

      MyAvgSpeed = new SpeedValue(0, SpeedValue.UnitType.ms);

      MyMaxElevation = new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent);

      MyMaxHeartRate = 0;

      MyMinHeartRate = 1000; // init heart rate

      MyMinHRV = 10000; // init hrv
      
      MyMaxHRV = 0;

      MyMaxSpeed = new SpeedValue(0, SpeedValue.UnitType.ms);

      MyStarTimeRecording = DateTime.MinValue;

      MyAvgPower = new PowerValue(0);

      MyAvgRPM = 0;

      MyAvgTorque = 0;

      MyMaxPower = new PowerValue(0);

      MyMaxRPM = 0;

      MyMaxTorque = 0;

      MyAvgMET = 0;

      MyAvgCadence = 0;

      MyAvgStepLength = 0;

      MyMinStepLength = 10000;

      MyMaxStepLength = 0;

      MyAvgCadence = 0;

      MyMinCadence = 10000;

      MyMaxCadence = 0;

      StepsInStep = 0;

      MyEnergyConsumption_kcal = 0;
    }

    /// <summary>
    /// add new values for treadmill
    /// </summary>
    public void AddValues(ElevationValue elevation, SpeedValue speed, uint heartRate, double MET, ushort[] RRs, uint cadence, ushort[] stepLengths, double distance_m, double altitudeDistance_m, double energyConsumption_kcal, int timeInStep)
    {
      // Counted once per call, whether or not the arrays hold any entries.
      countValues++;

      // Distance, energy and altitude are running totals supplied by the caller, so they are
      // overwritten instead of added.
      MyDistance_m = distance_m;

      TimeInStep = timeInStep;

      MyEnergyConsumption_kcal = energyConsumption_kcal;

      MyAltitudeDistance_m = altitudeDistance_m;

      // The cadence sum feeds AvgStepCadence, and the minimum and maximum checks below start from
      // 10000 and 0.
      MyAvgCadence += cadence;

      if (MyMinCadence > cadence)
      {
        MyMinCadence = cadence;
      }

      if (MyMaxCadence < cadence)
      {
        MyMaxCadence = cadence;
      }

      // A null array is skipped, so countValuesStepLength stays unchanged and AvgStepLength only
      // averages lengths that were actually received.
      if (stepLengths != null)
      {
        foreach (ushort m in stepLengths)
        {
          countValuesStepLength++;

          MyAvgStepLength += m;

          if (MyMinStepLength > m)
          {
            MyMinStepLength = m;
          }

          if (MyMaxStepLength < m)
          {
            MyMaxStepLength = m;
          }
        }
      }

      MyAvgMET += MET;

      // Speed is converted to m/s before it is added, so the sum and the maximum share one unit
      // whatever unit the caller used.
      MyAvgSpeed.SetValue(MyAvgSpeed.Value + speed.GetValue(SpeedValue.UnitType.ms));

      // The direction option is read again on each sample, which decides whether the larger or the
      // smaller speed is kept.
      if (OptionsManagement.GetInstance.RunningDirectionIsForward == true)
      {
        if (MyMaxSpeed.Value < speed.GetValue(SpeedValue.UnitType.ms))
        {
          MyMaxSpeed.SetValue(speed.GetValue(SpeedValue.UnitType.ms));
        }
      }
      else
      {
        if (MyMaxSpeed.Value > speed.GetValue(SpeedValue.UnitType.ms))
        {
          MyMaxSpeed.SetValue(speed.GetValue(SpeedValue.UnitType.ms));
        }
      }

      // Elevation is read in percent and added to the sum; the maximum below compares values in
      // the same unit.
      MyAvgElevation.Value += elevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);

      if (MyMaxElevation.Value < elevation.GetValue(ElevationValue.ElevationUnitEnum.Percent))
      {
        MyMaxElevation.Value = elevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
      }

      MyAvgHeartRate += heartRate;

      // RRs is iterated without a null check, so callers pass an array, which may be empty.
      foreach (ushort m in RRs)
      {
        MyAvgHRV += m;

        countValuesRR++;

        if (MyMinHRV > m)
        {
          MyMinHRV = m;
        }

        if (MyMaxHRV < m)
        {
          MyMaxHRV = m;
        }
      }

      // Heart-rate extremes are tracked per sample, separately from the RR extremes above.
      if (MyMaxHeartRate < heartRate)
      {
        MyMaxHeartRate = heartRate;
      }

      if (MyMinHeartRate > heartRate)
      {
        MyMinHeartRate = heartRate;
      }
    }




   
    #region OP200 treadmill

    /// <summary>
    /// add new values for OP200 treadmill
    /// </summary>
    public void AddValues(PowerValue power, double torque, double rpm, uint heartRate, double MET, ushort[] rrs, int timeInStep, SpeedValue speed)
    {
      // This overload never touches elevation, step lengths, energy or altitude distance, so those
      // keep their earlier values.
      countValues++;

      TimeInStep = timeInStep;

      // rpm is cut to a whole number for the cadence statistics, so 62.8 counts as 62, while
      // MyAvgRPM below keeps the full double.
      MyAvgCadence += (uint)rpm;

      if (MyMinCadence > (uint)rpm)
      {
        MyMinCadence = (uint)rpm;
      }

      if (MyMaxCadence < (uint)rpm)
      {
        MyMaxCadence = (uint)rpm;
      }

      // power
      MyAvgPower.Value += power.GetValue(PowerValue.PowerUnitEnum.W);
     
      // MET is added here just as in the other overload, so AvgMET is valid whichever overload
      // supplies the samples.
      MyAvgMET += MET;
      
      // The maximum power is compared in watts, the same unit used for the sum.
      if (MyMaxPower.Value < power.GetValue(PowerValue.PowerUnitEnum.W))
      {
        MyMaxPower.Value = power.GetValue(PowerValue.PowerUnitEnum.W);
      }

      if (MyMaxTorque < torque)
      {
        MyMaxTorque = torque;
      }

      if (MyMaxRPM < rpm)
      {
        MyMaxRPM = rpm;
      }

      //heart rate
      MyAvgHeartRate += heartRate;

      // rrs is iterated without a null check, so callers pass an array, which may be empty.
      foreach (ushort m in rrs)
      {
        countValuesRR++; // count received RR values

        MyAvgHRV += m;

        if (MyMinHRV > m)
        {
          MyMinHRV = m;
        }

        if (MyMaxHRV < m)
        {
          MyMaxHRV = m;
        }
      }

      if (MyMaxHeartRate < heartRate)
      {
        MyMaxHeartRate = heartRate;
      }

      if (MyMinHeartRate > heartRate)
      {
        MyMinHeartRate = heartRate;
      }

      // torque
      MyAvgTorque += torque;
      
      // rpm
      MyAvgRPM += rpm;

      // Distance comes from the BEControl singleton at the time of the call rather than from a
      // parameter.
      MyDistance_m = BEControl.GetInstance.GetCurrentDistance;

      // Speed is optional here. A null speed leaves the speed sum and maximum unchanged, but
      // countValues still grows, which lowers AvgSpeed.
      if (speed != null)
      {      
        MyAvgSpeed.SetValue(MyAvgSpeed.Value + speed.GetValue(SpeedValue.UnitType.ms));

        if (OptionsManagement.GetInstance.RunningDirectionIsForward == true)
        {
          if (MyMaxSpeed.Value < speed.GetValue(SpeedValue.UnitType.ms))
          {
            MyMaxSpeed.SetValue(speed.GetValue(SpeedValue.UnitType.ms));
          }
        }
        else
        {
          if (MyMaxSpeed.Value > speed.GetValue(SpeedValue.UnitType.ms))
          {
            MyMaxSpeed.SetValue(speed.GetValue(SpeedValue.UnitType.ms));
          }
        }
      }
    }

    #endregion OP200 treadmill
    
    /// <summary>
    /// Writes one SumValue element. Counters, totals and sums go into attributes, and values with
    /// units go into child elements in percent, m/s and W. Doubles are formatted with
    /// GuiHelper.ifo, and FromXML expects exactly these names.
    /// </summary>
    internal void ToXML(XmlWriter wr, int stepIndex)
    {
      wr.WriteStartElement("SumValue");

      // The caller's step index is stored with the values, and FromXML hands it back through its
      // out parameter.
      wr.WriteAttributeString("Step", "" + stepIndex);

      wr.WriteAttributeString("countValues", "" + countValues);

      wr.WriteAttributeString("TimeInStep", "" + TimeInStep);

      wr.WriteAttributeString("StartTimeOfStep", "" + StartTimeOfStep);

      wr.WriteAttributeString("EnergyConsumption_kcal", "" + MyEnergyConsumption_kcal.ToString(GuiHelper.ifo));

      wr.WriteAttributeString("Distance_m", "" + MyDistance_m.ToString(GuiHelper.ifo));

      wr.WriteAttributeString("AltitudeDistance_m", "" + MyAltitudeDistance_m.ToString(GuiHelper.ifo));

      wr.WriteAttributeString("countValuesRR", "" + countValuesRR);

      wr.WriteAttributeString("countValuesStepLength", "" + countValuesStepLength);

      wr.WriteAttributeString("AvgHeartRate", "" + MyAvgHeartRate);

      wr.WriteAttributeString("AvgHRV", "" + MyAvgHRV);

      wr.WriteAttributeString("MaxHeartRate", "" + MyMaxHeartRate);

      wr.WriteAttributeString("MinHeartRate", "" + MyMinHeartRate);

      wr.WriteAttributeString("MinHRV", "" + MyMinHRV);

      wr.WriteAttributeString("MaxHRV", "" + MyMaxHRV);

      wr.WriteAttributeString("AvgRPM", "" + MyAvgRPM.ToString(GuiHelper.ifo));

      wr.WriteAttributeString("AvgTorque", "" + MyAvgTorque.ToString(GuiHelper.ifo));

      wr.WriteAttributeString("MaxRPM", "" + MyMaxRPM.ToString(GuiHelper.ifo));

      wr.WriteAttributeString("AvgMET", "" + MyAvgMET.ToString(GuiHelper.ifo));

      wr.WriteAttributeString("MaxTorque", "" + MyMaxTorque.ToString(GuiHelper.ifo));

      wr.WriteAttributeString("AvgCadence", "" + MyAvgCadence);

      wr.WriteAttributeString("AvgStepLength", "" + MyAvgStepLength);

      wr.WriteAttributeString("MinStepLength", "" + MyMinStepLength);

      wr.WriteAttributeString("MaxStepLength", "" + MyMaxStepLength);

      wr.WriteAttributeString("MinCadence", "" + MyMinCadence);

      wr.WriteAttributeString("MaxCadence", "" + MyMaxCadence);

      wr.WriteAttributeString("StepsInStep", "" + StepsInStep);

      // These elements hold the raw sums and maxima, not the divided averages; for example,
      // AvgElevation holds the elevation sum.
      wr.WriteElementString("AvgElevation", "" + MyAvgElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString(GuiHelper.ifo));

      wr.WriteElementString("AvgSpeed", "" + MyAvgSpeed.GetValue(SpeedValue.UnitType.ms).ToString(GuiHelper.ifo));

      wr.WriteElementString("MaxElevation", "" + MyMaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString(GuiHelper.ifo));

      wr.WriteElementString("MaxSpeed", "" + MyMaxSpeed.GetValue(SpeedValue.UnitType.ms).ToString(GuiHelper.ifo));

      // The start time is written as an OLE Automation date number, and FromXML reverses it with
      // DateTime.FromOADate.
      wr.WriteElementString("StarTimeRecording", "" + MyStarTimeRecording.ToOADate().ToString(GuiHelper.ifo));

      wr.WriteElementString("AvgPower", "" + MyAvgPower.GetValue(PowerValue.PowerUnitEnum.W).ToString(GuiHelper.ifo));

      wr.WriteElementString("MaxPower", "" + MyMaxPower.GetValue(PowerValue.PowerUnitEnum.W).ToString(GuiHelper.ifo));

      wr.WriteEndElement();
    }

    /// <summary>
    /// Builds a new instance from a SumValue node written by ToXML. Every attribute and child
    /// element must be present, because the Attributes indexer and SelectSingleNode return null for
    /// a missing name and the following .Value or .InnerText then throws. Doubles are parsed with
    /// GuiHelper.ifo to match the writer.
    /// </summary>
    public static CurrentWorkoutValuesType FromXML(XmlNode n, out int stepIndex)
    {
      CurrentWorkoutValuesType o = new CurrentWorkoutValuesType();

      stepIndex = int.Parse(n.Attributes["Step"].Value);

      // Restoring the counters together with the sums keeps every average getter correct after
      // loading.
      o.countValues = int.Parse(n.Attributes["countValues"].Value);

      o.TimeInStep = int.Parse(n.Attributes["TimeInStep"].Value);

      o.StartTimeOfStep = int.Parse(n.Attributes["StartTimeOfStep"].Value);

      o.MyEnergyConsumption_kcal = double.Parse(n.Attributes["EnergyConsumption_kcal"].Value, GuiHelper.ifo);

      o.MyDistance_m = double.Parse(n.Attributes["Distance_m"].Value, GuiHelper.ifo);

      o.MyAltitudeDistance_m = double.Parse(n.Attributes["AltitudeDistance_m"].Value, GuiHelper.ifo);

      o.countValuesRR = int.Parse(n.Attributes["countValuesRR"].Value);

      o.countValuesStepLength = int.Parse(n.Attributes["countValuesStepLength"].Value);

      o.MyAvgHeartRate = uint.Parse(n.Attributes["AvgHeartRate"].Value);

      o.MyAvgHRV = uint.Parse(n.Attributes["AvgHRV"].Value);

      o.MyMaxHeartRate = uint.Parse(n.Attributes["MaxHeartRate"].Value);

      o.MyMinHeartRate = uint.Parse(n.Attributes["MinHeartRate"].Value);

      o.MyMinHRV = uint.Parse(n.Attributes["MinHRV"].Value);

      o.MyMaxHRV = uint.Parse(n.Attributes["MaxHRV"].Value);

      o.MyAvgRPM = double.Parse(n.Attributes["AvgRPM"].Value, GuiHelper.ifo);

      o.MyAvgTorque = double.Parse(n.Attributes["AvgTorque"].Value, GuiHelper.ifo);

      o.MyMaxRPM = double.Parse(n.Attributes["MaxRPM"].Value, GuiHelper.ifo);

      o.MyAvgMET = double.Parse(n.Attributes["AvgMET"].Value, GuiHelper.ifo);

      o.MyMaxTorque = double.Parse(n.Attributes["MaxTorque"].Value, GuiHelper.ifo);

      o.MyAvgCadence = uint.Parse(n.Attributes["AvgCadence"].Value);

      o.MyAvgStepLength = uint.Parse(n.Attributes["AvgStepLength"].Value);

      o.MyMinStepLength = uint.Parse(n.Attributes["MinStepLength"].Value);

      o.MyMaxStepLength = uint.Parse(n.Attributes["MaxStepLength"].Value);

      o.MyMinCadence = uint.Parse(n.Attributes["MinCadence"].Value);

      o.MyMaxCadence = uint.Parse(n.Attributes["MaxCadence"].Value);

      o.StepsInStep = uint.Parse(n.Attributes["StepsInStep"].Value);

      o.MyEnergyConsumption_kcal = double.Parse(n.Attributes["EnergyConsumption_kcal"].Value, GuiHelper.ifo);

      // Values with units are rebuilt in the same units ToXML wrote them in: percent, m/s and W.
      o.MyAvgElevation = new ElevationValue(double.Parse(n.SelectSingleNode("AvgElevation").InnerText, GuiHelper.ifo), ElevationValue.ElevationUnitEnum.Percent);
      
      o.MyMaxElevation = new ElevationValue(double.Parse(n.SelectSingleNode("MaxElevation").InnerText, GuiHelper.ifo), ElevationValue.ElevationUnitEnum.Percent);
      
      o.MyAvgSpeed = new SpeedValue(double.Parse(n.SelectSingleNode("AvgSpeed").InnerText, GuiHelper.ifo), SpeedValue.UnitType.ms);
     
      o.MyMaxSpeed = new SpeedValue(double.Parse(n.SelectSingleNode("MaxSpeed").InnerText, GuiHelper.ifo), SpeedValue.UnitType.ms);
      
      o.MyStarTimeRecording = DateTime.FromOADate(double.Parse(n.SelectSingleNode("StarTimeRecording").InnerText, GuiHelper.ifo));
      
      o.MyMaxPower = new PowerValue(double.Parse(n.SelectSingleNode("MaxPower").InnerText, GuiHelper.ifo), PowerValue.PowerUnitEnum.W);
      
      o.MyAvgPower = new PowerValue(double.Parse(n.SelectSingleNode("AvgPower").InnerText, GuiHelper.ifo), PowerValue.PowerUnitEnum.W);

      return o;
    }

    #region Public Properties
    /// <summary>
    /// Divides the speed sum by countValues. For example, samples of 2.0, 2.5 and 3.0 m/s give 7.5
    /// / 3 = 2.5 m/s.
    /// </summary>
    public SpeedValue AvgSpeed
    {
      get
      {
        if (countValues == 0)
        {
          return new SpeedValue(0, SpeedValue.UnitType.ms);
        }
        return new SpeedValue(MyAvgSpeed.Value / countValues, SpeedValue.UnitType.ms);
      }
    }
    
    /// <summary>
    /// Divides the rpm sum by countValues, so with this overload's samples it gives the mean rpm.
    /// </summary>
    public double AvgRPM
    {
      get
      {
        if (countValues == 0)
        {
          return 0;
        }
        return MyAvgRPM / countValues;
      }
    }

    /// <summary>
    /// Uses the step-length counter, not countValues. For example, lengths 700, 720 and 740 give
    /// 2160 / 3 = 720.
    /// </summary>
    public double AvgStepLength
    {
      get
      {
        if (countValuesStepLength == 0)
        {
          return 0;
        }
        else
        {
          return ((double)MyAvgStepLength)/countValuesStepLength;
        }
      }
    }

    /// <summary>
    /// Returns 0 when no samples were added, or when the 10000 sentinel is still in place because
    /// no step length has arrived yet.
    /// </summary>
    public uint MinStepLength
    {
      get
      {
        if (countValues == 0)
        {
          return 0;
        }
        else
        {
          if (MyMinStepLength == 10000)
          {
            return 0;
          }
          else
          {
            return MyMinStepLength;
          }
        }
      }
    }

    /// <summary>
    /// Returns 0 when no samples were added; otherwise it returns the largest step length, which is
    /// still 0 if none was received.
    /// </summary>
    public uint MaxStepLength
    {
      get
      {
        if (countValues == 0)
        {
          return 0;
        }
        else
        {
          return MyMaxStepLength;
        }
      }
    }

    /// <summary>
    /// Mean of the cadence sum over countValues; for OP200 samples these are truncated rpm values.
    /// </summary>
    public double AvgStepCadence
    {
      get
      {
        if (countValues == 0)
        {
          return 0;
        }
        else
        {
          return ((double)MyAvgCadence) / countValues;
        }
      }
    }

    /// <summary>
    /// Reports the 10000 start value as 0, the same as MinStepLength does.
    /// </summary>
    public uint MinStepCadence
    {
      get
      {
        if (countValues == 0)
        {
          return 0;
        }
        else
        {
          if (MyMinCadence == 10000)
          {
            return 0;
          }
          else
          {
            return MyMinCadence;
          }
        }
      }
    }

    /// <summary>
    /// Guarded by countValues like the other maxima; otherwise it returns the largest cadence
    /// added.
    /// </summary>
    public uint MaxStepCadence
    {
      get
      {
        if (countValues == 0)
        {
          return 0;
        }
        else
        {
          return MyMaxCadence;
        }
      }
    }


    #region OP200 Treadmill

    /// <summary>
    /// Torque sum divided by countValues; it stays 0 when only the first overload has been used.
    /// </summary>
    public double AvgTorque
    {
      get
      {
        if (countValues == 0)
        {
          return 0;
        }
        return MyAvgTorque / countValues;
      }
    }

    /// <summary>
    /// Returns a new PowerValue holding the watt sum divided by countValues.
    /// </summary>
    public PowerValue AvgPower
    {
      get
      {
        if (countValues == 0)
        {
          return new PowerValue(0);
        }
        else
        {
          return new PowerValue(MyAvgPower.Value / countValues);
        }
      }
    }

    /// <summary>
    /// Returns a new PowerValue instead of the internal field, so callers cannot change the stored
    /// maximum.
    /// </summary>
    public PowerValue MaxPower
    {
      get
      {
        if (countValues == 0)
        {
          return new PowerValue(0);
        }
        else
        {
          return new PowerValue(MyMaxPower.Value);
        }
      }
    }

    /// <summary>
    /// Returns 0 until a sample is added; otherwise it returns the highest torque seen.
    /// </summary>
    public double MaxTorque
    {
      get
      {
        if (countValues == 0)
        {
          return 0;
        }
        else
        {
          return MyMaxTorque;
        }
      }
    }

    /// <summary>
    /// Returns 0 until a sample is added; otherwise it returns the untruncated highest rpm.
    /// </summary>
    public double MaxRPM
    {
      get
      {
        if (countValues == 0)
        {
          return 0;
        }
        else
        {
          return MyMaxRPM;
        }
      }
    }


    #endregion OP200 Treadmill

    /// <summary>
    /// Returns a fresh SpeedValue in m/s. In the reverse direction this holds the smallest speed
    /// seen, as explained at the field.
    /// </summary>
    public SpeedValue MaxSpeed
    {
      get
      {
        if (countValues == 0)
        {
          return new SpeedValue(0, SpeedValue.UnitType.ms);
        }
        else
        {
          return new SpeedValue(MyMaxSpeed.Value, SpeedValue.UnitType.ms);
        }
      }
    }

    /// <summary>
    /// Divides the elevation sum by countValues, in percent.
    /// </summary>
    public ElevationValue AvgElevation
    {
      get
      {
        if (countValues == 0)
        {
          return new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent);
        }
        else
        {
          return new ElevationValue(MyAvgElevation.Value / countValues, ElevationValue.ElevationUnitEnum.Percent);
        }
      }
    }

    /// <summary>
    /// Returns a fresh ElevationValue built from the stored maximum.
    /// </summary>
    public ElevationValue MaxElevation
    {
      get
      {
        if (countValues == 0)
        {
          return new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent);
        }
        else
        {
          return new ElevationValue(MyMaxElevation.Value, ElevationValue.ElevationUnitEnum.Percent);
        }
      }
    }

    /// <summary>
    /// The division result is truncated toward zero. For example, a sum of 1000 over 7 samples
    /// gives 142.86, reported as 142.
    /// </summary>
    public uint AvgHeartRate
    {
      get
      {
        if (countValues == 0)
        { 
          return 0; 
        }
        else
        {
          return (uint)(((double)MyAvgHeartRate) / countValues);
        }
      }
    }

    /// <summary>
    /// Divides by countValuesRR, not countValues, so calls that brought no RR values do not lower
    /// the average.
    /// </summary>
    public uint AvgHRV
    {
      get
      {
        if (countValuesRR == 0)
        {
          return 0;
        } 
        else   
        {
          return (uint)(((double)MyAvgHRV) / countValuesRR);
        }
      }
    }

    /// <summary>
    /// Besides FromXML, this setter is the only way the start time changes from DateTime.MinValue.
    /// </summary>
    public DateTime StartTimeRecording
    {
      get
      {
        return MyStarTimeRecording;
      }
      set
      {
        MyStarTimeRecording = value;
      }
    }

    /// <summary>
    /// No countValues guard is needed because the field starts at 0, so it reads 0 before any
    /// sample.
    /// </summary>
    public uint MaxHeartRate
    {
      get
      {
        return MyMaxHeartRate;
      }
    }

    /// <summary>
    /// Turns the 1000 sentinel back into 0, so it reads 0 when no heart rate has been recorded.
    /// </summary>
    public uint MinHeartRate
    {
      get
      {
        if (MyMinHeartRate == 1000)
        {
          return 0;
        }
        else
        {
          return MyMinHeartRate;
        }
      }
    }

    /// <summary>
    /// Starts at 0, so it reads 0 until an RR value arrives.
    /// </summary>
    public uint MaxHRV
    {
      get
      {
        return MyMaxHRV;
      }
    }

    /// <summary>
    /// Turns the 10000 sentinel back into 0, so it reads 0 when no RR value has been received.
    /// </summary>
    public uint MinHRV
    {
      get
      {
        if (MyMinHRV == 10000)
        {
          return 0;
        }
        else
        {
          return MyMinHRV;
        }
      }
    }

    /// <summary>
    /// Divides the MET sum by countValues; both overloads add to it.
    /// </summary>
    public double AvgMET
    {
      get
      {
        if (countValues == 0)
        {
          return 0;
        }
        else
        {
          return MyAvgMET / countValues;
        }
      }
    }
    #endregion Public Properties
  }
}
