using System;
using System.Collections.Generic;
using System.Linq;

namespace PLCcom
{
    /// <summary>
    /// A class used to setup multiple read and write requests ( - commands ) in advance, that will be performed in one attempt.
    /// </summary>
    public class ReadWriteRequestSet
    {
        /// <summary>
        /// Keyed by each request's own GUID, so adding a request whose GUID is already present
        /// replaces it rather than adding a second entry. This map and innerReadDataCollection must
        /// always hold the same read requests, so every read add, remove or clear touches both.
        /// </summary>
        private Dictionary<Guid, ReadDataRequest>           mReadDataRequests           = new Dictionary<Guid, ReadDataRequest>();
        /// <summary>
        /// Write requests have no inner collection; this map alone holds them, so write adds and
        /// clears need no second step.
        /// </summary>
        private Dictionary<Guid, WriteDataRequest>          mWriteDataRequests          = new Dictionary<Guid, WriteDataRequest>();
        /// <summary>
        /// WRITE_BEVOR_READ is the default order, so a set built without a SetOperationOrder call
        /// runs its writes before its reads.
        /// </summary>
        private eOperationOrder                             mOperationOrder             = eOperationOrder.WRITE_BEVOR_READ;
        /// <summary>
        /// True while the resolved read mode in mReadOptimizationModeInner is fixed; any read add,
        /// remove or clear sets it back to false.
        /// </summary>
        private bool                                        mFrozen                     = false;
        /// <summary>
        /// The mode the caller configured. It starts as the enum's default value, while the inner
        /// mode below starts as AUTO, so the two can differ until the first reset or set.
        /// </summary>
        private eReadOptimizationMode                       mReadOptimizationMode;
        /// <summary>
        /// The resolved mode, which can differ from the configured one once SetEffectiveReadMode
        /// runs. It is copied into each ReadWriteResultSet as the mode that was performed.
        /// </summary>
        private eReadOptimizationMode                       mReadOptimizationModeInner  = eReadOptimizationMode.AUTO;
        private eWriteOptimizationMode                      mWriteOptimizationMode;
        /// <summary>
        /// Holds the same read requests as mReadDataRequests, keyed by the GUID's string form, for
        /// the internal read logic.
        /// </summary>
        private ReadDataRequestCollection                   innerReadDataCollection     = new ReadDataRequestCollection(true);

        /// <summary>
        /// Class constructor
        /// </summary>
        public ReadWriteRequestSet()
        {
        }

        /// <summary>
        /// Adds a new or a replacement read reques to the request set.
        /// </summary>
        /// <param name="readDataRequest">The read request to add. If it already exists the new request will replace the current one</param>
        public void AddRequest(ReadDataRequest readDataRequest)
        {
            // Unfreeze the read optimization mode because adding request counts
            SetReadOptimizationOverridden(false);

            // A GUID that is already present means replace: both this map and the inner collection
            // get the new object.
            if (mReadDataRequests.ContainsKey(readDataRequest.GetRequestGuid()))
            {
                mReadDataRequests[readDataRequest.GetRequestGuid()] = readDataRequest;

                // The inner collection entry is removed and then added again rather than
                // overwritten in place, so the same string key ends up pointing at the new
                // request.
                innerReadDataCollection.RemoveReadDataRequest(readDataRequest.GetRequestGuid().ToString());
                innerReadDataCollection.AddReadDataRequest(readDataRequest, readDataRequest.GetRequestGuid().ToString());
            }
            else
            {
                mReadDataRequests.Add(readDataRequest.GetRequestGuid(), readDataRequest);

                innerReadDataCollection.AddReadDataRequest(readDataRequest, readDataRequest.GetRequestGuid().ToString());
            }
        }

        /// <summary>
        /// Adds a new or a replacement write reques to the request set.
        /// </summary>
        /// <param name="writeDataRequest">The write request to add. If it already exists the new request will replace the current one</param>
        public void AddRequest(WriteDataRequest writeDataRequest)
        {
            // Write requests are added or replaced without touching the read mode reset, so adding
            // writes never unfreezes the resolved read mode.
            if (mWriteDataRequests.ContainsKey(writeDataRequest.GetRequestGuid()))
            {
                mWriteDataRequests[writeDataRequest.GetRequestGuid()] = writeDataRequest;
            }
            else
            {
                mWriteDataRequests.Add(writeDataRequest.GetRequestGuid(), writeDataRequest);
            }
        }

