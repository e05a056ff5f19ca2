// Stand-in for FTDI's managed D2XX wrapper (FTD2XX_NET), which no registry serves: a small
// replacement holding only the members the OptoJump driver (006) calls. Each call goes to FTDI's
// D2XX native driver (ftd2xx.dll on Windows, libftd2xx.so elsewhere) through P/Invoke, using the
// driver's public C API. Without the driver installed the calls throw DllNotFoundException.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS : uint
        {
            FT_OK = 0,
            FT_INVALID_HANDLE = 1,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
            FT_IO_ERROR = 4,
            FT_INSUFFICIENT_RESOURCES = 5,
            FT_INVALID_PARAMETER = 6,
        }

        public static class FT_EVENTS
        {
            public const uint FT_EVENT_RXCHAR = 0x01;
        }

        public static class FT_PURGE
        {
            public const uint FT_PURGE_RX = 0x01;
            public const uint FT_PURGE_TX = 0x02;
        }

        /// <summary>
        /// One entry of the driver's device list. ID holds the vendor id in the upper 16 bits and
        /// the product id in the lower 16.
        /// </summary>
        public class FT_DEVICE_INFO_NODE
        {
            public uint ID;
            public string SerialNumber;
        }

        private const uint FT_OPEN_BY_SERIAL_NUMBER = 1;

        private IntPtr handle = IntPtr.Zero;

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            return FT_CreateDeviceInfoList(ref devcount);
        }

        /// <summary>
        /// Fills the given array with the devices the driver lists, as far as it reaches.
        /// </summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            uint count = 0;
            FT_STATUS status = FT_CreateDeviceInfoList(ref count);
            for (uint i = 0; status == FT_STATUS.FT_OK && i < count && i < devicelist.Length; i++)
            {
                byte[] serial = new byte[16];
                byte[] description = new byte[64];
                uint flags = 0, type = 0, id = 0, locId = 0;
                IntPtr devHandle = IntPtr.Zero;
                status = FT_GetDeviceInfoDetail(i, ref flags, ref type, ref id, ref locId, serial, description, ref devHandle);
                devicelist[i] = new FT_DEVICE_INFO_NODE { ID = id, SerialNumber = CString(serial) };
            }
            return status;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            return FT_OpenEx(serialnumber, FT_OPEN_BY_SERIAL_NUMBER, ref handle);
        }

        public FT_STATUS Close()
        {
            if (handle == IntPtr.Zero)
                return FT_STATUS.FT_INVALID_HANDLE;
            FT_STATUS status = FT_Close(handle);
            handle = IntPtr.Zero;
            return status;
        }

        /// <summary>
        /// The driver sets the given event when one of the events in the mask occurs (on Windows
        /// the driver takes the event's native handle).
        /// </summary>
        public FT_STATUS SetEventNotification(uint eventmask, EventWaitHandle eventhandle)
        {
            return FT_SetEventNotification(handle, eventmask, eventhandle.SafeWaitHandle.DangerousGetHandle());
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            return FT_GetQueueStatus(handle, ref RxQueue);
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            if (numBytesToRead > dataBuffer.Length)
                return FT_STATUS.FT_INVALID_PARAMETER;
            return FT_Read(handle, dataBuffer, numBytesToRead, ref numBytesRead);
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            if (numBytesToWrite < 0 || numBytesToWrite > dataBuffer.Length)
                return FT_STATUS.FT_INVALID_PARAMETER;
            return FT_Write(handle, dataBuffer, (uint)numBytesToWrite, ref numBytesWritten);
        }

        public FT_STATUS SetBreak(bool enable)
        {
            return enable ? FT_SetBreakOn(handle) : FT_SetBreakOff(handle);
        }

        public FT_STATUS Purge(uint purgemask)
        {
            return FT_Purge(handle, purgemask);
        }

        public FT_STATUS GetDescription(out string Description)
        {
            Description = string.Empty;
            byte[] serial = new byte[16];
            byte[] description = new byte[64];
            uint type = 0, id = 0;
            FT_STATUS status = FT_GetDeviceInfo(handle, ref type, ref id, serial, description, IntPtr.Zero);
            if (status == FT_STATUS.FT_OK)
                Description = CString(description);
            return status;
        }

        /// <summary>
        /// The driver's strings are NUL-terminated ASCII in fixed buffers.
        /// </summary>
        private static string CString(byte[] buffer)
        {
            int len = Array.IndexOf(buffer, (byte)0);
            return Encoding.ASCII.GetString(buffer, 0, len < 0 ? buffer.Length : len);
        }

        #region D2XX native API
        private const string D2XX = "ftd2xx";

        [DllImport(D2XX)]
        private static extern FT_STATUS FT_CreateDeviceInfoList(ref uint numDevs);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_GetDeviceInfoDetail(uint index, ref uint flags, ref uint type, ref uint id, ref uint locId, [Out] byte[] serialNumber, [Out] byte[] description, ref IntPtr ftHandle);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_OpenEx([MarshalAs(UnmanagedType.LPStr)] string arg, uint flags, ref IntPtr ftHandle);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_Close(IntPtr ftHandle);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_SetEventNotification(IntPtr ftHandle, uint mask, IntPtr param);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_GetQueueStatus(IntPtr ftHandle, ref uint rxBytes);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_Read(IntPtr ftHandle, [Out] byte[] buffer, uint bytesToRead, ref uint bytesReturned);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_Write(IntPtr ftHandle, byte[] buffer, uint bytesToWrite, ref uint bytesWritten);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_SetBreakOn(IntPtr ftHandle);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_SetBreakOff(IntPtr ftHandle);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_Purge(IntPtr ftHandle, uint mask);
        [DllImport(D2XX)]
        private static extern FT_STATUS FT_GetDeviceInfo(IntPtr ftHandle, ref uint device, ref uint id, [Out] byte[] serialNumber, [Out] byte[] description, IntPtr dummy);
        #endregion
    }
}
