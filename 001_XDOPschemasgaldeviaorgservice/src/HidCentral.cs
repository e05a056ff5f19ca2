using XDOP.Core.Exception;
using XDOP.Level2;

namespace XDOP.schemas_galdevia_org.service
{
    using System;
    using System.Collections.Generic;

    using CodeGenerator;

    
    /// <summary>
    /// The Hid Central Role of the Human Interface Device Service.
    ///
    /// The HidCentral is the central host role which is able to access and control HID over GATT services of peripheral HID over GATT devices.
    ///
    /// Available resources:
    /// - List of all characteristics: HID_INFORMATION, REPORT_MAP, HID_CONTROL_POINT, INFORMATION, REPORT, PROTOCOL_MODE, BOOT_KEYBOARD_INPUT_REPORT, BOOT_KEYBOARD_OUTPUT_REPORT, BOOT_MOUSE_INPUT_REPORT, REPORT_REFERENCE, EXTERNAL_REPORT_REFERENCE
    /// </summary>
    public class HidCentral : ISHidCentral, IServiceObjectBLE
    {
        private XDOP.Level2.IService MyService;
        private connectEventCallbackDelegate MyconnectEventCallback;
        
        private disconnectEventCallbackDelegate MydisconnectEventCallback;
        
        private inputReportEventCallbackDelegate MyinputReportEventCallback;
        
        private extReportEventCallbackDelegate MyextReportEventCallback;
        
        public static string CodeGeneratorServiceType
        {
            get
            {
                return "urn:schemas-galdevia-org:service:HidCentral:1";
            }
        }
        
        public string ServiceType
        {
            get
            {
                return MyService.ServiceTypeIdentifier;
            }
        }
        
        public string ServiceId
        {
            get
            {
                return MyService.Id;
            }
        }
        
        public bool IsServiceOfType(string serviceType)
        {
            // An empty string returns false before the search. A null argument throws
            // NullReferenceException here.
            if (serviceType.Length < 1)
            {
                return false;
            }
            else
            {
                // The version suffix is removed, so any major version of the same URN matches. For
                // example, "urn:...:HidCentral:2" becomes "urn:...:HidCentral", which is a prefix
                // of "urn:...:HidCentral:1".
                int lastIndex = serviceType.LastIndexOf(":");
                if (lastIndex < 0)
                {
                    return false;
                }
                string temp = serviceType.Substring(0, lastIndex);
                // This is a prefix test, not equality. A shorter argument such as
                // "urn:schemas-galdevia-org:service:Hid:1" also matches "…:HidCentral:1", because
                // "urn:…:service:Hid" is a prefix of it.
                return MyService.ServiceTypeIdentifier.StartsWith(temp);
            }
        }
        
        public void LoadService()
        {
            // This guard can only trigger if MyService is somehow null. The constructor always
            // assigns it or throws.
            if (MyService == null)
            {
                throw new NullReferenceException("You must first connect to a device!");
            }
            MyService.LoadService();
        }
        
        public bool ServiceLoaded
        {
            get
            {
                // The same null guard as in LoadService, applied to the property getter.
                if (MyService == null)
                {
                    throw new NullReferenceException("You must first connect to a device!");
                }
                return MyService.ServiceLoaded;
            }
        }
        