        /// <summary>
        /// Adds a set of new or replacement read requests to the request set.
        /// </summary>
        /// <param name="readDataRequests">The read request list to be add. If one or more already exists the new request(s) will replace the current one(s)</param>
        public void AddRequests(List<ReadDataRequest> readDataRequests)
        {
            // Unfreeze the read optimization mode because adding request counts
            SetReadOptimizationOverridden(false);

            // The read mode reset runs once before the loop, not once per item. A null list throws
            // at the foreach after that reset has already taken effect.
            foreach (ReadDataRequest lv_request in readDataRequests)
            {
                // Duplicate GUIDs inside the list are handled one after another, so the last one
                // in the list wins.
                if (mReadDataRequests.ContainsKey(lv_request.GetRequestGuid()))
                {
                    mReadDataRequests[lv_request.GetRequestGuid()]      = lv_request;
                    innerReadDataCollection.RemoveReadDataRequest(lv_request.GetRequestGuid().ToString());
                    innerReadDataCollection.AddReadDataRequest(lv_request, lv_request.GetRequestGuid().ToString());
                }
                else
                {
                    mReadDataRequests.Add(lv_request.GetRequestGuid(), lv_request);
                    innerReadDataCollection.AddReadDataRequest(lv_request, lv_request.GetRequestGuid().ToString());
                }
            }
        }

        /// <summary>
        /// Adds a set of new or replacement write requests to the request set.
        /// </summary>
        /// <param name="writeDataRequests">The write request list to be add. If one or more already exists the new request(s) will replace the current one(s)</param>
        public void AddRequests(List<WriteDataRequest> writeDataRequests)
        {
            foreach (WriteDataRequest lv_request in writeDataRequests)
            {
                if (mWriteDataRequests.ContainsKey(lv_request.GetRequestGuid()))
                {
                    mWriteDataRequests[lv_request.GetRequestGuid()]     = lv_request;
                }
                else
                {
                    mWriteDataRequests.Add(lv_request.GetRequestGuid(), lv_request);
                }
            }
        }

        /// <summary>
        /// Removes a read request based on it's internal key.
        /// </summary>
        /// <param name="readDataRequest">The read request to be removed</param>
        /// <returns>TRUE if succeeded, FALSE otherwise - for instance if the requst was already removed</returns>
        public bool RemoveRequest(ReadDataRequest readDataRequest)
        {
            // Unfreeze the read optimization mode because removing requests counts
            SetReadOptimizationOverridden(false);

            // Remove from internal inner collection
            innerReadDataCollection.RemoveReadDataRequest(readDataRequest.GetRequestGuid().ToString());

            // CLear and remove from the low energy outer collection
            return mReadDataRequests.Remove(readDataRequest.GetRequestGuid());
        }

        /// <summary>
        /// Removes a write request based on it's internal key.
        /// </summary>
        /// <param name="writeDataRequest">The write request to be removed</param>
        /// <returns>TRUE if succeeded, FALSE otherwise - for instance if the requst was already removed</returns>
        public bool RemoveRequest(WriteDataRequest writeDataRequest)
        {
            // Unfreeze the read optimization mode because removing requests counts
            SetReadOptimizationOverridden(false);

            // The inner read collection is left alone here because it never holds write requests.
            return mWriteDataRequests.Remove(writeDataRequest.GetRequestGuid());
        }

        /// <summary>
        /// Removes a read or write request based on it's internal key.
        /// </summary>
        /// <param name="requestKey">The internal GUID key of the request</param> 
        /// <returns>TRUE if succeeded, FALSE otherwise - for instance if the requst does not exist</returns>
        public bool RemoveRequest(Guid requestKey)
        {
            // Unfreeze the read optimization mode because removing requests counts
            SetReadOptimizationOverridden(false);

            // First try to search inside the write collection
            if (mWriteDataRequests.ContainsKey(requestKey))
                return mWriteDataRequests.Remove(requestKey);
            // If we don't find this GUID inside write collection, then probably it belongs to the read collection
            else if (mReadDataRequests.ContainsKey(requestKey))
            {
                // Remove from internal inner collection
                innerReadDataCollection.RemoveReadDataRequest(requestKey.ToString());

                // CLear and remove from the low energy outer collection
                return mReadDataRequests.Remove(requestKey);
            }
            else
            {
                // The GUID was found in neither map, so nothing was removed; the read mode reset
                // above still took effect.
                return false;
            }
        }

