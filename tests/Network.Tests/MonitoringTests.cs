/*
 * Runs Instance monitoring passes against this machine and against an address that does not
 * answer. It also checks MonitorLog retention, how Instance reads stored properties, settings
 * written back when Instances are finalized as an AppDomain unloads, and ProcessData rates. An
 * Instance keeps its data in "<MAC>.db" in the working directory, so tests delete that file first
 * to start empty.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace Network.Tests
{
    public class MonitoringTests
    {
        /// <summary>
        /// Every pass must leave a last log for each name; all names except Name and Process hold
        /// percentages.
        /// </summary>
        private static readonly string[] MonitorNames = { "Name", "CPU", "Memory", "Disk", "Disk Stress", "Network", "Process" };

        /// <summary>FormMapと同じ手順で1回監視する: 購読、Start、最初のChangeStatus、Stop、WaitForEnd</summary>
        private static Instance RunOnePass(AddressInfo addressInfo)
        {
            File.Delete(addressInfo.MacAddress + ".db");
            var instance = new Instance(addressInfo);
            var passed = new ManualResetEventSlim();
            // Subscribing before Start makes sure the first ChangeStatus is not missed.
            instance.ChangeStatus += (sender, e) => passed.Set();
            instance.Start();
            // Waits up to 60 s. Stop and WaitForEnd run before the assert, so a timeout still ends
            // the monitoring.
            bool finished = passed.Wait(TimeSpan.FromSeconds(60));
            instance.Stop();
            instance.WaitForEnd();
            Assert.True(finished);
            return instance;
        }

        private static string LastLog(Instance instance, string monitorName, out string status)
        {
            DateTime time;
            string value, comment;
            // Fails if the monitor wrote no log entry.
            Assert.True(instance.GetLastLogData(monitorName, out time, out status, out value, out comment));
            return value;
        }

        [Fact]
        public void PassOnThisMachineLogsEveryMonitor()
        {
            Instance instance = RunOnePass(TestHost.OwnAddress());

            Assert.Equal(0, instance.LastErrorCode);
            foreach (string name in MonitorNames)
            {
                string status;
                string value = LastLog(instance, name, out status);
                Assert.Equal("Success", status);
                if (name == "Name")
                {
                    Assert.Equal(Dns.GetHostName(), value);
                }
                else if (name == "Process")
                {
                    // Process holds a positive count, not a percentage.
                    Assert.True(double.Parse(value) > 0);
                }
                else
                {
                    double percent = double.Parse(value);
                    Assert.InRange(percent, 0, 100);
                }
            }
        }

        [Fact]
        public void PassOnMachineThatDoesNotAnswerFailsEveryMonitor()
        {
            TestHost.UseOuiStandIn();
            // Nothing answers at this address, so every monitor should fail with the same code.
            Instance instance = RunOnePass(new AddressInfo("02-00-5E-00-00-0C", "198.51.100.12", ""));

            Assert.Equal(unchecked((int)0x800706BA), instance.LastErrorCode);
            foreach (string name in MonitorNames)
            {
                string status;
                LastLog(instance, name, out status);
                // The status holds the signed decimal form of the code, -2147023174.
                Assert.Equal(unchecked((int)0x800706BA).ToString(), status);
            }
        }

        [Fact]
        public void MonitorLogDeletesLogsOlderThanPreservationPeriod()
        {
            var dbAccess = new DbAccess(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
            // With a period of 0, nothing is deleted, so both older rows stay.
            var log = new MonitorLog("MonitorTest") { DBAccess = dbAccess, LogPreservationPeriod = 0 };
            log.CreateTables();
            DateTime now = DateTime.Now;

            log.AddMonitorLog(now.AddDays(-10), "Success", "1", "");
            log.AddMonitorLog(now.AddDays(-1), "Success", "2", "");
            Assert.Equal(2, log.GetLogDataList(now.AddDays(-20), now).Count);

            log.LogPreservationPeriod = 5;
            // With the period at 5, this add removes the row from 10 days ago and keeps the one
            // from 1 day ago.
            log.AddMonitorLog(now, "Success", "3", "");
            // Rows come back newest first.
            Assert.Equal(new[] { "3", "2" }, log.GetLogDataList(now.AddDays(-20), now).ConvertAll(data => data.Value));
            dbAccess.Close();
        }

        [Fact]
        public void InstanceReadsStoredPropertiesAndFallsBackToDefaults()
        {
            TestHost.UseOuiStandIn();
            var addressInfo = new AddressInfo("02-00-5E-00-00-0D", "192.0.2.13", "");
            string path = addressInfo.MacAddress + ".db";
            File.Delete(path);
            var dbAccess = new DbAccess(path);
            // Domain and LogPreservationPeriod are not stored, so their defaults are expected:
            // null and 366.
            dbAccess.CreatePropertyTable();
            dbAccess.InsertProperty("DefaultUser", "False");
            dbAccess.InsertProperty("User", "monitor");
            // 暗号化する前のファイルの平文のパスワード
            dbAccess.InsertProperty("Password", "plain");
            dbAccess.InsertProperty("MonitorInterval", "5");
            dbAccess.Close();

            var instance = new Instance(addressInfo);

            Assert.False(instance.DefaultUser);
            Assert.Equal("monitor", instance.User);
            Assert.Null(instance.Domain);
            Assert.Equal("plain", instance.Password);
            // The stored "5" is read as minutes.
            Assert.Equal(TimeSpan.FromMinutes(5), instance.MonitorInterval);
            Assert.Equal(366, instance.LogPreservationPeriod);
        }

        /// <summary>設定を変える4台。終了時のファイナライズの順序は毎回異なるので、1台では先に閉じた接続に当たらないことがある</summary>
        private static readonly string[] SettingsMacAddresses = { "02-00-5E-00-00-0E", "02-00-5E-00-00-0F", "02-00-5E-00-00-10", "02-00-5E-00-00-11" };

        [Fact]
        public void InstancesFinalizedAtExitStoreSettingsForNextInstances()
        {
            TestHost.UseOuiStandIn();
            foreach (string macAddress in SettingsMacAddresses)
            {
                File.Delete(macAddress + ".db");
            }
            // 終了時と同じく、ドメインのアンロードはその全オブジェクトを順不同でファイナライズする
            AppDomain domain = AppDomain.CreateDomain("Exit", null, AppDomain.CurrentDomain.SetupInformation);
            // Only the proxy's Uri is passed, because DefaultWebProxy is set per domain.
            domain.SetData("Proxy", ((WebProxy)WebRequest.DefaultWebProxy).Address);
            domain.DoCallBack(ChangeSettingsAndDrop);
            // Unloading finalizes the dropped Instances, and each must have stored its settings by
            // then.
            AppDomain.Unload(domain);

            foreach (string macAddress in SettingsMacAddresses)
            {
                // The password text must not appear anywhere in the raw file.
                Assert.DoesNotContain("secret", File.ReadAllText(macAddress + ".db"));
                var instance = new Instance(new AddressInfo(macAddress, "192.0.2.14", ""));
                Assert.False(instance.DefaultUser);
                Assert.Equal("admin", instance.User);
                Assert.Equal("secret", instance.Password);
                Assert.Equal(TimeSpan.FromMinutes(2), instance.MonitorInterval);
                Assert.Equal(30, instance.LogPreservationPeriod);
            }
        }

        /// <summary>設定を変えたInstanceへの参照を残さずに返る</summary>
        private static void ChangeSettingsAndDrop()
        {
            // Sets the proxy again inside the child domain from the Uri passed in.
            WebRequest.DefaultWebProxy = new WebProxy((Uri)AppDomain.CurrentDomain.GetData("Proxy"));
            foreach (string macAddress in SettingsMacAddresses)
            {
                var instance = new Instance(new AddressInfo(macAddress, "192.0.2.14", "")) { DefaultUser = false, User = "admin", Password = "secret", MonitorInterval = TimeSpan.FromMinutes(2) };
                instance.LogPreservationPeriod = 30;
            }
        }

        [Fact]
        public void ProcessDataRatesNeedEarlierSampleOfSameProcess()
        {
            DateTime now = DateTime.Now;
            var last = new ProcessData(now, "worker", 42, 1000000, 4096, 2048, 10000000);
            var current = new ProcessData(now, "worker", 42, 6000000, 4096, 4096, 20000000);

            // The fourth argument grows by 5,000,000 while the seventh grows by 10,000,000, giving
            // 50%.
            Assert.Equal(50.0, current.GetPercentProcessor(last));
            // The sixth argument grows by 2048 over the same 10,000,000 span, giving 2048.
            Assert.Equal(2048.0, current.GetIODataBytes(last).Value, 10);
            Assert.Null(current.GetPercentProcessor(null));
            Assert.Null(current.GetIODataBytes(null));
            var otherProcess = new ProcessData(now, "worker", 43, 1000000, 4096, 2048, 10000000);
            // A different id (43 against 42) gives null.
            Assert.Null(current.GetPercentProcessor(otherProcess));
            Assert.Null(current.GetIODataBytes(otherProcess));
            var sameTime = new ProcessData(now, "worker", 42, 1000000, 4096, 2048, 20000000);
            // An equal seventh argument means a zero span, which gives null.
            Assert.Null(current.GetPercentProcessor(sameTime));
            Assert.Null(current.GetIODataBytes(sameTime));
        }
    }
}
