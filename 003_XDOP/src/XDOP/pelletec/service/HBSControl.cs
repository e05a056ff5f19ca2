/*
 * This code has been automatically created by CodeGenerator
 * 
 */


using System;
using System.Collections.Generic;
using XDOP;
using XDOP.Core.Exception;
using XDOP.Level2;

namespace XDOP.pelletec.service {
	/// <summary>
	/// <para>Service Type: urn:schemas-syneza-de:service:HBSControl Version: 1.1</para>
	/// <para>Provides variables to control electronic dynamometer.</para>
	/// </summary>
	public class HBSControl : ISHBSControl, CodeGenerator.IServiceObjectHBSE2 {

		/// <summary>
		/// Wraps an IService whose type identifier must name HBSControl with a major version of at
		/// least 1, and exposes its actions and its Power, Rev and Torque variables as typed
		/// members. Actions go to InvokeAction with dictionaries keyed by argument name, and the
		/// variable properties query the service on each read. For the change events, adding the
		/// first handler registers XDOPServiceCallback with the service, and removing the last
		/// handler unregisters it. That callback caches each value under
		/// LockSubscribedToServiceEvents and then raises the matching event.
		/// </summary>
		public static string CodeGeneratorServiceType { get { return "urn:schemas-syneza-de:service:HBSControl:1"; } }

		private IService MyService;

		public string ServiceType {
			get {
				return MyService.ServiceTypeIdentifier;
			}
		}

		public string ServiceId {
			get {
				return MyService.Id;
			}
		}

		/// <summary>
		/// Ignores the version. For "urn:schemas-syneza-de:service:HBSControl:1" the text before
		/// the last colon is kept, so an identifier ending in ":2" also matches. Empty input, or
		/// input with no colon, returns false.
		/// </summary>
		public bool IsServiceOfType(string serviceType) {
			if(serviceType.Length<1) return false;
			int pos=serviceType.LastIndexOf(":");
			if(pos<0) return false;
			string typeWithoutVersion=serviceType.Substring(0,pos);
			return MyService.ServiceTypeIdentifier.StartsWith(typeWithoutVersion);
		}

		/// <summary>
		/// Throws when no service is held; otherwise loading is left to the service itself.
		/// </summary>
		public void LoadService() {
			if(MyService==null) throw new NullReferenceException("You must first connect to a device!");
			MyService.LoadService();
		}

		public bool ServiceLoaded { get {
			if(MyService==null) throw new NullReferenceException("You must first connect to a device!");
			return MyService.ServiceLoaded; } }

		#region VersionControl

		public int MajorVersion { get { return 1; } }
		public int MinorVersion { get { return 1; } }

		#endregion




		#region Events

		/// <summary>
		/// Records, for each variable, whether XDOPServiceCallback is registered with the service.
		/// The constructor adds every key, so the accessors' indexer lookups always find them.
		/// </summary>
		private Dictionary<string,bool> SubscribedToServiceEvents=new Dictionary<string, bool>();
		private object LockSubscribedToServiceEvents=new object();
		/// <summary>
		/// Holds the last value the callback received for each variable, so a handler added later
		/// can be given it at once.
		/// </summary>
		private Dictionary<string,object> MyVariableValues=new Dictionary<string, object>();
		/// <summary>
		/// Each of these locks serializes adding and removing handlers for one event.
		/// </summary>
		private object lockPower = new object();
		private object lockRev = new object();
		private object lockTorque = new object();

		public HBSControl(IService service) {
			this.SubscribedToServiceEvents.Add("Power",false);
			this.SubscribedToServiceEvents.Add("Rev",false);
			this.SubscribedToServiceEvents.Add("Torque",false);
			// Only a service with major version 1 or higher is accepted. A ":0" or non-numeric
			// suffix throws 1062. An identifier with no colon makes Substring throw before the
			// comparison runs.
			int myMajorVersion=1;
			if(!service.ServiceTypeIdentifier.Substring(0,service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-syneza-de:service:HBSControl")) {
				throw new XDOPException("1062");
			}
			int serviceMajorVersion;
			if(!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":")+1),out serviceMajorVersion)) {
				throw new XDOPException("1062");
			}

