// Part of the WMI stand-in: the rows of each Win32 class that the program asks for, read from this
// Linux machine at the moment of the query. Numbers are UInt64 unless said. Kernel ticks are
// USER_HZ (100 a second on Linux); counters are given in 100 ns units as WMI gives them.
// Win32_PerfRawData_Tcpip_NetworkInterface's CurrentBandwidth is 1,000,000,000 bit/s where the
// kernel gives no speed, as for virtual adapters.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

namespace System.Management
{
    /// <summary>
    /// GetRows maps the lower-cased class name to a builder that reads /proc, /sys or the drive
    /// list again on each call and returns one dictionary per instance. The processor-time, disk
    /// and process classes also get a _Total row, and an unknown class gives null, which the
    /// searcher turns into an error.
    /// </summary>
    internal static class LinuxClasses
    {
        private const ulong HundredNsPerTick = 10000000 / 100;

        private static readonly Lazy<string> MachineType = new Lazy<string>(() =>
        {
            var uname = Process.Start(new ProcessStartInfo("uname", "-m") { UseShellExecute = false, RedirectStandardOutput = true });
            string type = uname.StandardOutput.ReadToEnd().Trim();
            uname.WaitForExit();
            return type;
        });

        /// <summary>クラスの行を取得する。提供しないクラスの場合はnull</summary>
        public static List<Dictionary<string, object>> GetRows(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_operatingsystem": return OperatingSystem();
                case "win32_processor": return Processor();
                case "win32_perfrawdata_perfos_processor": return ProcessorTime();
                case "win32_perfrawdata_perfdisk_physicaldisk": return PhysicalDisk();
                case "win32_perfrawdata_tcpip_networkinterface": return NetworkInterface();
                case "win32_perfrawdata_perfproc_process": return ProcessRows();
                case "win32_logicaldisk": return LogicalDisk();
                // This machine has no RemoteRegistry, nor any other Windows service.
                case "win32_service": return new List<Dictionary<string, object>>();
                default: return null;
            }
        }

        private static List<Dictionary<string, object>> OperatingSystem()
        {
            Dictionary<string, ulong> meminfo = File.ReadAllLines("/proc/meminfo")
                .Select(line => line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .ToDictionary(fields => fields[0], fields => ulong.Parse(fields[1]));
            string caption = File.ReadAllLines("/etc/os-release")
                .Where(line => line.StartsWith("PRETTY_NAME="))
                .Select(line => line.Substring("PRETTY_NAME=".Length).Trim('"'))
                .FirstOrDefault() ?? "Linux";
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>
                {
                    { "CSName", Dns.GetHostName() },
                    { "Caption", caption },
                    { "CSDVersion", "" },
                    { "Version", File.ReadAllText("/proc/sys/kernel/osrelease").Trim() },
                    { "TotalVisibleMemorySize", meminfo["MemTotal"] },
                    { "FreePhysicalMemory", meminfo["MemAvailable"] },
                    { "TotalVirtualMemorySize", meminfo["MemTotal"] + meminfo["SwapTotal"] },
                    { "FreeVirtualMemory", meminfo["MemAvailable"] + meminfo["SwapFree"] },
                },
            };
        }