        /// <summary>
        /// Removes a read or write request based on it's internal key.
        /// </summary>
        /// <param name="requestKey">The internal GUID key of the request</param> 
        /// <returns>TRUE if succeeded, FALSE otherwise - for insance if the requst does not exist</returns>
        public bool RemoveRequest(string requestKey)
        {
            // Unfreeze the read optimization mode because removing requests counts
            SetReadOptimizationOverridden(false);

            // Remove from internal inner collection
            try
            {
                // The string is passed to the inner collection before it is parsed as a GUID, and
                // any failure there is swallowed. That way a write key, or a key that is not in
                // the collection, does not stop the lookup below.
                innerReadDataCollection.RemoveReadDataRequest(requestKey);
            }
            catch { }
            // Throws FormatException for a string that is not a GUID, after the read mode has
            // already been reset. GUID parsing accepts several formats, but the inner collection
            // is keyed by Guid.ToString(), so only that form matches there.
            Guid lv_requestGuid = new Guid(requestKey);

            // Write requests are checked first, the same order the Guid overload uses.
            if (mWriteDataRequests.ContainsKey(lv_requestGuid))
                return mWriteDataRequests.Remove(lv_requestGuid);
            if (mReadDataRequests.ContainsKey(lv_requestGuid))
                return mReadDataRequests.Remove(lv_requestGuid);
            else
                return false;
        }

        /// <summary>
        /// Clears all read requests from the set.
        /// </summary>
        public void ClearReadRequests()
        {
            // Unfreeze the read optimization mode because removing requests counts
            SetReadOptimizationOverridden(false);

            // Remove from internal inner collection
            innerReadDataCollection.ClearAllReadDataRequests();

            // CLear and remove from the low energy outer collection
            mReadDataRequests.Clear();
        }

        /// <summary>
        /// Clears all write requests from the set.
        /// </summary>
        public void ClearWriteRequests()
        {
            // Only write requests are cleared here, so the resolved read mode stays as it is.
            mWriteDataRequests.Clear();
        }

        /// <summary>
        /// Clears all read and write requests from the set.
        /// </summary>
        public void ClearAllRequests()
        {
            // Unfreeze the read optimization mode because removing requests counts
            SetReadOptimizationOverridden(false);

            // Remove from internal inner collection
            innerReadDataCollection.ClearAllReadDataRequests();

            // CLear and remove from the low energy outer collection
            mReadDataRequests.Clear();
            // Both maps and the inner collection end up empty, and the resolved read mode is reset
            // to the configured one.
            mWriteDataRequests.Clear();
        }

        /// <summary>
        /// Gets whether the internally resolved read optimization mode is currently frozen. This method is used for internal purposes only
        /// and should not be used as public method.
        /// </summary>
        /// <returns></returns>
        internal bool IsReadOptimizationOverridden()
        {
            return mFrozen;
        }

        /// <summary>
        /// Freezes or unfreezes the internally resolved read optimization mode. This method is used for internal purposes only and should not be used as public method.
        /// Adding or removing read requests calls 'SetReadOptimizationOverridden(...)' with a value of 'false' such that the 
        /// internal value of mReadOptimizationModeInner is reset to the configured read optimization mode.
        /// </summary>
        /// <param name="e">A value of FALSE resets the ReadOptimizationModeInner to the configured read optimization mode</param>
        internal void SetReadOptimizationOverridden(bool e)
        {
            // Only false resets the inner mode; setting true freezes whatever value is currently
            // in mReadOptimizationModeInner.
            mFrozen = e;

            // As we finally unfreeze, set the mReadOptimizationModeInner again for the automatic mode determination. 
            if (e == false)
            {
                // The resolved mode goes back to what the caller configured, so a later run
                // determines it again from the current requests.
                mReadOptimizationModeInner = mReadOptimizationMode;
            }
        }

        /// <summary>
        /// Return the internal read data request collection build for verifications and read logic calculations 
        /// </summary>
        /// <returns></returns>
        internal ReadDataRequestCollection GetReadRequestCollection()
        {
            return innerReadDataCollection;
        }

        /// <summary>
        /// Gets or sets the operation order of a request set - it can be executed write && read or read && write one after another. See: SetOperationOrder(...), GetOperationOrder(...)
        /// </summary>
        public eOperationOrder OperationOrder
        {
            get
            {
                return mOperationOrder;
            }
            set
            {
                mOperationOrder = value;
            }
        }

        /// <summary>
        /// Gets the operation order of a request set - it can be executed write && read or read && write one after another. See: SetOperationOrder(...), GetOperationOrder(...)
        /// </summary>
        /// <returns></returns>
        public eOperationOrder GetOperationOrder()
        {
            return mOperationOrder;
        }
        /// <summary>
        /// Sets the operation order of a request set - it can be executed write && read or read && write one after another. See: SetOperationOrder(...), GetOperationOrder(...)
        /// </summary>
        /// <returns></returns>
        public void SetOperationOrder(eOperationOrder value)
        {
            mOperationOrder = value;
        }

        /// <summary>
        /// Gets or sets the write optimization mode of a request set - see the enumeration eWriteOptimizationMode for more details and SetWriteOptimizationMode(...), GetWriteOptimizationMode(...)
        /// </summary>
        public eWriteOptimizationMode WriteOptimizationMode
        {
            get
            {
                return mWriteOptimizationMode;
            }
            set
            {
                mWriteOptimizationMode = value;
            }
        }

