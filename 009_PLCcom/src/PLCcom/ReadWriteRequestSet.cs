/*
 * Collects the read and write requests for one PLC exchange and identifies each request by its
 * Guid. Reads and writes are kept in separate lists, and each list has a map from Guid to list
 * position. Adding a request whose Guid is already known replaces the old one in place, while
 * removing one rebuilds both the list and the map so positions stay dense. Read requests are also
 * mirrored into a ReadDataRequestCollection, and each read-side change calls
 * SetOptimizationSuspended(false), which clears the flag and restores the active read mode from
 * the base mode. ReadWriteResultSet later takes a snapshot of both lists and of the active modes.
 */
namespace PLCcom
{
   using System;
   using System.Collections.Generic;
   using System.Linq;


   public class ReadWriteRequestSet
   {
      /// <summary>
      /// Maps a read request's Guid to its index in m_readDataRequests; AddRequest, RemoveRequest
      /// and the clear methods change both together so they hold the same Guids.
      /// </summary>
      private Dictionary<Guid, int> m_readRequestKeyLUT = new Dictionary<Guid, int>();
      /// <summary>
      /// Write-side counterpart of m_readRequestKeyLUT, indexing into m_writeDataRequests.
      /// </summary>
      private Dictionary<Guid, int> m_writeTrequestKeyLUT = new Dictionary<Guid, int>();

      /// <summary>
      /// Read mode chosen by the caller; m_ReadOptimizationMode is reset to this value whenever
      /// SetOptimizationSuspended(false) runs.
      /// </summary>
      private eReadOptimizationMode m_baseReadOptimizationMode;
      private eWriteOptimizationMode m_baseWriteOptimizationMode;
      /// <summary>
      /// Flag reported by IsOptimizationSuspended; it is written only through
      /// SetOptimizationSuspended and set back to false by every read add, remove or clear.
      /// </summary>
      private bool m_optimizedRequestsGenerated = false;

      private List<ReadDataRequest> m_readDataRequests = new List<ReadDataRequest>();
      private List<WriteDataRequest> m_writeDataRequests = new List<WriteDataRequest>();
      private eOperationOrder m_operationOrder = eOperationOrder.WRITE_BEVOR_READ;
      /// <summary>
      /// Active read mode, which SetActiveReadOptimizationMode may change and ReadWriteResultSet
      /// records; it starts as AUTO while the base field starts at the enum's zero value, so the
      /// two can differ until a mode is set.
      /// </summary>
      private eReadOptimizationMode m_ReadOptimizationMode = eReadOptimizationMode.AUTO;
      /// <summary>
      /// Mirror of the read requests, keyed by each request's Guid.ToString() and handed to
      /// internal callers by GetReadRequestCollection.
      /// </summary>
      private ReadDataRequestCollection m_optimizedReadRequests = new ReadDataRequestCollection(true);
      
      /// <summary>
      /// Monitor held by AddRequest and RemoveRequest while they change the lists, the maps and the
      /// mirror.
      /// </summary>
      private object LockReadWriteRequestObject = new object();

      public ReadWriteRequestSet()
      {

      }

      /// <summary>
      /// Adds a read request, or replaces the stored one with the same Guid at its existing
      /// position, then passes it to the mirror; null throws ArgumentNullException and the finally
      /// block still releases the monitor.
      /// </summary>
      public void AddRequest(ReadDataRequest readDataRequest)
      {
         //lock for thread safety
         try
         {
            System.Threading.Monitor.Enter(LockReadWriteRequestObject);

            if (readDataRequest == null)
            {
               throw new ArgumentNullException(MessageResources.Get(459730453));
            }

            //reset optimized read requests 
            SetOptimizationSuspended(false);

            int requestIndex = 0;

            // Example: with A at 0 and B at 1, a new object carrying B's Guid overwrites index 1
            // and leaves the map unchanged, while a new Guid C gets index 2, the count before the
            // append.
            if (m_readRequestKeyLUT.ContainsKey(readDataRequest.GetRequestGuid()))
            {
               //update
               requestIndex = m_readRequestKeyLUT[readDataRequest.GetRequestGuid()];
               m_readDataRequests[requestIndex] = readDataRequest;
            }
            else
            {
               //add request
               requestIndex = m_readDataRequests.Count();
               m_readDataRequests.Add(readDataRequest);
               m_readRequestKeyLUT.Add(readDataRequest.GetRequestGuid(), requestIndex);
            }

            // Runs on both the add and the replace path, so the mirror is always handed the newest
            // object for this Guid.
            m_optimizedReadRequests.AddReadDataRequest(readDataRequest, readDataRequest.GetRequestGuid().ToString());
         }
         finally
         {
            System.Threading.Monitor.Exit(LockReadWriteRequestObject);
         }

      }