        /// <summary>
        /// WMI gives one Win32_Processor row per physical socket, but here each processor entry of
        /// /proc/cpuinfo, so each logical CPU, becomes a row.
        /// </summary>
        private static List<Dictionary<string, object>> Processor()
        {
            var rows = new List<Dictionary<string, object>>();
            foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                Dictionary<string, string> fields = block.Split('\n')
                    .Where(line => line.Contains(':'))
                    .Select(line => line.Split(new[] { ':' }, 2))
                    .GroupBy(pair => pair[0].Trim())
                    .ToDictionary(group => group.Key, group => group.First()[1].Trim());
                if (fields.ContainsKey("processor"))
                {
                    string name;
                    rows.Add(new Dictionary<string, object> { { "Name", fields.TryGetValue("model name", out name) ? name : MachineType.Value } });
                }
            }
            return rows;
        }

        private static List<Dictionary<string, object>> ProcessorTime()
        {
            var rows = new List<Dictionary<string, object>>();
            foreach (string line in File.ReadAllLines("/proc/stat").Where(line => line.StartsWith("cpu")))
            {
                string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                ulong[] ticks = fields.Skip(1).Select(ulong.Parse).ToArray();
                // user nice system idle iowait irq softirq steal; guest time is already in user and nice.
                ulong all = ticks.Take(8).Aggregate(0UL, (sum, tick) => sum + tick);
                // TimeStamp_Sys100NS here is the sum of the row's own ticks rather than WMI's
                // clock time, so for _Total it grows by the CPU count times the elapsed time.
                rows.Add(new Dictionary<string, object>
                {
                    { "Name", fields[0] == "cpu" ? "_Total" : fields[0].Substring(3) },
                    { "PercentProcessorTime", (ticks[3] + ticks[4]) * HundredNsPerTick },
                    { "TimeStamp_Sys100NS", all * HundredNsPerTick },
                });
            }
            return rows;
        }

        private static List<Dictionary<string, object>> PhysicalDisk()
        {
            ulong uptime = (ulong)(double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], Globalization.CultureInfo.InvariantCulture) * 10000000);
            var rows = new List<Dictionary<string, object>>();
            ulong total = 0;
            foreach (string line in File.ReadAllLines("/proc/diskstats"))
            {
                string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (!Directory.Exists("/sys/block/" + fields[2] + "/device"))
                {
                    continue;
                }
                // Field 13: milliseconds spent doing I/O.
                ulong busy = ulong.Parse(fields[12]) * 10000;
                total += busy;
                // Rows are named by kernel device, such as sda, where WMI names physical disks by
                // index and drive letters.
                rows.Add(Disk(fields[2], busy, uptime));
            }
            // _Total is the disks' average, so that it stays a share of the elapsed time.
            rows.Add(Disk("_Total", rows.Count > 0 ? total / (ulong)rows.Count : 0, uptime));
            return rows;
        }

        private static Dictionary<string, object> Disk(string name, ulong busy, ulong uptime)
        {
            return new Dictionary<string, object>
            {
                { "Name", name },
                { "PercentDiskTime", busy },
                { "PercentDiskTime_Base", uptime },
                { "Timestamp_Sys100NS", uptime },
            };
        }

        private static List<Dictionary<string, object>> NetworkInterface()
        {
            var rows = new List<Dictionary<string, object>>();
            foreach (string line in File.ReadAllLines("/proc/net/dev").Skip(2))
            {
                string[] parts = line.Split(new[] { ':' }, 2);
                string name = parts[0].Trim();
                if (name == "lo")
                {
                    continue;
                }
                string[] fields = parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                ulong bandwidth = 1000000000;
                try
                {
                    long speed = long.Parse(File.ReadAllText("/sys/class/net/" + name + "/speed").Trim());
                    if (speed > 0)
                    {
                        bandwidth = (ulong)speed * 1000000;
                    }
                }
                catch (IOException)
                {
                    // The kernel gives no speed for this adapter.
                }
                rows.Add(new Dictionary<string, object>
                {
                    { "Name", name },
                    { "BytesTotalPerSec", ulong.Parse(fields[0]) + ulong.Parse(fields[8]) },
                    { "CurrentBandwidth", bandwidth },
                    { "Timestamp_PerfTime", (ulong)Stopwatch.GetTimestamp() },
                    { "Frequency_PerfTime", (ulong)Stopwatch.Frequency },
                });
            }
            return rows;
        }

        private static List<Dictionary<string, object>> ProcessRows()
        {
            ulong timestamp = (ulong)DateTime.UtcNow.ToFileTimeUtc();
            long pageSize = Environment.SystemPageSize;
            var rows = new List<Dictionary<string, object>>();
            ulong cpu = 0, workingSet = 0, io = 0;
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                uint pid;
                if (!uint.TryParse(Path.GetFileName(dir), out pid))
                {
                    continue;
                }
                string name, stat;
                try
                {
                    name = File.ReadAllText(dir + "/comm").TrimEnd('\n');
                    stat = File.ReadAllText(dir + "/stat");
                }
                catch (IOException)
                {
                    // The process ended while it was being read.
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                // The fields after the command name in parentheses, from field 3 (state) on.
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                ulong processorTime = (ulong.Parse(fields[11]) + ulong.Parse(fields[12])) * HundredNsPerTick;
                ulong resident = ulong.Parse(fields[21]) * (ulong)pageSize;
                ulong ioBytes = 0;
                try
                {
                    Dictionary<string, string> ioFields = File.ReadAllLines(dir + "/io")
                        .Select(line => line.Split(new[] { ':' }, 2))
                        .ToDictionary(pair => pair[0], pair => pair[1].Trim());
                    ioBytes = ulong.Parse(ioFields["rchar"]) + ulong.Parse(ioFields["wchar"]);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // Unreadable: another user's process, or one that has just ended.
                }
                cpu += processorTime;
                workingSet += resident;
                io += ioBytes;
                rows.Add(ProcessRow(name, pid, processorTime, resident, ioBytes, timestamp));
            }
            rows.Add(ProcessRow("_Total", 0, cpu, workingSet, io, timestamp));
            return rows;
        }

        private static Dictionary<string, object> ProcessRow(string name, uint pid, ulong processorTime, ulong workingSet, ulong io, ulong timestamp)
        {
            return new Dictionary<string, object>
            {
                { "Name", name },
                { "IDProcess", pid },
                { "PercentProcessorTime", processorTime },
                { "WorkingSet", workingSet },
                { "IODataBytesPersec", io },
                { "Timestamp_Sys100NS", timestamp },
            };
        }

        private static List<Dictionary<string, object>> LogicalDisk()
        {
            var rows = new List<Dictionary<string, object>>();
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Fixed))
            {
                // DeviceID holds the mount point, such as /, where WMI gives a drive letter such
                // as C:.
                rows.Add(new Dictionary<string, object>
                {
                    { "DeviceID", drive.Name },
                    { "DriveType", 3U },
                    { "Size", (ulong)drive.TotalSize },
                    { "FreeSpace", (ulong)drive.TotalFreeSpace },
                });
            }
            return rows;
        }
    }
}
