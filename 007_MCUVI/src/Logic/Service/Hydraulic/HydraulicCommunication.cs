/*
 * Talks to the hydraulic lift PLC through a shared ISPSCommunication connection, exposed as a
 * lazily created singleton. GetData reads an 88-byte block, puts the known big-endian fields into
 * host order, decodes grade, target and speed, and fills every configured HydraulicOption from its
 * byte/bit address. SetGrade, SetAccerlation, SetKeepAlive and WriteOption write values back at
 * fixed offsets. Open must succeed before any read or write. Every PLC access is serialized by
 * LockSendAndReceive, and a connection failure calls Close. HoldGrade uses the last values GetData
 * read to re-send a grade; it runs whenever the active MSR instance reports an emergency stop
 * change.
 */
using log4net;
using log4net.Appender;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.MCU5;
using System;
using static System.BitConverter;

namespace MCU_VI.Logic.Service.Hydraulic
{
    class HydraulicCommunication : IHydraulicCommunication
    {
        /// <summary>
        /// Serializes all reads and writes on the shared connection. HoldGrade calls SetGrade while
        /// holding it; this works because C# lock is reentrant on the same thread.
        /// </summary>
        private object LockSendAndReceive = new object();

        /// <summary>
        /// Last raw PLC block. Its 88 bytes match the length GetData requests, and every offset
        /// decoded below indexes into it.
        /// </summary>
        internal byte[] CurrentDataBytes = new byte[88];

        /// <summary>
        /// Null until Open succeeds and again after Close. Any read or write while it is null
        /// throws, and that is handled as a connection error.
        /// </summary>
        private ISPSCommunication MyCommunication;
        /// <summary>
        /// null = not configured
        /// True = connected up
        /// False = Disconnected down
        /// </summary>
        private Nullable<bool> MyFeedBackLine ;

        /// <summary>
        /// Typed as the interface, so it may hold a HydraulicSimu instead of this class.
        /// </summary>
        private static IHydraulicCommunication MyInstance = null;
        private static object Lockme = new Object();
        /// <summary>
        /// The lock ensures only one instance is ever created, even when the first access comes
        /// from several threads. While the MSR is simulated the lift is simulated too.
        /// </summary>
        public static IHydraulicCommunication Instance
        {
            get
            {
                lock(Lockme)
                {
                    if (MyInstance == null)
                        MyInstance = HydraulicManagement.SimulationOnly ? new HydraulicSimu() : new HydraulicCommunication();
                }
                return MyInstance;
            }
        }
        public bool TreadmillActive;
        public event EventHandler<HydraulicEventArgs> HydraulicValuesChanged;


        /// <summary>
        /// Private so that instances come only from Instance.
        /// </summary>
        private HydraulicCommunication()
        {
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // The handler is called once by hand, with no old instance, so the MSR instance that
            // is already current gets the emergency-stop subscription too.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
        }