      /// <summary>
      /// Write counterpart of AddRequest with the same add-or-replace rule; there is no mirror, and
      /// neither the optimization flag nor the active read mode is touched.
      /// </summary>
      public void AddRequest(WriteDataRequest writeDataRequest)
      {
         //lock for thread safety
         try
         {
            System.Threading.Monitor.Enter(LockReadWriteRequestObject);

            int requestIndex = 0;

            if (writeDataRequest == null)
            {
               throw new ArgumentNullException(MessageResources.Get(459730453));
            }

            if (m_writeTrequestKeyLUT.ContainsKey(writeDataRequest.GetRequestGuid()))
            {
               //update
               requestIndex = m_writeTrequestKeyLUT[writeDataRequest.GetRequestGuid()];
               m_writeDataRequests[requestIndex] = writeDataRequest;
            }
            else
            {
               //add request
               requestIndex = m_writeDataRequests.Count();
               m_writeDataRequests.Add(writeDataRequest);
               m_writeTrequestKeyLUT.Add(writeDataRequest.GetRequestGuid(), requestIndex);                  
            }

         }
         finally
         {
            System.Threading.Monitor.Exit(LockReadWriteRequestObject);
         }
      }

      /// <summary>
      /// Checks every element for null before adding any, so a null anywhere throws with nothing
      /// added; each AddRequest call then takes the monitor on its own.
      /// </summary>
      public void AddRequests(List<ReadDataRequest> readDataRequests)
      {

         foreach (ReadDataRequest t_readDataRequest in readDataRequests)
         {
            if (t_readDataRequest == null)
            {
               throw new ArgumentNullException(MessageResources.Get(459730453));
            }
         }

         //reset optimized read requests 
         SetOptimizationSuspended(false);

         foreach (ReadDataRequest t_readDataRequest in readDataRequests)
         {
            AddRequest(t_readDataRequest);
         }
      }

      /// <summary>
      /// Same null pre-check as the read overload, then adds in list order, so a later element
      /// sharing an earlier one's Guid replaces it.
      /// </summary>
      public void AddRequests(List<WriteDataRequest> writeDataRequests)
      {

         foreach (WriteDataRequest t_writeDataRequest in writeDataRequests)
         {
            if (t_writeDataRequest == null)
            {
               throw new ArgumentNullException(MessageResources.Get(459730453));
            }
         }


         foreach (WriteDataRequest t_writeDataRequest in writeDataRequests)
         {
            AddRequest(t_writeDataRequest);
         }
      }

      /// <summary>
      /// Returns false and changes nothing when the Guid is unknown; otherwise drops it from the
      /// mirror and rebuilds the list and map without it. The argument itself must not be null,
      /// since its GetRequestGuid is called first.
      /// </summary>
      public bool RemoveRequest(ReadDataRequest readDataRequest)
      {
         //lock for thread safety
         try
         {
            System.Threading.Monitor.Enter(LockReadWriteRequestObject);

            if (m_readRequestKeyLUT.ContainsKey(readDataRequest.GetRequestGuid()))
            {
               SetOptimizationSuspended(false);

               m_optimizedReadRequests.RemoveReadDataRequest(readDataRequest.GetRequestGuid().ToString());

               int guidIndex = 0;

               // The rebuild works from a copy because the list is cleared before the kept
               // requests are re-added, and positions shift down to stay dense: A(0), B(1), C(2)
               // with B removed becomes A(0), C(1).
               ReadDataRequest[] tmp_readRequests = new ReadDataRequest[m_readDataRequests.Count];

               m_readDataRequests.CopyTo(tmp_readRequests);

               m_readRequestKeyLUT.Clear();
               m_readDataRequests.Clear();

               foreach (ReadDataRequest t_ReadDataRequest in tmp_readRequests)
               {
                  if (!readDataRequest.GetRequestGuid().Equals(t_ReadDataRequest.GetRequestGuid()))
                  {
                     m_readRequestKeyLUT.Add(t_ReadDataRequest.GetRequestGuid(), guidIndex);
                     m_readDataRequests.Add(t_ReadDataRequest);

                     // The next index is the new count, so each kept request is mapped to the
                     // position it was just appended at.
                     guidIndex = m_readDataRequests.Count();
                  }
               }
               return true;

            }
            return false;
         }
         finally
         {
            System.Threading.Monitor.Exit(LockReadWriteRequestObject);
         }

      }