        /// <summary>
        /// This is fixed at 1 and matches the minimum version required by the constructor check.
        /// </summary>
        public int MajorVersion
        {
            get
            {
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
        
        /// <summary>
        /// Sets or gets the Callback registered for event: ConnectEvent
        ///
        /// See the documentation for connectEventCallbackDelegate class.
        /// </summary>
        public connectEventCallbackDelegate connectEventCallback
        {
            get
            {
                return MyconnectEventCallback;
            }
            set
            {
                MyconnectEventCallback = value;
            }
        }
        
        /// <summary>
        /// Sets or gets the Callback registered for event: DisconnectEvent
        ///
        /// See the documentation for disconnectEventCallbackDelegate class.
        /// </summary>
        public disconnectEventCallbackDelegate disconnectEventCallback
        {
            get
            {
                return MydisconnectEventCallback;
            }
            set
            {
                MydisconnectEventCallback = value;
            }
        }
        
        /// <summary>
        /// Sets or gets the Callback registered for event: InputReportEvent
        ///
        /// See the documentation for inputReportEventCallbackDelegate class.
        /// </summary>
        public inputReportEventCallbackDelegate inputReportEventCallback
        {
            get
            {
                return MyinputReportEventCallback;
            }
            set
            {
                MyinputReportEventCallback = value;
            }
        }
        
        /// <summary>
        /// Sets or gets the Callback registered for event: ExtReportEvent
        ///
        /// See the documentation for extReportEventCallbackDelegate class.
        /// </summary>
        public extReportEventCallbackDelegate extReportEventCallback
        {
            get
            {
                return MyextReportEventCallback;
            }
            set
            {
                MyextReportEventCallback = value;
            }
        }
        
        private void AddServiceCallbackMethod()
        {
            // One delegate handles every event name. Setting it again replaces the earlier handler
            // on the service.
            MyService.SetCallbackMethod(new XDOP.Level2.ICallbackMethod(MyXDOPServiceCallbackMethod));
        }
        
        /// <summary>
        /// This is the single entry point for all pushed events from the service. The callback name
        /// selects the delegate. argumentsOut is always set to an empty dictionary first, so the
        /// out parameter is assigned even when an exception is thrown later.
        /// </summary>
        private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, object> argumentsIn, out Dictionary<string, object> argumentsOut)
        {
            argumentsOut = new Dictionary<string, object>();
            if (callbackName.Equals("ConnectEvent"))
            {
                if (connectEventCallback != null)
                {
                    // The unboxing casts need the exact boxed types: byte for Err, string for
                    // Address and uint for Id. A value boxed as int, for example, throws
                    // InvalidCastException. A missing key throws KeyNotFoundException.
                    connectEventCallback((byte)argumentsIn["Err"], (string)argumentsIn["Address"], (uint)argumentsIn["Id"]);
                }
                else
                {
                    // An event that arrives with no delegate registered raises an error back to
                    // the service layer instead of being dropped. Register callbacks before any
                    // device activity that can produce events.
                    throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
                }
            }
            else if (callbackName.Equals("DisconnectEvent"))
            {
                if (disconnectEventCallback != null)
                {
                    // Id and Reason must both arrive boxed as uint.
                    disconnectEventCallback((uint)argumentsIn["Id"], (uint)argumentsIn["Reason"]);
                }
                else
                {
                    throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
                }
            }
            else if (callbackName.Equals("InputReportEvent"))
            {
                if (inputReportEventCallback != null)
                {
                    // ReportIdx arrives boxed as byte and Data as byte[]. The array is handed to
                    // the callback as received.
                    inputReportEventCallback((uint)argumentsIn["Id"], (byte)argumentsIn["ReportIdx"], (byte[])argumentsIn["Data"]);
                }
                else
                {
                    throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
                }
            }
            else if (callbackName.Equals("ExtReportEvent"))
            {
                if (extReportEventCallback != null)
                {
                    // ExtIdx is the external report index, the same one used by getExtReportInfo
                    // and readExtReport.
                    extReportEventCallback((uint)argumentsIn["Id"], (byte)argumentsIn["ExtIdx"], (byte[])argumentsIn["Data"]);
                }
                else
                {
                    throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
                }
            }
            else
            {
                // Any callback name other than the four events listed throws a plain Exception.
                // Adding a new event means adding a branch here.
                throw new Exception("Callback not found!");
            }
        }
        
        /// <summary>
        /// The subscription map and its lock object are declared, but nothing in this class reads
        /// or writes them.
        /// </summary>
        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        
        private object LockSubscribedToServiceEvents = new object();
        
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        
        public HidCentral(XDOP.Level2.IService service)
        {
            // This local shadows the MajorVersion property. Both hold 1, but changing one does not
            // change the other.
            int MajorVersion = 1;
            
            // The prefix before the last ':' must match the HidCentral URN exactly. If there is no
            // ':' in the identifier, LastIndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException, not XDOPException.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:HidCentral"))
            {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            int version;
            // The text after the last ':' must parse as an int. For example, "...:HidCentral:1"
            // gives 1, and "...:HidCentral:1a" fails with XDOPException "1062".
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":")+1), out version))
            {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            // Only an older remote version is rejected. Version 1 and any higher number pass, so a
            // newer remote service is accepted without a check on the minor version.
            if (MajorVersion > version)
            {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }

            // MyService is set only after every check passes, so a rejected service never gets the
            // callback hook.
            MyService = service;
            // This must run after MyService is assigned, because AddServiceCallbackMethod
            // dereferences it.
            AddServiceCallbackMethod();
        }
        
        
        
