using System;
using System.Collections.Generic;
using XDOP.Level2;
using XDOP.Transport;
using XDOP.Core;


namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public class Scan : ISScan, CodeGenerator.IServiceObjectBLE
	{
		private IService MyService;
		public static string CodeGeneratorServiceType
		{
			get { return "urn:schemas-galdevia-org:service:Scan:1"; }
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

		private scanResultResponseCallbackDelegate MyscanResultResponseCallback;
		private scanResultAdvResponseCallbackDelegate MyscanResultAdvResponseCallback;

		public scanResultResponseCallbackDelegate ScanResultResponseCallback
		{
			get
			{
				return MyscanResultResponseCallback;
			}
			set
			{
				MyscanResultResponseCallback = value;
			}
		}
		public scanResultAdvResponseCallbackDelegate ScanResultAdvResponseCallback
		{
			get
			{
				return MyscanResultAdvResponseCallback;
			}
			set
			{
				MyscanResultAdvResponseCallback = value;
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
				case "ScanResultResponse":
					if (ScanResultResponseCallback != null)
					{
						ScanResultResponseCallback((string)argumentsIn["Address"], (string)argumentsIn["ShortName"], (string)argumentsIn["Name"]);
					}
					else
					{
						throw new Core.Exception.NoCallbackRegisteredException("Callback not found!");
					}
					return;
				case "ScanResultAdvResponse":
					if (ScanResultAdvResponseCallback != null)
					{
						ScanResultAdvResponseCallback((string)argumentsIn["Address"], (string)argumentsIn["ShortName"], (string)argumentsIn["Name"], (byte[])argumentsIn["Data"]);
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
		public Scan(IService service)
		{
			int major = 1;
			if (service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")) != "urn:schemas-galdevia-org:service:Scan") throw new Core.Exception.XDOPException("1062");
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
		/// Start a scan procedure
		/// </summary>
		/// <param name="Passive">
		/// [-] Set performing a passive scan flag
		/// </param>
		/// <param name="Speed">
		/// [-] Preset scanning speed: 0=LOW_SPEED; 1=HIGH_SPEED; 2=LOW_DETECTED
		/// </param>
		/// <param name="Return_Adv">
		/// [-] Return full advertising content if supported
		/// </param>
		public void startScan(Boolean Passive, byte Speed, Boolean Return_Adv)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Passive", Passive);
			arg_input.Add("Speed", Speed);
			arg_input.Add("Return_Adv", Return_Adv);
			MyService.InvokeAction("startScan", arg_input, ref arg_output);
		}
		/// <summary>
		/// Stop scan procedure
		/// </summary>
		public void stopScan()
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			MyService.InvokeAction("stopScan", arg_input, ref arg_output);
		}
		/// <summary>
		/// Set Scan Filter work mode to "Match-all filters" or "Match any filter"
		/// </summary>
		/// <param name="Match_all">
		/// [----] If true then use "Match-all filters" mode else use "Match any filter" mode
		/// </param>
		public void setScanFilterMode(Boolean Match_all)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Match_all", Match_all);
			MyService.InvokeAction("setScanFilterMode", arg_input, ref arg_output);
		}
		/// <summary>
		/// Add device Name to Scan Filter
		/// </summary>
		/// <param name="Name">
		/// [-] Name of device
		/// </param>
		public void addScanFilterName(string Name)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Name", Name);
			MyService.InvokeAction("addScanFilterName", arg_input, ref arg_output);
		}
		/// <summary>
		/// Add device ShortName to Scan Filter
		/// </summary>
		/// <param name="ShortName">
		/// [--] Short name of device
		/// </param>
		public void addScanFilterShortName(string ShortName)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("ShortName", ShortName);
			MyService.InvokeAction("addScanFilterShortName", arg_input, ref arg_output);
		}
		/// <summary>
		/// Add Bluetooth Address to Scan Filter
		/// </summary>
		/// <param name="Type">
		/// [---] Address type
		/// </param>
		/// <param name="Address">
		/// [---] Bluetooth Address
		/// </param>
		public void addScanFilterAddress(byte Type, byte[] Address)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Type", Type);
			arg_input.Add("Address", Address);
			MyService.InvokeAction("addScanFilterAddress", arg_input, ref arg_output);
		}
		/// <summary>
		/// Add UUID to Scan Filter
		/// </summary>
		/// <param name="Type">
		/// [--] 0 if 128-bit, 1 if 16-bit UUID
		/// </param>
		/// <param name="UUID">
		/// [--] UUID for filter.
		/// </param>
		public void addScanFilterUUID(byte Type, byte[] UUID)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Type", Type);
			arg_input.Add("UUID", UUID);
			MyService.InvokeAction("addScanFilterUUID", arg_input, ref arg_output);
		}
		/// <summary>
		/// Add Appearance to Scan Filter
		/// </summary>
		/// <param name="Appearance">
		/// [--] Appearance
		/// </param>
		public void addScanFilterAppearance(UInt16 Appearance)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("Appearance", Appearance);
			MyService.InvokeAction("addScanFilterAppearance", arg_input, ref arg_output);
		}
		/// <summary>
		/// Add ManufacturerData to Scan Filter
		/// </summary>
		/// <param name="ManufacturerData">
		/// [n/a] ManufacturerData for filter
		/// </param>
		public void addScanFilterManufacturerData(byte[] ManufacturerData)
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			arg_input.Add("ManufacturerData", ManufacturerData);
			MyService.InvokeAction("addScanFilterManufacturerData", arg_input, ref arg_output);
		}
		/// <summary>
		/// Clear Scan Filter
		/// </summary>
		public void resetFilterScan()
		{
			Dictionary<string, object> arg_input = new Dictionary<string, object>();
			Dictionary<string, object> arg_output = new Dictionary<string, object>();
			MyService.InvokeAction("resetFilterScan", arg_input, ref arg_output);
		}
	}
}
