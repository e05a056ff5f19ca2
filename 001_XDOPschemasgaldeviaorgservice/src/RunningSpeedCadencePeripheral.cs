using System;
using System.Collections.Generic;
using XDOP.Level2;
using XDOP.Transport;
using XDOP.Core;


namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public class RunningSpeedCadencePeripheral : ISRunningSpeedCadencePeripheral, CodeGenerator.IServiceObjectBLE
	{
		private IService MyService;
		public static string CodeGeneratorServiceType
		{
			get { return "urn:schemas-galdevia-org:service:RunningSpeedCadencePeripheral:1"; }
		}
		public string ServiceType
		{
			get { return MyService.ServiceTypeIdentifier; }
		}
		public string ServiceId
		{
			get { return MyService.Id; }
		}
		public bool IsServiceOfType(string serviceType)
		{
			if (serviceType.Length < 1) return false;
			int myPos = serviceType.LastIndexOf(":");
			if (myPos < 0) return false;
			string myUserType = serviceType.Substring(0, myPos);
			return MyService.ServiceTypeIdentifier.StartsWith(myUserType);
		}
		public void LoadService()
		{
			if (MyService == null) throw new NullReferenceException("You must first connect to a device!");
			MyService.LoadService();
		}
		public bool ServiceLoaded
		{
			get
			{
				if (MyService == null) throw new NullReferenceException("You must first connect to a device!");
				return MyService.ServiceLoaded;
			}
		}

		public int MajorVersion
		{
			get { return 1; }
		}
		public int MinorVersion
		{
			get { return 1; }
		}
		private connectEventCallbackDelegate MyconnectEventCallback;
		private disconnectEventCallbackDelegate MydisconnectEventCallback;
		private controlPointWriteEventCallbackDelegateSpeedCadence MycontrolPointWriteEventCallback;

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
		public controlPointWriteEventCallbackDelegateSpeedCadence controlPointWriteEventCallback
		{
			get
			{
				return MycontrolPointWriteEventCallback;
			}
			set
			{
				MycontrolPointWriteEventCallback = value;
			}
		}

private void AddServiceCallbackMethod()
		{
			MyService.SetCallbackMethod(MyXDOPServiceCallbackMethod);
		}
		private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, object> argumentsIn, out Dictionary<string, object> argumentsOut)
		{
			argumentsOut = new Dictionary<string, object>();
			switch (callbackName)
			{
				case "ConnectEvent":
					if (connectEventCallback != null)
					{
						connectEventCallback((byte)argumentsIn["Err"], (string)argumentsIn["Address"], (uint)argumentsIn["Id"]);
					}
					else
					{
						throw new Core.Exception.NoCallbackRegisteredException("Callback not found!");
					}
					return;
				case "DisconnectEvent":
					if (disconnectEventCallback != null)
					{
						disconnectEventCallback((uint)argumentsIn["Id"], (uint)argumentsIn["Reason"]);
					}
					else
					{
						throw new Core.Exception.NoCallbackRegisteredException("Callback not found!");
					}
					return;
				case "ControlPointWriteEvent":
					if (controlPointWriteEventCallback != null)
					{
						controlPointWriteEventCallback((uint)argumentsIn["Id"], (byte)argumentsIn["Opcode"], (byte[])argumentsIn["Param"]);
					}
					else
					{
						throw new Core.Exception.NoCallbackRegisteredException("Callback not found!");
					}
					return;
			}
			throw new Exception("Callback not found!");
		}
		private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
		private object LockSubscribedToServiceEvents = new object();
		private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
		public RunningSpeedCadencePeripheral(IService service)
		{
			int major = 1;
			if (service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")) != "urn:schemas-galdevia-org:service:RunningSpeedCadencePeripheral") throw new Core.Exception.XDOPException("1062");
			int minor = 0;
			if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out minor)) throw new Core.Exception.XDOPException("1062");
			if (major > minor) throw new Core.Exception.XDOPException("1062");
			MyService = service;
			AddServiceCallbackMethod();
		}
		private void XDOPServiceCallback(IService service, string varName, object value)
		{
			if (!service.Equals(MyService)) return;
			if (MyVariableValues.ContainsKey(varName))
			{
				MyVariableValues.Remove(varName);
			}
			MyVariableValues.Add(varName, value);
		}
		/// <summary>
		/// Enable or disable the service
		/// </summary>
		/// <param name="Enable">
		/// [-] Enabled 
		/// </param>
		public void setEnabled(Boolean Enable)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Enable", Enable);
			MyService.InvokeAction("setEnabled", arg_input, ref arg_output);
		}
		/// <summary>
		/// Send candence and speed measurement
		/// </summary>
		/// <param name="Data">
		/// [-] Candence and speed measurement
		/// </param>
		public void sendMeasurement(byte[] Data)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Data", Data);
			MyService.InvokeAction("sendMeasurement", arg_input, ref arg_output);
		}
		/// <summary>
		/// Set feature flags
		/// </summary>
		/// <param name="Features">
		/// [-] Feature flags
		/// </param>
		public void setFeatures(UInt16 Features)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Features", Features);
			MyService.InvokeAction("setFeatures", arg_input, ref arg_output);
		}
		/// <summary>
		/// Set sensor location (body location or shoe)
		/// </summary>
		/// <param name="Location">
		/// [-] Sensor location
		/// </param>
		public void setSensorLocation(byte Location)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Location", Location);
			MyService.InvokeAction("setSensorLocation", arg_input, ref arg_output);
		}
		/// <summary>
		/// Control of service, send control point response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Opcode">
		/// [-] OpCode of Control Point response
		/// </param>
		/// <param name="ResultCode">
		/// [-] Code of Control Point response
		/// </param>
		public void sendControlPointResponse(UInt32 Id, byte Opcode, byte ResultCode)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Id", Id);
			arg_input.Add("Opcode", Opcode);
			arg_input.Add("ResultCode", ResultCode);
			MyService.InvokeAction("sendControlPointResponse", arg_input, ref arg_output);
		}
	}
}