        /// <summary>
        /// Sets the write optimization mode of a request set - see the enumeration eWriteOptimizationMode for more details
        /// </summary>
        /// <param name="value">the value to set: see the eWriteOptimizationMode enum</param>
        public void SetWriteOptimizationMode(eWriteOptimizationMode value)
        {
            mWriteOptimizationMode = value;
        }

        /// <summary>
        /// Gets the write optimization mode of a request set - see the enumeration eWriteOptimizationMode for more details. See: WriteOptimizationMode, SetWriteOptimizationMode(...)
        /// </summary>
        /// <returns></returns>
        public eWriteOptimizationMode GetWriteOptimizationMode()
        {
            return mWriteOptimizationMode;
        }

        /// <summary>
        /// Gets or sets the read optimization mode of a request set - see the enumeration eReadOptimizationMode and SetReadOptimizationMode(...), GetReadOptimizationMode(...) for more details
        /// </summary>
        public eReadOptimizationMode ReadOptimizationMode
        {
            get
            {
                return mReadOptimizationMode;
            }
            set
            {
                // Setting the configured mode also overwrites the resolved one straight away, even
                // while it is frozen, but it leaves mFrozen as it is.
                mReadOptimizationMode      = value;

                // It there is a manual setting of the ReadOptimizationModeInner value, this will be applied also on the inner mode
                mReadOptimizationModeInner = value;
            }
        }

        /// <summary>
        /// Sets the read optimization mode of a request set - see the enumeration eReadOptimizationMode for more details
        /// </summary>
        /// <param name="value"></param>
        public void SetReadOptimizationMode(eReadOptimizationMode value)
        {
            mReadOptimizationMode      = value;

            // It there is a manual setting of the ReadOptimizationModeInner value - see SetReadOptimizationMode(...), GetReadOptimizationMode(...) - this will be applied also on the inner mode
            mReadOptimizationModeInner = value;
        }

        /// <summary>
        /// Gets the read optimization mode of a request set - see the enumeration eReadOptimizationMode for more details
        /// </summary>
        /// <returns></returns>
        public eReadOptimizationMode GetReadOptimizationMode()
        {
            return mReadOptimizationMode;
        }

        /// <summary>
        /// Sets the resolved read optimization mode of a request set -  see the enumeration eReadOptimizationMode for more details. This method is used internally only
        /// </summary>
        /// <param name="e"></param>
        internal void SetEffectiveReadMode(eReadOptimizationMode e)
        {
            // Only the resolved mode changes; the configured mode that GetReadOptimizationMode
            // returns stays as it is.
            mReadOptimizationModeInner = e;
        }

        /// <summary>
        /// Gets the inner, resolved read optimization mode of a request set - see the enumeration eReadOptimizationMode for more details
        /// </summary>
        /// <returns></returns>
        internal eReadOptimizationMode GetEffectiveReadMode()
        {
            return mReadOptimizationModeInner;
        }

        /// <summary>
        /// Get all read data request objects.
        /// </summary>
        /// <returns></returns>
        public List<ReadDataRequest>    GetReadDataRequests()
        {
            // Returns a new list on each call, so adding to or removing from it leaves the set
            // unchanged. The request objects themselves are shared with the set.
            return mReadDataRequests.Values.ToList<ReadDataRequest>();
        }
        /// <summary>
        /// Get all read data request objects.
        /// </summary>
        /// <returns></returns>
        public List<ReadDataRequest>    ReadDataRequests
        {
            get
            {
                return mReadDataRequests.Values.ToList<ReadDataRequest>();
            }
        }
        /// <summary>
        /// Get all write data request objects.
        /// </summary>
        /// <returns></returns>
        public List<WriteDataRequest>   GetWriteDataRequests()
        {
            return mWriteDataRequests.Values.ToList<WriteDataRequest>();
        }

        /// <summary>
        /// Get all write data request objects.
        /// </summary>
        /// <returns></returns>
        public List<WriteDataRequest>   WriteDataRequests
        {
            get
            {
                return mWriteDataRequests.Values.ToList<WriteDataRequest>();
            }
        }

        /// <summary>
        ///  Gets the read request if exists and returns TRUE, else FALSE and value is <null>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetReadDataRequests(Guid key, out ReadDataRequest value)
        {
            return mReadDataRequests.TryGetValue(key, out value);
        }

        /// <summary>
        ///  Gets the write request if exists and returns TRUE, else FALSE and value is <null>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetWriteDataRequest(Guid key, out WriteDataRequest value)
        {
            return mWriteDataRequests.TryGetValue(key, out value);
        }


    }
}