      /// <summary>
      /// Write counterpart of the rebuild above; there is no mirror to update and the optimization
      /// flag is not reset.
      /// </summary>
      public bool RemoveRequest(WriteDataRequest writeDataRequest)
      {

         //lock for thread safety
         try
         {
            System.Threading.Monitor.Enter(LockReadWriteRequestObject);
            if (m_writeTrequestKeyLUT.ContainsKey(writeDataRequest.GetRequestGuid()))
            {
               int guidIndex = 0;

               WriteDataRequest[] tmp_writeRequets = new WriteDataRequest[m_writeDataRequests.Count];

               m_writeDataRequests.CopyTo(tmp_writeRequets);

               m_writeTrequestKeyLUT.Clear();
               m_writeDataRequests.Clear();

               foreach (var t_writeDataRequest in tmp_writeRequets)
               {
                  if (!writeDataRequest.GetRequestGuid().Equals(t_writeDataRequest.GetRequestGuid()))
                  {
                     m_writeTrequestKeyLUT.Add(t_writeDataRequest.GetRequestGuid(), guidIndex);
                     m_writeDataRequests.Add(t_writeDataRequest);
                     guidIndex = m_writeDataRequests.Count();
                  }
               }

               return true;

            }
            return false;
         }
         finally
         {
            System.Threading.Monitor.Exit(LockReadWriteRequestObject);
         }
      }

      /// <summary>
      /// Looks for the key among reads first and then among writes, so a Guid present in both maps
      /// is removed only from the reads; returns false when neither map has it.
      /// </summary>
      public bool RemoveRequest(Guid requestKey)
      {
         if (m_readRequestKeyLUT.ContainsKey(requestKey))
         {
            //lock for thread safety
            try
            {
               System.Threading.Monitor.Enter(LockReadWriteRequestObject);
               SetOptimizationSuspended(false);

               m_optimizedReadRequests.RemoveReadDataRequest(requestKey.ToString());

               int guidIndex = 0;

               ReadDataRequest[] tmp_readDataRequests = new ReadDataRequest[m_readDataRequests.Count];

               m_readDataRequests.CopyTo(tmp_readDataRequests);

               m_readRequestKeyLUT.Clear();
               m_readDataRequests.Clear();

               foreach (var t_readDataRequest in tmp_readDataRequests)
               {
                  if (!requestKey.Equals(t_readDataRequest.GetRequestGuid()))
                  {
                     m_readRequestKeyLUT.Add(t_readDataRequest.GetRequestGuid(), guidIndex);
                     m_readDataRequests.Add(t_readDataRequest);
                     guidIndex = m_readDataRequests.Count();
                  }
               }

               return true;
            }
            finally
            {
               System.Threading.Monitor.Exit(LockReadWriteRequestObject);
            }
         }
         else if (m_writeTrequestKeyLUT.ContainsKey(requestKey))
         {
            //lock for thread safety
            try
            {
               System.Threading.Monitor.Enter(LockReadWriteRequestObject);
               int guidIndex = 0;

               WriteDataRequest[] tmp_writeRequets = new WriteDataRequest[m_writeDataRequests.Count];

               m_writeDataRequests.CopyTo(tmp_writeRequets);

               m_writeTrequestKeyLUT.Clear();
               m_writeDataRequests.Clear();

               foreach (var t_writeDataRequest in tmp_writeRequets)
               {
                  if (!requestKey.Equals(t_writeDataRequest.GetRequestGuid()))
                  {
                     m_writeTrequestKeyLUT.Add(t_writeDataRequest.GetRequestGuid(), guidIndex);
                     m_writeDataRequests.Add(t_writeDataRequest);
                     guidIndex = m_writeDataRequests.Count();
                  }
               }

               return true;
            }
            finally
            {
               System.Threading.Monitor.Exit(LockReadWriteRequestObject);
            }
         }

         return false;
      }


