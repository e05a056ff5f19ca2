/*
 * Acts as the device side of the remote service numbered 1. It turns incoming queries and actions
 * into calls on abstract members that a subclass implements, and it turns value changes into
 * outgoing update events. A query reads one of four variables, indices 0 to 3, through the
 * abstract getters and serializes the value. Actions 0 to 6 decode their arguments and call the
 * matching ExtendedRemoteService_ method. The Update_ methods encode a value under the same
 * variable index and raise SendEvent, and the nested EventArgs classes are the payload types of
 * the abstract events.
 */
using MCU_VI.Logic.Communication.Protocols.ExtendedRemote;
using MCU_VI.Logic.Communication.Protocols.Remote;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Level1;
using XDOP.Level2;

namespace MCU_VI.Logic.Communication.Protocols.ExtendedRemote
{
    public abstract class ExtendedRemote_Service_IDevice
    {
        #region Events For External Calls

        /// <summary>
        /// These events are abstract, so each implementation declares and raises its own; nothing
        /// in this class raises them.
        /// </summary>
        public abstract event EventHandler<ShowUserMessageEventArgs> ShowUserMessageChanged;
        /// <summary>
        /// The image event shares ShowUserMessageEventArgs, which has fields for both a text and an
        /// image source.
        /// </summary>
        public abstract event EventHandler<ShowUserMessageEventArgs> ShowUserImageChanged;
        public abstract event EventHandler<PersonDataEventArgs> PersonDataChanged;
        public abstract event EventHandler<StartProfileEventArgs> StartProfileChanged;
        public abstract event EventHandler<NewPermissionRequestEventArgs> NewPermissionsRequested;

        #endregion

        #region External Calls


        /// <summary>
        /// ProcessActionMessage_ExtendedRemote calls these seven methods with decoded arguments,
        /// action indices 0 to 6 in the order declared here.
        /// </summary>
        public abstract void ExtendedRemoteService_SetEventMask(string EventMask);
        public abstract void ExtendedRemoteService_ShowUserMessage(string message, byte displayTime);
        public abstract void ExtendedRemoteService_ShowUserImage(byte[] imageToShow, byte displayTime);
        public abstract void ExtendedRemoteService_StartProfile(string profileXML);
        public abstract void ExtendedRemoteService_RequestPermissions(string extSoftwareName, string requestedPermissions);
        public abstract void ExtendedRemoteService_SetPersonData(string Name, string PatientID);
        public abstract void ExtendedRemoteService_ResetInterval(byte type);

        #endregion

        #region Public Classes

        /// <summary>
        /// One type serves both message and image events: the text, an image source, the external
        /// source name and a display duration in seconds.
        /// </summary>
        public class ShowUserMessageEventArgs : EventArgs
        {
            public string ExtSourceName;
            public string Message;
            public System.Windows.Media.ImageSource NewImageSource;
            public int SecondsToShow;

            public ShowUserMessageEventArgs(string extSourceName, string message, System.Windows.Media.ImageSource source, int secondsToShow)
            {
                this.ExtSourceName = extSourceName;
                this.NewImageSource = source;
                this.Message = message;
                this.SecondsToShow = secondsToShow;
            }
        }

        public class PersonDataEventArgs : EventArgs
        {
            public string Name;
            public string PatienID;

            public PersonDataEventArgs(string name, string patientID)
            {
                this.Name = name;
                this.PatienID = patientID;
            }
        }

        public class StartProfileEventArgs : EventArgs
        {
            public BasicProfile ProfileToStart;
            /// <summary>
            /// The handler reports through ResultCallback whether the profile was started.
            /// </summary>
            public ResultDelegate ResultCallback;

            public delegate void ResultDelegate(bool started);

            public StartProfileEventArgs(BasicProfile profile, ResultDelegate result)
            {
                this.ProfileToStart = profile;
                this.ResultCallback = result;
            }
        }

        public class NewPermissionRequestEventArgs : EventArgs
        {
            public List<ProtocolManagement.ExtendedRemoteServicePermissions> Request;
            public string Name;

            public NewPermissionRequestEventArgs(string name, List<ProtocolManagement.ExtendedRemoteServicePermissions> request)
            {
                this.Name = name;
                this.Request = request;
            }
        }

        #endregion

        #region Internal Events

        /// <summary>
        /// Receives the update lists built by the Update_ methods. When no one has subscribed, the
        /// null-conditional call means nothing is sent.
        /// </summary>
        public event SendEventMessageToClientDelegate SendEvent;
        public delegate void SendEventMessageToClientDelegate(object sender, MCU_VI.Logic.Communication.Protocols.Remote.coscomParaControl_Service_IDevice.EventMessageEventArgs e);


