/*
 * Defines the abstract base for the perturbation service, service index 10, which turns XDOP
 * messages into calls on abstract methods. ProcessActionMessage_Perturbation selects by action
 * index, checks the argument count, decodes each Level1 argument by its Index into a typed value,
 * and calls the matching abstract method. Device errors pass through as they are, and any other
 * exception becomes code 111. ProcessQueryMessage calls a getter by variable index and formats the
 * result as a string with a fixed en-US culture. The Update_ methods wrap one changed variable in
 * an event message and raise SendEvent, using the same variable indices as the queries.
 */
using System;
using XDOP;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Core.Messages;
using XDOP.Level1;
using XDOP.Level2;


namespace MCU_VI.Logic.Communication.Protocols
{
public abstract class Perturbation_Service_IDevice
{

    protected Perturbation_Service_IDevice()
    {
    }

    /// <summary>
    /// The client identifier that the derived class passes to the Perturbation singleton; it is 0
    /// until the owner sets it.
    /// </summary>
    public int ID;


    public delegate void SendEventMessageToClientDelegate(object sender, Remote.coscomParaControl_Service_IDevice.EventMessageEventArgs e);

    //this event can be used to send event to the client   //
    //this event can be used to send event to the client   //
    public event SendEventMessageToClientDelegate SendEvent;
    //this event can be used to send event to the client   //
    //this event can be used to send event to the client   //

    public void ProcessActionMessage_Perturbation(int actionindex, int serviceindex, System.Collections.Generic.List<Level1Argument> inargs, ref System.Collections.Generic.List<Level1Argument> outArgs)
    {
    // Messages for another service index, or with an unknown action index, fall through and return
    // without output and without an error.
    try
    {
    if (serviceindex == 10)
    {
    
        if (actionindex == 0) //SetProfile
        {
            // After the count check, arguments are matched by Index. An argument with an
            // unexpected Index is ignored and leaves the default (0 or ""), and if an Index
            // repeats, the later one wins.
            if (inargs.Count != 2) throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
            Byte ProfileIndex = 0;
            String Profile = "";
            foreach(Level1Argument arg in inargs)
            {
                if (arg.Index == 0)
                {
                    // The profile number is decoded as an unsigned byte (dt_ui1), so it can never
                    // be negative.
                    ProfileIndex = (Byte)(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue));
                }
                if (arg.Index == 1)
                {
                    Profile = (String)(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue));
                }
            }
            this.PerturbationService_SetProfile(ProfileIndex, Profile);
            return;
        }

        if (actionindex == 1) //StartProfile
        {
            if (inargs.Count != 1) throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
            Int16 ProfileIndex = 0;
            foreach(Level1Argument arg in inargs)
            {
                if (arg.Index == 0)
                {
                    // StartProfile decodes its index as a signed 16-bit value (dt_i2), unlike the
                    // byte index used by Set and Get.
                    ProfileIndex = (Int16)(DataType.ValueFromByteArray(new DataType(SimpleType.dt_i2), arg.Value.RawValue));
                }
            }
            this.PerturbationService_StartProfile(ProfileIndex);
            return;
        }

        if (actionindex == 2) //StopProfile
        {
            if (inargs.Count != 0) throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
            this.PerturbationService_StopProfile();
            return;
        }

        if (actionindex == 3) //GetProfile
        {
            if (inargs.Count != 1) throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
            Byte ProfileIndex = 0;
            String Profile;
            foreach(Level1Argument arg in inargs)
            {
                if (arg.Index == 0)
                {
                    ProfileIndex = (Byte)(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue));
                }
            }
            // The string must be assigned before it is passed by ref, and the implementation
            // overwrites it.
            Profile = "";
            this.PerturbationService_GetProfile(ProfileIndex, ref Profile);
            // The profile text goes back as output argument 1 in raw UTF-8 bytes, not through
            // DataType encoding.
            outArgs.Add(new Level1Argument(1, System.Text.Encoding.UTF8.GetBytes(Profile)));
            return;
        }

        if (actionindex == 4) //RequestPerturbation
        {
            if (inargs.Count != 0) throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
            this.PerturbationService_RequestPerturbation();
            return;
        }

        if (actionindex == 5) //DisableMode
        {
            if (inargs.Count != 0) throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
            this.PerturbationService_DisableMode();
            return;
        }

