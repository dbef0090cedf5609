/*
 * These tests drive FormSetting, FormWatchLog and FormReport against Instance objects built by
 * NewInstance, then read the forms' controls or the instance afterwards. Each test uses its own
 * MAC address, so the files and state it creates belong to it alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Network.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Any leftover file named by the MAC address with .db is deleted so that the test starts
        /// without data from an earlier run, and File.Delete does nothing when no such file exists.
        /// </summary>
        private static Instance NewInstance(string macAddress, string ipAddress)
        {
            TestHost.UseOuiStandIn();
            File.Delete(macAddress + ".db");
            return new Instance(new AddressInfo(macAddress, ipAddress, ""));
        }

        /// <summary>
        /// Searches depth-first, each child before its descendants and in Controls order. The
        /// recursive result is either null or already a match, while the child itself is tested
        /// against the name by the filter, so with no name the first control of type T wins.
        /// </summary>
        private static T Find<T>(Control parent, string name = null) where T : Control
        {
            return parent.Controls.Cast<Control>()
                .SelectMany(control => new[] { control as T, Find<T>(control, name) })
                .FirstOrDefault(control => control != null && (name == null || control.Name == name));
        }

        [Fact]
        public void FormSettingOkWritesBackAndCancelKeepsInstance()
        {
            Instance instance = NewInstance("02-00-5E-00-00-14", "192.0.2.20");
            instance.DefaultUser = false;
            instance.User = "monitor";

            using (var form = new FormSetting())
            {
                form.Instance = instance;
                form.Show();
                // The user box is emptied while the default-user box is checked, and the
                // assertions below expect User to come back as null.
                Find<TextBox>(form, "textBoxUser").Text = "";
                Find<TextBox>(form, "textBoxDomain").Text = "CORP";
                Find<TextBox>(form, "textBoxPassword").Text = "secret";
                Find<CheckBox>(form, "checkBoxDefaultUser").Checked = true;
                Find<NumericUpDown>(form, "numericUpDownMonitorInterval").Value = 5;
                Find<NumericUpDown>(form, "numericUpDownLogPreservationPeriod").Value = 30;
                Find<Button>(form, "buttonOk").PerformClick();
            }
            Assert.True(instance.DefaultUser);
            Assert.Null(instance.User);
            Assert.Equal("CORP", instance.Domain);
            Assert.Equal("secret", instance.Password);
            Assert.Equal(TimeSpan.FromMinutes(5), instance.MonitorInterval);
            Assert.Equal(30, instance.LogPreservationPeriod);
            // The preservation period must also reach the CPU monitor's log, not only the
            // instance.
            Assert.Equal(30, instance.GetMonitor("CPU").Log.LogPreservationPeriod);

            // A second form must show the values written back, and Cancel must leave the instance
            // unchanged even after its boxes are edited.
            using (var form = new FormSetting())
            {
                form.Instance = instance;
                form.Show();
                Assert.Equal("CORP", Find<TextBox>(form, "textBoxDomain").Text);
                Find<TextBox>(form, "textBoxDomain").Text = "OTHER";
                Find<NumericUpDown>(form, "numericUpDownMonitorInterval").Value = 9;
                Find<Button>(form, "buttonCancel").PerformClick();
            }
            Assert.Equal("CORP", instance.Domain);
            Assert.Equal(TimeSpan.FromMinutes(5), instance.MonitorInterval);
        }

        [Fact]
        public void FormWatchLogListsLogsOfLastDayNewestFirst()
        {
            Instance instance = NewInstance("02-00-5E-00-00-15", "192.0.2.21");
            IMonitor monitor = instance.GetMonitor("CPU");
            DateTime now = DateTime.Now;
            // The -30 h entry lies outside the last day, so two rows remain, with -1 h first. The
            // failed entry has an empty value, so its value cell is " %".
            monitor.Log.AddMonitorLog(now.AddHours(-30), "Success", "10", "");
            monitor.Log.AddMonitorLog(now.AddHours(-2), "Success", "20", "");
            monitor.Log.AddMonitorLog(now.AddHours(-1), "-1", "", "failed");

            using (var form = new FormWatchLog(monitor))
            {
                DataGridView grid = Find<DataGridView>(form);
                Assert.Contains("CPU", form.Text);
                Assert.Equal(2, grid.Rows.Count);
                Assert.Equal(new object[] { now.AddHours(-1).ToString("yyyy/MM/dd HH:mm:ss"), "-1", " %", "failed" },
                             grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(cell => cell.Value));
                Assert.Equal("20 %", grid.Rows[1].Cells[2].Value);
            }
            // The Instance owns the monitor's database connection, as FormMap's map keeps it.
            GC.KeepAlive(instance);
        }

        [Fact]
        public void FormReportListsMonitorsOfInstancesInIpOrder()
        {
            Instance second = NewInstance("02-00-5E-00-00-17", "192.0.2.100");
            Instance first = NewInstance("02-00-5E-00-00-16", "192.0.2.23");
            first.GetMonitor("Memory").Log.AddMonitorLog(DateTime.Now, "Success", "42.5", "used");
            var instanceList = new List<Instance> { second, first };
            instanceList.Sort();

            using (var form = new FormReport(instanceList))
            {
                DataTable table = (DataTable)Find<DataGridView>(form).DataSource;
                var rows = table.Rows.Cast<DataRow>().ToList();
                // Expects one row per monitor in GetMonitorNameList order, first instance first,
                // with the IP in column 0 and the monitor name in column 2.
                Assert.Equal(first.GetMonitorNameList().Select(name => "192.0.2.23 " + name)
                                  .Concat(second.GetMonitorNameList().Select(name => "192.0.2.100 " + name)),
                             rows.Select(row => row[0] + " " + row[2]));
                DataRow memory = rows.Single(row => (string)row[0] == "192.0.2.23" && (string)row[2] == "Memory");
                // Columns 1, 4, 5 and 6 hold the MAC address, the result, the value with " %"
                // appended, and the message.
                Assert.Equal(new object[] { "02-00-5E-00-00-16", "Success", "42.5 %", "used" }, new[] { memory[1], memory[4], memory[5], memory[6] });
            }
        }
    }
}