      /// <summary>
      /// String form of RemoveRequest(Guid); new Guid parses the text before any lookup and throws
      /// FormatException for text that is not a Guid and ArgumentNullException for null.
      /// </summary>
      public bool RemoveRequest(String requestKey)
      {
         if (m_readRequestKeyLUT.ContainsKey(new Guid(requestKey)))
         {
            //lock for thread safety
            try
            {
               System.Threading.Monitor.Enter(LockReadWriteRequestObject);
               SetOptimizationSuspended(false);

               // The optimized collection is keyed by Guid.ToString(), so the key is converted to
               // that form for this removal to hit.
               m_optimizedReadRequests.RemoveReadDataRequest(new Guid(requestKey).ToString());

               int guidIndex = 0;

               ReadDataRequest[] tmp_readDataRequests = new ReadDataRequest[m_readDataRequests.Count];

               m_readDataRequests.CopyTo(tmp_readDataRequests);

               m_readRequestKeyLUT.Clear();
               m_readDataRequests.Clear();

               foreach (var t_readDataRequest in tmp_readDataRequests)
               {
                  // Compares Guids, so a key given in another accepted format (braces, upper case)
                  // matches here as it does in the map lookup.
                  if (!new Guid(requestKey).Equals(t_readDataRequest.GetRequestGuid()))
                  {
                     m_readRequestKeyLUT.Add(t_readDataRequest.GetRequestGuid(), guidIndex);
                     m_readDataRequests.Add(t_readDataRequest);
                     guidIndex = m_readDataRequests.Count();
                  }
               }

               return true;
            }
            finally
            {
               System.Threading.Monitor.Exit(LockReadWriteRequestObject);
            }
         }
         else if (m_writeTrequestKeyLUT.ContainsKey(new Guid(requestKey)))
         {
            //lock for thread safety
            try
            {
               System.Threading.Monitor.Enter(LockReadWriteRequestObject);
               int guidIndex = 0;

               WriteDataRequest[] tmp_writeRequets = new WriteDataRequest[m_writeDataRequests.Count];

               m_writeDataRequests.CopyTo(tmp_writeRequets);

               m_writeTrequestKeyLUT.Clear();
               m_writeDataRequests.Clear();

               foreach (var t_writeDataRequest in tmp_writeRequets)
               {
                  if (!new Guid(requestKey).Equals(t_writeDataRequest.GetRequestGuid()))
                  {
                     m_writeTrequestKeyLUT.Add(t_writeDataRequest.GetRequestGuid(), guidIndex);
                     m_writeDataRequests.Add(t_writeDataRequest);
                     guidIndex = m_writeDataRequests.Count();
                  }
               }

               return true;
            }
            finally
            {
               System.Threading.Monitor.Exit(LockReadWriteRequestObject);
            }
         }

         return false;
      }


      /// <summary>
      /// Empties the reads, their map and the mirror and restores the active read mode; the write
      /// requests are kept.
      /// </summary>
      public void ClearReadRequests()
      {
         SetOptimizationSuspended(false);
         m_optimizedReadRequests.ClearAllReadDataRequests();
         this.m_readDataRequests.Clear();
         this.m_readRequestKeyLUT.Clear();
      }

      /// <summary>
      /// Leaves the reads, the mirror and both optimization modes as they are.
      /// </summary>
      public void ClearWriteRequests()
      {
         this.m_writeDataRequests.Clear();
         this.m_writeTrequestKeyLUT.Clear();
      }

      /// <summary>
      /// Combines both clears; only the read side restores the active read mode.
      /// </summary>
      public void ClearAllRequests()
      {
         SetOptimizationSuspended(false);
         m_optimizedReadRequests.ClearAllReadDataRequests();
         this.m_readDataRequests.Clear();
         this.m_writeDataRequests.Clear();
         this.m_readRequestKeyLUT.Clear();
         this.m_writeTrequestKeyLUT.Clear();
      }

      /// <summary>
      /// Returns the flag last passed to SetOptimizationSuspended, which is false until it is set
      /// otherwise.
      /// </summary>
      internal bool IsOptimizationSuspended()
      {
         return m_optimizedRequestsGenerated;
      }

      /// <summary>
      /// Passing false also copies the base mode into the active mode, undoing any
      /// SetActiveReadOptimizationMode call; passing true keeps the active mode.
      /// </summary>
      internal void SetOptimizationSuspended(bool value)
      {
         m_optimizedRequestsGenerated = value;
         if (false == value)
         {
            m_ReadOptimizationMode = m_baseReadOptimizationMode;
         }

      }

      /// <summary>
      /// Returns the mirror object itself, not a copy.
      /// </summary>
      internal ReadDataRequestCollection GetReadRequestCollection()
      {
         return m_optimizedReadRequests;
      }


