using XDOP.Core.Exception;
using System;
using System.Collections.Generic;
namespace XDOP.schemas_galdevia_org.service
{
    public class FirmwareUpdate : ISFirmwareUpdate, CodeGenerator.IServiceObjectMSR
    {
        private Level2.IService MyService;
        private OnChangeFirmwareUpdateUpdateStatus EventStorageUpdateStatus;
        /// <summary>
        /// Identifier of service "Firmware Update"-Service.
        /// </summary>
        public static string CodeGeneratorServiceType
        {
            get
            {
                return "urn:schemas-galdevia-org:service:FirmwareUpdate:2";
            }
        }

        public string ServiceType
        {
            get
            {
                return this.MyService.ServiceTypeIdentifier;
            }
        }
        public string ServiceId
        {
            get
            {
                return this.MyService.Id;
            }
        }
        public bool IsServiceOfType(string serviceType)
        {
            if (serviceType.Length < 1)
                return false;
            // Strips the version suffix so any version of the same type matches. For example,
            // "...:FirmwareUpdate:1" matches a service reporting ":2". The prefix test is a plain
            // StartsWith, so a longer type name that begins with the same text also matches.
            var index = serviceType.LastIndexOf(":");
            if (index < 0)
                return false;
            var type = serviceType.Substring(0, index);
            return this.MyService.ServiceTypeIdentifier.StartsWith(type);
        }
        /// <summary>
        /// Calls the <see cref="Service.IService.LoadService()"/> method.
        /// </summary>
        public void LoadService()
        {
            // Fails early with a clear message instead of a bare dereference when no service is
            // attached.
            if (this.MyService == null)
                throw new NullReferenceException("You must first connect to a device!");
            this.MyService.LoadService();
        }

        /// <summary>
        /// Calls <see cref="Service.IService.ServiceLoaded"/> property
        /// </summary>
        public bool ServiceLoaded
        {
            get
            {
                if (this.MyService == null)
                    throw new NullReferenceException("You must first connect to a device!");
                return this.MyService.ServiceLoaded;
            }
        }

        public int MajorVersion
        {
            get
            {
                // MajorVersion and MinorVersion are fixed at 1 and do not reflect the device's
                // reported service version.
                return 1;
            }
        }

        public int MinorVersion
        {
            get
            {
                return 1;
            }
        }

        #region Events
        /// <summary>
        /// Create a XDOPErrorCode according to the defines in the ServiceTemplate
        /// </summary>
        public static XDOPErrorCode Code900 = new XDOPErrorCode((ErrorCodeEnum)Enum.Parse(typeof(ErrorCodeEnum), "900"), "Request Not Possible");
        /// <summary>
        /// Create a XDOPErrorCode according to the defines in the ServiceTemplate
        /// </summary>
        public static XDOPErrorCode Code901 = new XDOPErrorCode((ErrorCodeEnum)Enum.Parse(typeof(ErrorCodeEnum), "901"), "Index ot of bounds");

        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        private object LockSubscribedToServiceEvents = new object();
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        private object lockUpdateStatus = new object();

        #endregion

        #region Constructor
        public FirmwareUpdate(Level2.IService service)
        {
            // IMPORTANT: Only handle the simple feedback events in this LIST!
            this.SubscribedToServiceEvents.Add("UpdateStatus", false);

            // Check if the version of the service is correct and this service is really implemented in the template-version
            var serviceId = "urn:schemas-galdevia-org:service:FirmwareUpdate";
            var serviceInVersion = 1;
            // The part before the last colon must match the FirmwareUpdate URN exactly. If there
            // is no colon, LastIndexOf gives -1 and Substring throws ArgumentOutOfRangeException
            // before the 1062 check runs.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals(serviceId))
                throw new XDOPException("1062");
            // Check if we have the correct version
            var xmlVersion = 2;
            // The trailing number after the last colon is the service version. For
            // "urn:schemas-galdevia-org:service:FirmwareUpdate:2" this parses to 2, which passes
            // because it is not below serviceInVersion (1). A missing or non-numeric suffix throws
            // 1062.
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out xmlVersion))
                throw new XDOPException("1062");
            if (serviceInVersion > xmlVersion)
                throw new XDOPException("1062");

