/*
 * Serves one remote client of the extended remote service: it answers reads of RFID, terminal
 * language, permissions and profile-start result, and it accepts permission requests, person data,
 * messages, images and profiles. Per-client permissions live in the shared ProtocolManagement
 * trusted-IP dictionary, keyed by the address that GetRemoteIP derives from MyTransport. A binary
 * event mask set by the client decides which variables are pushed; setting it first sends the
 * current values through SendInitEvent. Later changes from NFC, language and trusted-IP events,
 * and from profile results, are pushed through the Update_ methods only for the bits that are set.
 * Two static sixty-second timestamp lists throttle external content and declined profile starts
 * across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.Communication.Protocols;
using XDOP.Core;
using XDOP.Core.Exception;
using System.Windows.Media.Imaging;
using System.IO;
using static MCU_VI.Logic.Communication.ProtocolManagement;
using XDOP.Transport;
using MCU_VI.Logic.Control;

namespace MCU_VI.Logic.Communication.Protocols.ExtendedRemote
{
    /// <summary>
    /// Each instance subscribes to singletons in its constructor and reads per-client state through
    /// MyTransport, so MyTransport must be assigned before any client call that touches
    /// permissions.
    /// </summary>
    internal class ExtendedRemote_Service_DeviceImplementation : ExtendedRemote_Service_IDevice
    {
        /// <summary>
        /// Bit values for the event mask. The mask string is parsed as binary with the rightmost
        /// character as bit 0, so "0101" selects iRFID and iPermissions.
        /// </summary>
        private enum VariableIndices
        {
            iRFID = (1 << 0),
            iTerminalLanguage = (1 << 1),
            iPermissions = (1 << 2),
            iRequestedProfileResult = (1 << 3),
        }

        /// <summary>
        /// Plain variable numbers sent as the variable id in pushed updates, matching the bit
        /// positions of VariableIndices.
        /// </summary>
        private enum CoscomVariableIndices
        {
            iRFID = 0,
            iTerminalLanguage = 1,
            iPermissions = 2,
            iRequestedProfileResult = 3,
        }

        /// <summary>
        /// Values the client reads as a byte: 0 declined, 1 waiting for the terminal's decision, 2
        /// started.
        /// </summary>
        internal enum RequestedProfileResultEnum
        {
            NOTACCECPTED = 0,
            PENDINGREQUEST = 1,
            ACCEPTED = 2
        }
        /// <summary>
        /// Starts at 0, which is NOTACCECPTED. Write it through CurrentRequestedProfileResult so
        /// that subscribed clients are updated.
        /// </summary>
        private RequestedProfileResultEnum MyCurrentRequestedProfileResult = 0;

        /// <summary>
        /// Upper bound on the length of the event mask string and of the requested-permissions
        /// string.
        /// </summary>
        byte VariableCount = 4;

        public int ID;
        public XDOP.Transport.ITransport MyTransport;

        /// <summary>
        /// Parsed event mask. It stays 0, so nothing is pushed, until
        /// ExtendedRemoteService_SetEventMask succeeds.
        /// </summary>
        private uint CurrenEventMask = 0;

        /// <summary>
        /// implementation of device methods in ExtendedRemoteService.
        /// </summary>
        public ExtendedRemote_Service_DeviceImplementation()
        {
            // These subscriptions to singletons are never removed here, so the singletons keep
            // this instance alive.
            MCU_VI.Logic.Communication.NFC.NFC.Instance.NewRFID += Instance_NewRFID;
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += GetInstance_LanguageChanged;
            ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPsChanged += Instance_ExtendedRemoteServiceTrustedIPsChanged;
        }

        /// <summary>
        /// Rebuilds this client's permission string when the trusted list changes and pushes it,
        /// but only if the iPermissions bit is set.
        /// </summary>
        private void Instance_ExtendedRemoteServiceTrustedIPsChanged(object sender, EventArgs e)
        {
            string permissions = "";
            // The mask test is done before the lookup, so a client that has not subscribed causes
            // no lookup at all.
            if ((CurrenEventMask & (uint)VariableIndices.iPermissions) == (uint)VariableIndices.iPermissions)
            {
                // An unknown client gets one "0" for each name in the flag enum, the same form as
                // the other permission reads.
                if (!ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.ContainsKey(GetRemoteIP()))
                {
                    for (int i = 0; i < Enum.GetNames(typeof(ExtendedRemoteServicePermissionsFlag)).Length; i++)
                    {
                        permissions += "0";
                    }
                }
                else
                foreach (ProtocolManagement.ExtendedRemoteServicePermissions permission in ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()])
                {
                    // Allowed maps to "2", Pending to "1" and anything else to "0", one character
                    // per stored entry in list order.
                    permissions += ((permission.FlagValue == ProtocolManagement.ExtendedRemoteServicePermissionsFlagValue.Allowed) ? "2" :
                                   ((permission.FlagValue == ProtocolManagement.ExtendedRemoteServicePermissionsFlagValue.Pending) ? "1" : "0"));
                }
                Update_ExtendedRemoteService_Permissions(permissions);
            }
        }

        /// <summary>
        /// Pushes the current language name when the terminal language changes, only for clients
        /// whose mask has the iTerminalLanguage bit set.
        /// </summary>
        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            if ((CurrenEventMask & (uint)VariableIndices.iTerminalLanguage) == (uint)VariableIndices.iTerminalLanguage)
            {
                Update_ExtendedRemoteService_TerminalLanguage(MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentLanguage.ToString());
            }
        }

        #region event handler
        /// <summary>
        /// Forwards each new tag ID from the NFC reader to the client when the iRFID bit is set.
        /// </summary>
        private void Instance_NewRFID(object sender, MCU_VI.Logic.Communication.NFC.RFIDChangedEventArgs e)
        {
            if ((CurrenEventMask & (uint)VariableIndices.iRFID) == (uint)VariableIndices.iRFID)
            {
                Update_ExtendedRemoteService_RFID(e.ID);
            }
        }
        #endregion

        #region device methods

        /// <summary>
        /// returns the actual permissions for the current IP address in binary representation.
        /// "0" Flag is not allowed, "1" Flag is pending allowed, or "2" flag is allowed  at the position of the flag. like 010112
        /// if a pending value for one flag is returned. the software should periodically call again to get the permission descision
        /// </summary>
        /// <param name="Permissions">current permissions</param>
        public override void ExtendedRemoteService_Get_Permissions(ref string Permissions)
        {
            // Starts empty so that both branches build the result by appending.
            Permissions = "";
            // A client with no entry gets all zeros, one per flag name, and returns early.
            if(!ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.ContainsKey(GetRemoteIP()))
            {
                for (int i = 0; i < Enum.GetNames(typeof(ExtendedRemoteServicePermissionsFlag)).Length; i++)
                {
                    Permissions = Permissions + "0";
                }
                return;
            }
            foreach (ProtocolManagement.ExtendedRemoteServicePermissions permission in ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()])
            {
                // Appends each entry's numeric FlagValue, so the string has as many characters as
                // there are stored entries.
                Permissions = Permissions + ((int)permission.FlagValue).ToString();
            }
        }

        /// <summary>
        /// Returns the cached result of the last StartProfile request. It does not wait for a
        /// pending decision.
        /// </summary>
        public override void ExtendedRemoteService_Get_RequestedProfileResult(ref byte RequestedProfileResult)
        {
            RequestedProfileResult = (byte)MyCurrentRequestedProfileResult;
        }
        
        /// <summary>
        /// Reads the NFC reader's current ID directly, whatever the event mask is.
        /// </summary>
        public override void ExtendedRemoteService_Get_RFID(ref string RFID)
        {
            RFID = MCU_VI.Logic.Communication.NFC.NFC.Instance.CurrentID;
        }

        public override void ExtendedRemoteService_Get_TerminalLanguage(ref string TerminalLanguage)
        {
            TerminalLanguage = MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentLanguage.ToString();
        }

        /// <summary>
        /// Records a permission request for this client, marks newly requested flags Pending,
        /// revokes flags sent as '0' and raises NewPermissionsRequested so the terminal can decide.
        /// The caller is expected to poll the permissions afterwards.
        /// </summary>
        public override void ExtendedRemoteService_RequestPermissions(string extSoftwareName, string requestedPermissions)
        {
            // Throttle: the getter first drops timestamps older than 60 s. Six calls within a
            // minute pass and the seventh throws, because the count is checked before the new
            // timestamp is added.
            if (ExtendedRemote_Service_DeviceImplementation.LastExternalContent.Count > 5)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "to many external content"));
            }

            // Counted before the format checks, so a request that is rejected below still uses up
            // a throttle slot.
            AddExternalContent();

            //test for format in application side, because exception are not thrown back to software
            if (requestedPermissions.Length > VariableCount)
            {
                // A string longer than VariableCount (4) is rejected. Shorter strings pass this
                // check.
                throw new XDOPDeviceException(new XDOPErrorCode(123, "requested permissions too long"));
            }
            if (requestedPermissions == "")
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "empty permissions not allowed"));
            }
            try
            {
                // Parses only to check that the string holds binary digits. The value is discarded
                // and the characters are read one by one below.
                Convert.ToUInt32(requestedPermissions, 2);
            }
            catch (Exception)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "requested permissions has bad format"));
            }

            bool NotifyNewRequest = false;
            bool UpdatePermissionVariable = false;
            string newPermissions = "";
            // not in trusted list, so add it
            if (!ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.ContainsKey(GetRemoteIP()))
            {
                // A first request from this address creates the default entry list with every flag
                // NotAllowed.
                InitExtTrustedIPs(extSoftwareName);
            }
            else
            {
                // The software name is kept on the first entry. A request under a different name
                // discards the stored permissions and starts again from the defaults, so a new
                // name never inherits grants.
                if (ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.ContainsKey(GetRemoteIP()) && ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()][0].Name != extSoftwareName)
                {
                    ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.Remove(GetRemoteIP());
                    InitExtTrustedIPs(extSoftwareName);
                }
            }

            // k walks the request string in step with the stored entries, so the request must have
            // at least as many characters as the list has entries.
            int k = 0;
            foreach (ProtocolManagement.ExtendedRemoteServicePermissions permission in ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()])
            {
                // Position k of the request belongs to entry k of the stored list, counted from
                // the left. This is unlike the event mask, whose bits are counted from the right.
                char requestedPermissionFlag = requestedPermissions[k];


                // Asking for a flag ('1') that is not yet granted, or is granted under another
                // software name, makes it Pending and triggers both the push and the notification.
                // For example, the request "1" against a new client's single NotAllowed entry
                // yields "1".
                if ((requestedPermissionFlag == '1' && permission.FlagValue == ExtendedRemoteServicePermissionsFlagValue.Allowed && permission.Name != extSoftwareName) || // when allowed by other software, then its incorrect, if different sw name
                    (requestedPermissionFlag == '1' && (permission.FlagValue == ExtendedRemoteServicePermissionsFlagValue.NotAllowed || permission.FlagValue == ExtendedRemoteServicePermissionsFlagValue.Pending)))
                {
                    permission.FlagValue = ExtendedRemoteServicePermissionsFlagValue.Pending;
                    NotifyNewRequest = true;
                    UpdatePermissionVariable = true;
                }
                else if (requestedPermissionFlag == '1' && permission.FlagValue == ExtendedRemoteServicePermissionsFlagValue.Allowed)
                {
                }
                else if (requestedPermissionFlag == '0' && permission.FlagValue != ExtendedRemoteServicePermissionsFlagValue.NotAllowed)
                {
                    // Sending '0' revokes a flag that was Allowed or Pending. This needs only a
                    // push, not a notification.
                    UpdatePermissionVariable = true;
                    permission.FlagValue = ExtendedRemoteServicePermissionsFlagValue.NotAllowed;
                }
                // else, stay allowed at nothing changes
                newPermissions += (permission.FlagValue == ExtendedRemoteServicePermissionsFlagValue.Allowed) ? "2" :
                                  ((permission.FlagValue == ExtendedRemoteServicePermissionsFlagValue.Pending) ? "1" : "0");
                k++;
            }
            // Pushes the changed string only when something changed and the client subscribed to
            // iPermissions. A request that leaves every flag as it was sends nothing.
            if (UpdatePermissionVariable && ((CurrenEventMask & (uint)VariableIndices.iPermissions) == (uint)VariableIndices.iPermissions))
            {
                Update_ExtendedRemoteService_Permissions(newPermissions);
            }
            if (NotifyNewRequest)
            {
                // send event to put up a message box or whatever
                if (NewPermissionsRequested != null)
                {
                    // Passes the live entry list, so a handler that sets FlagValue to Allowed or
                    // NotAllowed changes what later permission reads return.
                    NewPermissionsRequested(this, new NewPermissionRequestEventArgs(extSoftwareName, ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()]));
                }
                // do not wait for the descision, software should periodically ask for permissions.
            }
        }

        /// <summary>
        /// Must only be called when the address has no key, because Dictionary.Add throws on a
        /// duplicate key.
        /// </summary>
        private void InitExtTrustedIPs(string extSoftwareName)
        {
            List<ProtocolManagement.ExtendedRemoteServicePermissions> Default = new List<ProtocolManagement.ExtendedRemoteServicePermissions>();
            // The default list has one entry, ImageAndText, which starts NotAllowed and carries
            // the address and software name.
            Default.Add(new ProtocolManagement.ExtendedRemoteServicePermissions(GetRemoteIP(), extSoftwareName, ProtocolManagement.ExtendedRemoteServicePermissionsFlag.ImageAndText, ProtocolManagement.ExtendedRemoteServicePermissionsFlagValue.NotAllowed));
            ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.Add(GetRemoteIP(), Default);
        }

        /// <summary>
        /// Parses the client's binary mask, then sends the current values of every selected
        /// variable at once so that the client starts in sync.
        /// </summary>
        public override void ExtendedRemoteService_SetEventMask(string EventMask)
        {
            // For example "1111" (15) subscribes to all four variables. Five or more characters
            // are rejected even if they are leading zeros.
            if (EventMask.Length > VariableCount)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "event mask too long"));
            }
            if (EventMask == "")
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "empty mask not allowed"));
            }
            try
            {
                // Convert.ToUInt32 with base 2 throws on characters other than 0 and 1. The catch
                // turns that into an XDOP error, and the previous mask stays in place.
                CurrenEventMask = Convert.ToUInt32(EventMask, 2);
                // Runs only after the mask is stored, because SendInitialVariables reads
                // CurrenEventMask.
                SendInitialVariables();
            }
            catch (Exception)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "event mask has bad format"));
            }
        }

        /// <summary>
        /// Cleans both strings with SanitizeInput and hands them to PersonDataChanged subscribers.
        /// No permission check is made here.
        /// </summary>
        public override void ExtendedRemoteService_SetPersonData(string Name, string PatientID)
        {
            Name = MCU_VI.Logic.Service.CommonFunctions.SanitizeInput(Name);
            PatientID = MCU_VI.Logic.Service.CommonFunctions.SanitizeInput(PatientID);
            if (PersonDataChanged != null)
            {
                PersonDataChanged(this, new PersonDataEventArgs(Name, PatientID));
            }
        }

        public override void ExtendedRemoteService_ResetInterval(byte type)
        {
            // type 0 resets the first interval, 1 the second and 99 both. Any other value passes
            // false twice.
            MCU_VI.Logic.Service.OptionsManagement.GetInstance.ResetServiceintervalls(type == 0 || type == 99, type == 1 || type == 99);
        }

        /// <summary>
        /// Shows an image sent by an authorised client. The order of checks is membership,
        /// throttle, the ImageAndText grant, then display time.
        /// </summary>
        public override void ExtendedRemoteService_ShowUserImage(byte[] imageToShow, byte displayTime)
        {
            // Rejects unknown clients and empty entry lists before the throttle, so such calls do
            // not use up a throttle slot.
            if (!ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.ContainsKey(GetRemoteIP()) || (ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()].Count == 0))
            {
                throw new XDOP.Core.Exception.XDOPDeviceException(100, "Not allowed");
            }

            // Shares the same six-per-minute limit and counter as RequestPermissions and
            // ShowUserMessage.
            if (ExtendedRemote_Service_DeviceImplementation.LastExternalContent.Count > 5)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "to many external content"));
            }
            AddExternalContent();

            //test for format in application side, because exception are not thrown back to software
            bool access = false;
            // The first entry whose flag is ImageAndText and whose value is Allowed grants access.
            // A Pending value is not enough.
            foreach (ProtocolManagement.ExtendedRemoteServicePermissions permission in ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()])
            {
                if ((permission.Flag == ExtendedRemoteServicePermissionsFlag.ImageAndText) && (permission.FlagValue == ExtendedRemoteServicePermissionsFlagValue.Allowed))
                {
                    access = true;
                    break;
                }
            }
            if (!access)
            {
                throw new XDOP.Core.Exception.XDOPDeviceException(100, "Not allowed");
            }

            // 0 is accepted and passed through. Otherwise the display time must lie between 5 and
            // 120 inclusive, so 4 or 121 throws.
            if (displayTime != 0)
            {
                if (displayTime < 5 || displayTime > 120)
                {
                    throw new XDOP.Core.Exception.XDOPDeviceException(100, "displaytime must be 0 or between 5 - 120 s");
                }
            }

            // Decodes the bytes as WPF image data. Undecodable bytes make EndInit throw, and that
            // exception leaves the method without being converted.
            BitmapImage bitmapImage = new BitmapImage();
            using (MemoryStream stream = new MemoryStream(imageToShow))
            {
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                // OnLoad reads the whole image during EndInit, so the bitmap stays usable after
                // the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it, such as the UI thread.
                bitmapImage.Freeze();
                if (ShowUserImageChanged != null)
                {
                    ShowUserImageChanged(this, new ShowUserMessageEventArgs(ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()][0].Name, "", bitmapImage, displayTime));
                }
            }
        }

        /// <summary>
        /// Carries the batch of initial variable values built by SendInitialVariables.
        /// </summary>
        internal class EventArgsInitVariables : EventArgs
        {
            internal List<XDOP.Core.Messages.UpdatedVariable> UpdatedVariables;
            public EventArgsInitVariables(List<XDOP.Core.Messages.UpdatedVariable> updatedVariables)
            {
                UpdatedVariables = updatedVariables;
            }
        }
        /// <summary>
        /// Raised with the initial snapshot after a new event mask has been accepted.
        /// </summary>
        public event EventHandler<EventArgsInitVariables> SendInitEvent;
        /// <summary>
        /// Builds one UpdatedVariable for each selected bit, in the order RFID, language, profile
        /// result, permissions, using the Coscom index as the id.
        /// </summary>
        private void SendInitialVariables()
        {
            List<XDOP.Core.Messages.UpdatedVariable> UpdatedVariables = new List<XDOP.Core.Messages.UpdatedVariable>();
            // RFID and language are encoded as strings and the profile result as a single unsigned
            // byte.
            if ((CurrenEventMask & (uint)VariableIndices.iRFID) == (uint)VariableIndices.iRFID)
            {
                XDOP.Level1.Level1Argument arg = new XDOP.Level1.Level1Argument((byte)CoscomVariableIndices.iRFID, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), MCU_VI.Logic.Communication.NFC.NFC.Instance.CurrentID));
                UpdatedVariables.Add(new XDOP.Core.Messages.UpdatedVariable(arg));
            }
            if ((CurrenEventMask & (uint)VariableIndices.iTerminalLanguage) == (uint)VariableIndices.iTerminalLanguage)
            {
                XDOP.Level1.Level1Argument arg = new XDOP.Level1.Level1Argument((byte)CoscomVariableIndices.iTerminalLanguage, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), DisplayOptionsManagement.GetInstance.CurrentLanguage.ToString()));
                UpdatedVariables.Add(new XDOP.Core.Messages.UpdatedVariable(arg));
            }
            if ((CurrenEventMask & (uint)VariableIndices.iRequestedProfileResult) == (uint)VariableIndices.iRequestedProfileResult)
            {
                XDOP.Level1.Level1Argument arg = new XDOP.Level1.Level1Argument((byte)CoscomVariableIndices.iRequestedProfileResult, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), (byte)CurrentRequestedProfileResult));
                UpdatedVariables.Add(new XDOP.Core.Messages.UpdatedVariable(arg));
            }
            if ((CurrenEventMask & (uint)VariableIndices.iPermissions) == (uint)VariableIndices.iPermissions)
            {
                // The permission string is built as in the trusted-IP handler: zeros for an
                // unknown client, otherwise 2/1/0 for each entry.
                if (!ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.ContainsKey(GetRemoteIP()))
                {
                    string permissions = "";
                    for (int i = 0; i < Enum.GetNames(typeof(ExtendedRemoteServicePermissionsFlag)).Length; i++)
                    {
                        permissions += "0";
                    }
                    XDOP.Level1.Level1Argument arg3 = new XDOP.Level1.Level1Argument((byte)CoscomVariableIndices.iPermissions, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), permissions));
                    UpdatedVariables.Add(new XDOP.Core.Messages.UpdatedVariable(arg3));
                }
                else { 
                string permissions = "";
                foreach (ProtocolManagement.ExtendedRemoteServicePermissions permission in ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()])
                {
                    permissions += ((permission.FlagValue == ProtocolManagement.ExtendedRemoteServicePermissionsFlagValue.Allowed) ? "2" :
                                   ((permission.FlagValue == ProtocolManagement.ExtendedRemoteServicePermissionsFlagValue.Pending) ? "1" : "0"));
                }
                    XDOP.Level1.Level1Argument arg3 = new XDOP.Level1.Level1Argument((byte)CoscomVariableIndices.iPermissions, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), permissions));
                    UpdatedVariables.Add(new XDOP.Core.Messages.UpdatedVariable(arg3));
                }
            }
            // An all-zero mask such as "0000" produces an empty list, and then no event is raised.
            if (UpdatedVariables.Count > 0)
            {
                SendInitEvent?.Invoke(this, new EventArgsInitVariables(UpdatedVariables));
            }
        }

        /// <summary>
        /// Every write goes through this setter so that clients subscribed to
        /// iRequestedProfileResult receive each change as it happens.
        /// </summary>
        private RequestedProfileResultEnum CurrentRequestedProfileResult
        {
            get
            {
                return MyCurrentRequestedProfileResult;
            }
            set
            {
                MyCurrentRequestedProfileResult = value;
                // The value is stored whether or not the bit is set, so a later read still returns
                // it.
                if ((CurrenEventMask & (uint)VariableIndices.iRequestedProfileResult) == (uint)VariableIndices.iRequestedProfileResult)
                {
                    Update_ExtendedRemoteService_RequestedProfileResult((byte)value);
                }
            }
        }

        /// <summary>
        /// Same checks as ShowUserImage, but for a sanitised text message. The event's image
        /// argument is null.
        /// </summary>
        public override void ExtendedRemoteService_ShowUserMessage(string message, byte displayTime)
        {
            // Sanitised before any check, so subscribers only ever receive the cleaned text.
            message = MCU_VI.Logic.Service.CommonFunctions.SanitizeInput(message); 
            if (!ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.ContainsKey(GetRemoteIP()) || (ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()].Count == 0))
            {
                throw new XDOP.Core.Exception.XDOPDeviceException(100, "Not allowed");
            }
            // Uses the shared external-content throttle. The slot is taken before the ImageAndText
            // check, so a client without the grant still uses up slots.
            if (ExtendedRemote_Service_DeviceImplementation.LastExternalContent.Count > 5)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "to many external content"));
            }
            AddExternalContent();

            //test for format in application side, because exception are not thrown back to software
            bool access = false;
            foreach(ProtocolManagement.ExtendedRemoteServicePermissions permission in ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()])
            {
                if((permission.Flag == ExtendedRemoteServicePermissionsFlag.ImageAndText)&&(permission.FlagValue == ExtendedRemoteServicePermissionsFlagValue.Allowed))
                {
                    access = true;
                    break;
                }
            }
            if(!access)
            {
                throw new XDOP.Core.Exception.XDOPDeviceException(100, "Not allowed");
            }

            // Range check as for images: 0 or 5 to 120 inclusive.
            if(displayTime!=0)
            {
                if (displayTime < 5 || displayTime > 120)
                {
                    throw new XDOP.Core.Exception.XDOPDeviceException(100, "displaytime must be between 5 - 120 s");
                }
            }

            // The sender name comes from the first stored entry, which holds the name given in the
            // last RequestPermissions.
            if (ShowUserMessageChanged != null)
            {
                ShowUserMessageChanged(this, new ShowUserMessageEventArgs(ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[GetRemoteIP()][0].Name, message, null, displayTime));
            }
        }
        
        /// <summary>
        /// store declined start profile requests per minute and block if too high
        /// </summary>
        private static List<DateTime> MyLastStartProfileDecline = new List<DateTime>();
        /// <summary>
        /// store external content communication per minute and block if too high
        /// </summary>
        private static List<DateTime> MyLastExternalContent = new List<DateTime>();

        /// <summary>
        /// Prunes from the front only, which works because entries are always appended with the
        /// current time and so stay oldest first.
        /// </summary>
        public static List<DateTime> LastStartProfileDecline
        {
            get
            {
                // For example, entries 70 s and 30 s old: the first is removed, the loop stops at
                // the second, and the count is 1.
                while (MyLastStartProfileDecline.Count > 0)
                {
                    if (DateTime.Now.Subtract(MyLastStartProfileDecline.First()).TotalSeconds > 60)
                    {
                        MyLastStartProfileDecline.RemoveAt(0);
                    }
                    else
                    {
                        break;
                    }
                }
                return MyLastStartProfileDecline;
            }
        }
        /// <summary>
        /// Prunes expired entries first, then records the decline. Two entries within 60 s block
        /// StartProfile.
        /// </summary>
        public static void AddStartProfileDecline()
        {
            while (MyLastStartProfileDecline.Count > 0)
            {
                if (DateTime.Now.Subtract(MyLastStartProfileDecline.First()).TotalSeconds > 60)
                {
                    MyLastStartProfileDecline.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }
            MyLastStartProfileDecline.Add(DateTime.Now);
        }

        /// <summary>
        /// Same pruning as LastStartProfileDecline, applied to the shared external-content list.
        /// </summary>
        public static List<DateTime> LastExternalContent
        {
            get
            {
                while (MyLastExternalContent.Count > 0)
                {
                    if (DateTime.Now.Subtract(MyLastExternalContent.First()).TotalSeconds > 60)
                    {
                        MyLastExternalContent.RemoveAt(0);
                    }
                    else
                    {
                        break;
                    }
                }
                return MyLastExternalContent;
            }
        }
        /// <summary>
        /// Instance method, but it writes the static list, so content from all clients counts
        /// against one limit.
        /// </summary>
        public void AddExternalContent()
        {
            while (MyLastExternalContent.Count > 0)
            {
                if (DateTime.Now.Subtract(MyLastExternalContent.First()).TotalSeconds > 60)
                {
                    MyLastExternalContent.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }
            MyLastExternalContent.Add(DateTime.Now);
        }

        /// <summary>
        /// Callback handed to StartProfileChanged subscribers. The terminal calls it with its
        /// decision, which updates the cached result and records a decline when the profile was
        /// refused.
        /// </summary>
        private void ResultDelegateStartProfile(bool started)
        {
            // Goes through the property so the decision is pushed to subscribed clients.
            CurrentRequestedProfileResult = started?RequestedProfileResultEnum.ACCEPTED:RequestedProfileResultEnum.NOTACCECPTED;
            if(!started)
            {
                AddStartProfileDecline();
            }
        }

        /// <summary>
        /// Parses the profile XML and asks the terminal to start it. The client learns the outcome
        /// by polling or through the pushed result.
        /// </summary>
        public override void ExtendedRemoteService_StartProfile(string profileXML)
        {
            // Refuses the request if more than one decline happened in the last 60 s. A second
            // decline therefore blocks further starts until the older one expires.
            if (ExtendedRemote_Service_DeviceImplementation.LastStartProfileDecline.Count > 1)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "request to often declined"));
            }
            try
            {
                // The three flags are passed through to LoadFromText as given.
                BasicProfile newProfile = BasicProfile.LoadFromText(profileXML, false, true, false);
                if (newProfile != null)
                {
                    if(StartProfileChanged!=null)
                    {
                        // Handlers receive ResultDelegateStartProfile and may call it later to
                        // report acceptance or refusal.
                        StartProfileChanged(this, new StartProfileEventArgs(newProfile, ResultDelegateStartProfile));
                    }
                    // Set after the event is raised, so a decision that a handler reports
                    // synchronously is replaced by PENDINGREQUEST.
                    CurrentRequestedProfileResult = RequestedProfileResultEnum.PENDINGREQUEST;
                }
                else
                {
                    // The exception thrown below is caught by the catch block, which records a
                    // second decline. A null profile therefore adds two entries and blocks the
                    // next minute.
                    AddStartProfileDecline();
                    CurrentRequestedProfileResult = RequestedProfileResultEnum.NOTACCECPTED;
                    throw new XDOP.Core.Exception.XDOPDeviceException(103, "invalid profile xml");
                }
            }
            catch (Exception) 
            {
                // Every failure in the try, including exceptions from StartProfileChanged
                // handlers, is counted as a decline and reported as invalid XML.
                AddStartProfileDecline();
                CurrentRequestedProfileResult = RequestedProfileResultEnum.NOTACCECPTED;
                throw new XDOP.Core.Exception.XDOPDeviceException(103, "invalid profile xml");
            }
        }

        /// <summary>
        /// Raised by the message and image methods, and by profile starts and permission requests,
        /// for the terminal UI to act on.
        /// </summary>
        public override event EventHandler<ShowUserMessageEventArgs> ShowUserMessageChanged;
        public override event EventHandler<ShowUserMessageEventArgs> ShowUserImageChanged;
        public override event EventHandler<StartProfileEventArgs> StartProfileChanged;
        public override event EventHandler<NewPermissionRequestEventArgs> NewPermissionsRequested;
        public override event EventHandler<PersonDataEventArgs> PersonDataChanged;

        /// <summary>
        /// The returned string is the key into the trusted-IP dictionary.
        /// </summary>
        private string GetRemoteIP()
        {
            // A TCP client is identified by its client IP.
            if (MyTransport != null && MyTransport is TCPServerTransport)
            {
                return ((TCPServerTransport)MyTransport).getClienIP().ToString();
            }
            // A serial client is identified by its port name.
            if (MyTransport != null && MyTransport is SerialTransport)
            {
                return ((SerialTransport)MyTransport).Parameter.Port;
            }
            // Any other transport, or no transport, gives an empty string, so all such clients
            // share one key.
            return "";
        }

        #endregion
    }
}
