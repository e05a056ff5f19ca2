using MCU_VI.Logic.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Core.Messages;
using XDOP.Device;
using XDOP.Level1;
using XDOP.Transport;

namespace MCU_VI.Logic.Communication.Protocols
{
    /// <summary>
    /// Remote keyboard device based on the XDOP device core.
    /// </summary>
    public abstract class RemoteKeyboard : DeviceCore
    {
        // variables of this service

        private static int countEvents = 0;

        /// <summary>
        /// callback function called on remote event updates
        /// </summary>
        public abstract void MyRemoteKeyboard_KeysChanged(uint KeyState);

        /// <summary>
        /// Exposes the current Speed value to external protocol clients
        /// </summary>
        public abstract void MyRemoteKeyboard_Get_ActualSpeed(ref string ActualSpeed);

        /// <summary>
        /// Exposes the current target speed value to external protocol clients
        /// </summary>
        public abstract void MyRemoteKeyboard_Get_TargetSpeed(ref string TargetSpeed);

        /// <summary>
        /// Exposes the current elevation value to external protocol clients
        /// </summary>
        public abstract void MyRemoteKeyboard_Get_ActualElevation(ref string ActualElevation);

        /// <summary>
        /// Exposes the current target elevation value to external protocol clients
        /// </summary>
        public abstract void MyRemoteKeyboard_Get_TargetElevation(ref string TargetElevation);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="param"></param>
        public RemoteKeyboard(ITransport param)
            : base(param)
        {

        }
        /// <summary>
        /// Helper function to update the variable "ActualSpeed" and send an event if subscribed
        /// </summary>
        /// <remarks>
        /// DataType: STRING
        /// The variable is subscribed by a client and should send event messages
        /// </remarks>
        public void Update_MyRemoteKeyboard_ActualSpeed(string newValue)
        {
            // update of variable 'ActualSpeed'

            Level1Argument a = new Level1Argument(0,
                DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
            // The first Level1Argument value is the variable index: 0 ActualSpeed, 1 TargetSpeed,
            // 2 ActualElevation, 3 TargetElevation. Each index must stay unique across the four
            // helpers.
            UpdatedVariable v = new UpdatedVariable(a);
            List<UpdatedVariable> lv = new List<UpdatedVariable>();
            lv.Add(v);
            // Each update goes out as its own one-variable message, so a change of all four values
            // sends four messages.
            SendEventMessageToClient(0, 0, lv, true, false);
        }

        /// <summary>
        /// Helper function to update the variable "TargetSpeed" and send an event if subscribed
        /// </summary>
        /// <remarks>
        /// DataType: STRING
        /// The variable is subscribed by a client and should send event messages
        /// </remarks>
        public void Update_MyRemoteKeyboard_TargetSpeed(string newValue)
        {
            // update of variable 'TargetSpeed'

            Level1Argument a = new Level1Argument(1,
                DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
            UpdatedVariable v = new UpdatedVariable(a);
            List<UpdatedVariable> lv = new List<UpdatedVariable>();
            lv.Add(v);
            SendEventMessageToClient(0, 0, lv, true, false);
        }

        /// <summary>
        /// Helper function to update the variable "ActualElevation" and send an event if subscribed
        /// </summary>
        /// <remarks>
        /// DataType: STRING
        /// The variable is subscribed by a client and should send event messages
        /// </remarks>
        public void Update_MyRemoteKeyboard_ActualElevation(string newValue)
        {
            // update of variable 'ActualElevation'

            Level1Argument a = new Level1Argument(2,
                DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
            UpdatedVariable v = new UpdatedVariable(a);
            List<UpdatedVariable> lv = new List<UpdatedVariable>();
            lv.Add(v);
            SendEventMessageToClient(0, 0, lv, true, false);
        }

        /// <summary>
        /// Helper function to update the variable "TargetElevation" and send an event if subscribed
        /// </summary>
        /// <remarks>
        /// DataType: STRING
        /// The variable is subscribed by a client and should send event messages
        /// </remarks>
        public void Update_MyRemoteKeyboard_TargetElevation(string newValue)
        {
            // update of variable 'TargetElevation'

            Level1Argument a = new Level1Argument(3,
                DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
            UpdatedVariable v = new UpdatedVariable(a);
            List<UpdatedVariable> lv = new List<UpdatedVariable>();
            lv.Add(v);
            SendEventMessageToClient(0, 0, lv, true, false);
        }

        /// <summary>
        ///  process actions
        /// </summary>
        protected override void ProcessActionMessage(int actionindex, int serviceindex,
            List<Level1Argument> inargs, ref List<Level1Argument> outArgs)
        {
            // Only service 0 with action 0 (KeysChanged) is handled. Any other index pair returns
            // without an error and leaves outArgs unchanged.
            if (serviceindex == 0)
            {
                // service MyRemoteKeyboard

                if (actionindex == 0)
                {
                    // KeysChanged: 
                        
                    if (actionindex == 0)
                    {
                        UInt32 KeyState = 0;
                        // KeysChanged takes exactly one argument. Any other count is rejected with
                        // error 123 before the key state reaches the controller.
                        if (inargs.Count != 1)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
                        }
                        foreach (Level1Argument i in inargs)
                        {

                            // Only the argument with index 0 is read. If the single argument
                            // carries another index, KeyState stays 0 and the callback still runs
                            // with 0.
                            if (i.Index == 0)
                            {
                                // The raw bytes are decoded as UI4, the type announced for
                                // KeyState by "5:=ui4" in the service description. Changing one
                                // means changing the other.
                                KeyState = (UInt32)
                                    DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui4), i.Value.RawValue);
                            }

                        }
                        this.MyRemoteKeyboard_KeysChanged(KeyState);
                        return;
                    }

                }

            }

 
        }

        /// <summary>
        /// process query for variable state
        /// </summary>
        protected override void ProcessQueryMessage(int varIndex, int serviceindex, ref string result)
        {
            // processing of query messages is not needed for the generated class implementation
            return;

        }

        /// <summary>
        /// Gets the service description by its internal index
        /// </summary>
        protected override string GetServiceDescriptionString(int Serviceindex)
        {
            // Any service index other than 0 yields an empty description.
            string m_ServiceDescription = "";
            if (Serviceindex == 0)
            {
                // service MyRemoteKeyboard

                m_ServiceDescription += "0:=0\r\n";
                // Every entry has the form "key:=value" and ends with "\r\n". Nesting is expressed
                // only through leading spaces.
                m_ServiceDescription += "1:=urn:schemas-galdevia-org:service:MyRemoteKeyboard:1\r\n";
                m_ServiceDescription += "2:=urn:schemas-galdevia-org:serviceId:RemoteKeyboardId\r\n";
                m_ServiceDescription += "3:=UDN:fcd28925-0ee9-46f8-91f3-13a1f7dbcca4\r\n";
                m_ServiceDescription += "4:=1\r\n";
                m_ServiceDescription += "5:=0\r\n";
                // "6:=" opens the action list and "7:=" closes it. Each nested level is marked by
                // one more leading space: actions use one space, arguments use two.
                m_ServiceDescription += "6:=\r\n";	// list of actions for this service
                    // action KeysChanged

                    m_ServiceDescription += " 0:=0\r\n";
                    m_ServiceDescription += " 1:=KeysChanged\r\n";
                    m_ServiceDescription += " 2:=\r\n";	// begin list of action arguments
                        // argument KeyState
                        m_ServiceDescription += "  0:=0\r\n";
                        // This argument sits at position 0 in the list, which is the index
                        // ProcessActionMessage reads.
                        m_ServiceDescription += "  1:=KeyState\r\n";
                        m_ServiceDescription += "  2:=in\r\n";
                        m_ServiceDescription += "  5:=ui4\r\n";	// ui4=UInt32



                 m_ServiceDescription += "7:=\r\n";	// end list of actions for this service

            }


            return m_ServiceDescription;
        }

        /// <summary>
        /// Gets the device description for a given device
        /// All services spanned by this device are included in the device description.
        /// </summary>
        protected override string GetDeviceDescriptionString()
        {
            string m_DeviceDescription = "";

            // The device entries are numbered 0 to 12. Unused keys are still emitted with empty
            // values so the numbering stays contiguous.
            m_DeviceDescription += "0:=" + "0" + "\r\n";
            m_DeviceDescription += "1:=urn:schemas-galdevia-org:device:RemoteKeyboard:1" + "\r\n";
            m_DeviceDescription += "2:=UDN:656e2f39-34ae-41b5-8f46-8d958a9ca327" + "\r\n";
            m_DeviceDescription += "3:=RemoteKeyboard" + "\r\n";
            m_DeviceDescription += "4:=Fitrun Systems" + "\r\n";
            m_DeviceDescription += "5:=www.fitrun.example" + "\r\n";
            m_DeviceDescription += "6:=" + "\r\n";
            m_DeviceDescription += "7:=" + "\r\n";
            m_DeviceDescription += "8:=" + "\r\n";
            m_DeviceDescription += "9:=" + "\r\n";
            m_DeviceDescription += "10:=" + "\r\n";
            m_DeviceDescription += "11:=" + "\r\n";
            m_DeviceDescription += "12:=" + "\r\n";

                //ServiceDescription.ServiceDescription (0)
    m_DeviceDescription += " 0:=0\r\n";
    m_DeviceDescription += " 1:=urn:schemas-galdevia-org:service:MyRemoteKeyboard:1\r\n";
    m_DeviceDescription += " 2:=urn:schemas-galdevia-org:serviceId:RemoteKeyboardId\r\n";
    m_DeviceDescription += " 3:=fcd28925-0ee9-46f8-91f3-13a1f7dbcce4\r\n";



           return m_DeviceDescription;

            
        }
    }