            this.MyService = service;
        }
        #endregion

        #region Service Callback
        private void XDOPServiceCallback(Level2.IService service, string varName, object value)
        {
            // Ignores callbacks that come from any service other than the one this wrapper was
            // built with.
            if (!service.Equals(this.MyService))
                return;

            // Variable value grsichert mitschreiben damit bei Eventregistrierungen zur√ºckgegeben werden kann
            lock (this.LockSubscribedToServiceEvents)
            {
                if (this.MyVariableValues.ContainsKey(varName))
                    this.MyVariableValues.Remove(varName);
                // Keeps the latest value of each variable so late subscribers can be given it when
                // they register.
                this.MyVariableValues.Add(varName, value);
            }

            // Handle Events
            if (varName.Equals("UpdateStatus") && this.EventStorageUpdateStatus != null)
                this.EventStorageUpdateStatus((byte)value);
        }
        #endregion

        #region Action

        /// <summary>
        /// Calls the device to invoke the action.
        /// </summary>
        public void GetFirmwareVersion (ref string FirmwareVersion)
        {
			var inParms = new Dictionary<string, object>();
			var outParms = new Dictionary<string, object>();
			this.MyService.InvokeAction("GetFirmwareVersion", inParms, ref outParms);

			// The device must return FirmwareVersion; its absence is treated as a failed action.
			if (!outParms.ContainsKey("FirmwareVersion"))
				throw new Exception("An out argument couldn't be mapped, " +
					"action was: GetFirmwareVersion, " +
					"Argument: FirmwareVersion");
			FirmwareVersion = (string)outParms["FirmwareVersion"];
		}

        /// <summary>
        /// Calls the device to invoke the action.
        /// </summary>
        public void GetHardwareRevision (ref byte Hardware, ref byte Revision)
        {
			var inParms = new Dictionary<string, object>();
			var outParms = new Dictionary<string, object>();
			this.MyService.InvokeAction("GetHardwareRevision", inParms, ref outParms);

			// A missing Hardware out argument is treated as a failed action, as in
			// GetFirmwareVersion.
			if (!outParms.ContainsKey("Hardware"))
				throw new Exception("An out argument couldn't be mapped, " +
					"action was: GetHardwareRevision, " +
					"Argument: Hardware");
			else
				Hardware = (byte)outParms["Hardware"];

			// A missing Revision out argument is treated as a failed action.
			if (!outParms.ContainsKey("Revision"))
				throw new Exception("An out argument couldn't be mapped, " +
					"action was: GetHardwareRevision, " +
					"Argument: Revision");
			else
				Revision = (byte)outParms["Revision"];
		}

        /// <summary>
        /// Calls the device to invoke the action.
        /// </summary>
        public void EnterFirmwareUpdateMode ()
        {
			var inParms = new Dictionary<string, object>();
			var outParms = new Dictionary<string, object>();
			this.MyService.InvokeAction("EnterFirmwareUpdateMode", inParms, ref outParms);

		}

        /// <summary>
        /// Calls the device to invoke the action.
        /// </summary>
        public void WriteFirmwareBytes (uint Index, byte[] Bytes)
        {
			var inParms = new Dictionary<string, object>();
			var outParms = new Dictionary<string, object>();
			// The argument names Index and Bytes must match the names the service action expects.
			inParms.Add("Index", Index);
			inParms.Add("Bytes", Bytes);
			this.MyService.InvokeAction("WriteFirmwareBytes", inParms, ref outParms);

		}

        /// <summary>
        /// Calls the device to invoke the action.
        /// </summary>
        public void StartUpdate ()
        {
			var inParms = new Dictionary<string, object>();
			var outParms = new Dictionary<string, object>();
			this.MyService.InvokeAction("StartUpdate", inParms, ref outParms);

		}

        #endregion

        #region State Variables

        /// <summary>
        /// Reads the state variable from the device.
        /// </summary>
        public byte UpdateStatus
        {
            get
            {
				// Each read queries the device; it does not use the cached value. A value not
				// stored as a boxed byte throws InvalidCastException.
				return (byte) this.MyService.QueryVariable("UpdateStatus");

			}
        }
		#endregion

		#region Events

		/// <summary>
		/// Register or deregister the event
		/// </summary>
		public event OnChangeFirmwareUpdateUpdateStatus UpdateStatusChanged
        {
            add
            {
                // We need different locks here because in some situations the type specific storage will have 0 entries 
                // so others would add the eventhandler again to XDOP.
                lock (this.lockUpdateStatus)
                {
                    lock (this.LockSubscribedToServiceEvents)
                    {
                        // XDOP event callback anmelden, falls noch nicht angemeldet
                        if (this.SubscribedToServiceEvents["UpdateStatus"] == false)
                            this.MyService.AddEventCallback(XDOPServiceCallback, "UpdateStatus");
                        // Das erste Mal wird der Client noch am XDOPServiceCallback vorbei'gehen, aber dort die values schreiben, also da gecachte Werte bei spÃ¤teren RegistrierungenrÃ¼berreichen
                        else if(this.MyVariableValues.ContainsKey("UpdateStatus"))
                            value.Invoke((byte)this.MyVariableValues["UpdateStatus"]);
                        // Besser XDOP-Eventregistrierung ausserhalb des UserDefinedEventObject.locks (Zieht sonst das globale XDOP-Lock)
                        this.SubscribedToServiceEvents["UpdateStatus"] = true;
                    }
                    // The handler is added after the flag is set, so a callback that arrives
                    // during registration may run before this handler is attached.
                    this.EventStorageUpdateStatus += value;
                }
            }
            remove
            {
                lock (this.lockUpdateStatus)
                {
                    // The handler is removed before checking, so the emptiness test below sees the
                    // delegate without it.
                    this.EventStorageUpdateStatus -= value;
                    lock(this.LockSubscribedToServiceEvents)
                        if (this.SubscribedToServiceEvents["UpdateStatus"])
                        {
                            // The service callback is removed only after the last handler is gone.
                            // The flag is reset so the next add registers the callback again.
                            if (this.EventStorageUpdateStatus == null || this.EventStorageUpdateStatus.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(XDOPServiceCallback, "UpdateStatus");
                                this.SubscribedToServiceEvents["UpdateStatus"] = false;
                            }
                        }
                }
            }
        }
		#endregion

    }
}
