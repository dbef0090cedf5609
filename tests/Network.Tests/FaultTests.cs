/*
 * Tests behaviour at thresholds and on failure. Logger output is checked for level filtering,
 * literal braces, and falling back to a daily file when the console throws. DbAccess is checked
 * for rollback and commit, and MonitorProcess for its process count against the rows it stored.
 * Logger results are polled with WaitFor instead of being expected as soon as the call returns.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Text;
using Xunit;

namespace Network.Tests
{
    public class FaultTests
    {
        /// <summary>
        /// WriteLine(string) throws IOException, so any console write through that overload fails.
        /// </summary>
        private class ThrowingWriter : TextWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }

            public override void WriteLine(string value)
            {
                throw new IOException("no console");
            }
        }

        [Fact]
        public void LoggerWritesToConsoleAtLevelAndToFolderWhenConsoleFails()
        {
            TextWriter console = Console.Out;
            // A fresh folder and id keep lines from other tests that share the static Logger from
            // meeting these checks.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string id = Guid.NewGuid().ToString();
            var captured = new StringWriter();
            try
            {
                // Synchronized guards the StringWriter while Logger writes to it and the test
                // reads it.
                Console.SetOut(TextWriter.Synchronized(captured));
                // At "warning", Info is filtered out and Error passes.
                Logger.Logger.SetLogLevel("warning");
                Logger.Logger.Info("below {0}", id);
                Logger.Logger.Error("above {0}", id);
                Assert.True(TestHost.WaitFor(() => captured.ToString().Contains("above " + id), 5));
                // The absence of the Info line is checked only after the later Error line has
                // arrived.
                Assert.DoesNotContain("below " + id, captured.ToString());
                // 引数の無いメッセージ(例外の文字列など)の波括弧は書式項目ではない
                Logger.Logger.Error("no args {braces} " + id);
                Assert.True(TestHost.WaitFor(() => captured.ToString().Contains("no args {braces} " + id), 5));

                Logger.Logger.SetFolder(folder);
                Console.SetOut(new ThrowingWriter());
                Logger.Logger.Fatal("to file {0}", id);
                // The file is named from today's local date in yyyyMMdd form inside the folder set
                // above.
                string file = Path.Combine(folder, string.Format("log_{0:yyyyMMdd}.txt", DateTime.Now));
                Assert.True(TestHost.WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains("to file " + id), 5));
            }
            finally
            {
                // Console output and log level are process-wide, so both are restored even when an
                // assert fails.
                Console.SetOut(console);
                Logger.Logger.SetLogLevel(Logger.Logger.LogLevel.Info);
            }
        }

        [Fact]
        public void DbAccessRollbackDropsAndCommitKeepsRows()
        {
            var dbAccess = new DbAccess(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
            dbAccess.CreateMonitorLogTable("MonitorTest");
            DateTime now = DateTime.Now;

            dbAccess.TransactionBegin();
            dbAccess.InsertMonitorLog("MonitorTest", now.AddMinutes(-1), "Success", "rolled back", "", 0);
            dbAccess.TransactionRollback();
            // The rolled-back insert leaves the table empty, so the last-row query returns null.
            Assert.Null(dbAccess.SelectLastMonitorLogData("MonitorTest"));

            dbAccess.TransactionBegin();
            dbAccess.InsertMonitorLog("MonitorTest", now, "Success", "committed", "", 0);
            dbAccess.TransactionCommit();
            // A rollback after a commit must not remove the committed row.
            dbAccess.TransactionRollback();
            Assert.Equal("committed", dbAccess.SelectLastMonitorLogData("MonitorTest").Value);
            dbAccess.Close();
        }

        [Fact]
        public void ProcessCountLeavesOutTotalRow()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var dbAccess = new DbAccess(path);
            dbAccess.CreateProcessDataTable();
            var wmi = new WmiInformation();
            // Connects to the local machine "." in root\CIMV2 with null credentials.
            wmi.Connect(".", null, null, null, "root\\CIMV2");
            var monitor = new MonitorProcess(".", "02-00-5E-00-00-18");
            // Points the monitor's log at the temporary database.
            monitor.Log.DBAccess = dbAccess;
            monitor.SetParam(wmi, null, null, null);

            double count;
            // A return of 0 means success, and count receives the measured value.
            Assert.Equal(0, monitor.Execute(out count));
            dbAccess.Close();

            using (var connection = new SQLiteConnection("Data Source=" + path))
            using (SQLiteCommand command = connection.CreateCommand())
            {
                connection.Open();
                // Counting rows other than _Total shows that count leaves the aggregate row out.
                command.CommandText = "SELECT count(*) FROM ProcessData WHERE name <> @name";
                command.Parameters.AddWithValue("@name", "_Total");
                Assert.Equal(Convert.ToDouble(command.ExecuteScalar()), count);
            }
        }
    }
}