        /// <summary>
        /// Encodes the ID as a string under index 0, the same index at which ProcessQueryMessage
        /// answers through ExtendedRemoteService_Get_RFID. It then wraps the value in a one-element
        /// update list and raises SendEvent. The other Update_ methods follow the same steps with
        /// indices 1, 2 and 3.
        /// </summary>
        public void Update_ExtendedRemoteService_RFID(string newValue)
        {
            // The type is built first so that ByteArrayFromValue knows to encode newValue as a
            // string.
            XDOP.Core.DataType type = new XDOP.Core.DataType(XDOP.Core.SimpleType.dt_string);

            XDOP.Level1.Level1Argument args = new XDOP.Level1.Level1Argument(0, XDOP.Core.DataType.ByteArrayFromValue(type, newValue));

            List<XDOP.Core.Messages.UpdatedVariable> newlist = new List<XDOP.Core.Messages.UpdatedVariable>();
            XDOP.Core.Messages.UpdatedVariable newVar = new XDOP.Core.Messages.UpdatedVariable(args);
            newlist.Add(newVar);

            SendEvent?.Invoke(this, new MCU_VI.Logic.Communication.Protocols.Remote.coscomParaControl_Service_IDevice.EventMessageEventArgs(1, 0, newlist, true, false));
        }
        public void Update_ExtendedRemoteService_TerminalLanguage(string newValue)
        {
            XDOP.Core.DataType type = new XDOP.Core.DataType(XDOP.Core.SimpleType.dt_string);

            XDOP.Level1.Level1Argument args = new XDOP.Level1.Level1Argument(1, XDOP.Core.DataType.ByteArrayFromValue(type, newValue));

            List<XDOP.Core.Messages.UpdatedVariable> newlist = new List<XDOP.Core.Messages.UpdatedVariable>();
            XDOP.Core.Messages.UpdatedVariable newVar = new XDOP.Core.Messages.UpdatedVariable(args);
            newlist.Add(newVar);

            SendEvent?.Invoke(this, new MCU_VI.Logic.Communication.Protocols.Remote.coscomParaControl_Service_IDevice.EventMessageEventArgs(1, 0, newlist, true, false));
        }
        public void Update_ExtendedRemoteService_Permissions(string newValue)
        {
            XDOP.Core.DataType type = new XDOP.Core.DataType(XDOP.Core.SimpleType.dt_string);

            XDOP.Level1.Level1Argument args = new XDOP.Level1.Level1Argument(2, XDOP.Core.DataType.ByteArrayFromValue(type, newValue));

            List<XDOP.Core.Messages.UpdatedVariable> newlist = new List<XDOP.Core.Messages.UpdatedVariable>();
            XDOP.Core.Messages.UpdatedVariable newVar = new XDOP.Core.Messages.UpdatedVariable(args);
            newlist.Add(newVar);

            SendEvent?.Invoke(this, new MCU_VI.Logic.Communication.Protocols.Remote.coscomParaControl_Service_IDevice.EventMessageEventArgs(1, 0, newlist, true, false));
        }
        /// <summary>
        /// Unlike the three string variables, the profile result is encoded as an unsigned byte
        /// (dt_ui1), which matches the type ProcessQueryMessage uses for index 3.
        /// </summary>
        public void Update_ExtendedRemoteService_RequestedProfileResult(byte newValue)
        {
            XDOP.Core.DataType type = new XDOP.Core.DataType(XDOP.Core.SimpleType.dt_ui1);

            XDOP.Level1.Level1Argument args = new XDOP.Level1.Level1Argument(3, XDOP.Core.DataType.ByteArrayFromValue(type, newValue));

            List<XDOP.Core.Messages.UpdatedVariable> newlist = new List<XDOP.Core.Messages.UpdatedVariable>();
            XDOP.Core.Messages.UpdatedVariable newVar = new XDOP.Core.Messages.UpdatedVariable(args);
            newlist.Add(newVar);

            SendEvent?.Invoke(this, new MCU_VI.Logic.Communication.Protocols.Remote.coscomParaControl_Service_IDevice.EventMessageEventArgs(1, 0, newlist, true, false));
        }

        #endregion

        #region Abstract Functions
        /// <summary>
        /// The caller passes an initialized default through ref, and the query returns that default
        /// when the getter leaves it unchanged.
        /// </summary>
        public abstract void ExtendedRemoteService_Get_RFID(ref string RFID);

        public abstract void ExtendedRemoteService_Get_TerminalLanguage(ref string TerminalLanguage);

        public abstract void ExtendedRemoteService_Get_Permissions(ref string Permissions);

        public abstract void ExtendedRemoteService_Get_RequestedProfileResult(ref byte RequestedProfileResult);


        #endregion

        #region Process Messages

        public void ProcessUpdateVariableMessage(int varIndex, int serviceindex, XDOPValue newValue)
        {
        }

