/*
 * Holds the outcome of one exchange: a snapshot of a ReadWriteRequestSet's read and write
 * requests, one result per request, and the optimization modes in effect. Each result list lines
 * up index for index with its request list, and Guid maps give the position of each request and
 * each result. The first constructor starts every result fresh, while the second carries results
 * over from an earlier set by Guid. The internal SetReadResult and SetWriteResult then replace
 * results in place. SystemStatusListResult is a separate result type that holds a raw byte buffer
 * and a list of per-entry buffers.
 */
namespace PLCcom
{
   using System;
   using System.Collections.Generic;

   public class ReadWriteResultSet
   {

      /// <summary>
      /// Taken from the request set's active read mode, not its base mode, so it records the mode
      /// the set held when this snapshot was built.
      /// </summary>
      private eReadOptimizationMode m_readOptimizationMode;
      private eWriteOptimizationMode m_writeOptimizationMode;


      private List<ReadDataRequest> m_readRequests = new List<ReadDataRequest>();
      private List<WriteDataRequest> m_writeRequests = new List<WriteDataRequest>();

      private List<ReadDataResult> m_readResults = new List<ReadDataResult>();
      private List<WriteDataResult> m_writeResults = new List<WriteDataResult>();

      /// <summary>
      /// The request map and the result map for the same Guid hold the same index, because one loop
      /// fills both.
      /// </summary>
      private Dictionary<Guid, int> m_readRequestLUT = new Dictionary<Guid, int>();
      private Dictionary<Guid, int> m_writeRequestLUT = new Dictionary<Guid, int>();

      private Dictionary<Guid, int> m_readResultsLUT = new Dictionary<Guid, int>();
      private Dictionary<Guid, int> m_writeResultsLUT = new Dictionary<Guid, int>();

      /// <summary>
      /// Copies the request references in order and creates a new result for each one;
      /// Dictionary.Add throws ArgumentException if the request set yields the same Guid twice.
      /// </summary>
      internal ReadWriteResultSet(ReadWriteRequestSet requestSet)
      {
         this.m_readOptimizationMode = requestSet.GetActiveReadOptimizationMode();
         this.m_writeOptimizationMode = requestSet.GetWriteOptimizationMode();
         //populate read

         //requests
         foreach (var readRequest in requestSet.GetReadDataRequests())
         {
            // The index is taken before the append, so the first request gets 0 and the next gets
            // 1, and the new result is appended at the same index.
            int requestIndex = m_readRequests.Count;
            m_readRequests.Add(readRequest);
            m_readRequestLUT.Add(readRequest.GetRequestGuid(), requestIndex);
            //results
            this.m_readResults.Add(new ReadDataResult(readRequest));
            this.m_readResultsLUT.Add(readRequest.GetRequestGuid(), requestIndex);

         }

         //write
         foreach (var writeRequest in requestSet.GetWriteDataRequests())
         {
            int requestIndex = m_writeRequests.Count;
            m_writeRequests.Add(writeRequest);
            m_writeRequestLUT.Add(writeRequest.GetRequestGuid(), requestIndex);
            //results
            this.m_writeResults.Add(new WriteDataResult(writeRequest));
            this.m_writeResultsLUT.Add(writeRequest.GetRequestGuid(), requestIndex);

         }

      }