			if(myMajorVersion>serviceMajorVersion) {
				throw new XDOPException("1062");
			}
			this.MyService=service;
		}

		/// <summary>
		/// Callbacks for any other service object are dropped. The cached value is replaced, not
		/// duplicated, and handlers run after the lock is released. The ushort casts succeed only
		/// if the value arrives as a boxed ushort.
		/// </summary>
		private void XDOPServiceCallback(IService service, string varName, object value) {
			if(!service.Equals(this.MyService)) return;

			lock(this.LockSubscribedToServiceEvents) {
				if(this.MyVariableValues.ContainsKey(varName)) {
					this.MyVariableValues.Remove(varName);
				}
				this.MyVariableValues.Add(varName,value);
			}


			if(varName.Equals("Power") && this.EventStoragePower!=null) {
				this.EventStoragePower((ushort)value);
			}
			if(varName.Equals("Rev") && this.EventStorageRev!=null) {
				this.EventStorageRev((ushort)value);
			}
			if(varName.Equals("Torque") && this.EventStorageTorque!=null) {
				this.EventStorageTorque((ushort)value);
			}
		
		}

		#endregion




		#region Actions


		/// <summary>
		/// Sends no arguments. Both outputs must be present in outDict, and they must be a boxed
		/// byte and a boxed ushort for the casts to succeed.
		/// </summary>
		public void GetMode(ref byte mode, ref ushort param) {
			var inDict=new Dictionary<string,object>();
			var outDict=new Dictionary<string,object>();


			this.MyService.InvokeAction("GetMode",inDict,ref outDict);
			if(!outDict.ContainsKey("mode")) throw new Exception("An out argument couldn't be mapped, action was: GetMode, Argument: mode");
			mode=(byte)outDict["mode"];
			if(!outDict.ContainsKey("param")) throw new Exception("An out argument couldn't be mapped, action was: GetMode, Argument: param");
			param=(ushort)outDict["param"];
		}
		/// <summary>
		/// Each setter sends a single argument under its lower-case name and ignores any outputs.
		/// </summary>
		public void SetFieldCurrent(ushort current)	{
			var inDict=new Dictionary<string,object>();
			var outDict=new Dictionary<string,object>();


			inDict.Add("current",current);
			this.MyService.InvokeAction("SetFieldCurrent",inDict,ref outDict);

		}
		public void SetPower(ushort power)	{
			var inDict=new Dictionary<string,object>();
			var outDict=new Dictionary<string,object>();


			inDict.Add("power",power);
			this.MyService.InvokeAction("SetPower",inDict,ref outDict);

		}
		public void SetRev(ushort rev)	{
			var inDict=new Dictionary<string,object>();
			var outDict=new Dictionary<string,object>();


			inDict.Add("rev",rev);
			this.MyService.InvokeAction("SetRev",inDict,ref outDict);

		}
		public void SetTorque(ushort torque)	{
			var inDict=new Dictionary<string,object>();
			var outDict=new Dictionary<string,object>();


			inDict.Add("torque",torque);
			this.MyService.InvokeAction("SetTorque",inDict,ref outDict);

		}
		public void ResetFailsafe() {
			var inDict=new Dictionary<string,object>();
			var outDict=new Dictionary<string,object>();


			this.MyService.InvokeAction("ResetFailsafe",inDict,ref outDict);

		}

		#endregion

		#region Variables

		/// <summary>
		/// Reads the current value from the service; MyVariableValues is not consulted.
		/// </summary>
		public ushort Power { get { return (ushort)MyService.QueryVariable("Power"); }
		}
		/// <summary>
		/// The first add registers the callback, and the new handler waits for the next change. A
		/// later add hands the new handler the cached value, if there is one, before it joins the
		/// list.
		/// </summary>
		public event OnChangeHBSControlPower PowerChanged {
			add {
				lock(this.lockPower) {
					lock(this.LockSubscribedToServiceEvents) {
						if(!this.SubscribedToServiceEvents["Power"]) {
							this.MyService.AddEventCallback(this.XDOPServiceCallback,"Power");
						}
						else if(this.MyVariableValues.ContainsKey("Power")){
							value.Invoke((ushort)this.MyVariableValues["Power"]);
						}
						this.SubscribedToServiceEvents["Power"]=true;
					}
					this.EventStoragePower+=value;
				}
			}
			remove {
				lock(this.lockPower) {
					this.EventStoragePower-=value;
					lock(this.LockSubscribedToServiceEvents) {
						if(this.SubscribedToServiceEvents["Power"]) {
							// Removing the last handler leaves the field null, so that test alone
							// normally triggers unregistration.
							if(this.EventStoragePower==null || this.EventStoragePower.GetInvocationList().Length==0) {
								this.MyService.RemoveEventCallback(this.XDOPServiceCallback,"Power");
								this.SubscribedToServiceEvents["Power"]=false;
							}
						}
					}
				}
			}
		}
		private OnChangeHBSControlPower EventStoragePower;
		public ushort Rev { get { return (ushort)MyService.QueryVariable("Rev"); }
		}
		/// <summary>
		/// Uses the same register, replay and unregister pattern as PowerChanged, but for Rev.
		/// </summary>
		public event OnChangeHBSControlRev RevChanged {
			add {
				lock(this.lockRev) {
					lock(this.LockSubscribedToServiceEvents) {
						if(!this.SubscribedToServiceEvents["Rev"]) {
							this.MyService.AddEventCallback(this.XDOPServiceCallback,"Rev");
						}
						else if(this.MyVariableValues.ContainsKey("Rev")){
							value.Invoke((ushort)this.MyVariableValues["Rev"]);
						}
						this.SubscribedToServiceEvents["Rev"]=true;
					}
					this.EventStorageRev+=value;
				}
			}
			remove {
				lock(this.lockRev) {
					this.EventStorageRev-=value;
					lock(this.LockSubscribedToServiceEvents) {
						if(this.SubscribedToServiceEvents["Rev"]) {
							if(this.EventStorageRev==null || this.EventStorageRev.GetInvocationList().Length==0) {
								this.MyService.RemoveEventCallback(this.XDOPServiceCallback,"Rev");
								this.SubscribedToServiceEvents["Rev"]=false;
							}
						}
					}
				}
			}
		}
		private OnChangeHBSControlRev EventStorageRev;
		public ushort Torque { get { return (ushort)MyService.QueryVariable("Torque"); }
		}
		/// <summary>
		/// Uses the same register, replay and unregister pattern as PowerChanged, but for Torque.
		/// </summary>
		public event OnChangeHBSControlTorque TorqueChanged {
			add {
				lock(this.lockTorque) {
					lock(this.LockSubscribedToServiceEvents) {
						if(!this.SubscribedToServiceEvents["Torque"]) {
							this.MyService.AddEventCallback(this.XDOPServiceCallback,"Torque");
						}
						else if(this.MyVariableValues.ContainsKey("Torque")){
							value.Invoke((ushort)this.MyVariableValues["Torque"]);
						}
						this.SubscribedToServiceEvents["Torque"]=true;
					}
					this.EventStorageTorque+=value;
				}
			}
			remove {
				lock(this.lockTorque) {
					this.EventStorageTorque-=value;
					lock(this.LockSubscribedToServiceEvents) {
						if(this.SubscribedToServiceEvents["Torque"]) {
							if(this.EventStorageTorque==null || this.EventStorageTorque.GetInvocationList().Length==0) {
								this.MyService.RemoveEventCallback(this.XDOPServiceCallback,"Torque");
								this.SubscribedToServiceEvents["Torque"]=false;
							}
						}
					}
				}
			}
		}
		private OnChangeHBSControlTorque EventStorageTorque;

		#endregion
	}
}