        /// <summary>
        /// Looks up a variable of service 1 by index, reads it through the matching abstract getter
        /// and writes its serialized form into result using coscomv4_IDevice.ifo. For any other
        /// service index the method returns without touching result.
        /// </summary>
        public void ProcessQueryMessage(int varIndex, int serviceindex, ref string result)
        {
            if (serviceindex == 1)
            {
                if (varIndex == 0)
                {
                    string RFID = "";
                    this.ExtendedRemoteService_Get_RFID(ref RFID);
                    XDOP.Level2.Level2Argument arg = new XDOP.Level2.Level2Argument("", 0, RFID, new DataType(SimpleType.dt_string));
                    result = arg.ValueToString(coscomv4_IDevice.ifo);
                    return;
                }
                if (varIndex == 1)
                {
                    string TerminalLanguage = "";
                    this.ExtendedRemoteService_Get_TerminalLanguage(ref TerminalLanguage);
                    XDOP.Level2.Level2Argument arg = new XDOP.Level2.Level2Argument("", 0, TerminalLanguage, new DataType(SimpleType.dt_string));
                    result = arg.ValueToString(coscomv4_IDevice.ifo);
                    return;
                }
                if (varIndex == 2)
                {
                    string Permissions = "";
                    this.ExtendedRemoteService_Get_Permissions(ref Permissions);
                    XDOP.Level2.Level2Argument arg = new XDOP.Level2.Level2Argument("", 0, Permissions, new DataType(SimpleType.dt_string));
                    result = arg.ValueToString(coscomv4_IDevice.ifo);
                    return;
                }
                // Indices 0 to 2 return before this point, so the else branch catches every other
                // index, negative ones included, and throws error 123.
                if (varIndex == 3)
                {
                    byte RequestedProfileResult = 0;
                    this.ExtendedRemoteService_Get_RequestedProfileResult(ref RequestedProfileResult);
                    XDOP.Level2.Level2Argument arg = new XDOP.Level2.Level2Argument("", 0, RequestedProfileResult, new DataType(SimpleType.dt_ui1));
                    result = arg.ValueToString(coscomv4_IDevice.ifo);
                    return;
                }
                else
                {
                    // Code 123 is also the code for a wrong argument count in action messages.
                    throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123u, "index not suitable for get"));
                }
            }
        }

        /// <summary>
        /// Runs one action of service 1. It checks the argument count where one is required,
        /// decodes each argument by its Index field and calls the matching abstract method. Unknown
        /// action or service indices do nothing.
        /// </summary>
        public void ProcessActionMessage_ExtendedRemote(int actionindex, int serviceindex, List<Level1Argument> inargs, ref List<Level1Argument> outArgs)
        {
            // Within the try, a failure either throws an XDOPDeviceException on purpose or is
            // turned into one by the catches below.
            try
            {
                if (serviceindex == 1)
                {
                    if (actionindex == 0)
                    {
                        // Only the count is checked, not which indices arrive, so a lone argument
                        // with an Index other than 0 leaves EventMask at its default.
                        if (inargs.Count != 1)
                        {
                            XDOP.Core.Exception.XDOPErrorCode error = new XDOP.Core.Exception.XDOPErrorCode(123u, "invalid parameter count");
                            XDOP.Core.Exception.XDOPDeviceException dex = new XDOP.Core.Exception.XDOPDeviceException(error);
                            throw dex;
                        }

                        string EventMask = "";
                        // Arguments are matched by Index rather than by position, so their order
                        // does not matter. If two share an Index, the later one wins.
                        foreach (Level1Argument arg in inargs)
                        {
                            if (arg.Index == 0)
                            {
                                // Any exception from decoding or casting reaches the general catch
                                // below and is reported as error 111.
                                EventMask = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue);
                            }
                        }

                        this.ExtendedRemoteService_SetEventMask(EventMask);
                    }

                    // The action blocks are separate ifs rather than else-ifs, but since
                    // actionindex does not change, only one block runs.
                    if (actionindex == 1)
                    {
                        if (inargs.Count != 2)
                        {
                            XDOP.Core.Exception.XDOPErrorCode error = new XDOP.Core.Exception.XDOPErrorCode(123u, "invalid parameter count");
                            XDOP.Core.Exception.XDOPDeviceException dex = new XDOP.Core.Exception.XDOPDeviceException(error);
                            throw dex;
                        }

                        string Message = "";
                        byte DisplayTime = 0;
                        foreach (Level1Argument arg in inargs)
                        {
                            if (arg.Index == 0)
                            {
                                Message = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue);
                            }
                            if (arg.Index == 1)
                            {
                                // DisplayTime is a byte, so the display time ranges from 0 to 255.
                                DisplayTime = (byte)DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue);
                            }
                        }

                        this.ExtendedRemoteService_ShowUserMessage(Message, DisplayTime);
                    }
                    if (actionindex == 2)
                    {
                        if (inargs.Count != 2)
                        {
                            XDOP.Core.Exception.XDOPErrorCode error = new XDOP.Core.Exception.XDOPErrorCode(123u, "invalid parameter count");
                            XDOP.Core.Exception.XDOPDeviceException dex = new XDOP.Core.Exception.XDOPDeviceException(error);
                            throw dex;
                        }

                        // If neither argument has Index 0, this two-byte default is passed on in
                        // place of an image.
                        byte[] ImageToShow = new byte[] { 0xAA, 0xFF };
                        byte DisplayTime = 0;
                        foreach (Level1Argument arg in inargs)
                        {
                            if (arg.Index == 0)
                            {
                                ImageToShow = (byte[])DataType.ValueFromByteArray(new DataType(SimpleType.dt_binbase64), arg.Value.RawValue);
                            }
                            if (arg.Index == 1)
                            {
                                DisplayTime = (byte)DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue);
                            }
                        }

                        this.ExtendedRemoteService_ShowUserImage(ImageToShow, DisplayTime);
                    }
                    // Action 3 passes the XML text unparsed, and turning it into a profile is left
                    // to the implementation.
                    if (actionindex == 3)
                    {
                        if (inargs.Count != 1)
                        {
                            XDOP.Core.Exception.XDOPErrorCode error = new XDOP.Core.Exception.XDOPErrorCode(123u, "invalid parameter count");
                            XDOP.Core.Exception.XDOPDeviceException dex = new XDOP.Core.Exception.XDOPDeviceException(error);
                            throw dex;
                        }

                        string ProfileXML = "";
                        foreach (Level1Argument arg in inargs)
                        {
                            if (arg.Index == 0)
                            {
                                ProfileXML = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue);
                            }
                        }

                        this.ExtendedRemoteService_StartProfile(ProfileXML);
                    }

                    // Action 4 requires exactly two arguments: the external software name at Index
                    // 0 and the requested permissions as one string at Index 1.
                    if (actionindex == 4)
                    {
                        if (inargs.Count != 2)
                        {
                            XDOP.Core.Exception.XDOPErrorCode error = new XDOP.Core.Exception.XDOPErrorCode(123u, "invalid parameter count");
                            XDOP.Core.Exception.XDOPDeviceException dex = new XDOP.Core.Exception.XDOPDeviceException(error);
                            throw dex;
                        }

                        string ExtSoftwareName = "";
                        string RequestedPermissions = "";

                        foreach (Level1Argument arg in inargs)
                        {
                            if (arg.Index == 0)
                            {
                                ExtSoftwareName = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue);
                            }
                            if (arg.Index == 1)
                            {
                                RequestedPermissions = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue);
                            }
                        }

                        this.ExtendedRemoteService_RequestPermissions(ExtSoftwareName, RequestedPermissions);
                    }

                    // Actions 5 and 6 check no argument count. Missing arguments keep their
                    // defaults, and extra arguments are ignored unless their Index matches.
                    if (actionindex == 5)
                    {
                        string Name = "";
                        string PatientID = "";


                        foreach (Level1Argument arg in inargs)
                        {
                            if (arg.Index == 0)
                            {
                                Name = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue);
                            }
                            if (arg.Index == 1)
                            {
                                PatientID = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue);
                            }
                        }

                        this.ExtendedRemoteService_SetPersonData(Name, PatientID);
                    }
                    // Action 6 reads a single byte at Index 0 and ignores every other argument.
                    if (actionindex == 6)
                    {
                        byte Type = 0;

                        foreach (Level1Argument arg in inargs)
                        {
                            if (arg.Index == 0)
                            {
                                Type = (byte)DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue);
                            }
                        }

                        this.ExtendedRemoteService_ResetInterval(Type);
                    }
                }
            }
            catch (XDOP.Core.Exception.XDOPDeviceException)
            {
                // Device exceptions, such as the count errors above with code 123, pass through
                // unchanged, so the caller receives their original code and text.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, whether from decoding or from the abstract implementation, is
                // logged with its message and stack trace. It is then replaced by a device
                // exception with code 111 and an empty text, so exceptions leaving the try block
                // reach callers as XDOPDeviceException.
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, $"error process action: {ex.Message}{ex.StackTrace}");
                XDOP.Core.Exception.XDOPErrorCode error = new XDOP.Core.Exception.XDOPErrorCode(111u, "");
                XDOP.Core.Exception.XDOPDeviceException dex = new XDOP.Core.Exception.XDOPDeviceException(error);
                throw dex;
            }
        }

        #endregion
    }

}