        /// <summary>
        /// Moves the emergency-stop subscription from the old MSR instance to the new one. This
        /// keeps only one instance feeding HoldGrade.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.EmergencyStopChanged -= GetInstance_EmergencyStopChanged;
            }
            e.NewInstance.EmergencyStopChanged += GetInstance_EmergencyStopChanged;
        }

        /// <summary>
        /// Last acceleration sent, in grade per second. HoldGrade reuses it as the step size and as
        /// the speed it sends again.
        /// </summary>
        private double ActualAcceleration_GradePerSecond;

        private MCU_VI.Logic.BaseUnits.ElevationSpeed DefaultAcceleration = new ElevationSpeed (0.15) ;

        /// <summary>
        /// -100 or +100 done automatically
        /// </summary>
        /// <param name="newacceleration"></param>
        public void SetAccerlation(int newacceleration)
        {
            // newacceleration is in thousandths of a grade per second. Passing 0 gives
            // (int)(0.15*1000) = 150, which is also stored as 0.15 for HoldGrade.
            lock (LockSendAndReceive)
            {
                if (newacceleration == 0)
                    newacceleration = (int)(DefaultAcceleration.SpeedinGpS*1000.0);

                ActualAcceleration_GradePerSecond = newacceleration / 1000.0;

                bool Ret = false;


                try
                {
                    // Sends the value as a 16-bit short at offset 2, the same word SetGrade uses
                    // for speed.
                    Ret = MyCommunication.WriteShort(2, (short)newacceleration);
                }
                catch (Exception ex)
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error, "", -1, true);
                    Close();
                }

                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic set accel: " + newacceleration.ToString ());
            }
        }

        /// <summary>
        /// Opening again is a no-op that returns true. A failed open clears the connection so that
        /// a later call tries again.
        /// </summary>
        public Boolean Open(string ip)
        {
            if (MyCommunication == null)
            {
                MyCommunication = PLCCom.Instance;
                if (MyCommunication.Open(ip))
                    return true;
                MyCommunication = null;
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// After Close, every write throws until Open is called again.
        /// </summary>
        public void Close()
        {
            if (MyCommunication != null)
                MyCommunication.Close();

            MyCommunication = null;
        }

        /// <summary>
        /// Updated by each successful GetData. HoldGrade works from these, so it uses the last
        /// values read, not live ones.
        /// </summary>
        private MCU_VI.Logic.BaseUnits.ElevationValue LatestGradeRead= new BaseUnits.ElevationValue(0 );
        private MCU_VI.Logic.BaseUnits.ElevationValue LatestTargetGradeRead = new BaseUnits.ElevationValue(0);

        Int32 ConvertToInt(byte[] b, byte position)
        {
            return (b[position] *256 + b[position + 1]);
        }

        public bool HydraulicIsActivePositioning
        {
            get { return MyHydraulicIsActivePositioning; }
            set { MyHydraulicIsActivePositioning = value; }
        }
        private bool MyHydraulicIsActivePositioning;

        /// <summary>
        /// The out values are zeroed first, so a false return still gives defined results. Passing
        /// existingdata decodes a block the caller supplies instead of reading the PLC.
        /// </summary>
        public bool GetData(out ElevatorStateEnum elevatorState, out double actualElevation, out double targetElevation, out double elevationSpeed, out Int32 countErrorsActive, byte[] existingdata = null)
        {
            countErrorsActive = 0;
            elevatorState = ElevatorStateEnum.STOPPED;
            actualElevation = 0;
            targetElevation = 0;
            elevationSpeed = 0;

            Boolean result = false;

            try
            {
                lock (LockSendAndReceive)
                {
                    if (existingdata != null)
                    {
                        result = true;
                        // CurrentDataBytes now refers to the caller's array, so the byte swap
                        // below changes that array in place.
                        CurrentDataBytes = existingdata;
                    }
                    else
                        result = MyCommunication.GetData(0, 88, ref CurrentDataBytes);
                }
                // Only the PLC read itself runs under the lock. Decoding afterwards runs outside
                // it.
                if (result)
                {
                    // The listed spans are reversed in place only for this configuration. In every
                    // other case the bytes are read as received.
                    if  (!OptionsManagement.GetInstance.IsParaControl (false)  || MSRInterface .GetInstance  is MSRMCU5 )
            	{
					// The PLC sends data high byte first
#region Swap bytes to make them High byte first
					// 0-1: Target Height (short) 0.01 grade
					Array.Reverse(CurrentDataBytes, 0, 2);
					// 2-3: Target Speed (short) 0.001 grade/s			
					Array.Reverse(CurrentDataBytes, 2, 2);
					// 8-9:	Measured Height (short) 0.01 grade
					Array.Reverse(CurrentDataBytes, 8, 2);
					// 46-47: OilTemp (S-Float)
					Array.Reverse(CurrentDataBytes, 46, 2);
					// 48-49: OilCondVac (S-Float)
					Array.Reverse(CurrentDataBytes, 48, 2);
					// 50-51: OilCondActual (S-Float)
					Array.Reverse(CurrentDataBytes, 50, 2);
					// 52-53: OilCondVacMain (S-Float)
					Array.Reverse(CurrentDataBytes, 52, 2);
					// 54-55: OilCondActualMain (S-Float)
					Array.Reverse(CurrentDataBytes, 54, 2);
					// 56-57: OilCondVacPump (S-Float)
					Array.Reverse(CurrentDataBytes, 56, 2);
					// 62-65: T1 Mean (Float)
					Array.Reverse(CurrentDataBytes, 62, 4);
					// 66-67: T1 Min (S-Float)
					Array.Reverse(CurrentDataBytes, 66, 2);
					// 68-69: T1 Max (S-Float)
					Array.Reverse(CurrentDataBytes, 68, 2);
					// 70-71: T2 Mean (S-Float)
					Array.Reverse(CurrentDataBytes, 70, 2);
					// 72-73: T3 Mean (S-Float)
					Array.Reverse(CurrentDataBytes, 72, 2);
					// 74-75: T4 Mean (S-Float)
					Array.Reverse(CurrentDataBytes, 74, 2);
		#endregion
            	}

                // Fixed-point values: a short of 1250 at offset 8 becomes 12.5 grade. Target at
                // offset 0 is also in hundredths. Speed at offset 2 is in thousandths, so 150
                // becomes 0.15 grade per second.
                actualElevation = ((double)System.BitConverter.ToInt16(CurrentDataBytes, 8)) / 100.0;
                LatestGradeRead  = new BaseUnits.ElevationValue (actualElevation, MCU_VI.Logic.BaseUnits.ElevationValue.ElevationUnitEnum.grade);

                targetElevation =  ((double)System.BitConverter.ToInt16(CurrentDataBytes, 0))/100.0;
                LatestTargetGradeRead = new BaseUnits.ElevationValue (targetElevation , MCU_VI.Logic.BaseUnits.ElevationValue.ElevationUnitEnum.grade);

                elevationSpeed = ((double)System.BitConverter.ToInt16(CurrentDataBytes, 2))/1000.0; ;

                // Bit 6 (mask 64) of byte 38 flags active positioning. HoldGrade uses it to decide
                // whether to step past the last read grade.
                HydraulicIsActivePositioning = (CurrentDataBytes[38]& 64)== 64;


                // An option's Number encodes its address as byte*10 + bit. For example, 385 is
                // byte 38, bit 5. SHORT and DSHORT read 2 or 4 bytes starting at that byte.
                foreach(HydraulicOption aHydraulic in HydraulicManagement.Instance.MyHydraulics.Values)
                {
                    UInt32 byteNo = aHydraulic.Number / 10; ;
                    UInt32 BitNo= aHydraulic.Number % 10;
                    switch (aHydraulic.Len)
                    {
                        case HydraulicOption.OptionLen.BOOL:
                            // The bit digit maps to a mask from 1 to 128. A digit of 8 or 9 falls
                            // through to 128. The result is 1 when the bit is set, otherwise 0.
                            aHydraulic.Value = (CurrentDataBytes[byteNo] & (
                            BitNo==7?128:
                            BitNo==6?64:
                            BitNo==5?32:
                            BitNo==4?16:
                            BitNo==3?8:
                            BitNo==2?4:
                            BitNo==1?2:
                            BitNo==0?1:128))>0?1:0;
                            break;
                        case HydraulicOption.OptionLen.BYTE:
                            aHydraulic.Value  = CurrentDataBytes[byteNo];
                            break;
                        case HydraulicOption.OptionLen.SHORT:
                            aHydraulic.Value = BitConverter.ToInt16(CurrentDataBytes, (int)byteNo);
                            break;
                        case HydraulicOption.OptionLen.DSHORT:
                            aHydraulic.Value = BitConverter.ToInt32(CurrentDataBytes, (int)byteNo);
                            break;
                        default:
                            break;
                    }
                }

                    // T3Is1 is true when bit 7 of byte 10 is clear.
                    bool T3Is1 = !((CurrentDataBytes[10] & 128) == 128);

                    // FeedBackLine starts as null, which never equals a bool. So the first
                    // successful read always stores the line and forwards it; after that, only
                    // changes are forwarded.
                    if (!(FeedBackLine == T3Is1))
                    {
                        FeedBackLine = T3Is1;
                        MSRInterface.GetInstance.SetFeedBackLines(T3Is1, (Boolean)FeedBackLine);
                    }

                    // Counts options that may fail, hold a bool, and are currently true.
                    foreach (HydraulicOption anOption in HydraulicManagement.Instance.MyHydraulics.Values)
                    {
                        if (anOption.CanFail &&  anOption.IsBoolValue  && anOption.BoolValue)
                            countErrorsActive++;
                    }

                    // The event fires only for blocks read from the PLC, not for data the caller
                    // passed in. Subscribers get the same array, not a copy.
                    if (existingdata == null)
                        HydraulicValuesChanged?.Invoke(this, new HydraulicEventArgs (CurrentDataBytes));
                 
                    result = true;
                }
                else
                    result = false;

            }
            catch (Exception Ex)
            {
                // Any exception, including one from a null connection, is logged and closes the
                // connection. The caller then sees false.
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic read error: " + Ex.Message);
                Close();
                result = false;
            }

            return result;
        }

        /// <summary>
        /// null = not configured
        /// True = connected up
        /// False = Disconnected down
        /// </summary>
        public Nullable<bool> FeedBackLine
        {
            get { return MyFeedBackLine; }
            set { MyFeedBackLine = value; }
        }

        /// <summary>
        /// in Grade 
        /// 0 = will use default acceleration
        /// </summary>
        /// <param name="newGrade"></param>
        public void SetGrade(double newGrade, double newacceleration)
        {
            // Here newacceleration is in grade per second, unlike the thousandths that
            // SetAccerlation takes. A value of 0 becomes 0.15.
            lock (LockSendAndReceive)
            {
                if (newacceleration ==0)
                    newacceleration = DefaultAcceleration.SpeedinGpS ;

                ActualAcceleration_GradePerSecond = newacceleration;

                try
                {
                    TreadmillActive = false;

                    // Write Target Grade
                    int OGrade = (int)(newGrade * 100.0);
                    // Target in hundredths of a grade at offset 0. For example, 5.25 is sent as
                    // 525. The speed follows at offset 2: 0.15 is sent as 150.
                    MyCommunication.WriteShort(0, (short)OGrade);

                    // Write Speed
                    int OSpeed = (int)(newacceleration * 1000.0);
                    MyCommunication.WriteShort(2, (short)OSpeed);

                    // Trigger the a internal PLC program to check the grade/ write the bytes according
                    MyCommunication.WriteBit(4, 2, true);

                    // The trigger bits, bit 2 and then bit 0 of byte 4, are written after both
                    // values. The PLC step they start therefore sees the new target and speed.
                    MyCommunication.WriteBit(4, 0, true);
                }
                catch (Exception Ex)
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error, "", -1, true);
                    Close();
                }

                TreadmillActive = true;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic set grade to: " + newGrade + " with " + newacceleration + " speed");
            }
        }

        /// <summary>
        /// Send the grade again after an emergency stop or maintenance mode
        /// </summary>
        /// <returns>Returns the grade to which the device was set</returns>
        public double HoldGrade()
        {
                lock (LockSendAndReceive)
                {
                    // Example: last read 10.004 rounds to 10.00. With a target of 12, the
                    // difference is -2, so while positioning the grade steps up by the rounded
                    // acceleration, for instance +0.15 to 10.15. When positioning is off, the
                    // grade stays at the last read value.
                    double LastPosition = Math.Round(LatestGradeRead.GetValue (MCU_VI.Logic.BaseUnits.ElevationValue.ElevationUnitEnum.grade), 2);
                    double LastDifference = LastPosition - LatestTargetGradeRead.GetValue(MCU_VI.Logic.BaseUnits.ElevationValue.ElevationUnitEnum.grade);

                    if (LastDifference < 0  && HydraulicIsActivePositioning )

                        LastPosition +=Math.Round ( ActualAcceleration_GradePerSecond ,2);
                    else if (LastDifference > 0 && HydraulicIsActivePositioning)
                        LastPosition -= Math.Round(ActualAcceleration_GradePerSecond,2);

                    // The clamps round the configured limit to the culture's number of decimal
                    // digits, then cast to int. So a limit of 15.5 is sent as 15.
                    if (LastPosition<OptionsManagement.GetInstance.MinElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade))
                    {
                        LastPosition = (int)Math.Round ( OptionsManagement.GetInstance.MinElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade), System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalDigits);
                    }
                    if (LastPosition > OptionsManagement.GetInstance.MaxElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade))
                    {
                        LastPosition = (int)Math.Round(OptionsManagement.GetInstance.MaxElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade), System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalDigits);
                    }

                    double LastGrade2 = ActualAcceleration_GradePerSecond;
                    try
                    {
                        // Nested call under the lock this method already holds. SetGrade catches
                        // its own connection errors, so this catch handles only what it lets
                        // through.
                        SetGrade(LastPosition, LastGrade2);
                    }
                    catch (Exception Ex)
                    {
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error, "", -1, true);
                        Close();
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic hold grade at: " + LastPosition);
                    // Returns the clamped grade that was sent, which is not necessarily the last
                    // grade read.
                    return LastPosition;

                }

            }

        /// <summary>
        /// Counter sent as the keep-alive value. It increments as a byte, so after 255 it wraps to
        /// 0, and it advances even when the write fails.
        /// </summary>
        byte CurrentKeepAlive;
        /// <summary>
        /// if not sent cyclically the treadmill will come to an emergency hold
        /// </summary>
        public void SetKeepAlive()
        {
            bool result = false;
            lock (LockSendAndReceive)
            {
                try
                {
                    // Written to byte offset 5 on each call. The doc comment says the PLC expects
                    // this cyclically, so callers must keep calling it.
                    result =  MyCommunication.WriteByte(5, CurrentKeepAlive);
                }
                catch (Exception Ex)
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error, "", -1, true);
                    Close();
                }
                CurrentKeepAlive++;
            }
        }

        private void GetInstance_EmergencyStopChanged(object sender, QuickStopsEventArgs e)
        {
            try
            {
                // HoldGrade runs only when hydraulics are enabled and the configuration is not
                // para control. Any exception from it is ignored here.
                if (!OptionsManagement.GetInstance.IsParaControl(false) && OptionsManagement.GetInstance.UseHydraulic)
                {
                    HoldGrade();
                }
            }
            catch (Exception E)
            {
            }

            }

        /// <summary>
        /// turns the option on or off 
        /// </summary>
        /// <param name="o"></param>
        public void WriteOption(HydraulicOption o)
        {
            try
            {
                // Numbers are formatted to three digits. The first two give the byte and the last
                // gives the bit, so 045 is byte 4, bit 5. A button writes true only when its Value
                // equals ButtonActiveValue.
                if (o.IsButton)
                {
                    byte byte2 = byte.Parse((o.Number).ToString("000")[2].ToString());
                    byte byte1 =byte.Parse( (o.Number).ToString("000").Substring (0,2));
                    lock (LockSendAndReceive)
                        MyCommunication.WriteBit(byte1, byte2, o.ButtonActiveValue == o.Value);
                }
                else if (o.IsBoolValue)
                {
                    byte byte2 = byte.Parse((o.Number).ToString("000")[2].ToString());
                    byte byte1 = byte.Parse((o.Number).ToString("000").Substring(0, 2));

                    lock (LockSendAndReceive)
                        MyCommunication.WriteBit(byte1, byte2, o.BoolValue );
                }
                else
                {
                    // Non-bit options use only the byte part of Number. Lengths other than BYTE
                    // and SHORT are reported as an error, and nothing is written.
                    byte Byte1 = byte.Parse((o.Number).ToString("000").Substring(0,2));

                    if (o.Len == HydraulicOption.OptionLen.BYTE)
                    {
                        lock (LockSendAndReceive)
                            MyCommunication.WriteByte(Byte1, (byte)o.Value);
                    }
                    else if (o.Len == HydraulicOption.OptionLen.SHORT)
                    {
                        lock (LockSendAndReceive)
                            MyCommunication.WriteShort(Byte1, (short)o.Value);
                    }
                    else
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error, "error setting option " + o.Number, -1, true);
                }
            }
            catch (Exception Ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error, "error setting option " + o.Number, -1, true);

            }
        }

        /// <summary>
        /// Carries the raw block that GetData decoded, as the same array reference.
        /// </summary>
        internal class HydraulicEventArgs : EventArgs
        {
            public byte[] PC6Sync;
            public HydraulicEventArgs(byte[] pc6)
            {
                PC6Sync = pc6;
            }
        }
    }
}
