/*
 * Holds one workout sample, either the general fields or the bicycle-ergometer fields, and
 * converts it to and from text made of "key;value" lines. GetParaControlString writes a "tp" line
 * taken from OptionsManagement.IsBicycleErgometer, then the common fields, then the ergometer
 * fields only in ergometer mode, then the Borg rating if one is set, and finally the RR and
 * step-length arrays as runs of four-digit groups. FromParaControl reads such text back: the
 * "tp;1" prefix picks which constructor supplies the defaults, and each recognised line then
 * overwrites its field. Numbers are written and read with GuiHelper.ifo, so both sides format them
 * the same way.
 */
using System;
using System.Linq;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.GUI.Common;

namespace MCU_VI.Logic.Recording
{
  public class WorkoutRecord
  {
    /// <summary>
    /// Both arrays are written as concatenated four-character groups, one group per element, and
    /// parsed back in groups of four.
    /// </summary>
    public ushort[] StepLengths, RRIntervals;
    public uint Steps, Cadence, HeartRate;
    public DistanceValue Distance;
    public ElevationValue ElevationGrade;
    public SpeedValue Speed;
    public double MET;
    public EnergyValue EnergyConsumption;
    /// <summary>
    /// RPMDisplayTarget and Time_1_10s use -1 when no value was supplied.
    /// </summary>
    public int Time, RPMDisplayTarget = -1, Time_1_10s;
    public double? Power, BE_Torque, BE_RPM;
    public RatingValue Borg;
    public PowerValue BE_Power;
    public int ProfileStepIndex, TimeInStep;

    /// <summary>
    /// Builds a sample without ergometer data: BE_Power, BE_RPM and BE_Torque start null, and
    /// RPMDisplayTarget is -1.
    /// </summary>
    public WorkoutRecord (int time, DistanceValue distance, ElevationValue elevationGrade, SpeedValue speed, uint heartRate, ushort[] rrIntervals, double met, 
      EnergyValue energyConsumption, double power, uint steps, uint cadence, ushort[] stepLengths, int profileStepIndex, int timeInStep, 
      RatingValue borg = null, int time_1_10s = -1)
    {
      this.Time_1_10s = time_1_10s;
      this.RPMDisplayTarget = -1;
      this.Borg = borg;
      this.StepLengths = stepLengths;
      this.Cadence = cadence;
      this.Steps = steps;
      this.Time = time;
      this.TimeInStep = timeInStep;
      Distance = distance;
      ElevationGrade = elevationGrade;
      Speed = speed;
      HeartRate = heartRate;
      MET = met;
      EnergyConsumption = energyConsumption;
      Power = power;
      RRIntervals = rrIntervals;
      BE_Power = null;
      BE_RPM = null;
      BE_Torque = null;
      ProfileStepIndex = profileStepIndex;
    }

    public static WorkoutRecord FromParaControl(string ts, bool addBorgToCurrent)
    {
      // Text starting with "tp;1" gets the ergometer constructor (the PowerValue cast selects it),
      // with zero torque and rpm and an empty RR array; any other text gets the 16-argument
      // constructor with an empty step-length array.
      WorkoutRecord record = ts.StartsWith("tp;1")
        ? new WorkoutRecord(0, (PowerValue)null, 0, 0, 0, new ushort[0], 0, null, null, 0, null, null, -1, -1)
        : new WorkoutRecord(0, null, null, null, 0, null, 0, null, 0, 0, 0, new ushort[0], 0, 0, null, -1);

      // Uses CRLF as the separator if it appears anywhere in the text, otherwise LF, so text
      // written by GetParaControlString splits correctly.
      var lineBreak = "\r\n";
      if(!ts.Contains(lineBreak)) lineBreak = "\n";

      foreach(var line in ts.Split(new[] { lineBreak }, StringSplitOptions.None))
      {
        // The key is the text before the first ';'. The "tp" line and any unknown key match no
        // branch and are ignored.
        var parts = line.Split(';');
        if(parts[0] == "bP") record.BE_Power = new PowerValue(double.Parse(parts[1], GuiHelper.ifo));
        else if(parts[0] == "bT") record.BE_Torque = double.Parse(parts[1], GuiHelper.ifo);
        else if(parts[0] == "bRPM") record.BE_RPM = double.Parse(parts[1], GuiHelper.ifo);
        else if(parts[0] == "wST") record.Steps = uint.Parse(parts[1]);
        else if(parts[0] == "wCa") record.Cadence = uint.Parse(parts[1]);
        else if(parts[0] == "wD") record.Distance = new DistanceValue(float.Parse(parts[1], GuiHelper.ifo));
        else if(parts[0] == "wB")
        {
          // The value has the form "scale,point": the first character is the scale and everything
          // from index 2 is the point. For example, "3,14" gives scale 3 and point 14.
          record.Borg = new RatingValue(
            (RatingScale.Scale)int.Parse(parts[1].Substring(0, 1)),
            int.Parse(parts[1].Substring(2)));
          // Takes record.Time as it stands at this moment, so it only has the parsed time if the
          // "wT" line came earlier. GetParaControlString writes "wT" before "wB".
          record.Borg.Time = record.Time;
          if(addBorgToCurrent)
          {
            RatingScale.Instance.AddPC6Point(record.Borg, true);
          }
        }
        else if(parts[0] == "wEC") record.EnergyConsumption = new EnergyValue(float.Parse(parts[1], GuiHelper.ifo));
        else if(parts[0] == "wEG") record.ElevationGrade = new ElevationValue(float.Parse(parts[1], GuiHelper.ifo));
        else if(parts[0] == "wHR") record.HeartRate = uint.Parse(parts[1]);
        else if(parts[0] == "wME") record.MET = double.Parse(parts[1], GuiHelper.ifo);
        else if(parts[0] == "wP") record.Power = double.Parse(parts[1], GuiHelper.ifo);
        else if(parts[0] == "wS") record.Speed = new SpeedValue(double.Parse(parts[1], GuiHelper.ifo), SpeedValue.UnitType.ms);
        else if(parts[0] == "wT") record.Time = int.Parse(parts[1]);
        else if(parts[0] == "wTf") record.Time_1_10s = int.Parse(parts[1]);
        else if(parts[0] == "wRP") record.RPMDisplayTarget = int.Parse(parts[1]);
        else if(parts[0] == "wI") record.ProfileStepIndex = int.Parse(parts[1]);
        else if(parts[0] == "wTI") record.TimeInStep = int.Parse(parts[1]);
        else if(parts[0] == "wRR")
        {
          // Integer division drops trailing characters that do not form a full group of four. For
          // example, "08120795" gives [812, 795].
          var rrLen = parts[1].Length / 4;
          var rr = new ushort[rrLen];
          for(int i = 0; i < rrLen; i++)
          {
            rr[i] = ushort.Parse(parts[1].Substring(i * 4, 4));
          }
          record.RRIntervals = rr;
        }
        else if(parts[0] == "wSL")
        {
          var slLen = parts[1].Length / 4;
          var sl = new ushort[slLen];
          for(int i = 0; i < slLen; i++)
          {
            sl[i] = ushort.Parse(parts[1].Substring(i * 4, 4));
          }
          record.StepLengths = sl;
        }
      }
      return record;
    }