    /// <summary>
    /// Implements the RemoteKeyboard
    /// </summary>
    public class RemoteKeyboardImplementation : RemoteKeyboard, ProtocolBase
    {
        uint LatestKeyState;
        private List<DateTime> MyLastRequestControlDecline = new List<DateTime>();
        Int32 MyID = 3;

        public RemoteKeyboardImplementation(ITransport i) : base(i)
        {
            MyID = 1;
            Control.MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // This is called once directly so the current controller is subscribed at
            // construction, not only after the first instance switch.
            MSRInterface_ActiveInstanceChanged(this, new Control.MSRInterface.EventArgsInstanceChanged(Control.MSRInterface.GetInstance, Control.MSRInterface.GetInstance));
            GUI.Common.GuiHelper.AppIsClosing += GuiHelper_AppIsClosing;
        }

        private void GuiHelper_AppIsClosing(object sender, EventArgs e)
        {
            try
            {
                // Exceptions are swallowed here so a failing stop cannot interrupt application
                // shutdown.
                Stop(true);
            }
            catch (Exception)
            {
            }
        }

        public List<DateTime> LastRequestControlDecline
        {
            get
            {
                // only store requests of the last minute
                while (MyLastRequestControlDecline.Count > 0)
                {
                    // Trimming stops at the first entry that is recent enough. This relies on
                    // ascending order, which holds because entries are only ever appended with
                    // DateTime.Now. Example: entries at 0 s, 30 s and 70 s read at 95 s; the first
                    // two are dropped (95 and 65 seconds old) and 70 s is kept.
                    if (System.DateTime.Now.Subtract(MyLastRequestControlDecline.First()).TotalSeconds > 60)
                    { MyLastRequestControlDecline.RemoveAt(0); }
                    else { break; }
                }
                // This returns the stored list itself, not a copy, so its Count is the number of
                // declines in the last 60 seconds at the moment of reading.
                return MyLastRequestControlDecline;
            }
        }

