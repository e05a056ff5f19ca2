using System;
using System.Collections.Generic;
using System.Linq;

namespace PLCcom
{
    /// <summary>
    /// Holds one result per request of a ReadWriteRequestSet, keyed by the request's GUID, together
    /// with the read and write modes that were in effect.
    /// </summary>
    public class ReadWriteResultSet
    {
        Dictionary<Guid, ReadDataRequest>    mReadDataRequests           = new Dictionary<Guid, ReadDataRequest>();
        Dictionary<Guid, WriteDataRequest>   mWriteDataRequests          = new Dictionary<Guid, WriteDataRequest>();
        Dictionary<Guid, ReadDataResult>     mReadDataResults            = new Dictionary<Guid, ReadDataResult>();
        Dictionary<Guid, WriteDataResult>    mWriteDataResults           = new Dictionary<Guid, WriteDataResult>();
        eReadOptimizationMode                mReadOptimizationMode;
        eWriteOptimizationMode               mWriteOptimizationMode;

        /// <summary>
        /// Takes a snapshot: requests added to the request set later do not appear here. A null
        /// request in the set throws when its GUID is read.
        /// </summary>
        internal ReadWriteResultSet(ReadWriteRequestSet readWriteRequestSet)
        {
            // The resolved read mode is stored, not the configured one, so AUTO can show up here
            // as the mode that was actually chosen.
            mReadOptimizationMode           = readWriteRequestSet.GetEffectiveReadMode();
            mWriteOptimizationMode          = readWriteRequestSet.GetWriteOptimizationMode();

            // Setup the empty results from the readWriteRequestSet
            foreach (var pair in readWriteRequestSet.GetReadDataRequests())
            {
                // No outer safety to last request != null
                mReadDataRequests.Add(pair.GetRequestGuid(), pair);

                // If there is a double entry - replace 
                if (mReadDataResults.ContainsKey(pair.GetRequestGuid()))
                {
                    // The request lists come from GUID-keyed maps, so their GUIDs are unique and
                    // this replace branch only guards the Add below it.
                    mReadDataResults[pair.GetRequestGuid()] = new ReadDataResult(pair);
                }
                // First entry - add it
                else
                {
                    mReadDataResults.Add(pair.GetRequestGuid(), new ReadDataResult(pair));
                }
            }

            foreach (var pair in readWriteRequestSet.GetWriteDataRequests())
            {
                // No outer safety to last request != null
                mWriteDataRequests.Add(pair.GetRequestGuid(), pair);

                // If there is a double entry - replace 
                if (mWriteDataResults.ContainsKey(pair.GetRequestGuid()))
                {
                    mWriteDataResults[pair.GetRequestGuid()]  = new WriteDataResult(pair);
                }
                // First entry - add it
                else
                {
                    mWriteDataResults.Add(pair.GetRequestGuid(), new WriteDataResult(pair));
                }
            }
        }

        /// <summary>
        /// Starts from the previous run's results where their GUIDs still match a current request.
        /// Results for requests that have since been removed are dropped, and new requests get
        /// empty results. The modes are not copied here and keep their enum defaults.
        /// </summary>
        internal ReadWriteResultSet(ReadWriteRequestSet readWriteRequestSet, ReadWriteResultSet prevReadWriteResultSet)
        {
            ReadDataResult readDataResult;
            WriteDataResult writeDataResult;

            // Setup the empty results from the readWriteRequestSet
            foreach (var pair in readWriteRequestSet.GetReadDataRequests())
            {
                // No outer safety to last request != null
                mReadDataRequests.Add(pair.GetRequestGuid(), pair);

                // The earlier result object is reused as it is, not copied, so both result sets
                // share it.
                readDataResult = prevReadWriteResultSet.TryGetReadDataResult(pair.GetRequestGuid(), out readDataResult) == true ? readDataResult : new ReadDataResult(pair);

                // If there is a double entry - replace 
                if (mReadDataResults.ContainsKey(pair.GetRequestGuid()))
                {
                    mReadDataResults[pair.GetRequestGuid()] = readDataResult;
                }
                // First entry - add it
                else
                {
                    mReadDataResults.Add(pair.GetRequestGuid(), readDataResult);
                }
            }

            foreach (var pair in readWriteRequestSet.GetWriteDataRequests())
            {
                // No outer safety to last request != null
                mWriteDataRequests.Add(pair.GetRequestGuid(), pair);

                // Same rule for writes: an earlier result is kept when its GUID matches, otherwise
                // a fresh empty result is created.
                writeDataResult = prevReadWriteResultSet.TryGetWriteDataResult(pair.GetRequestGuid(), out writeDataResult) == true ? writeDataResult : new WriteDataResult(pair);


                // If there is a double entry - replace 
                if (mWriteDataResults.ContainsKey(pair.GetRequestGuid()))
                {
                    mWriteDataResults[pair.GetRequestGuid()] = writeDataResult;
                }
                // First entry - add it
                else
                {
                    mWriteDataResults.Add(pair.GetRequestGuid(), writeDataResult);
                }
            }
        }