    public string GetParaControlString()
    {
      var record = "";
      // The "tp" value records which constructor FromParaControl should use when it reads this
      // text back.
      record += "tp;" + (OptionsManagement.IsBicycleErgometer ? "1" : "0") + "\r\n";
      // Distance, elevation grade, power and speed are written as "0" when missing. Distance is
      // written in metres, grade in percent, energy in kcal and speed in m/s.
      record += "wD;" + (this.Distance == null ? "0": this.Distance.GetValue(DistanceValue.DistanceUnitEnum.m).ToString(GuiHelper.ifo))
        + "\r\nwEG;" + (this.ElevationGrade == null ? "0" : this.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString(GuiHelper.ifo))
        + "\r\nwEC;" + this.EnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kcal).ToString(GuiHelper.ifo)
        + "\r\nwHR;" + this.HeartRate.ToString()
        + "\r\nwME;" + this.MET.ToString(GuiHelper.ifo)
        + "\r\nwST;" + this.Steps.ToString()
        + "\r\nwI;" + this.ProfileStepIndex.ToString()
        + "\r\nwTI;" + this.TimeInStep.ToString()
        + "\r\nwRP;" + this.RPMDisplayTarget.ToString()
        + "\r\nwCa;" + this.Cadence.ToString()
        + "\r\nwP;" + (this.Power == null ? "0" : this.Power.Value.ToString(GuiHelper.ifo))
        + "\r\nwS;" + (this.Speed == null ? "0" : this.Speed.GetValue(SpeedValue.UnitType.ms).ToString(GuiHelper.ifo))
        + "\r\nwT;" + Time.ToString()
        + "\r\nwTf;" + Time_1_10s.ToString()
        + "\r\n";
      if(OptionsManagement.IsBicycleErgometer)
      {
        // Ergometer power is formatted with "N4", four decimal places. Torque and rpm use the
        // default numeric format.
        record += "bP;" + this.BE_Power.GetValue(PowerValue.PowerUnitEnum.W).ToString("N4", GuiHelper.ifo) + "\r\n"
          + "bT;" + this.BE_Torque.Value.ToString(GuiHelper.ifo) + "\r\n"
          + "bRPM;" + this.BE_RPM.Value.ToString(GuiHelper.ifo) + "\r\n";
      }
      if(Borg != null)
      {
        // Writes the scale and point separated by a comma, the layout FromParaControl splits on.
        // This assumes the scale number is a single digit.
        record += "wB;" + ((int)Borg.Scale).ToString()
          + "," + Borg.Point.ToString() + "\r\n";
      }
      // The "wRR" line is always written. With no intervals its value is empty, and reading that
      // back gives an empty array.
      record += "wRR;";
      if(this.RRIntervals != null)
      {
        foreach(ushort rr in RRIntervals)
        {
          // Each interval is zero-padded to four digits. For example, 812 becomes "0812".
          record += rr.ToString("0000");
        }
      }
      record += "\r\n";
      record += "wSL;";
      if(this.StepLengths != null)
      {
        foreach(ushort sl in StepLengths)
        {
          record += sl.ToString("0000");
        }
        record += "\r\n";
      }
      return record;
    }

    /// <summary>
    /// Builds an ergometer sample: the power argument goes to BE_Power, while Power and
    /// ElevationGrade are left null. Torque and rpm are stored in the nullable BE fields.
    /// </summary>
    public WorkoutRecord(int time, PowerValue power, double torque, double rpm, uint heartRate, ushort[] rrIntervals, double met,
      EnergyValue energyConsumption, DistanceValue distance, int profileStepIndex, SpeedValue speed, 
      RatingValue borg = null, int time_1_10s = -1, int rpmDisplayTarget = -1)
    {
      this.RPMDisplayTarget = rpmDisplayTarget;
      this.Time_1_10s = time_1_10s;
      Speed = speed;
      Borg = borg;
      Time = time;
      Distance = distance;
      ElevationGrade = null;
      HeartRate = heartRate;
      MET = met;
      EnergyConsumption = energyConsumption;
      this.Power = null;
      RRIntervals = rrIntervals;
      BE_Power = power;
      this.BE_RPM = rpm;
      ProfileStepIndex = profileStepIndex;
      BE_Torque = torque;
    }
  }


}
