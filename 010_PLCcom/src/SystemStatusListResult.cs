using System.Collections.Generic;

namespace PLCcom
{
    /// <summary>
    /// Class contains the list of SZL entries returned from the PLC for given SZL ID.
    /// </summary>
    public class SystemStatusListResult : OperationResult
    {
        /// <summary>
        /// Never read by the library; it is kept for the caller's own information.
        /// </summary>
        object                               mTag           = null;                                 // Placeholder for custom info
        bool                                 mIsBit         = false;                                // Flag that tells if the items are build out of bits only - applicable for instance on partial lists
        byte[]                               mBuffer        = null;                                 // The complete PLC reply buffer
        /// <summary>
        /// Returned by GetDeclaredSize and set only through SetDeclaredSize; it stays 0 until that
        /// is called.
        /// </summary>
        int                                  mListLengthBytes;                                      // Length in bytes of a list item
        /// <summary>
        /// The getter returns this list itself, not a copy, so a caller's changes to it affect the
        /// result. SetSZLItemEntries replaces the whole list and may leave it null.
        /// </summary>
        List<SystemStatusListItemEntry>      mSZLItemEntrys = new List<SystemStatusListItemEntry>();   // A list of all items in that list.

        /// <summary>
        /// Class constructor
        /// </summary>
        public SystemStatusListResult()
        {

        }

        /// <summary>
        /// Property that returns a list of list entries (list items)
        /// </summary>
        public List<SystemStatusListItemEntry> SZLItemEntrys
        {
            get
            {
                return mSZLItemEntrys;
            }
        }
        /// <summary>
        /// Internal method to set the list item entries
        /// </summary>
        /// <param name="v"></param>
        internal void SetSZLItemEntries(List<SystemStatusListItemEntry> v)
        {
            mSZLItemEntrys = v;
        }

        /// <summary>
        /// Gets or sets the tag object to keep some internalk information or custom info
        /// </summary>
        public object Tag
        {
            get
            {
                return mTag;
            }
            set
            {
                mTag = value;
            }
        }
        /// <summary>
        /// Returns true in case the lists items are built of bits only - which is the case if a bit-oriented partial list has been returned
        /// </summary>
        public bool isBit
        {
            get
            {
                return mIsBit;
            }
        }
        /// <summary>
        /// Sets some flag that the list entries are build of bits - applicable for instance on partial lists
        /// </summary>
        /// <param name="e"></param>
        internal void SetIsBit(bool e)
        {
            mIsBit = e;
        }

        /// <summary>
        /// Gets the raw data buffer with the answer from the device.
        /// </summary>
        public byte[] RawDataBuffer
        {
            get
            {
                return mBuffer;
            }
        }

        /// <summary>
        /// Internal method to pass the answer from the PLC for later parsing.
        /// </summary>
        /// <param name="e"></param>
        internal void SetRawDataBuffer(byte[] e)
        {
            mBuffer = e;
        }

        /// <summary>
        /// Internal method to get the byte length of the device's answer.
        /// </summary>
        /// <returns></returns>
        internal int GetDeclaredSize()
        {
            return mListLengthBytes;
        }
        /// <summary>
        /// Internal method to set the byte length of the device's answer.
        /// </summary>
        /// <param name="e"></param>
        internal void SetDeclaredSize(int e)
        {
            mListLengthBytes = e;
        }

        /// <summary>
        /// A class that is used to keep a list item entry.
        /// </summary>
        public class SystemStatusListItemEntry
        {
            byte[] mBuffer;                                                                         // Payload data buffer

            /// <summary>
            /// Class constructor.
            /// </summary>
            /// <param name="listByteSize"></param>
            internal SystemStatusListItemEntry(int listByteSize)
            {
                // The buffer starts zero-filled at the given size; SetBuffer may later replace it
                // with an array of any length, or with null.
                mBuffer = new byte[listByteSize];
            }
            /// <summary>
            /// Gets the caller specified payload data buffer.
            /// </summary>
            public byte[] buffer
            {
                get
                {
                    return mBuffer;
                }
            }

            /// <summary>
            /// Overwrites the caller specified payload data buffer with device's answer internally.
            /// </summary>
            /// <param name="e"></param>
            internal void SetBuffer(byte[] e)
            {
                // The array is stored as it is, not copied, so the caller and this entry share it.
                mBuffer = e;
            }
        }
    }
}