        public void AddRequestControlDecline()
        {
            // only store requests of the last minute
            while (MyLastRequestControlDecline.Count > 0)
            {
                if (System.DateTime.Now.Subtract(MyLastRequestControlDecline[0]).TotalSeconds > 60)
                { MyLastRequestControlDecline.RemoveAt(0); }
                else { break; }
            }

            // The trim runs before appending, so the list never grows past the declines of the
            // last minute plus the new one.
            MyLastRequestControlDecline.Add(System.DateTime.Now);
        }
        private void MSRInterface_ActiveInstanceChanged(object sender, Control.MSRInterface.EventArgsInstanceChanged e)
        {
            // The handlers are removed before they are added, so a repeated report of the same
            // instance still leaves exactly one subscription. The constructor relies on this,
            // since it passes the current instance as both old and new.
            e.NewInstance.ActualElevationGradeChanged -= GetInstance_ActualElevationGradeChanged;
            e.NewInstance.TargetElevationChanged -= GetInstance_TargetElevationChanged;
            e.NewInstance.ActualSpeedChanged -= GetInstance_ActualSpeedChanged;
            e.NewInstance.TargetSpeedChanged -= GetInstance_TargetSpeedChanged;

            e.NewInstance.ActualElevationGradeChanged += GetInstance_ActualElevationGradeChanged;
            e.NewInstance.TargetElevationChanged += GetInstance_TargetElevationChanged;
            e.NewInstance.ActualSpeedChanged += GetInstance_ActualSpeedChanged;
            e.NewInstance.TargetSpeedChanged += GetInstance_TargetSpeedChanged;
        }

        private void GetInstance_TargetSpeedChanged(object sender, SpeedValueEventArgs e)
        {
            // Target speed is sent in km/h. Commas become dots so the value never depends on the
            // culture's decimal separator, e.g. "12,5" is sent as "12.5".
            Update_MyRemoteKeyboard_TargetSpeed(e.NewValue.GetValueString(BaseUnits.SpeedValue.UnitType.kmh, 1).Replace(",", "."));
        }

