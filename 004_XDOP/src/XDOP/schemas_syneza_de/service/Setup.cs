/*
 * Typed wrapper over one level-2 service of the setup type, made up only of actions. Each action
 * builds a name-keyed input dictionary, calls InvokeAction and, for getters, reads every expected
 * output by name and unboxes it to the exact declared type. Several getters both write the ref
 * parameter and return the same value. Unlike the control wrapper, it declares no variables or
 * events; its callback only caches values by name. The constructor checks the type and major
 * version before storing the service that every action relies on.
 */
using System;
using System.Collections.Generic;
using XDOP;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Level2;

namespace XDOP.schemas_syneza_de.service {
    public interface ISHBSSetup {
    }


    
    public class HBSSetup : ISHBSSetup, HBS_E1.IServiceObject {

        /// <summary>
        /// Set only by the constructor after validation; each action calls through it.
        /// </summary>
        private Level2.IService MyService = null;
        
        #region EnterFlashUpdateMode

        
        /// <summary>
        /// </summary>
        public void  EnterFlashUpdateMode() {
            // Sends an empty input dictionary and ignores any outputs.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            MyService.InvokeAction("EnterFlashUpdateMode", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region GetBaseFrictionOffset

        
        /// <summary>
        /// <param name="offset"></param>
        /// </summary>
        public short  GetBaseFrictionOffset(ref short offset) {
            // The incoming offset is not sent to the service. The returned value is the same one
            // written into offset, so callers can use either.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
        MyService.InvokeAction("GetBaseFrictionOffset", ArgumentsIn, ref ArgumentsOut);
        if (!ArgumentsOut.ContainsKey("offset")) throw new Exception("An out argument couldn't be mapped, action was: GetBaseFrictionOffset, Argument: offset");
        // The entry must be a boxed short; a boxed int holding the same number still throws
        // InvalidCastException.
        offset = (short)ArgumentsOut["offset"];
        return offset;
        }
        #endregion
        
        #region GetCalTable

        
        /// <summary>
        /// <param name="index"></param>
        /// </summary>
        public void  GetCalTable(ref byte index) {
            // Only receives: the caller's index is overwritten and never sent. SetCalTable is the
            // sending counterpart.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
        MyService.InvokeAction("GetCalTable", ArgumentsIn, ref ArgumentsOut);
        if (!ArgumentsOut.ContainsKey("index")) throw new Exception("An out argument couldn't be mapped, action was: GetCalTable, Argument: index");
        index = (byte)ArgumentsOut["index"];
        }
        #endregion
        
        #region GetFieldAdj

        
        /// <summary>
        /// <param name="factor"></param>
        /// </summary>
        public ushort  GetFieldAdj(ref ushort factor) {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
        // The outcome matches GetBaseFrictionOffset: factor is both assigned and returned, and it
        // must be a boxed ushort.
        MyService.InvokeAction("GetFieldAdj", ArgumentsIn, ref ArgumentsOut);
        if (!ArgumentsOut.ContainsKey("factor")) throw new Exception("An out argument couldn't be mapped, action was: GetFieldAdj, Argument: factor");
        factor = (ushort)ArgumentsOut["factor"];
        return factor;
        }
        #endregion
        
        #region GetIsoPID

        
        /// <summary>
        /// <param name="scale"></param>
        /// <param name="pValue"></param>
        /// <param name="iValue"></param>
        /// <param name="dValue"></param>
        /// </summary>
        public void  GetIsoPID(ref float scale,   ref float pValue,   ref float iValue,   ref float dValue) {
            // The four outputs are checked in order scale, pValue, iValue, dValue. A missing later
            // key throws after the earlier refs have already been assigned. Each entry must be a
            // boxed float (System.Single); a boxed double fails the cast.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
        MyService.InvokeAction("GetIsoPID", ArgumentsIn, ref ArgumentsOut);
        if (!ArgumentsOut.ContainsKey("scale")) throw new Exception("An out argument couldn't be mapped, action was: GetIsoPID, Argument: scale");
        scale = (float)ArgumentsOut["scale"];
        if (!ArgumentsOut.ContainsKey("pValue")) throw new Exception("An out argument couldn't be mapped, action was: GetIsoPID, Argument: pValue");
        pValue = (float)ArgumentsOut["pValue"];
        if (!ArgumentsOut.ContainsKey("iValue")) throw new Exception("An out argument couldn't be mapped, action was: GetIsoPID, Argument: iValue");
        iValue = (float)ArgumentsOut["iValue"];
        if (!ArgumentsOut.ContainsKey("dValue")) throw new Exception("An out argument couldn't be mapped, action was: GetIsoPID, Argument: dValue");
        dValue = (float)ArgumentsOut["dValue"];
        }
        #endregion
        
        #region GetSlip

        
        /// <summary>
        /// <param name="_value"></param>
        /// <param name="torque"></param>
        /// </summary>
        public void  GetSlip(ref byte _value,   ref ushort torque) {
            // The C# parameter is named _value, but the service key is "value"; any change has to
            // keep the key, which also matches SetSlip's input name.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
        MyService.InvokeAction("GetSlip", ArgumentsIn, ref ArgumentsOut);
        if (!ArgumentsOut.ContainsKey("value")) throw new Exception("An out argument couldn't be mapped, action was: GetSlip, Argument: _value");
        _value = (byte)ArgumentsOut["value"];
        if (!ArgumentsOut.ContainsKey("torque")) throw new Exception("An out argument couldn't be mapped, action was: GetSlip, Argument: torque");
        torque = (ushort)ArgumentsOut["torque"];
        }
        #endregion
        
        #region GetSN

        
        /// <summary>
        /// <param name="num"></param>
        /// </summary>
        public uint  GetSN(ref uint num) {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
        // num must come back as a boxed uint; it is assigned to the ref and returned.
        MyService.InvokeAction("GetSN", ArgumentsIn, ref ArgumentsOut);
        if (!ArgumentsOut.ContainsKey("num")) throw new Exception("An out argument couldn't be mapped, action was: GetSN, Argument: num");
        num = (uint)ArgumentsOut["num"];
        return num;
        }
        #endregion
        
        #region GetTmRatio

        
        /// <summary>
        /// <param name="ratio"></param>
        /// </summary>
        public ushort  GetTmRatio(ref ushort ratio) {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
        // ratio is assigned to the ref and returned, and must be a boxed ushort.
        MyService.InvokeAction("GetTmRatio", ArgumentsIn, ref ArgumentsOut);
        if (!ArgumentsOut.ContainsKey("ratio")) throw new Exception("An out argument couldn't be mapped, action was: GetTmRatio, Argument: ratio");
        ratio = (ushort)ArgumentsOut["ratio"];
        return ratio;
        }
        #endregion
        
        #region GetVersion

        
        /// <summary>
        /// <param name="ID"></param>
        /// <param name="version"></param>
        /// <param name="build"></param>
        /// </summary>
        public void  GetVersion(ref string ID,   ref string version,   ref string build) {
            // A string cast accepts a null entry, so a key that is present with a null value
            // yields null rather than throwing; a non-string value throws.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
        MyService.InvokeAction("GetVersion", ArgumentsIn, ref ArgumentsOut);
        if (!ArgumentsOut.ContainsKey("ID")) throw new Exception("An out argument couldn't be mapped, action was: GetVersion, Argument: ID");
        ID = (string)ArgumentsOut["ID"];
        if (!ArgumentsOut.ContainsKey("version")) throw new Exception("An out argument couldn't be mapped, action was: GetVersion, Argument: version");
        version = (string)ArgumentsOut["version"];
        if (!ArgumentsOut.ContainsKey("build")) throw new Exception("An out argument couldn't be mapped, action was: GetVersion, Argument: build");
        build = (string)ArgumentsOut["build"];
        }
        #endregion
        
        #region ReadCal

        
        /// <summary>
        /// <param name="idx"></param>
        /// <param name="data"></param>
        /// </summary>
        public void  ReadCal(Byte idx,   ref byte[] data) {
            // idx is sent as the only input. The caller's array variable is then replaced by the
            // array object found in the output dictionary, rather than filled element by element.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("idx", idx); 
        MyService.InvokeAction("ReadCal", ArgumentsIn, ref ArgumentsOut);
        if (!ArgumentsOut.ContainsKey("data")) throw new Exception("An out argument couldn't be mapped, action was: ReadCal, Argument: data");
        data = (byte[])ArgumentsOut["data"];
        }
        #endregion
        
        #region Reset

        
        /// <summary>
        /// </summary>
        public void  Reset() {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            MyService.InvokeAction("Reset", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region SetBaseFrictionOffset

        
        /// <summary>
        /// <param name="offset"></param>
        /// </summary>
        public void  SetBaseFrictionOffset(short offset) {
            // Boxed as short under the key "offset", the same name that GetBaseFrictionOffset
            // reads back.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("offset", offset); 
            MyService.InvokeAction("SetBaseFrictionOffset", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region SetCalTable

        
        /// <summary>
        /// <param name="index"></param>
        /// </summary>
        public void  SetCalTable(byte index) {
            // Sends the table index as a boxed byte.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("index", index); 
            MyService.InvokeAction("SetCalTable", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region SetFieldAdj

        
        /// <summary>
        /// <param name="factor"></param>
        /// </summary>
        public void  SetFieldAdj(ushort factor) {
            // Sends the factor as a boxed ushort under the same key that GetFieldAdj reads.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("factor", factor); 
            MyService.InvokeAction("SetFieldAdj", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region SetIsoPID

        
        /// <summary>
        /// <param name="scale"></param>
        /// <param name="pValue"></param>
        /// <param name="iValue"></param>
        /// <param name="dValue"></param>
        /// </summary>
        public void  SetIsoPID(float scale,   float pValue,   float iValue,   float dValue) {
            // Sends all four floats under the keys that GetIsoPID expects on output.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("scale", scale); 
            ArgumentsIn.Add("pValue", pValue); 
            ArgumentsIn.Add("iValue", iValue); 
            ArgumentsIn.Add("dValue", dValue); 
            MyService.InvokeAction("SetIsoPID", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region SetSlip

        
        /// <summary>
        /// <param name="_value"></param>
        /// <param name="torque"></param>
        /// </summary>
        public void  SetSlip(byte _value,   ushort torque) {
            // _value is sent under the key "value", together with torque; the two are sent as a
            // single call.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("value", _value); 
            ArgumentsIn.Add("torque", torque); 
            MyService.InvokeAction("SetSlip", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region SetSN

        
        /// <summary>
        /// <param name="num"></param>
        /// </summary>
        public void  SetSN(uint num) {
            // Sends the number as a boxed uint under "num".
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("num", num); 
            MyService.InvokeAction("SetSN", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region SetTmRatio

        
        /// <summary>
        /// <param name="ratio"></param>
        /// </summary>
        public void  SetTmRatio(ushort ratio) {
            // Sends the ratio as a boxed ushort under "ratio".
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("ratio", ratio); 
            MyService.InvokeAction("SetTmRatio", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region WriteCal

        
        /// <summary>
        /// <param name="idx"></param>
        /// <param name="data"></param>
        /// </summary>
        public void  WriteCal(byte idx,   byte[] data) {
            // The array reference itself goes into the input dictionary together with its index.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("idx", idx); 
            ArgumentsIn.Add("data", data); 
            MyService.InvokeAction("WriteCal", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region WriteFlash

        
        /// <summary>
        /// <param name="subpage"></param>
        /// <param name="data"></param>
        /// </summary>
        public void  WriteFlash(uint subpage,   byte[] data) {
            // Sends a uint subpage together with the array reference in a single call.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("subpage", subpage); 
            ArgumentsIn.Add("data", data); 
            MyService.InvokeAction("WriteFlash", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region Variables
        
        /// <summary>
        /// </summary>
        public static string CodeGeneratorServiceType {
            get {
                // The constructor compares against the part of this URN before its last colon and
                // requires a major version of at least 1.
                return "urn:schemas-syneza-de:service:HBSSetup:1";
            }
        }
        #endregion

        #region IService members

        
        public string ServiceType { 
            get {
                return this.MyService.ServiceTypeIdentifier;
            }
        }

        public string ServiceId { 
            get {
                return this.MyService.Id;
            }
        }

        /// <summary>
        /// Uses the same rule as the control wrapper: the argument's version suffix is dropped, and
        /// the remaining type is matched as a prefix of the own type string.
        /// </summary>
        public bool IsServiceOfType(string serviceType) {
            if (serviceType.Length < 1) return false;
            int idx = serviceType.LastIndexOf(":");
            if (idx < 0) return false;
            string myType = serviceType.Substring(0, idx);
            return this.MyService.ServiceTypeIdentifier.StartsWith(myType);
        }

        #endregion


        #region IRawService members

        public void LoadService() {
            if (this.MyService == null) throw new NullReferenceException("You must first connect to a device!");
            MyService.LoadService();
        }
        
        public bool ServiceLoaded {
            get {
                if (this.MyService == null) throw new NullReferenceException("You must first connect to a device!");
                return MyService.ServiceLoaded;
            }
        }

        /// <summary>
        /// Fixed at 1 and 1 whatever version the wrapped service reports.
        /// </summary>
        public int MajorVersion {
            get {
                return 1;
            }
        }
        public int MinorVersion {
            get {
                return 1;
            }
        }

        #endregion

        private void MyLoadServiceCallback(string serviceId, bool startLoading) {
        }
        
        
        private object LockSubscribedToServiceEvents = new object();
        
        private bool SubscribedToServiceEvents;
        
        /// <summary>
        /// Holds the last value written per variable name by XDOPServiceCallback.
        /// </summary>
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        
        /// <summary>
        /// Same validation as the control wrapper, but against the setup type: for example, a type
        /// ending in ":HBSSetup:2" passes, ":HBSSetup:0" throws, and a string with no colon throws
        /// from Substring.
        /// </summary>
        public HBSSetup(XDOP.Level2.IService service) {
            int major = 1;
            
        if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-syneza-de:service:HBSSetup")) {
            throw new XDOPException("1062");
        }
        if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":")+1), out int serviceMajor))
        {
            throw new XDOPException("1062");
        }
        if (major > serviceMajor)
        {
            throw new XDOPException("1062");
        }

            MyService = service;
        }

        /// <summary>
        /// Takes an extra leading reason string that it ignores, discards calls for any other
        /// service, and replaces the cached value for the name.
        /// </summary>
        private void XDOPServiceCallback(string reason, XDOP.Level2.IService service, string varName, Object value) {
            if (!service.Equals(MyService)) return;
        
            if (MyVariableValues.ContainsKey(varName)) MyVariableValues.Remove(varName);
            MyVariableValues.Add(varName, value);
        }
        
    }
}
