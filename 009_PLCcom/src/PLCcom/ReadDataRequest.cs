using System;
using System.Collections.Generic;
using System.Text;

namespace PLCcom
{
    /// <summary>
    /// Describes one read from a controller area: Size values of DataType from StartAddress on.
    /// For BIT the values are bits from bit 0 of StartAddress on; for STRING and S7_STRING Size
    /// is the number of characters.
    /// </summary>
    public class ReadDataRequest
    {
        private eRegion region;
        private int db;
        private int startAddress;
        private eDataType dataType;
        private int size;
        private object tag;
        private Guid requestGuid = Guid.NewGuid();
        private string itemkey;
        private Encoding defaultEncoding = Encoding.Default;

        public ReadDataRequest(eRegion Region, int DB, int StartAddress, eDataType DataType, int Size)
        {
            region = Region;
            db = DB;
            startAddress = StartAddress;
            dataType = DataType;
            size = Size;
            // Results are found under this key; by default it is the request Guid's string form.
            itemkey = requestGuid.ToString();
        }

        public eRegion Region
        { get { return region; } }

        public int DB
        { get { return db; } }

        public int StartAddress
        { get { return startAddress; } }

        public eDataType DataType
        { get { return dataType; } }

        public int Size
        { get { return size; } }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// Key under which the data server keeps this request's result.
        /// </summary>
        public string Itemkey
        {
            get { return itemkey; }
            set { itemkey = value; }
        }

        public Guid GetRequestGuid()
        {
            return requestGuid;
        }

        public Encoding GetDefaultEncoding()
        {
            return defaultEncoding;
        }

        /// <summary>
        /// Number of bytes the read covers.
        /// </summary>
        internal int GetByteCount()
        {
            switch (dataType)
            {
                case eDataType.BIT:
                    return (size + 7) / 8;
                case eDataType.INT:
                case eDataType.WORD:
                case eDataType.BCD16:
                case eDataType.S5TIME:
                case eDataType.DATE:
                    return size * 2;
                case eDataType.DINT:
                case eDataType.DWORD:
                case eDataType.REAL:
                case eDataType.BCD32:
                case eDataType.TIME:
                case eDataType.TIME_OF_DAY:
                    return size * 4;
                case eDataType.BCD64:
                case eDataType.DATE_AND_TIME:
                    return size * 8;
                case eDataType.DATETIME:
                    return size * 12;
                case eDataType.S7_STRING:
                    return size + 2;
                default:
                    return size;
            }
        }
    }

    /// <summary>
    /// Read requests under a string key. With replaceExisting an add under a key already present
    /// replaces that request, otherwise it throws.
    /// </summary>
    internal class ReadDataRequestCollection
    {
        private bool replaceExisting;
        private Dictionary<string, ReadDataRequest> requests = new Dictionary<string, ReadDataRequest>();

        internal ReadDataRequestCollection(bool replaceExisting)
        {
            this.replaceExisting = replaceExisting;
        }

        internal void AddReadDataRequest(ReadDataRequest request, string key)
        {
            lock (requests)
            {
                if (replaceExisting)
                    requests[key] = request;
                else
                    requests.Add(key, request);
            }
        }

        internal bool RemoveReadDataRequest(string key)
        {
            lock (requests)
            {
                return requests.Remove(key);
            }
        }

        internal void ClearAllReadDataRequests()
        {
            lock (requests)
            {
                requests.Clear();
            }
        }
    }
}
