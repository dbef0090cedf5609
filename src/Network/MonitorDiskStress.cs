/*
 * Measures disk busy percentage from WMI raw counters. Each call reads PercentDiskTime and its
 * base counter for every physical-disk instance and subtracts the values stored from the previous
 * call for the same disk name. It then reports the largest resulting percentage. SetParam must run
 * first, because it supplies the WMI connection and creates the map of previous samples. A disk
 * seen for the first time only stores a baseline; the method then waits 500 ms and calls itself so
 * that every disk has an interval to measure.
 */
namespace Network
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Threading;

    /// <summary>
    /// ディスク負荷率（％）
    /// 
    /// ■正式名称
    /// \\<computerName>\root\CIMV2 Win32_PerfRawData_PerfDisk_PhysicalDisk;
    /// 
    /// ■説明
    /// ディスク利用時間の処理に使用される容量の割合。
    /// </summary>
    class MonitorDiskStress : IMonitorDouble
    {
        /// <summary>
        /// 前回取得したディスクの情報を格納したリスト
        /// --key:ディスク名称
        /// --value:DiscStressInfoクラス
        /// <seealso cref="DiscStressInfo"/>
        /// </summary>
        private Dictionary<string, DiscStressInfo> _lastDiscStressInfoMap;
                
        /// <summary>
        /// 初期化・コンストラクタ
        /// </summary>
        /// <param name="machineName">計算機名</param>
        /// <param name="macAddress">MACアドレス</param>
        /// <seealso cref="IMonitor._wmi"/>
        public MonitorDiskStress(string machineName, string macAddress)
            : base(machineName, macAddress, "Disk Stress", "MonitorDiskStress", "%")
        {
            // Replaces the base class default colour of black.
            ImageColor = System.Drawing.Color.Green;
        }

        /// <summary>
        /// Monitorの初期化
        /// </summary>
        /// <param name="wmi">WMI接続情報</param>
        /// <param name="objectName">Win32_PerfRawData_PerfDisk_PhysicalDiskのname（C:、_Totalなど）</param>
        /// <param name="value">使用しません</param>
        /// <param name="option">使用しません</param>
        /// <returns>以下から抜粋
        /// <see>0:正常</see>
        /// <seealso cref="Result.ErrorCode"/>
        /// </returns>
        public override int SetParam(WmiInformation wmi, string objectName, string value, string option)
        {
            // SetParam does no validation: it sets Initialised and returns 0 for any input.
            // Execute never reads ObjectName, Value or Option, so the stored values do not narrow
            // which disks are measured.
            Initialised = true;
            ErrorCause = null;
            Comment = null;
            
            ObjectName = objectName;
            Value = value;
            Option = option;
                                    
            _wmi = wmi;

            // A fresh map discards earlier samples, so the first Execute after SetParam goes
            // through the baseline-and-retry path.
            _lastDiscStressInfoMap = new Dictionary<string, DiscStressInfo>();

            return 0;
        }

        /// <summary>
        /// Monitorを実行
        /// </summary>
        /// <param name="value">各ディスクの負荷率を調べ、最大の負荷率を返す</param>
        /// <returns>以下から抜粋
        /// <see>0:正常</see>
        /// <seealso cref="Result.ErrorCode"/>
        /// </returns>
        public override int Execute(out string value)
        {
            double db;
            int result;

            // This resolves to the Execute(out double) override below, so IMonitorDouble's
            // Execute(out double), which calls back into the string form, is never reached.
            result = this.Execute(out db);

            value = db.ToString();

            return result;
        }

        /// <summary>
        /// Monitorを実行する
        /// </summary>
        /// <param name="value">各ディスクの負荷率を調べ、最大の負荷率を返す</param>
        /// <returns>以下から抜粋
        /// <see>0:正常</see>
        /// <seealso cref="Result.ErrorCode"/>
        /// </returns>
        public override int Execute(out double value)
        {
            bool retryFlg = false;

            ErrorCause = null;
            Comment = null;
            // These are reset on every call, including the recursive retry. As a result, Comment
            // lists only the final pass, and the maximum starts from 0.
            value = 0;

            ManagementObjectCollection managementObjects;
            managementObjects = _wmi.GetWmiManagement("Win32_PerfRawData_PerfDisk_PhysicalDisk", null);
            if (managementObjects == null)
            {
                ErrorCause = "データの取得に失敗しました。";
                // If the query fails, the method returns error code 4205, leaves value at 0 and
                // does not change the stored samples.
                return 4205;
            }
                        
            foreach (ManagementObject managementObj in managementObjects)
            {
                string name = managementObj["Name"] as string;
                // This unboxing cast requires the WMI property to arrive as a 64-bit unsigned
                // value; any other type throws, and nothing here catches it.
                ulong percentDiskTime = (ulong)managementObj["PercentDiskTime"];
                ulong percentDiskTime_Base;
                try
                {
                    // If reading PercentDiskTime_Base throws, Timestamp_Sys100NS is used as the
                    // denominator counter instead.
                    percentDiskTime_Base = (ulong)managementObj["PercentDiskTime_Base"];
                }
                catch
                {
                    percentDiskTime_Base = (ulong)managementObj["Timestamp_Sys100NS"];
                }
                DiscStressInfo info = null;

                // 前回格納したディスク情報との差分から負荷率を算出
                if (_lastDiscStressInfoMap.ContainsKey(name))
                {
                    info = _lastDiscStressInfoMap[name];
                    // Example: the previous sample was 1,000,000 over 10,000,000 and the current
                    // one is 3,000,000 over 14,000,000, so the result is 100 × 2,000,000 /
                    // 4,000,000 = 50%. If the base counter has not changed, the double division
                    // gives NaN or infinity rather than throwing.
                    value = Math.Max(value, 100d * (percentDiskTime - info.PercentDiskTime) / (percentDiskTime_Base - info.PercentDiskTime_Base));
                    Comment += string.Format("\n{0} : {1} {2}", name,
                        100d * (percentDiskTime - info.PercentDiskTime) / (percentDiskTime_Base - info.PercentDiskTime_Base), UnitSymbol);

                    // Storing the current values makes the next call measure only the interval
                    // since this one.
                    info.PercentDiskTime = percentDiskTime;
                    info.PercentDiskTime_Base = percentDiskTime_Base;
                }
                else
                {
                    // 開始直後に値が異常のため廃棄する
                    _lastDiscStressInfoMap.Add(name, new DiscStressInfo(name, percentDiskTime, percentDiskTime_Base));
                    // A first sample has no interval to measure, so it only seeds the map and
                    // forces a retry.
                    retryFlg = true;
                }
            }

            // 開始直後に値が異常のため再度取得
            if (retryFlg)
            {
                // The pause gives the counters an interval to measure. The recursive call then
                // finds every disk already in the map, unless new disk names have appeared, which
                // triggers yet another retry.
                Thread.Sleep(500);

                return this.Execute(out value);
            }

            return 0;
        }

        /// <summary>
        /// ディスクの情報を格納したクラス
        /// --Name        : ディスク名称
        /// --PercentDiskTime : %ディスク時間
        /// --PercentDiskTime_Base : Win32_PerfRawData_PerfDisk_PhysicalDiskの_Sys100NS
        /// </summary>
        private class DiscStressInfo
        {
            /// <summary>ディスク名称</summary>
            public string Name;

            /// <summary>％ディスク時間</summary>
            public ulong PercentDiskTime;

            /// <summary>Win32_PerfRawData_PerfDisk_PhysicalDiskの_Sys100NSの値</summary>
            public ulong PercentDiskTime_Base;

            /// <summary>初期化・コンストラクタ</summary>
            /// <param name="name">ディスク名称</param>
            /// <param name="percentDiskTime">％ディスク時間</param>
            /// <param name="timestamp_Sys100NS">Win32_PerfRawData_PerfDisk_PhysicalDiskのTimestamp_Sys100NS</param>
            public DiscStressInfo(string name, ulong percentDiskTime, ulong timestamp_Sys100NS)
            {
                // The name is kept on the entry, but lookups use the dictionary key, which holds
                // the same name.
                Name = name;
                PercentDiskTime = percentDiskTime;
                PercentDiskTime_Base = timestamp_Sys100NS;
            }
        }
    }
}
