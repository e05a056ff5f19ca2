/*
 * Wraps one PLCcom device as a process-wide singleton for exchanging hydraulic data with an S7 PLC
 * over TCP. Open must succeed before any read or write: it replaces any earlier device, picks the
 * PLC type from a machine option and connects. GetData and the Write methods then work on data
 * block 6. They return false when no device exists or the result quality is not GOOD, and record a
 * hydraulic connection error when the library throws. Close and Dispose release the device and
 * swallow its exceptions.
 */
using System;
using PLCcom;
using System.Xml.Serialization;
namespace MCU_VI.Logic.Service.Hydraulic
{
    public class PLCCom : ISPSCommunication, IDisposable
    {
        /// <summary>
        /// Outer lock for GetData only; the write methods do not take it and share just lock(this)
        /// with the read.
        /// </summary>
        object LockSendAndReceive = new object();
        PLCcomDevice Device = null;
        #region IDisposable Member

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted; the device is released either way and any exception
        /// from it is swallowed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (Device != null) Device.Dispose();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Singelton implementation
        private static PLCCom MyInstance = null;
        private static object MyLock = new object();
        /// <summary>
        /// Created lazily on first access; the lock keeps two threads from each constructing an
        /// instance.
        /// </summary>
        public static PLCCom Instance
        {
            get
            {
                lock (MyLock)
                {
                    if (MyInstance == null)
                    {
                        MyInstance = new PLCCom();
                    }
                }
                return MyInstance;
            }
        }
        #endregion

        /// <summary>
        /// Private so that instances come only through Instance.
        /// </summary>
        private PLCCom()
        {
        }

        /// <summary>
        /// After Close, Device is null, so every read and write returns false until Open succeeds
        /// again.
        /// </summary>
        public void Close()
        {
            if (Device != null)
            {
                try
                {
                    Device.DisConnect();
                    Device.Dispose();
                }
                catch (Exception)
                {

                }
                Device = null;
            }

        }

        public bool GetData(int start, int count, ref byte[] data)
        {
            // The request always covers 88 raw bytes of data block 6 starting at offset 0.
            ReadDataRequest req = new ReadDataRequest(PLCcom.eRegion.DataBlock, 6, 0, PLCcom.eDataType.RAWDATA, 88);

            ReadDataResult res = null;
            lock (LockSendAndReceive)
            {
                try
                {
                    // Returning here leaves data untouched.
                    if (Device == null) return false;
                    lock (this)
                    {
                        res = Device.ReadData(req);
                    }
                    // data is replaced even when the read quality is not GOOD, so callers must
                    // check the return value before using it.
                    data = (byte[])res.Buffer;
                }
                catch (Exception)
                {
                    // Only exceptions are reported to ErrorManagement; a bad-quality result just
                    // returns false.
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error);
                    return false;
                }
            }
            return (res.Quality == OperationResult.eQuality.GOOD);
        }

        public bool Open(string ip)
        {
            try
            {

                // Disconnects and disposes any earlier device before a new one is built; errors
                // from that cleanup are ignored.
                if (Device != null)
                {
                    try
                    {
                        Device.DisConnect();
                        Device.Dispose();
                    }
                    catch (Exception)
                    {

                    }
                }

                // Authentication values are set on the library before any device is created.
                PLCcom.authentication.User = "<PLCCOM_LICENSE_USER>";
                PLCcom.authentication.Serial = "<PLCCOM_LICENSE_SERIAL>";
                var plcOption = OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175);
                // Option value 2 selects the S7-1200 device type and 1 the S7-300/400 type;
                // creation failures are logged and rethrown into the outer catch, which turns them
                // into a false return.
                if (plcOption == 2)
                {
                    #region Create one Device for S7_12xx 
                    try
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Opening S7_1200 Hydraulic at " + ip);
                        Device = new TCP_ISO_Device(ip, 0, 1, PLCcom.ePLCType.S7_1200_compatibel);
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Opening S7_1200 failed: " + e.Message);
                        throw;
                    }
                    #endregion
                }
                else if (plcOption == 1)
                {
                    #region Create one Device for S7_300 or S7_400
                    try
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Opening S7_300_400 Hydraulic at " + ip);
                        Device = new TCP_ISO_Device(ip, 0, 2, PLCcom.ePLCType.S7_300_400_compatibel);
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Opening S7_300_400 failed: " + e.Message);
                        throw;
                    }
                    #endregion
                }
                #region Connect both devices
                // Connect is the step that actually reaches the PLC; a non-GOOD quality disposes
                // the device and clears Device so later calls see no connection.
                var res = Device.Connect();
                if (res.Quality != OperationResult.eQuality.GOOD)
                {
                    // make sure  device is closed before exiting method on failure
                    try
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic cannot be opened at " + ip);
                        Device.Dispose();
                    }
                    catch (Exception) { }

                    Device = null;
                    return false;
                }

                #endregion
            }
            catch (Exception e)
            {
                // Any exception, including rethrown creation failures, ends here, so Open reports
                // problems only through its return value and the log.
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error SPS: " + e.Message);
                return false;
            }
            return true;
        }

        public bool WriteShort(byte startAddress, Int16 data)
        {
            try
            {
                // The value goes to data block 6 at byte offset startAddress, so its byte type
                // limits the offset to 0–255.
                WriteDataRequest re = new WriteDataRequest(PLCcom.eRegion.DataBlock, 6, startAddress);
                re.addInt(data);


                lock (this)
                {
                    if (Device == null) return false;
                    WriteDataResult res = Device.WriteData(re);
                    // A non-GOOD quality returns false without recording an error; only an
                    // exception reaches ErrorManagement.
                    if (res.Quality.Equals(OperationResult.eQuality.GOOD)) return true;
                    return false;
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error);
            }
            return false;
        }

        public bool WriteByte(byte startAddress, byte data)
        {
            try
            {
                WriteDataRequest re = new WriteDataRequest(PLCcom.eRegion.DataBlock, 6, startAddress);
                // Same layout as WriteShort, but a single byte is written at startAddress.
                re.addByte(data);

                lock (this)
                {
                    if (Device == null) return false;
                    WriteDataResult res = Device.WriteData(re);
                    if (res.Quality.Equals(OperationResult.eQuality.GOOD)) return true;
                    return false;
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error);
            }
            return false;
        }

        public bool WriteBit(byte address, byte bit, bool val)
        {
            try
            {
                // The bit form of the request addresses bit number bit inside byte address of data
                // block 6.
                WriteDataRequest re = new WriteDataRequest(PLCcom.eRegion.DataBlock, 6, address, bit);
                re.addBit(val);
                WriteDataResult res = null;
                if (Device != null)
                {
                    lock (this)
                    {
                        res = Device.WriteData(re);
                    }
                    if (res.Quality.Equals(OperationResult.eQuality.GOOD)) return true;
                    return false;
                }

            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error);
            }

            // Reached after an exception or when no device is open.
            return false;
        }
    }
}
