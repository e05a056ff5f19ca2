/*
 * Writes PLC values to a database through connections supplied by the caller. A log table receives
 * one INSERT per buffered entry. An image table keeps one row per sender and variable name, which
 * is updated or, when no row matched, inserted. The constructor guesses the database kind from the
 * connection's class name and picks the parameter marker that every SQL builder below uses.
 * Initialize starts two base-class worker threads; SendEntries drains the front of the shared
 * pending buffer in batches under a lock on the log connection, and SendValues writes a whole set
 * of values in one transaction under a lock on the image connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace PLCcom.ExternalLogging
{
    /// <summary>
    /// Loglama işi için harici bir veritabanına bağlanır.
    /// Bağlantı nesnesi dışarıdan sağlanmalıdır.
    /// </summary>
    public class DataBaseConnector : LoggingConnector
    {
        /// <summary>
        /// Log connection, also used as the monitor object in SendEntries, so concurrent
        /// SendEntries calls on this connector wait for each other on it.
        /// </summary>
        private DbConnection DBConnection_LogArchive = null;
        /// <summary>
        /// Image connection, locked for the whole of each SendValues call, so overlapping image
        /// writes on this connector run one after another.
        /// </summary>
        private DbConnection DBConnection_ImageArchive = null;
        /// <summary>
        /// Set once in the constructor and read by the SQL builders and by getDBType.
        /// </summary>
        private eDBType type_DB;
        private String DB_Parametre_Ozelligi = "?";
        /// <summary>
        /// Log table name, pasted into the INSERT text each time a row is written, so a change made
        /// through the setter applies from the next row.
        /// </summary>
        private String DATANAME_TABLE = "PLC_DATALOG";
        /// <summary>
        /// Image table name, pasted into the UPDATE and INSERT text for each value in SendValues.
        /// </summary>
        private String DATAIMAGE_TABLE = "PLC_DATAIMAGE";



        /// <summary>
        /// Loglama işi için harici bir veritabanına bağlanır. Bağlantı açıma işini buradan yapmaz.
        /// </summary>
        /// <param name="DBConnection_LogArchive">Veri tabanının bağlantı açık olanı dışarıdan gönderilmelidir. Log arşivi.</param>
        /// <param name="DBConnection_ImageArchive">Veri tabanının bağlantı açık olanı dışarıdan gönderilmelidir. Resmi paylaşılan ortak veri tabanı.</param>
        /// <param name="ConnectorName">Bu bağlayıcıyı temsil eden isim. Dil haritası kullanılıyorsa haritadaki bir değerden farklı bir isim olmalı!</param>
        /// <param name="isWriteLogActive">True ya da false</param>
        /// <param name="isWriteImageActive">True ya da false</param>
        public DataBaseConnector(DbConnection DBConnection_LogArchive, DbConnection DBConnection_ImageArchive, string ConnectorName, bool isWriteLogActive, bool isWriteImageActive)
        {
            // Log writing is only enabled when a log connection exists; for example, a null log
            // connection with isWriteLogActive true still gives false.
            BatchingEnabled = DBConnection_LogArchive == null ? false : isWriteLogActive;
            // Image writing likewise needs an image connection: a null image connection turns it
            // off whatever isWriteImageActive says.
            AutoSaveEnabled = DBConnection_ImageArchive == null ? false : isWriteImageActive;
            // A null or empty name throws before any field is assigned, so no half-built connector
            // is left behind.
            if (String.IsNullOrEmpty(ConnectorName))
            {
                throw new ArgumentException("DataBaseConnector, bağlantı nesnesi tipini otomatik olarak kestirirken bir hatayla karşılaştı");
            }
            #region Tipi kestirme
            // The database kind is guessed from the connection class's full name, in upper case,
            // and the first match wins. A name containing both "ODBC" and "SQLITE", for instance,
            // is treated as ODBC. The log connection is read, or the image connection when the log
            // connection is null; with both null the kind is other.
            string typeName = (DBConnection_LogArchive ?? DBConnection_ImageArchive)?.GetType().FullName.ToUpper() ?? "";
            if (typeName.IndexOf("ORACLE") > -1) { type_DB = eDBType.Oracle; }
            else if (typeName.IndexOf("SQLCLIENT") > -1) { type_DB = eDBType.MSSQL; }
            else if (typeName.IndexOf("MYSQL") > -1) { type_DB = eDBType.MySQL; }
            else if (typeName.IndexOf("ODBC") > -1) { type_DB = eDBType.ODBC; }
            else if (typeName.IndexOf("OLEDB") > -1) { type_DB = eDBType.OleDB; }
            else if (typeName.IndexOf("SQLITE") > -1) { type_DB = eDBType.SQLite; }
            else if (typeName.IndexOf("POSTGRES") > -1 || typeName.IndexOf("NPGSQL") > -1) { type_DB = eDBType.Postgres; }
            else if (typeName.IndexOf("GDS") > -1 || typeName.IndexOf("FIREBIRD") > -1) { type_DB = eDBType.Firebird; }// Bu noktada GDS sınıf isimleri kullanıyorum, versiyon farkından doğabilecek bir sınıf ismi karışıklığı olmasın diye.
            else { type_DB = eDBType.other; }
            // ODBC, OLEDB gibi türler birçok bağlantı şekline karşılık geldiğinden etkin bir parametre adlandırma algoritması düşünülemiyor, onların adlandırmaları otomatize edilmemiştir.

            #endregion

            #region Bağlantı Özelliği Atanması
            switch (type_DB)
            {
                // Positional "?" is kept for other, MySQL, OleDB and ODBC; Oracle and Postgres get
                // ":", while MSSQL, Firebird and SQLite get "@".
                case eDBType.other:
                    DB_Parametre_Ozelligi = "?";
                    break;
                case eDBType.Oracle:
                    DB_Parametre_Ozelligi = ":";
                    break;
                case eDBType.MSSQL:
                    DB_Parametre_Ozelligi = "@";
                    break;
                case eDBType.MySQL:
                    DB_Parametre_Ozelligi = "?";
                    break;
                case eDBType.Firebird:
                    DB_Parametre_Ozelligi = "@";
                    break;
                case eDBType.SQLite:
                    DB_Parametre_Ozelligi = "@";
                    break;
                case eDBType.Postgres:
                    DB_Parametre_Ozelligi = ":";
                    break;
                case eDBType.OleDB:
                    DB_Parametre_Ozelligi = "?";
                    break;
                case eDBType.ODBC:
                    DB_Parametre_Ozelligi = "?";
                    break;
                // Any kind not listed keeps the field's initial "?" marker.
                default:
                    break;
            }
            #endregion


            // The name appears in every log message raised below.
            this.ConnectorName = ConnectorName;//Constructor bir isim gerektiriyordu.

            // Stored as given and not opened here; SendEntries and SendValues open it themselves
            // when it is not open.
            this.DBConnection_LogArchive = DBConnection_LogArchive;

            this.DBConnection_ImageArchive = DBConnection_ImageArchive;
        }

        #region Thread Başlatma
        /// <summary>
        /// Log ve image thread'lerini başlatır.
        /// </summary>
        internal override void Initialize()
        {
            // The IsRunning guard means a second Initialize call starts no further threads.
            if (!IsRunning)
            {
                // Set before the threads start, so both loops find the flag already true;
                // SendEntries also reads it to stop a batch early.
                IsRunning = true;

                // One thread runs RunWorkerLoop from the base class.
                FlushThread = new Thread(new ThreadStart(RunWorkerLoop));
                FlushThread.Start();

                // A second thread runs ProcessPendingValues from the base class.
                ProcessingThread = new Thread(new ThreadStart(ProcessPendingValues));
                ProcessingThread.Start();

            }
        }

        #endregion

        #region SPECIFIC LOG IMPLEMENTATION
        /// <summary>
        /// Rows are read from logBuffer by position, while the batch length is checked against
        /// PendingEntries.Count. Afterwards the same number of entries is removed from the front of
        /// PendingEntries, so the two lists are treated as matching index for index.
        /// </summary>
        internal override void SendEntries(List<Value> logBuffer)
        {
            IDbDataParameter parm;
            int rowCount;
            // Number of entries to drop from the front of PendingEntries when the call ends;
            // written rows and failed rows both add to it.
            int counter_localInsertsExecTotal = 0;
            // Waits up to 5000 ms for the log connection's lock; if the lock is not obtained, the
            // method returns with nothing written and nothing removed.
            if (Monitor.TryEnter(DBConnection_LogArchive, 5000))
            {
                try
                {
                    //Bloklanan zaman sonunda null exception meydana gelebiliyordu çünkü ilgili durumda küme deeğer alıyordu.
                    //Bu noktada fonksiyon sınıf değişkenini bir yerel değişkene açarak bağla'yarak bunu önleyebiliriz.
                    IDbCommand localCommand = DBConnection_LogArchive.CreateCommand();

                    // Batch cap. For example, with 1200 entries pending on SQLite, one call
                    // handles at most 500 and leaves 700 for later calls.
                    int clusterMaxSize = (type_DB == eDBType.SQLite) ? 500 : 10000; //Sqlite'ta büyük lotlar halinde insert sıkıntı yaratıyor.
                    try
                    {
                        for (rowCount = 0; rowCount < clusterMaxSize; rowCount++)
                        {

                            // The loop stops early when the buffer holds fewer rows than the
                            // index, or when the running flag is cleared, which allows a
                            // prompt shutdown.
                            if (PendingEntries.Count <= rowCount || IsRunning == false)
                            {
                                break;
                            }
                            #region Bağlantı Nesnesinin Bağlantı Durumu Kontrolü
                            // The connection is opened at most once per batch in practice, since
                            // it stays open until the finally block below closes it.
                            if (DBConnection_LogArchive.State.Equals(ConnectionState.Open) == false)// kapalı ya da açık kapalıya bakılacak
                            {
                                try
                                {
                                    DBConnection_LogArchive.Open();

                                }
                                catch (Exception exOfOperationsInLog)
                                {
                                    RaiseLog(new LogEntry(DateTime.Now, ConnectorName, "ExternalDBLogger->[" + ConnectorName + "]: An error had occurred while trying to connect the log database: " + exOfOperationsInLog.Message, eLogLevel.Error));

                                    // The check is case-insensitive because the message is
                                    // upper-cased, so "fatal" or "Fatal" in the driver's text also
                                    // takes this path.
                                    if (exOfOperationsInLog.Message.ToUpper().IndexOf("FATAL") > -1)// Fatal bir hata olursa bloktan çık
                                    {
                                        // Two thirds of MaxBufferSize, using integer division
                                        // first. For example, 3000 / 3 * 2 gives 2000, so entries
                                        // are only reported as discarded once more than 2000 are
                                        // waiting.
                                        if (PendingEntries.Count > (MaxBufferSize / 3 * 2))
                                        {
                                            // The smaller of the batch cap and the pending count;
                                            // for example, cap 10000 with 2500 pending gives 2500
                                            // entries dropped.
                                            counter_localInsertsExecTotal = (clusterMaxSize > PendingEntries.Count) ? PendingEntries.Count : clusterMaxSize;
                                            RaiseLog(new LogEntry(DateTime.Now, ConnectorName, ConnectorName + " has a buffer that reaching buffer limit and has to be discarded that has size of: " + counter_localInsertsExecTotal.ToString() + " with plc data being lost...", eLogLevel.Error));
                                        }
                                        // When the buffer is at or below two thirds of
                                        // MaxBufferSize, the counter keeps its earlier value, so
                                        // the unsent entries stay pending for a later call.
                                        break;
                                    }
                                    else
                                    {// bağlanamaz ise valuesu uzaklaştıracağız.
                                        // On a connect failure that is not fatal, a whole batch is
                                        // marked for removal and the batch loop is left, so no
                                        // insert runs and the connect is not retried per row.
                                        counter_localInsertsExecTotal = (clusterMaxSize > PendingEntries.Count) ? PendingEntries.Count : clusterMaxSize;
                                        // These entries are removed in the outer finally without
                                        // being written.
                                        RaiseLog(new LogEntry(DateTime.Now, ConnectorName, ConnectorName + " has a buffer that reaching buffer limit and has to be discarded that has size of: " + counter_localInsertsExecTotal.ToString() + " with plc data being lost...", eLogLevel.Error));
                                        break;

                                    }
                                }


                            }

                            #endregion

                            // One command object serves the whole batch; it is bound to the
                            // connection only once.
                            if (localCommand.Connection == null)
                            {
                                localCommand.Connection = DBConnection_LogArchive;
                            }
                            // If the connection is still not open, the row is skipped and not
                            // counted, so it stays in the buffer.
                            if (DBConnection_LogArchive.State.Equals(ConnectionState.Open))
                            {
                                try
                                {
                                    string SQL;
                                    // Positional drivers get six bare "?" markers; the others get
                                    // named markers built from the prefix, for example
                                    // "@TIMESTAMP".
                                    if (DB_Parametre_Ozelligi.Equals("?"))
                                    {
                                        SQL = "INSERT INTO " + DATANAME_TABLE + " (TIMESTAMP,SENDER,DATATYPE,FULLNAME,VALUE,DATAQUALITY) " +
                                          "VALUES(?,?,?,?,?,?)";
                                    }
                                    else
                                    {
                                        SQL = "INSERT INTO " + DATANAME_TABLE + " (TIMESTAMP,SENDER,DATATYPE,FULLNAME,VALUE,DATAQUALITY) " +
                        "VALUES(" + DB_Parametre_Ozelligi + "TIMESTAMP,"
                                        + DB_Parametre_Ozelligi + "SENDER,"
                                        + DB_Parametre_Ozelligi + "DATATYPE,"
                                        + DB_Parametre_Ozelligi + "FULLNAME,"
                                        + DB_Parametre_Ozelligi + "VALUE,"
                                        + DB_Parametre_Ozelligi + "DATAQUALITY" + ")";
                                    }

                                    // The command is reused for every row, so clearing stops the
                                    // previous row's six parameters from building up.
                                    localCommand.Parameters.Clear();//belki lazım olmaz, yine de önlem amaçlı.

                                    // Parameters are added in the same order as the INSERT column
                                    // list. The positional "?" form relies on this order; the
                                    // names only matter for the named form.
                                    parm = localCommand.CreateParameter();
                                    parm.ParameterName = "TIMESTAMP";
                                    parm.Value = logBuffer[rowCount].getTimeStamp();
                                    localCommand.Parameters.Add(parm);
                                    parm = localCommand.CreateParameter();
                                    parm.ParameterName = "SENDER";
                                    parm.Value = logBuffer[rowCount].getSender();
                                    localCommand.Parameters.Add(parm);

                                    parm = localCommand.CreateParameter();
                                    parm.ParameterName = "DATATYPE";
                                    parm.Value = logBuffer[rowCount].getDataType();
                                    localCommand.Parameters.Add(parm);
                                    parm = localCommand.CreateParameter();
                                    parm.ParameterName = "FULLNAME";
                                    parm.Value = logBuffer[rowCount].getVarName();
                                    localCommand.Parameters.Add(parm);
                                    parm = localCommand.CreateParameter();
                                    parm.ParameterName = "VALUE";
                                    parm.Value = logBuffer[rowCount].getValue();
                                    localCommand.Parameters.Add(parm);
                                    parm = localCommand.CreateParameter();
                                    parm.ParameterName = "DATAQUALITY";
                                    parm.Value = logBuffer[rowCount].getQuality();
                                    localCommand.Parameters.Add(parm);

                                    localCommand.CommandText = SQL;
                                    localCommand.ExecuteNonQuery();

                                    // Counts a written row so that it is removed from the buffer
                                    // in the outer finally.
                                    counter_localInsertsExecTotal++;
                                }
                                catch (Exception ex)
                                {
                                    // A failed row is counted too, so it is dropped from the
                                    // buffer along with the others and not retried.
                                    counter_localInsertsExecTotal++;
                                    RaiseLog(new LogEntry(DateTime.Now, ConnectorName, "ExternalDBLogger->[" + ConnectorName + "]: An error had occurred while trying to write into log database: " + ex.Message, eLogLevel.Error));
                                }
                            }
                        }

                    }
                    finally
                    {
                        // The connection is closed after every batch. An exception from Close is
                        // ignored so that the buffer trimming and the lock release still run.
                        if (DBConnection_LogArchive.State.Equals(ConnectionState.Open))
                        {
                            try
                            {
                                DBConnection_LogArchive.Close();
                            }
                            catch { }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Catches failures outside the row loop, such as CreateCommand throwing; the
                    // finally below still trims the buffer and releases the lock.
                    RaiseLog(new LogEntry(DateTime.Now, ConnectorName, "ExternalDBLogger->[" + ConnectorName + "]: An error for log database connection had occurred: " + ex.Message, eLogLevel.Error));
                }
                finally
                {
                    // Entries are removed from the front under BufferLock. For example, a counter
                    // of 500 removes the first 500 pending entries; a counter of 0 leaves the
                    // buffer untouched.
                    lock (BufferLock)
                    {
                        if (counter_localInsertsExecTotal > 0)
                            PendingEntries.RemoveRange(0, counter_localInsertsExecTotal);
                    }
                    // Released in finally, so an exception in the batch cannot keep later
                    // SendEntries calls out for good.
                    Monitor.Exit(DBConnection_LogArchive);
                }


            }


        }
        #endregion


        /// <summary>
        /// Upserts each value into the image table, keyed by SENDER and FULLNAME, inside one
        /// ReadCommitted transaction. Unlike SendEntries, it waits on the connection lock with no
        /// timeout.
        /// </summary>
        internal override void SendValues(Dictionary<string, Value> kvList)
        {
            IDbDataParameter parm;
            IDbCommand localCommand_image;
            // Stays null when opening the connection or starting the transaction fails, so the
            // finally block then skips the commit.
            IDbTransaction transaction = null;
            lock (DBConnection_ImageArchive)
            {
                try
                {

                    #region Bağlantı Nesnesinin Bağlantı Durumu Kontrolü
                    try
                    {
                        if (DBConnection_ImageArchive.State != ConnectionState.Open)
                            DBConnection_ImageArchive.Open();
                        transaction = DBConnection_ImageArchive.BeginTransaction(IsolationLevel.ReadCommitted);
                    }
                    catch (Exception ex)
                    {
                        RaiseLog(new LogEntry(DateTime.Now, ConnectorName, "ExternalDBLogger->[" + ConnectorName + "]: An error had occurred while trying to connect the image database: " + ex.Message, eLogLevel.Error));
                        // The return still passes through the finally, which closes the connection
                        // if the Open call succeeded.
                        return;
                    }
                    #endregion

                    // Values are written in order of variable name; the dictionary keys themselves
                    // are not used.
                    foreach (Value current in kvList.Values.OrderBy(x => x.getVarName()))
                    {
                        try
                        {
                            // A fresh command is created for each value and enlisted in the shared
                            // transaction.
                            localCommand_image = DBConnection_ImageArchive.CreateCommand();
                            localCommand_image.Transaction = transaction;

                            #region SQL CODE INIT
                            String SQLCODE = string.Empty;
                            // Positional form when the marker is "?"; otherwise each column gets a
                            // named marker built from the prefix, such as "@VALUE" or ":VALUE".
                            if (DB_Parametre_Ozelligi.Equals("?"))
                            {
                                SQLCODE = "UPDATE " + DATAIMAGE_TABLE + " SET TIMESTAMP=?,DATATYPE=?,VALUE=?,DATAQUALITY=? WHERE SENDER=? AND FULLNAME=?";
                            }
                            else if (type_DB == eDBType.Firebird)
                            {
                                SQLCODE = "UPDATE " + DATAIMAGE_TABLE + " SET TIMESTAMP=" + DB_Parametre_Ozelligi + "TIMESTAMP,"
                                + "DATATYPE=" + DB_Parametre_Ozelligi + "DATATYPE,"
                                + "VALUE=" + DB_Parametre_Ozelligi + "VALUE,"
                                + "DATAQUALITY=" + DB_Parametre_Ozelligi + "DATAQUALITY" + " WHERE "
                                + "SENDER=" + DB_Parametre_Ozelligi + "SENDER AND "
                                + "FULLNAME=" + DB_Parametre_Ozelligi + "FULLNAME";
                            }
                            else
                            {
                                SQLCODE = "UPDATE " + DATAIMAGE_TABLE + " SET TIMESTAMP=" + DB_Parametre_Ozelligi + "TIMESTAMP,"
                                + "DATATYPE=" + DB_Parametre_Ozelligi + "DATATYPE,"
                                + "VALUE=" + DB_Parametre_Ozelligi + "VALUE,"
                                + "DATAQUALITY=" + DB_Parametre_Ozelligi + "DATAQUALITY" + " WHERE "
                                + "SENDER=" + DB_Parametre_Ozelligi + "SENDER AND "
                                + "FULLNAME=" + DB_Parametre_Ozelligi + "FULLNAME";
                            }
                            #endregion

                            // Parameters are added as TIMESTAMP, DATATYPE, VALUE, DATAQUALITY,
                            // SENDER, FULLNAME. This is the order of the SET list followed by the
                            // WHERE list, and also the INSERT column order, so the same six
                            // parameters serve both statements.
                            localCommand_image.Parameters.Clear();
                            parm = localCommand_image.CreateParameter();
                            parm.ParameterName = "TIMESTAMP";
                            parm.Value = current.getTimeStamp();
                            localCommand_image.Parameters.Add(parm);

                            parm = localCommand_image.CreateParameter();
                            parm.ParameterName = "DATATYPE";
                            parm.Value = current.getDataType();
                            localCommand_image.Parameters.Add(parm);
                            parm = localCommand_image.CreateParameter();
                            parm.ParameterName = "VALUE";
                            parm.Value = current.getValue();
                            localCommand_image.Parameters.Add(parm);
                            parm = localCommand_image.CreateParameter();
                            parm.ParameterName = "DATAQUALITY";
                            parm.Value = current.getQuality();
                            localCommand_image.Parameters.Add(parm);

                            parm = localCommand_image.CreateParameter();
                            parm.ParameterName = "SENDER";
                            parm.Value = current.getSender();
                            localCommand_image.Parameters.Add(parm);
                            parm = localCommand_image.CreateParameter();
                            parm.ParameterName = "FULLNAME";
                            parm.Value = current.getVarName();
                            localCommand_image.Parameters.Add(parm);

                            localCommand_image.CommandText = SQLCODE;
                            // Zero affected rows means no row exists yet for this sender and name.
                            // The same command and parameters are then reused with only the text
                            // switched to an INSERT.
                            if (localCommand_image.ExecuteNonQuery() == 0)
                            {
                                #region SQL CODE INIT
                                if (DB_Parametre_Ozelligi.Equals("?"))
                                {
                                    SQLCODE = "INSERT INTO " + DATAIMAGE_TABLE + " (TIMESTAMP,DATATYPE,VALUE,DATAQUALITY,SENDER,FULLNAME) " +
                                          "VALUES(?,?,?,?,?,?)";
                                }
                                else if (type_DB == eDBType.Firebird)
                                {
                                    SQLCODE = "INSERT INTO " + DATAIMAGE_TABLE + " (TIMESTAMP,DATATYPE,VALUE,DATAQUALITY,SENDER,FULLNAME) " +
                                  "VALUES(" + DB_Parametre_Ozelligi + "TIMESTAMP,"
                                    + DB_Parametre_Ozelligi + "DATATYPE,"
                                    + DB_Parametre_Ozelligi + "VALUE,"
                                    + DB_Parametre_Ozelligi + "DATAQUALITY," + DB_Parametre_Ozelligi + "SENDER," + DB_Parametre_Ozelligi + "FULLNAME" + ")";
                                }
                                else
                                {
                                    SQLCODE = "INSERT INTO " + DATAIMAGE_TABLE + " (TIMESTAMP,DATATYPE,VALUE,DATAQUALITY,SENDER,FULLNAME) " +
                                  "VALUES(" + DB_Parametre_Ozelligi + "TIMESTAMP,"
                                    + DB_Parametre_Ozelligi + "DATATYPE,"
                                    + DB_Parametre_Ozelligi + "VALUE,"
                                    + DB_Parametre_Ozelligi + "DATAQUALITY," + DB_Parametre_Ozelligi + "SENDER," + DB_Parametre_Ozelligi + "FULLNAME" + ")";

                                }
                                #endregion
                                localCommand_image.CommandText = SQLCODE;
                                localCommand_image.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one value is logged and the loop moves on, so the
                            // remaining values are still written in the same transaction.
                            RaiseLog(new LogEntry(DateTime.Now, ConnectorName, "ExternalDBLogger->[" + ConnectorName + "]: An error had occurred while trying to write into image database: " + ex.Message, eLogLevel.Error));
                        }
                    }

                }
                finally
                {
                    try
                    {
                        // The commit runs even when some statements failed, keeping every write
                        // that succeeded. Exceptions from Commit or Close are swallowed.
                        if (transaction != null)
                            transaction.Commit();
                        if (DBConnection_ImageArchive.State == ConnectionState.Open)
                        {
                            DBConnection_ImageArchive.Close();
                        }
                    }
                    catch(Exception) { }
                }
            }//lock
        }


        #region Setters Getters

        /// <summary>
        /// Image işlemlerinde kullanılacak genel resim tablosu adını ayarlar. 
        /// </summary>
        /// <param name="TableName"></param>
        public void SetTableName_DATAIMAGE(string TableName)
        {
            // The name is pasted into the SQL text unchanged, and applies from the next statement
            // SendValues builds.
            DATAIMAGE_TABLE = TableName;
        }
        /// <summary>
        /// İşlem log tablo adını ayarlar.
        /// </summary>
        /// <param name="TableName"></param>
        public void SetTableName_DATALOG(string TableName)
        {
            // The name is pasted into the SQL text unchanged, and applies from the next row
            // SendEntries writes.
            DATANAME_TABLE = TableName;
        }
        public String GetTableName_DATAIMAGE()
        {
            return DATAIMAGE_TABLE;
        }
        public String GetTableName_DATALOG()
        {
            return DATANAME_TABLE;
        }
        #endregion
        /// <summary>
        /// Periodic sending does nothing for this connector; all writes go through SendEntries and
        /// SendValues.
        /// </summary>
        internal override void SendPeriodic()
        {
        }

        /// <summary>
        /// Bu veri tabanının işlediği konnektörün .Net uygulaması içindeki türünü bildirir.
        /// </summary>
        /// <returns></returns>
        public eDBType getDBType()
        {
            // This is the kind detected from the log connection's class name (or the image
            // connection's, when the log connection is null) when the connector was built.
            return this.type_DB;
        }

    }
}