        private void GetInstance_ActualSpeedChanged(object sender, SpeedValueEventArgs e)
        {
            // Actual speed uses the same km/h formatting and dot separator as target speed.
            Update_MyRemoteKeyboard_ActualSpeed(e.NewValue.GetValueString(BaseUnits.SpeedValue.UnitType.kmh, 1).Replace(",", "."));
        }

        private void GetInstance_TargetElevationChanged(object sender, ElevationValueEventArgs e)
        {
            // Elevation is sent in percent, with a comma turned into a dot in the same way, e.g.
            // "3,0" becomes "3.0".
            Update_MyRemoteKeyboard_TargetElevation(e.NewValue.GetValueString(BaseUnits.ElevationValue.ElevationUnitEnum.Percent, 1).Replace(",", "."));
        }

        private void GetInstance_ActualElevationGradeChanged(object sender, ElevationValueEventArgs e)
        {
            // Actual elevation uses the same percent formatting as target elevation.
            Update_MyRemoteKeyboard_ActualElevation(e.NewValue.GetValueString(BaseUnits.ElevationValue.ElevationUnitEnum.Percent, 1).Replace(",", "."));
        }


        #region ProtocolBase

        public ProtocolManagement.AvailableExternalProtocols ExternalProtocol
        { get { return ProtocolManagement.AvailableExternalProtocols.None; } }
        /// <summary>
        /// This event is raised, if an external protocol requests control of the system
        /// </summary>
        public event EventHandler<ExternalControlReqeuestEventArgs> ExternalControlRequested;

        /// <summary>
        /// Raised when a key on an external device is pressed or released
        /// </summary>
        public event EventHandler<KeyboardKeyChangedEventArgs> ExternalKeyChanged;

        /// <summary>
        /// Initialize the protocol and start the relevant services
        /// </summary>
        public async Task<bool> StartInterface(ProtocolOptions protocolParameter)
        {
            // Start runs synchronously on the caller's thread, so the returned task is already
            // complete.
            return Start(protocolParameter);
        }

        public Int32 Id
        { get { return MyID; } }

        public bool IsRunning
        { get { return false; } }

        /// <summary>
        /// Stop the protocol and all relevant services
        /// </summary>
        public void Stop()
        {
            Stop(true); // I define this as the only way stop should work
        }
        #endregion



        // Methods of the service MyRemoteKeyboard
        public override void MyRemoteKeyboard_KeysChanged(uint KeyState)
        {

            // The raw key word is kept and then passed unchanged to whichever controller is active
            // at call time.
            LatestKeyState = KeyState;
            // GetInstance is read on every call, so keys follow the controller that was active
            // when the message arrived.
            Control.MSRInterface.GetInstance.InjectKeys(KeyState);
        }







        /// <summary>
        /// UPnP XML device description GetDeviceCount() override
        /// </summary>
        protected override int GetDeviceCount()
        {
            // Exactly one device is reported, matching the single device description string.
            return 1;
        }

        /// <summary>
        /// UPnP XML device description GetServiceCount() override
        /// </summary>
        protected override int GetServiceCount(int deviceIndex)
        {
            // One service per device, matching the service index 0 that is the only one described
            // and handled.
            return 1;
        }

        /// <summary>
        /// UPnP XML device description GetRootDescription() override
        /// </summary>
        protected override String GetRootDescription()
        {
            return "0:=simple\r\n" +
                "1:=1\r\n" +
                "2:=0\r\n" +
                "3:=255\r\n" +
                "4:=\r\n" +
                " 0:=0\r\n" +
                " 1:=urn:schemas-galdevia-org:device:RemoteKeyboard:1\r\n" +
                " 2:=UDN:656e2f39-34ae-41b5-8f46-8d958a9ca327\r\n";
        }


        protected override void ProcessUpdateVariableMessage(int varIndex, int serviceindex, XDOPValue newValue)
        {
        }
        public override void MyRemoteKeyboard_Get_ActualSpeed(ref string ActualSpeed)
        {
        }
        public override void MyRemoteKeyboard_Get_TargetSpeed(ref string TargetSpeed)
        {
        }
        public override void MyRemoteKeyboard_Get_ActualElevation(ref string ActualElevation)
        {
        }
        public override void MyRemoteKeyboard_Get_TargetElevation(ref string TargetElevation)
        {
        }
    }
}
