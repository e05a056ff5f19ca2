using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Class for running countdowns on the machine.
    /// </summary>
    public class LogicCountdown
    {
        /// <summary>
        /// Event when one of the cowntdown-buttons (ok, abort or freeze) is pressed.
        /// </summary>
        public static event EventHandler<CountdownButtonPressedEventArgs> ButtonPressed;

        /// <summary>
        /// Raise the ButtonPressed-event.
        /// </summary>
        public static void FireButtonPressed(uint id, byte button)
        {
            // Static event with a null sender, so handlers must identify the countdown by the ID
            // in the event args.
            ButtonPressed?.Invoke(null, new CountdownButtonPressedEventArgs(id, button));
        }

        /// <summary>
        /// Next id for creating a new countdown.
        /// </summary>
        static uint CurrentID = 0;

        /// <summary>
        /// Lock for updating CountdownID
        /// </summary>
        static object LockMe = new object();

        /// <summary>
        /// A dictionary of existing countdowns.
        /// </summary>
        static Dictionary<uint, LogicCountdown> MyCountdowns = new Dictionary<uint, LogicCountdown>();

        /// <summary>
        /// Raised when a countdown changes. If a countdown winds down to 0, 
        /// or was aborted or OK'ed, the countdown is removed. 
        /// </summary>
        public static event EventHandler<CountdownInfoEventArgs> CountdownChanged;

        /// <summary>
        /// EventArgs for the CountdownChanged event.
        /// </summary>
        public class CountdownInfoEventArgs : EventArgs
        {
            /// <summary>
            /// The values of the countdown.
            /// </summary>
            public LogicCountdown ActCountdown;
            public CountdownInfoEventArgs(LogicCountdown lc)
            {
                ActCountdown = lc;
            }
        }

        /// <summary>
        /// The type of the countdown.
        /// </summary>
        public enum CountdownType
        {
            /// <summary>
            /// A new step is active in 3, 2, 1 seconds. 
            /// </summary>
            NewStepIn = 0,
            /// <summary>
            /// New speed is active in 3, 2, 1 seconds. 
            /// </summary>
            NewSpeed = 1,
            /// <summary>
            /// New Elevation is active in 3, 2, 1 seconds. 
            /// </summary>
            NewElevation = 2,
            /// <summary>
            /// Cooldown needed in 3, 2, 1 seconds. 
            /// </summary>
            CooldownIn = 3,
            /// <summary>
            /// New Torque is active in 3, 2, 1 seconds. 
            /// </summary>
            NewTorque = 4,
            /// <summary>
            /// New rpm is active in 3, 2, 1 seconds. 
            /// </summary>
            NewRPM = 5,
            /// <summary>
            /// New gear is active in 3, 2, 1 seconds. 
            /// </summary>
            NewGear = 6,
            /// <summary>
            /// New power is active in 3, 2, 1 seconds. 
            /// </summary>
            NewPower = 7,
            /// <summary>
            /// Start ergometer in 3, 2, 1 seconds. 
            /// </summary>
            StartIn = 8,
        }

        /// <summary>
        /// GUI should know what handrails to hold during the countdown.
        /// </summary>
        public enum HoldHandRailsEnum
        {
            /// <summary>
            /// No handrails
            /// </summary>
            None = 0,
            /// <summary>
            /// Both handgrails
            /// </summary>
            Start = 1,
            /// <summary>
            /// One handgrail
            /// </summary>
            End = 2
        }

        /// <summary>
        /// Is RemoteMSR
        /// </summary>
        public bool IsRemote;

        /// <summary>
        /// ID of this countdown.
        /// </summary>
        public uint ID;

        /// <summary>
        /// HOld handrails during the countdown
        /// </summary>
        public HoldHandRailsEnum HoldHandRails;

        /// <summary>
        /// GUI should sort countdowns. Lower numbers are displayed at the left.
        /// </summary>
        byte Priority;

        /// <summary>
        /// First header.
        /// </summary>
        public string Header1;

        /// <summary>
        /// Second header
        /// </summary>
        public string Header2;

        /// <summary>
        /// Time left to countdown (when 0, the countdown is completed and can be removed from the GUI)
        /// </summary>
        int MyCountdownSecs;
        public int CountdownSecs
        {
            get
            {
                return MyCountdownSecs;
            }
            set
            {
                MyCountdownSecs = value;
                // Raised on every assignment, even with an unchanged value and while a constructor
                // or SetValues is still filling in fields, so listeners may see later fields at
                // their old values.
                CountdownChanged?.Invoke(this, new CountdownInfoEventArgs(this));
            }
        }

        /// <summary>
        /// Unit for displaying Countdown seconds.
        /// </summary>
        public string CountdownUnit;

        /// <summary>
        /// New speed
        /// </summary>
        public SpeedValue Speed;

        /// <summary>
        /// New accel
        /// </summary>
        public AccelerationValue Accel;

        /// <summary>
        /// New elevation
        /// </summary>
        public ElevationValue Elevation;

        /// <summary>
        /// Display OK button.
        /// </summary>
        public bool ShowOk;

        /// <summary>
        /// New Power
        /// </summary>
        public PowerValue PowerValue;

        /// <summary>
        /// New Torque
        /// </summary>
        public double? TorqueValue;

        /// <summary>
        /// New Revolutions or Gear.
        /// </summary>
        public int? GearOrRevValue;

        /// <summary>
        /// Display abort button.
        /// </summary>
        public bool ShowAbort;

        /// <summary>
        /// Unit of target
        /// </summary>
        public string OpTargetUnit;

        /// <summary>
        /// Display freeze button.
        /// </summary>
        public bool ShowFreeze;

        public bool ShowSeconds;

        /// <summary>
        /// The type of this countdown.
        /// </summary>
        public CountdownType MyCountdownType;


        /// <summary>
        /// Creates a new countdown from string received via xdop.
        /// </summary>
        public static void FromXDOPString(string xdop)
        {
            // A fresh instance is used until a cID line names a known countdown, which is then
            // updated in place. Lines before cID go into the fresh instance and are dropped in
            // that case, which is why GetXDOPString writes cID first.
            LogicCountdown lc = new LogicCountdown();
            // Used by cACV, so cACT must come before it; without a cACT line the unit stays Exact.
            AccelerationValue.AccelerationUnitEnum accUnit = AccelerationValue.AccelerationUnitEnum.Exact;
            // Held back and applied after the loop so CountdownChanged fires once, with all fields
            // set.
            int countdownSecs = 0;

            // The trailing CR LF yields an empty last line, which matches no key. Unknown keys are
            // ignored. A key that needs a number or flag but has no value throws.
            foreach (string s in xdop.Split(new string[] { "\r\n" }, StringSplitOptions.None))
            {
                string[] sp = s.Split(';');
                if (sp[0] == "cID")
                {
                    uint id = uint.Parse(sp[1]);
                    // For a known id, fields whose lines are absent keep their previous values, so
                    // a null value the writer leaves out does not clear an old one.
                    if (MyCountdowns.ContainsKey(id))
                        lc = MyCountdowns[id];
                    lc.ID = uint.Parse(sp[1]);
                }
                if (sp[0] == "cCT")
                    lc.MyCountdownType = (CountdownType)Enum.Parse(typeof(CountdownType), sp[1]);
                if (sp[0] == "cHR")
                    lc.HoldHandRails = (HoldHandRailsEnum)Enum.Parse(typeof(HoldHandRailsEnum), sp[1]);
                // The line's presence alone sets the flag. GetXDOPString always writes this line,
                // so every parsed countdown ends up remote.
                if (sp[0] == "cIR")
                    lc.IsRemote = true;
                if (sp[0] == "cDV")
                    lc.PowerValue = new PowerValue(double.Parse(sp[1], GuiHelper.ifo));
                if (sp[0] == "cBV")
                    lc.TorqueValue = double.Parse(sp[1], GuiHelper.ifo);
                if (sp[0] == "cIV")
                    lc.GearOrRevValue = int.Parse(sp[1], GuiHelper.ifo);
                if (sp[0] == "cOTU")
                    lc.OpTargetUnit = sp.Length > 1 ? sp[1] : "";
                // Values above 255 wrap in the byte cast, e.g. 300 becomes 44.
                if (sp[0] == "cPri")
                    lc.Priority = (byte)int.Parse(sp[1]);
                if (sp[0] == "cH1")
                    lc.Header1 = sp.Length > 1 ? sp[1] : "";
                if (sp[0] == "cH2")
                    lc.Header2 = sp.Length > 1 ? sp[1] : "";
                if (sp[0] == "cCS")
                    countdownSecs = int.Parse(sp[1]);
                if (sp[0] == "cDU")
                    lc.CountdownUnit = sp.Length > 1 ? sp[1] : "";
                // Speed travels in m/s, the unit GetXDOPString writes.
                if (sp[0] == "cSP")
                    lc.Speed = new SpeedValue(double.Parse(sp[1], GuiHelper.ifo), SpeedValue.UnitType.ms);
                if (sp[0] == "cACT")
                    accUnit = (AccelerationValue.AccelerationUnitEnum)Enum.Parse(typeof(AccelerationValue.AccelerationUnitEnum), sp[1]);
                if (sp[0] == "cACV")
                    lc.Accel = new AccelerationValue(double.Parse(sp[1], GuiHelper.ifo), accUnit);
                if (sp[0] == "cEL")
                    lc.Elevation = new ElevationValue(double.Parse(sp[1], GuiHelper.ifo));
                if (sp[0] == "cSO")
                    lc.ShowOk = bool.Parse(sp[1]);
                if (sp[0] == "cSA")
                    lc.ShowAbort = bool.Parse(sp[1]);
                if (sp[0] == "cSF")
                    lc.ShowFreeze = bool.Parse(sp[1]);
                if (sp[0] == "cSS")
                    lc.ShowSeconds = bool.Parse(sp[1]);
            }

            // A text without a cID line is stored under ID 0, which is below the first ID that
            // NextID returns.
            if (!MyCountdowns.ContainsKey(lc.ID))
            {
                MyCountdowns.Add(lc.ID, lc);
            }

            // This assignment raises CountdownChanged for new and updated countdowns alike.
            lc.CountdownSecs = countdownSecs;
        }

        public event EventHandler ActView;

        /// <summary>
        /// Used by FromXDOPString. It draws no ID from NextID and raises no event; the ID comes
        /// from the cID line.
        /// </summary>
        public LogicCountdown ()
        {
            PowerValue = null;
            TorqueValue = null;
            GearOrRevValue = null;
            Speed = null;
            Accel = null;
            Elevation = null;
            OpTargetUnit = null;
        }
        public LogicCountdown(CountdownType type, bool isRemote, byte prio, string header1, string header2, int countdownSecs, string countdownUnit, SpeedValue speed = null, AccelerationValue accel = null, ElevationValue elevation = null, PowerValue powerValue = null, double? torqueValue = null, int? GearRevValue = null, string opTargetUnit = "", bool showOk = true, bool showAbort = true, bool showFreeze = false, bool showSeconds = true, HoldHandRailsEnum holdHandRails = HoldHandRailsEnum.None)
        {
            HoldHandRails = holdHandRails;
            // StartIn always requests the start handrail hint, overriding the argument.
            if (type == CountdownType.StartIn)
            {
                HoldHandRails = HoldHandRailsEnum.Start;
            }

            // Local countdowns take their ID from NextID. The constructor does not add them to
            // MyCountdowns.
            ID = NextID;
            MyCountdownType = type;
            IsRemote = isRemote;
            PowerValue = powerValue;
            TorqueValue = torqueValue;
            GearOrRevValue = GearRevValue;
            OpTargetUnit = opTargetUnit;
            Priority = prio;
            Header1 = header1;
            Header2 = header2;
            // Raises CountdownChanged before the fields below are assigned.
            CountdownSecs = countdownSecs;
            CountdownUnit = countdownUnit;
            Speed = speed;
            Accel = accel;
            // An acceleration above the configured maximum is replaced by that maximum.
            if(Accel != null && Accel > OptionsManagement.GetInstance.MaxAcceleration)
            {
                Accel = OptionsManagement.GetInstance.MaxAcceleration.Copy();
            }
            Elevation = elevation;
            ShowOk = showOk;
            ShowAbort = showAbort;
            ShowFreeze = showFreeze;
            ShowSeconds = showSeconds;

            // A second raise, now with all fields set, happens only when the MSR interface is not
            // an MSRRemote.
            if (!(MSRInterface.GetInstance is MSRRemote))
            {
                //Mcountdown-gui
                CountdownChanged?.Invoke(this, new CountdownInfoEventArgs(this));
            }
        }


        /// <summary>
        /// Returns the values of the countdown as xdop string.
        /// </summary>
        public string GetXDOPString()
        {
            string ret = "";
            // Each field is one "key;value" line ending in CR LF. cID comes first so
            // FromXDOPString can pick the target countdown before reading other values. Optional
            // values that are null are left out.
            ret = ret + "cID;" + ID.ToString() + "\r\n";
            ret = ret + "cCT;" + MyCountdownType.ToString() + "\r\n";
            ret = ret + "cIR;" + IsRemote.ToString() + "\r\n";
            ret = ret + (PowerValue != null ? "cDV;" + PowerValue.Value.ToString(GuiHelper.ifo) + "\r\n" : "");
            ret = ret + (TorqueValue != null ? "cBV;" + ((double)TorqueValue).ToString(GuiHelper.ifo) + "\r\n" : "");
            ret = ret + (GearOrRevValue != null ? "cIV;" + (GearOrRevValue) + "\r\n" : "");
            ret = ret + (OpTargetUnit != null ? "cOTU;" + OpTargetUnit + "\r\n" : "");
            ret = ret + "cPri;" + Priority.ToString() + "\r\n";
            // The reader cuts texts at the first ';', and a CR LF inside a text would start a new
            // line.
            ret = ret + "cH1;" + Header1 + "\r\n";
            ret = ret + "cH2;" + Header2 + "\r\n";
            ret = ret + "cHR;" + HoldHandRails.ToString() + "\r\n";
            ret = ret + "cDU;" + CountdownUnit + "\r\n";
            // N4 rounds to four decimals, e.g. 2.77777 m/s is sent as 2.7778.
            ret = ret + (Speed != null ? "cSP;" + Speed.GetValue(SpeedValue.UnitType.ms).ToString("N4", GuiHelper.ifo) + "\r\n" : "");
            // cACT precedes cACV because the reader needs the unit before the value.
            ret = ret + (Accel != null ? "cACT;" + Accel.AccelerationType.ToString() + "\r\n" : "");
            ret = ret + (Accel != null ? "cACV;" + Accel.GetValue(Accel.AccelerationType).ToString("N4", GuiHelper.ifo) +"\r\n" : "");
            ret = ret + (Elevation != null ? "cEL;" + Elevation.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString("N4", GuiHelper.ifo) + "\r\n" : "");
            ret = ret + "cSO;" + ShowOk.ToString() + "\r\n";
            ret = ret + "cSA;" + ShowAbort.ToString() + "\r\n";
            ret = ret + "cSF;" + ShowFreeze.ToString() + "\r\n";
            ret = ret + "cSS;" + ShowSeconds.ToString() + "\r\n";
            // Written last, although the reader applies it after all other lines anyway.
            ret = ret + "cCS;" + CountdownSecs.ToString() + "\r\n";
            return ret;
        }

        /// <summary>
        /// Updates the values of the countdown by string received from xdop.
        /// </summary>
        public void SetValues (CountdownType type, bool isRemote, byte prio, string header1, string header2, int countdownSecs, string countdownUnit, SpeedValue speed, AccelerationValue accel, ElevationValue elevation, PowerValue powerValue, double? torqueValue, int? intValue, string opTargetUnit, bool showOk, bool showAbort, bool showFreeze, bool showSeconds, HoldHandRailsEnum showHoldHandRails)
        {
            // The ID is kept, so the ID after SetValues is the same as the one before.
            // Unlike the constructor, SetValues does not force the start handrail hint for
            // StartIn.
            HoldHandRails = showHoldHandRails;
            MyCountdownType = type;
            IsRemote = isRemote;
            PowerValue = powerValue;
            TorqueValue = torqueValue;
            GearOrRevValue = intValue;
            OpTargetUnit = opTargetUnit;
            ShowSeconds = showSeconds;
            Priority = prio;
            Header1 = header1;
            Header2 = header2;
            // Raises CountdownChanged while the fields below still hold their previous values.
            CountdownSecs = countdownSecs;
            CountdownUnit = countdownUnit;
            Speed = speed;
            Accel = accel;
            if (Accel != null && Accel > OptionsManagement.GetInstance.MaxAcceleration)
            {
                Accel = OptionsManagement.GetInstance.MaxAcceleration.Copy();
            }
            Elevation = elevation;
            ShowOk = showOk;
            ShowAbort = showAbort;
            ShowFreeze = showFreeze;

            // This full update is raised only when IsParaControl(false) is false. The raise from
            // CountdownSecs above happens regardless.
            if (!OptionsManagement.GetInstance.IsParaControl(false))
            {
                CountdownChanged?.Invoke(this, new CountdownInfoEventArgs(this));
            }
        }

        /// <summary>
        /// Button pressed
        /// </summary>
        public void ButtonPress(eButton b)
        {

        }

        /// <summary>
        /// Send Changse to mcu-screen.
        /// </summary>
        public void SendChanges ()
        {
            CountdownChanged?.Invoke(this, new CountdownInfoEventArgs(this));
        }

        /// <summary>
        /// Actualisation of the count seconds of the countdowns.
        /// </summary>
        /// <param name="coundownSecs"></param>
        public void ActTime(int coundownSecs)
        {
            // Raises CountdownChanged through the setter, then ActView for this instance's own
            // listeners.
            CountdownSecs = coundownSecs;
            ActView?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Countdown ready, not needed any longerT
        /// </summary>
        public void Done()
        {
            // The setter already raises CountdownChanged with 0, so listeners get the event twice.
            CountdownSecs = 0;
            CountdownChanged?.Invoke(this, new CountdownInfoEventArgs(this));
        }
        /// <summary>
        /// Button enum.
        /// </summary>
        public enum eButton
        {
            OK = 0,
            Freeze = 1,
            Abort = 2,
        }

        /// <summary>
        /// Get next CountdownID.
        /// </summary>
        public static uint NextID
        {
            get
            {
                // The lock keeps concurrent callers from getting the same ID. The increment comes
                // first, so the first ID is 1.
                lock (LockMe)
                {
                    CurrentID++;
                    return CurrentID;
                }
            }
        }

    }
}