      /// <summary>
      /// Rebuilds from the current requests while keeping those results in resultSet whose Guid is
      /// still present. Results for requests removed since then are dropped, and new requests get
      /// fresh results: old A, B with new A, C gives old A's result, then a new result for C.
      /// </summary>
      internal ReadWriteResultSet(ReadWriteRequestSet requestSet, ReadWriteResultSet resultSet)
      {
         this.m_readOptimizationMode = requestSet.GetActiveReadOptimizationMode();
         this.m_writeOptimizationMode = requestSet.GetWriteOptimizationMode();
         //populate read

         ReadDataResult readResult;
         WriteDataResult writeResult;
         //requests
         foreach (var readRequest in requestSet.GetReadDataRequests())
         {
            int requestIndex = this.m_readRequests.Count;
            this.m_readRequests.Add(readRequest);
            this.m_readRequestLUT.Add(readRequest.GetRequestGuid(), requestIndex);
            //results
            readResult = resultSet.TryGetReadDataResult(readRequest.GetRequestGuid(), out readResult) ? readResult : new ReadDataResult(readRequest);
            if (readResult == null)
            {
               readResult = new ReadDataResult(readRequest);
            }
            this.m_readResults.Add(readResult);
            this.m_readResultsLUT.Add(readRequest.GetRequestGuid(), requestIndex);

         }

         //write
         foreach (var writeRequest in requestSet.GetWriteDataRequests())
         {
            int requestIndex = this.m_writeRequests.Count;
            this.m_writeRequests.Add(writeRequest);
            this.m_writeRequestLUT.Add(writeRequest.GetRequestGuid(), requestIndex);
            //results
            writeResult = resultSet.TryGetWriteDataResult(writeRequest.GetRequestGuid(), out writeResult) ? writeResult : new WriteDataResult(writeRequest);
            if (writeResult == null)
            {
               writeResult = new WriteDataResult(writeRequest);
            }
            this.m_writeResults.Add(writeResult);
            this.m_writeResultsLUT.Add(writeRequest.GetRequestGuid(), requestIndex);

         }

      }

      public eReadOptimizationMode GetReadOptimizationMode()
      {
         return this.m_readOptimizationMode;
      }

      public eReadOptimizationMode ReadOptimizationMode
      {
         get
         {
            return this.m_readOptimizationMode;
         }
      }

      public eWriteOptimizationMode GetWriteOptimizationMode()
      {
         return this.m_writeOptimizationMode;
      }

      /// <summary>
      /// Gets the write operation mode that was performed
      /// </summary>
      /// <returns></returns>
      public eWriteOptimizationMode WriteOptimizationMode
      {
         get
         {
            return this.m_writeOptimizationMode;
         }
      }

      /// <summary>
      ///  Sets the write operation mode that was performed
      /// </summary>
      /// <returns></returns>
      private void SetWriteOptimizationMode(eWriteOptimizationMode e)
      {
         this.m_writeOptimizationMode = e;
      }

      private void SetReadOptimizationMode(eReadOptimizationMode request)
      {
         this.m_readOptimizationMode = request;
      }

      public List<ReadDataResult> GetReadDataResults()
      {
         return m_readResults;
      }

      public List<ReadDataResult> ReadDataResults
      {
         get
         {
            return m_readResults;
         }
      }

      public List<WriteDataResult> GetWriteDataResults()
      {
         return m_writeResults;
      }

      public List<WriteDataResult> WriteDataResults
      {
         get
         {
            return m_writeResults;
         }
      }

      public List<ReadDataRequest> ReadDataRequests
      {
         get
         {
            return m_readRequests;
         }
      }

      public List<WriteDataRequest> WriteDataRequests
      {
         get
         {
            return m_writeRequests;
         }
      }

      /// <summary>
      /// Checks the map, then scans for the first result whose own Guid matches; returns false with
      /// null when the Guid is absent.
      /// </summary>
      public bool TryGetReadDataResult(Guid key, out ReadDataResult value)
      {
         value = null;

         //requests
         if (!m_readResultsLUT.ContainsKey(key))
         {
            return false;
         }

         foreach (var readResult in this.m_readResults)
         {
            if (readResult.GetRequestGuid().Equals(key))
            {
               value = readResult;
               return true;
            }
         }

         return false;
      }

      public bool TryGetWriteDataResult(Guid key, out WriteDataResult value)
      {
         value = null;

         //requests
         if (!m_writeResultsLUT.ContainsKey(key))
         {
            return false;
         }

         foreach (var writeResult in this.m_writeResults)
         {
            if (writeResult.GetRequestGuid().Equals(key))
            {
               value = writeResult;
               return true;
            }
         }

         return false;
      }