      /// <summary>
      /// Order of the write and read phases, WRITE_BEVOR_READ by default; this property and
      /// GetOperationOrder/SetOperationOrder share one field.
      /// </summary>
      public eOperationOrder OperationOrder
      {
         get
         {
            return this.m_operationOrder;
         }
         set
         {
            this.m_operationOrder = value;
         }
      }

      public eOperationOrder GetOperationOrder()
      {
         return this.m_operationOrder;
      }

      public void SetOperationOrder(eOperationOrder value)
      {
         this.m_operationOrder = value;
      }

      /// <summary>
      /// Only one write mode is kept, with no separate active value, and changing it resets
      /// nothing.
      /// </summary>
      public eWriteOptimizationMode WriteOptimizationMode
      {
         get
         {
            return this.m_baseWriteOptimizationMode;
         }
         set
         {
            this.m_baseWriteOptimizationMode = value;
         }
      }

      public void SetWriteOptimizationMode(eWriteOptimizationMode value)
      {
         this.m_baseWriteOptimizationMode = value;
      }

      public eWriteOptimizationMode GetWriteOptimizationMode()
      {
         return this.m_baseWriteOptimizationMode;
      }


      /// <summary>
      /// The getter returns the base mode; the setter writes both the base and the active mode but,
      /// unlike SetReadOptimizationMode, does not clear the flag even when the value changes.
      /// </summary>
      public eReadOptimizationMode ReadOptimizationMode
      {
         get
         {
            return this.m_baseReadOptimizationMode;
         }
         set
         {
            this.m_baseReadOptimizationMode = value;
            this.m_ReadOptimizationMode = value;
         }
      }

      /// <summary>
      /// Clears the flag only when the mode actually changes, then sets both modes; setting the
      /// same value again leaves the flag as it is.
      /// </summary>
      public void SetReadOptimizationMode(eReadOptimizationMode value)
      {
         if (value != m_baseReadOptimizationMode)
         {
            SetOptimizationSuspended(false);
         }
         this.m_baseReadOptimizationMode = value;
         this.m_ReadOptimizationMode = value;
      }

      public eReadOptimizationMode GetReadOptimizationMode()
      {
         return this.m_baseReadOptimizationMode;
      }

      /// <summary>
      /// Changes only the active mode; the next SetOptimizationSuspended(false), for example from
      /// any read add or remove, puts the base mode back.
      /// </summary>
      internal void SetActiveReadOptimizationMode(eReadOptimizationMode value)
      {
         m_ReadOptimizationMode = value;
      }

      internal eReadOptimizationMode GetActiveReadOptimizationMode()
      {
         return m_ReadOptimizationMode;
      }

      /// <summary>
      /// Returns the stored list itself, so adding or removing through it leaves the key map
      /// unchanged; use AddRequest and RemoveRequest to keep the two aligned.
      /// </summary>
      public List<ReadDataRequest> GetReadDataRequests()
      {
         return m_readDataRequests;
      }

      public List<ReadDataRequest> ReadDataRequests
      {
         get
         {
            return m_readDataRequests;
         }
      }

      public List<WriteDataRequest> GetWriteDataRequests()
      {
         return m_writeDataRequests;
      }

      public List<WriteDataRequest> WriteDataRequests
      {
         get
         {
            return m_writeDataRequests;
         }
      }

      /// <summary>
      /// The map acts as a fast gate, then a linear scan finds the request whose Guid matches;
      /// value is null whenever false is returned.
      /// </summary>
      public bool TryGetReadDataRequests(Guid key, out ReadDataRequest value)
      {
         value = null;

         //requests
         if (!m_readRequestKeyLUT.ContainsKey(key))
         {
            return false;
         }

         foreach (var readRequest in m_readDataRequests)
         {
            if (readRequest.GetRequestGuid().Equals(key))
            {
               value = readRequest;
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Same gate-then-scan lookup over the write requests.
      /// </summary>
      public bool TryGetWriteDataRequest(Guid key, out WriteDataRequest value)
      {
         value = null;

         //requests
         if (!m_writeTrequestKeyLUT.ContainsKey(key))
         {
            return false;
         }

         foreach (var writeRequest in m_writeDataRequests)
         {
            if (writeRequest.GetRequestGuid().Equals(key))
            {
               value = writeRequest;
               return true;
            }
         }

         return false;
      }


   }
}
