using System;
using System.IO;
using System.Threading;
using Microsoft.Data.Sqlite;
using PLCcom.ExternalLogging;
using Xunit;

namespace Embedded.Tests.PLCcomLibrary
{
    public class DataBaseConnectorTests
    {
        [Fact]
        public void RegisteredConnectorWritesLogAndImageRows()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            string connectionString = new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString();
            using (SqliteConnection check = new SqliteConnection(connectionString))
            {
                check.Open();
                Execute(check, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PLCcomLogging.sql")));
                using (ConnectorRegistry registry = new ConnectorRegistry())
                {
                    registry.Register("server", new DataBaseConnector(new SqliteConnection(connectionString), new SqliteConnection(connectionString), "database", true, true));
                    registry.Broadcast(new Value(new DateTime(2024, 5, 6, 7, 8, 9), "server", "DB6.0", "1,2", "RAWDATA", "GOOD"));
                    registry.Broadcast(new Value(new DateTime(2024, 5, 6, 7, 8, 10), "server", "DB6.0", "3,4", "RAWDATA", "GOOD"));

                    for (int i = 0; i < 250 && (Count(check, "PLC_DATALOG") < 2 || !"3,4".Equals(Image(check))); i++)
                        Thread.Sleep(20);
                }

                Assert.Equal(2L, Count(check, "PLC_DATALOG"));
                Assert.Equal("3,4", Image(check));
                Assert.Equal(1L, Count(check, "PLC_DATAIMAGE"));
            }
            File.Delete(file);
        }

        [Fact]
        public void UnreachableLogDatabaseDropsBatchAfterOneConnectError()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "log.db");
            DataBaseConnector connector = new DataBaseConnector(new SqliteConnection("Data Source=" + file), null, "database", true, false);
            int errors = 0;
            connector.AddHandler(e => { if (e.getText().Contains("connect the log database")) errors++; });
            connector.IsRunning = true;
            for (int i = 0; i < 3; i++)
                connector.PendingEntries.Add(new Value(DateTime.Now, "server", "DB6." + i, "1", "RAWDATA", "GOOD"));

            connector.SendEntries(connector.PendingEntries);

            Assert.Equal(1, errors);
            Assert.Empty(connector.PendingEntries);
        }

        [Fact]
        public void LogDatabaseReachableAgainMidBatchDoesNotOverrunBuffer()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            DataBaseConnector connector = new DataBaseConnector(new SqliteConnection("Data Source=" + Path.Combine(folder, "log.db")), null, "database", true, false);
            connector.AddHandler(e => Directory.CreateDirectory(folder));
            connector.IsRunning = true;
            for (int i = 0; i < 3; i++)
                connector.PendingEntries.Add(new Value(DateTime.Now, "server", "DB6." + i, "1", "RAWDATA", "GOOD"));

            connector.SendEntries(connector.PendingEntries);

            Assert.Empty(connector.PendingEntries);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void NullLogConnectionGivesImageOnlyConnector()
        {
            DataBaseConnector connector = new DataBaseConnector(null, new SqliteConnection("Data Source=:memory:"), "image", true, true);

            Assert.False(connector.GetBatching());
            Assert.True(connector.GetAutoSave());
            Assert.Equal(eDBType.SQLite, connector.getDBType());
        }

        private static object Image(SqliteConnection connection)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT VALUE FROM PLC_DATAIMAGE WHERE SENDER = @sender AND FULLNAME = @name";
                command.Parameters.AddWithValue("@sender", "server");
                command.Parameters.AddWithValue("@name", "DB6.0");
                return command.ExecuteScalar();
            }
        }

        private static long Count(SqliteConnection connection, string table)
        {
            return (long)Execute(connection, "SELECT COUNT(*) FROM " + table);
        }

        private static object Execute(SqliteConnection connection, string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }
    }
}