        /// <summary>
        /// Gets the read operation mode that was performed - multi variable read, multireq, single read
        /// </summary>
        /// <returns></returns>
        public eReadOptimizationMode GetReadOptimizationMode()
        {
            return mReadOptimizationMode;
        }
        /// <summary>
        /// Gets the read operation mode that was performed - multi variable read, multireq, single read
        /// </summary>
        /// <returns></returns>
        public eReadOptimizationMode ReadOptimizationMode
        {
            get
            {
                return mReadOptimizationMode;
            }
        }

        /// <summary>
        ///  Sets the read operation mode that was performed - multi variable read, multireq, single read
        /// </summary>
        /// <returns></returns>
        private void SetReadOptimizationMode(eReadOptimizationMode e)
        {
            mReadOptimizationMode = e;
        }

        /// <summary>
        /// Gets the write operation mode that was performed
        /// </summary>
        /// <returns></returns>
        public eWriteOptimizationMode GetWriteOptimizationMode()
        {
            return mWriteOptimizationMode;
        }
        /// <summary>
        /// Gets the write operation mode that was performed
        /// </summary>
        /// <returns></returns>
        public eWriteOptimizationMode WriteOptimizationMode
        {
            get
            {
                return mWriteOptimizationMode;
            }
        }

        /// <summary>
        ///  Sets the write operation mode that was performed
        /// </summary>
        /// <returns></returns>
        private void SetWriteOptimizationMode(eWriteOptimizationMode e)
        {
            mWriteOptimizationMode = e;
        }
        /// <summary>
        /// Gets all read transfer results.
        /// </summary>
        /// <returns></returns>
        public List<ReadDataResult> GetReadDataResults()
        {
            return mReadDataResults.Values.ToList<ReadDataResult>();
        }

        /// <summary>
        /// Gets all read transfer results as properties
        /// </summary>
        public List<ReadDataResult>     ReadDataResults
        {
            get
            {
                return mReadDataResults.Values.ToList<ReadDataResult>();
            }
        }

        /// <summary>
        /// Gets all write transfer results.
        /// </summary>
        /// <returns></returns>
        public List<WriteDataResult>    GetWriteDataResults()
        {
            return mWriteDataResults.Values.ToList<WriteDataResult>();
        }

        /// <summary>
        /// Gets all write transfer results as properties
        /// </summary>
        public List<WriteDataResult>    WriteDataResults
        {
            get
            {
                return mWriteDataResults.Values.ToList<WriteDataResult>();
            }
        }

        /// <summary>
        /// Gets all read request object
        /// </summary>
        public List<ReadDataRequest>    ReadDataRequests
        {
            get
            {
                return mReadDataRequests.Values.ToList<ReadDataRequest>();
            }
        }

        /// <summary>
        /// Gets all write request object
        /// </summary>
        public List<WriteDataRequest>   WriteDataRequests
        {
            get
            {
                return mWriteDataRequests.Values.ToList<WriteDataRequest>();
            }
        }

        /// <summary>
        ///  Gets the read result if exists and returns TRUE, else FALSE and value is <null>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetReadDataResult(Guid key, out ReadDataResult value)
        {
            return mReadDataResults.TryGetValue(key, out value);
        }

        /// <summary>
        ///  Gets the write result if exists and returns TRUE, else FALSE and value is <null>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetWriteDataResult(Guid key, out WriteDataResult value)
        {
            return mWriteDataResults.TryGetValue(key, out value);
        }

        /// <summary>
        /// Retrieves a read result based on it's GUID
        /// </summary>
        /// <param name="key"></param>
        /// <returns>The ReadDataResult otherwise Execption if not found</returns>
        public ReadDataResult GetReadDataResult(Guid key)
        {
            // Throws KeyNotFoundException for an unknown GUID; use TryGetReadDataResult when the
            // key may be missing.
            return mReadDataResults[key];
        }

        /// <summary>
        /// Retrieves a write result based on it's GUID
        /// </summary>
        /// <param name="key"></param>
        /// <returns>The WriteDataResult otherwise Execption if not found</returns>
        public WriteDataResult GetWriteDataResult(Guid key)
        {
            return mWriteDataResults[key];
        }

        /// <summary>
        /// Internal function for updating a read result
        /// </summary>
        /// <param name="result"></param>
        internal void SetReadResult(ReadDataResult result)
        {
            // Indexer assignment, so a result whose GUID is not yet in the set is added rather
            // than rejected.
            mReadDataResults[result.GetRequestGuid()] = result;
        }

        /// <summary>
        /// Internal function for updating a write result
        /// </summary>
        /// <param name="result"></param>
        internal void SetWriteResult(WriteDataResult result)
        {
            mWriteDataResults[result.GetRequestGuid()] = result;
        }

    }
}