      /// <summary>
      /// Direct index lookup through the map, returning null for an unknown Guid instead of
      /// throwing.
      /// </summary>
      public ReadDataResult GetReadDataResult(Guid key)
      {

         //requests
         if (!m_readResultsLUT.ContainsKey(key))
         {
            return null;
         }

         return m_readResults[this.m_readResultsLUT[key]];

      }

      public WriteDataResult GetWriteDataResult(Guid key)
      {
         //requests
         if (!m_writeResultsLUT.ContainsKey(key))
         {
            return null;
         }

         return m_writeResults[this.m_writeResultsLUT[key]];

      }

      /// <summary>
      /// Replaces the result stored at its Guid's position and silently ignores a result for an
      /// unknown Guid; a null argument throws NullReferenceException on GetRequestGuid.
      /// </summary>
      internal void SetReadResult(ReadDataResult Result)
      {

         //Return if no entry for request
         if (!this.m_readResultsLUT.ContainsKey(Result.GetRequestGuid()))
         {
            return;
         }

         int requestIndex = this.m_readResultsLUT[Result.GetRequestGuid()];
         this.m_readResults[requestIndex] = Result;

      }

      /// <summary>
      /// Write counterpart of SetReadResult with the same ignore-unknown rule.
      /// </summary>
      internal void SetWriteResult(WriteDataResult Result)
      {

         //Return if no entry for request
         if (!this.m_writeResultsLUT.ContainsKey(Result.GetRequestGuid()))
         {
            return;
         }

         int requestIndex = this.m_writeResultsLUT[Result.GetRequestGuid()];
         this.m_writeResults[requestIndex] = Result;

      }
   }

   /// <summary>
   /// Result of a system status list read, holding the raw response bytes, a length set through
   /// SetDataLength, a bit flag, a caller tag and the per-entry buffers; every setter except Tag is
   /// internal.
   /// </summary>
   public class SystemStatusListResult : OperationResult
   {
      private object m_tag;
      private bool m_isBit;
      private byte[] m_rawData;
      private int m_rawDataOffset;


      /// <summary>
      /// SetSzlItemEntries replaces this list object, so a list obtained earlier from SZLItemEntrys
      /// no longer reflects the result.
      /// </summary>
      private List<SystemStatusListItemEntry> m_szLItemEntry = new List<SystemStatusListItemEntry>();

      public SystemStatusListResult()
      {
      }

      public List<SystemStatusListResult.SystemStatusListItemEntry> SZLItemEntrys
      {
         get
         {
            return m_szLItemEntry;
         }
      }

      internal void SetSzlItemEntries(List<SystemStatusListResult.SystemStatusListItemEntry> value)
      {
         m_szLItemEntry = value;
      }


      /// <summary>
      /// Value owned by the caller; nothing in this class reads it.
      /// </summary>
      public object Tag
      {
         get { return m_tag; }
         set { m_tag = value; }
      }

      public bool isBit
      {
         get { return m_isBit; }
      }

      internal void SetIsBit(bool value)
      {
         m_isBit = value;
      }


      public byte[] RawDataBuffer
      {
         get { return m_rawData; }
      }
      internal void SetRawData(byte[] value)
      {
         m_rawData = value;
      }

      /// <summary>
      /// Backed by m_rawDataOffset, so the length getter and setter use that same field.
      /// </summary>
      internal int GetDataLength()
      {
         return this.m_rawDataOffset;
      }
      internal void SetDataLength(int value)
      {
         this.m_rawDataOffset = value;
      }

      /// <summary>
      /// Bytes of one entry; the constructor allocates a zero-filled buffer of the given length,
      /// which SetBuffer may replace with an array of any size.
      /// </summary>
      public class SystemStatusListItemEntry
      {
         private byte[] m_buffer;

         internal SystemStatusListItemEntry(int initSzLEntryLength)
         {
            m_buffer = new byte[initSzLEntryLength];
         }

         public byte[] buffer
         {
            get
            {
               return m_buffer;
            }
         }

         internal void SetBuffer(byte[] value)
         {
            m_buffer = value;
         }
      }

   }
}