        if (actionindex == 6) //RequestHighAcceleration
        {
            if (inargs.Count != 0) throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
            this.PerturbationService_RequestHighAcceleration();
            return;
        }

       
        if (actionindex == 7) //SetSpeed
        {
            if (inargs.Count != 2) throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
            Double Speed = 0.0 ;
            Double Acceleration = 0.0 ;
            foreach(Level1Argument arg in inargs)
            {
                if (arg.Index == 0)
                {
                    // Speed and acceleration are both decoded as 8-byte doubles (dt_r8); any unit
                    // conversion happens in the implementation.
                    Speed = (Double)(DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), arg.Value.RawValue));
                }
                if (arg.Index == 1)
                {
                    Acceleration = (Double)(DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), arg.Value.RawValue));
                }
            }
            this.PerturbationService_SetSpeed(Speed, Acceleration);
            return;
        }
    
 
    }

    }
    catch(XDOPDeviceException)
    {
        // Rethrowing keeps the specific codes and texts chosen by the implementation.
        throw;
    }
    catch(Exception)
    {
        // Every other failure, for example a decode error in the argument bytes, reaches the
        // client only as code 111 with empty text.
        throw new XDOPDeviceException(new XDOPErrorCode(111, ""));
    }
    }

    /// <summary>
    /// For an unknown service or variable index, result keeps the value the caller passed in.
    /// </summary>
    public void ProcessQueryMessage(int varIndex, int serviceindex, ref String result)
    {
    
        if (serviceindex == 10)
        {
    
        if (varIndex == 0) //ProfileRunning
        {
            Boolean isRunning = false;
            this.PerturbationService_Get_ProfileRunning(ref isRunning);
            // The query's variable index (0) matches the index that
            // Update_PerturbationService_ProfileRunning uses, so queries and events describe the
            // same variable.
            Level2Argument arg = new Level2Argument("",0,isRunning, new XDOP.Core.DataType(XDOP.Core.SimpleType.dt_boolean));
            // Formatting with the fixed culture keeps the string form the same whatever the
            // machine's regional settings are.
            result = arg.ValueToString(ifo);
            return;    
        }

        if (varIndex == 1) //PerturbationState
        {
            Byte perturbationState = 0;
            this.PerturbationService_Get_PerturbationState(ref perturbationState);
            Level2Argument arg = new Level2Argument("",1, perturbationState, new XDOP.Core.DataType(XDOP.Core.SimpleType.dt_ui1));
            result = arg.ValueToString(ifo);
            return;    
        }

        if (varIndex == 2) //HighAccelerationState
        {
            Byte perturbationState = 0;
            this.PerturbationService_Get_HighAccelerationState(ref perturbationState);
            Level2Argument arg = new Level2Argument("", 2, perturbationState, new XDOP.Core.DataType(XDOP.Core.SimpleType.dt_ui1));
            result = arg.ValueToString(ifo);
            return;    
        }

        }
    }

    /// <summary>
    /// Created once per instance and shared by all three query branches.
    /// </summary>
    private System.Globalization.CultureInfo ifo = new System.Globalization.CultureInfo("en-us");

    public abstract void PerturbationService_SetProfile(byte ProfileIndex, string Profile);
    public abstract void PerturbationService_SetSpeed(double Speed, double Acceleration);
    public abstract void PerturbationService_RequestPerturbation();
    public abstract void PerturbationService_RequestHighAcceleration();
    public abstract void PerturbationService_DisableMode();
    public abstract void PerturbationService_GetProfile(byte ProfileIndex, ref string Profile);
    public abstract void PerturbationService_StartProfile(short ProfileIndex);
    public abstract void PerturbationService_StopProfile();
    public abstract void PerturbationService_Get_PerturbationState(ref System.Byte perturbationState);
    public abstract void PerturbationService_Get_HighAccelerationState(ref System.Byte perturbationState);
    public abstract void PerturbationService_Get_ProfileRunning(ref System.Boolean IsRunning);
    
    /// <summary>
    /// Sends variable 1 in service 10 as a single-variable update. When no handler is attached to
    /// SendEvent, nothing is sent.
    /// </summary>
    public void Update_PerturbationService_PerturbationState(System.Byte newValue)
    {
	
	    Level1Argument arg = new Level1Argument(1,DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), newValue));
	    UpdatedVariable var = new UpdatedVariable(arg);
	    System.Collections.Generic.List<UpdatedVariable> Vars = new System.Collections.Generic.List<UpdatedVariable>();
	    Vars.Add(var);
	    SendEvent?.Invoke(this, new Remote.coscomParaControl_Service_IDevice.EventMessageEventArgs(10,0,Vars,true,false));
                    }

    /// <summary>
    /// The same pattern for variable 2, the high-acceleration state, encoded as dt_ui1.
    /// </summary>
    public void Update_PerturbationService_HighAccelerationState(System.Byte newValue)
    {
	
	    Level1Argument arg = new Level1Argument(2,DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), newValue));
	    UpdatedVariable var = new UpdatedVariable(arg);
	    System.Collections.Generic.List<UpdatedVariable> Vars = new System.Collections.Generic.List<UpdatedVariable>();
	    Vars.Add(var);
	    SendEvent?.Invoke(this, new Remote.coscomParaControl_Service_IDevice.EventMessageEventArgs(10,0,Vars,true,false));
                    }

    /// <summary>
    /// The same pattern for variable 0, the running flag, encoded as dt_boolean.
    /// </summary>
    public void Update_PerturbationService_ProfileRunning(System.Boolean newValue)
    {
	
	    Level1Argument arg = new Level1Argument(0,DataType.ByteArrayFromValue(new DataType(SimpleType.dt_boolean), newValue));
	    UpdatedVariable var = new UpdatedVariable(arg);
	    System.Collections.Generic.List<UpdatedVariable> Vars = new System.Collections.Generic.List<UpdatedVariable>();
	    Vars.Add(var);
	    SendEvent?.Invoke(this, new Remote.coscomParaControl_Service_IDevice.EventMessageEventArgs(10,0,Vars,true,false));
                    }
    
  
}
}