        /// <summary>
        /// This keeps the last value seen for each variable name, and only for this wrapper's own
        /// service. Values from other services are ignored.
        /// </summary>
        private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, object value)
        {
            if (!service.Equals(MyService))
            {
                return;
            }
            // The entry is removed and then added again so that a repeated name overwrites the
            // value. Calling Add alone would throw ArgumentException on a duplicate key.
            if (MyVariableValues.ContainsKey(varName))
            {
                MyVariableValues.Remove(varName);
            }
            MyVariableValues.Add(varName, value);
        }
        
        
        /// <summary>
        /// Activates the pushing of input reports from the HID device if Notify is supported.
        /// If the HID device doesn't support notification, a call to ``readInputReport`` must be used to retrieve the input report.
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] ReportIdx      Input report index, obtained after this report is detected during HID report procedure. The report must have a client characteristic configuration descriptor to be possible to notify.
        /// \param[in] Enable      Enable the sending of report index inputs from the peripheral or not.
        /// </summary>
        public void enableInputReportNotify(uint Id, byte ReportIdx, bool Enable)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            _MyArgumentsIn.Add("ReportIdx", ReportIdx);
            _MyArgumentsIn.Add("Enable", Enable);


            // The argument keys must match the remote action's parameter names exactly, including
            // case. Enable is sent as a bool.
            MyService.InvokeAction("enableInputReportNotify", _MyArgumentsIn, ref _MyArgumentsOut);
        }
        
        
        /// <summary>
        /// Read the report map of the peripheral.
        /// It is formatted according to the HID report descriptor. 
        /// The report map contains reports formatted according to the HID Report Descriptor.
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[out] Data      The Report map gathered from the peripheral.
        /// </summary>
        public void readReportMap(uint Id, ref byte[] Data)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);


            // The remote call raises errors such as "1059", "1060" and "1061" itself. The check
            // below only guards against a reply that is missing the expected key.
            MyService.InvokeAction("readReportMap", _MyArgumentsIn, ref _MyArgumentsOut);
            if(!_MyArgumentsOut.ContainsKey("Data"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: readReportMap, Argument: Data");
            }
            // The cast requires Data to be boxed as byte[]. Any other type throws
            // InvalidCastException.
            Data = (byte[])_MyArgumentsOut["Data"];
        }
        
        
        /// <summary>
        /// Read the HID information characteristic
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[out] BcdHid      BcdHid
        /// \param[out] CountryCode      CountryCode
        /// \param[out] Flags      Flags
        /// </summary>
        public void readHidInformation(uint Id, ref ushort BcdHid, ref byte CountryCode, ref byte Flags)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);


            // All three outputs must be present. The method stops at the first missing key, so
            // later outputs are never read.
            MyService.InvokeAction("readHidInformation", _MyArgumentsIn, ref _MyArgumentsOut);
            if(!_MyArgumentsOut.ContainsKey("BcdHid"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: readHidInformation, Argument: BcdHid");
            }
            // BcdHid must arrive boxed as ushort. A boxed int, for example, fails the unboxing
            // cast.
            BcdHid = (ushort)_MyArgumentsOut["BcdHid"];
            if(!_MyArgumentsOut.ContainsKey("CountryCode"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: readHidInformation, Argument: CountryCode");
            }
            CountryCode = (byte)_MyArgumentsOut["CountryCode"];
            if(!_MyArgumentsOut.ContainsKey("Flags"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: readHidInformation, Argument: Flags");
            }
            Flags = (byte)_MyArgumentsOut["Flags"];
        }
        
        
        /// <summary>
        /// Write a suspend.
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// </summary>
        public void writeControlPointSuspend(uint Id)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);


            MyService.InvokeAction("writeControlPointSuspend", _MyArgumentsIn, ref _MyArgumentsOut);
        }
        
        
        /// <summary>
        /// Write a exit suspend.
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			 		
        /// 
        /// \param[in] Id      Device id.
        /// </summary>
        public void writeControlPointExitSuspend(uint Id)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);


            MyService.InvokeAction("writeControlPointExitSuspend", _MyArgumentsIn, ref _MyArgumentsOut);
        }
        
        
        /// <summary>
        /// Write output report (optional)
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] ReportIdx      Report index obtained after detected through HID report procedure of type output report.
        /// \param[in] Data      Raw report data.
        /// </summary>
        public void writeOutputReport(uint Id, byte ReportIdx, byte[] Data)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            _MyArgumentsIn.Add("ReportIdx", ReportIdx);
            // Data is forwarded as given. A null or empty array is not rejected here.
            _MyArgumentsIn.Add("Data", Data);


            MyService.InvokeAction("writeOutputReport", _MyArgumentsIn, ref _MyArgumentsOut);
        }
        
        
        /// <summary>
        /// Read protocol mode. 1:Report Protocol, 0:Boot Protocol
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[out] Mode      1:Report Protocol, 0:Boot Protocol.
        /// </summary>
        public void readProtocolMode(uint Id, ref byte Mode)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);


            // Mode must arrive boxed as byte. Per the summary, 1 means Report Protocol and 0 means
            // Boot Protocol.
            MyService.InvokeAction("readProtocolMode", _MyArgumentsIn, ref _MyArgumentsOut);
            if(!_MyArgumentsOut.ContainsKey("Mode"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: readProtocolMode, Argument: Mode");
            }
            Mode = (byte)_MyArgumentsOut["Mode"];
        }
        
        
        /// <summary>
        /// Write protocol mode. 1:Report Protocol, 0:Boot Protocol
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] Mode      Mode index. 1: Report Protocol, 0:Boot Protocol
        /// </summary>
        public void writeProtocolMode(uint Id, byte Mode)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            // Mode is passed through without a range check, so values other than 0 or 1 reach the
            // remote action unchanged.
            _MyArgumentsIn.Add("Mode", Mode);


            MyService.InvokeAction("writeProtocolMode", _MyArgumentsIn, ref _MyArgumentsOut);
        }
        
        
        /// <summary>
        /// Read an input report. (optional)
        ///
        /// NOTE: could use ``enableInputReportNotify`` instead.
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] ReportIdx      Input report index obtained after detected through HID report procedure of type input report.
        /// \param[out] Data      Raw report data.
        /// </summary>
        public void readInputReport(uint Id, byte ReportIdx, ref byte[] Data)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            _MyArgumentsIn.Add("ReportIdx", ReportIdx);


            // This is the polling alternative for devices that don't notify. The result is not
            // cached in MyVariableValues.
            MyService.InvokeAction("readInputReport", _MyArgumentsIn, ref _MyArgumentsOut);
            if(!_MyArgumentsOut.ContainsKey("Data"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: readInputReport, Argument: Data");
            }
            Data = (byte[])_MyArgumentsOut["Data"];
        }
        
        
        /// <summary>
        /// Write an input report.(optional)
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] ReportIdx      Input report index obtained after detected through HID report procedure of type input report.
        /// \param[in] Data      Raw report data.
        /// </summary>
        public void writeInputReport(uint Id, byte ReportIdx, byte[] Data)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            _MyArgumentsIn.Add("ReportIdx", ReportIdx);
            // Data is forwarded without a length or null check, just as in writeOutputReport.
            _MyArgumentsIn.Add("Data", Data);


            MyService.InvokeAction("writeInputReport", _MyArgumentsIn, ref _MyArgumentsOut);
        }
        
        
        /// <summary>
        /// Read an output report.(optional)
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] ReportIdx      Output report index obtained after detected through HID report procedure of type output report.
        /// \param[out] Data      Raw report data.
        /// </summary>
        public void readOutputReport(uint Id, byte ReportIdx, ref byte[] Data)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            _MyArgumentsIn.Add("ReportIdx", ReportIdx);


            MyService.InvokeAction("readOutputReport", _MyArgumentsIn, ref _MyArgumentsOut);
            if(!_MyArgumentsOut.ContainsKey("Data"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: readOutputReport, Argument: Data");
            }
            Data = (byte[])_MyArgumentsOut["Data"];
        }
        
        
        /// <summary>
        /// Read an feature report. (optional)
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] ReportIdx      Feature report index obtained after detected through HID report procedure of type feature report.
        /// \param[out] Data      Raw report data.
        /// </summary>
        public void readFeatureReport(uint Id, byte ReportIdx, ref byte[] Data)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            _MyArgumentsIn.Add("ReportIdx", ReportIdx);


            MyService.InvokeAction("readFeatureReport", _MyArgumentsIn, ref _MyArgumentsOut);
            if(!_MyArgumentsOut.ContainsKey("Data"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: readFeatureReport, Argument: Data");
            }
            Data = (byte[])_MyArgumentsOut["Data"];
        }
        
        
        /// <summary>
        /// Write a feature report. (optional)
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] ReportIdx      Report index obtained after detected through HID report procedure of type feature report.
        /// \param[in] Data      Raw report data.
        /// </summary>
        public void writeFeatureReport(uint Id, byte ReportIdx, byte[] Data)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            _MyArgumentsIn.Add("ReportIdx", ReportIdx);
            // Data is forwarded unchanged. Validation, if any, is left to the remote action.
            _MyArgumentsIn.Add("Data", Data);


            MyService.InvokeAction("writeFeatureReport", _MyArgumentsIn, ref _MyArgumentsOut);
        }
        
        
        /// <summary>
        /// Gets information about external report descriptors. The index is based on the devices number of external reference descriptors.
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] ExtIdx      The external report index.
        /// \param[out] ExtUuid      Returnes the UUID of the external reference report descriptor (0 if not resolved or can't be represented in 16 bits). other case if it can not be represented in 16 bits. 0 if not resolved
        /// \param[out] ReportId      Returns the report id defined in the external reference report descriptor.
        /// \param[out] ReportType      Returns the report type defined in the external reference report descriptor.
        /// \param[out] Resolved      Returns true if the external report is resolved or false if not.
        /// </summary>
        public void getExtReportInfo(uint Id, byte ExtIdx, ref ushort ExtUuid, ref byte ReportId, ref byte ReportType, ref bool Resolved)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            _MyArgumentsIn.Add("ExtIdx", ExtIdx);


            // All four outputs are required, in the order ExtUuid, ReportId, ReportType and
            // Resolved. The first missing one throws.
            MyService.InvokeAction("getExtReportInfo", _MyArgumentsIn, ref _MyArgumentsOut);
            if(!_MyArgumentsOut.ContainsKey("ExtUuid"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: getExtReportInfo, Argument: ExtUuid");
            }
            // An ExtUuid of 0 is documented to mean the UUID is unresolved or does not fit in 16
            // bits. Check Resolved before relying on it.
            ExtUuid = (ushort)_MyArgumentsOut["ExtUuid"];
            if(!_MyArgumentsOut.ContainsKey("ReportId"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: getExtReportInfo, Argument: ReportId");
            }
            ReportId = (byte)_MyArgumentsOut["ReportId"];
            if(!_MyArgumentsOut.ContainsKey("ReportType"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: getExtReportInfo, Argument: ReportType");
            }
            ReportType = (byte)_MyArgumentsOut["ReportType"];
            if(!_MyArgumentsOut.ContainsKey("Resolved"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: getExtReportInfo, Argument: Resolved");
            }
            Resolved = (bool)_MyArgumentsOut["Resolved"];
        }
        
        
        /// <summary>
        /// Enables input reports.
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] ExtIdx      The external report index.
        /// \param[in] Enable      Enable the sending of report index inputs from the peripheral or not.
        /// </summary>
        public void enableExtInputReportNotify(uint Id, byte ExtIdx, bool Enable)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            _MyArgumentsIn.Add("ExtIdx", ExtIdx);
            // Enable is sent as a bool, as in enableInputReportNotify. Pushed data then arrives
            // through extReportEventCallback.
            _MyArgumentsIn.Add("Enable", Enable);


            MyService.InvokeAction("enableExtInputReportNotify", _MyArgumentsIn, ref _MyArgumentsOut);
        }
        
        
        /// <summary>
        /// Reads an external report with given index.
        ///
        /// @par rettypes
        ///   @EXCEPTION
        ///
        /// @par errcodes
        ///   @EXCEPTION_TABLE
        ///   @TABLEROW{REQ_NOT_SUPPORTED, Not Supported  , "1059"  , Hid over GATT central}
        ///   @TABLEROW{INVALID_HANDLE   , Invalid Handle , "1060"  , Provided device is unknown}
        ///   @TABLEROW{INVALID_PARAM    , Invalid Parameter, "1061"  , Provided parameters are not known}
        /// 			
        /// 
        /// \param[in] Id      Device id.
        /// \param[in] ExtIdx      The external report index.
        /// \param[out] Data      The external report data.
        /// </summary>
        public void readExtReport(uint Id, byte ExtIdx, ref byte[] Data)
        {
            Dictionary<string, object> _MyArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> _MyArgumentsOut = new Dictionary<string, object>();
            _MyArgumentsIn.Add("Id", Id);
            _MyArgumentsIn.Add("ExtIdx", ExtIdx);


            // ExtIdx refers to the same external report numbering used by getExtReportInfo.
            MyService.InvokeAction("readExtReport", _MyArgumentsIn, ref _MyArgumentsOut);
            if(!_MyArgumentsOut.ContainsKey("Data"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: readExtReport, Argument: Data");
            }
            Data = (byte[])_MyArgumentsOut["Data"];
        }
    }
}
