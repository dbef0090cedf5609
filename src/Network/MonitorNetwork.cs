/*
 * Measures network interface utilization as a percentage from WMI raw performance counters.
 * SetParam stores the WMI source and parameters and resets a per-interface map of the last byte
 * count and timestamp. Each Execute reads the counters, compares them with the map, updates it,
 * and returns the highest utilization across interfaces, appending one line per interface to
 * Comment. Rates need two readings, so when any interface appears for the first time, Execute
 * records it, waits half a second and measures again. SetParam must run before Execute, because it
 * creates the map and sets _wmi.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;

namespace Network
{
    /// <summary>
    /// NW使用率モニタクラス.
    /// </summary>
    internal class MonitorNetwork : IMonitorDouble
    {
        // NWデータクラス
        private class NetworkInfo
        {
            // 名称
            public string Name;

            // 全送受信バイト数
            public ulong BytesTotalPerSec;

            // 測定開始からの時間（システム時刻）
            public ulong Timestamp_PerfTime;

            /// <summary>
            /// NWデータのコンストラクタ.
            /// </summary>
            /// <param name="name">名称.</param>
            /// <param name="bytesTotalPerSec">全送受信バイト数</param>
            /// <param name="timestamp_PerfTime">測定開始からの時間（システム時刻）</param>
            public NetworkInfo(string name, ulong bytesTotalPerSec, ulong timestamp_PerfTime)
            {
                Name                = name;
                BytesTotalPerSec    = bytesTotalPerSec;
                Timestamp_PerfTime  = timestamp_PerfTime;
            }
        }

        // 最終測定NW情報
        private Dictionary<string, NetworkInfo> _LastNetworkInfoMap;

        /// <summary>
        /// NW使用率モニタのコンストラクタ.
        /// </summary>
        /// <param name="machineName">マシン名.</param>
        /// <param name="macAddress">MACアドレス.</param>
        public MonitorNetwork(string machineName, string macAddress)
            : base(machineName, macAddress, "Network", "MonitorNetwork", "%")
        {
            ImageColor = Color.Blue;
        }

        /// <summary>
        /// モニタ対象のパラメータをセットする
        /// </summary>
        /// <param name="wmi">Wmi情報クラス.</param>
        /// <param name="objectName">モニタ対象</param>
        /// <param name="value">敷居値</param>
        /// <param name="option">オプション.</param>
        /// <returns>処理結果（モニタ値取得結果）.</returns>
        override public int SetParam(WmiInformation wmi, string objectName, string value, string option)
        {
            this.Initialised      = true;
            this.ErrorCause       = null;
            this.Comment          = null;
            this.ObjectName       = objectName;
            this.Value            = value;
            this.Option           = option;

            // WMIのインスタンスを作る
            _wmi = wmi;

            // 最終測定値のリストを作る
            _LastNetworkInfoMap   = new Dictionary<string, NetworkInfo>();

            // Always returns 0. No counters are read here, so the first Execute after this call
            // starts with an empty map and takes the waiting path.
            return 0;
        }

        /// <summary>
        /// モニタ値を取得する.
        /// </summary>
        /// <param name="value">モニタ値.</param>
        /// <returns>処理結果（モニタ値取得結果）.</returns>
        override public int Execute(out string value)
        {
            double resultValue;
            int result = this.Execute(out resultValue);
            // Converts the double from the numeric overload with ToString, so the text follows the
            // current culture.
            value = resultValue.ToString();
            return result;
        }

        /// <summary>
        /// モニタ値を取得する.
        /// </summary>
        /// <param name="value">モニタ値.</param>
        /// <returns>処理結果（モニタ値取得結果）.</returns>
        override public int Execute(out double value)
        {
            bool first = false;
            this.ErrorCause = null;
            this.Comment    = null;
            // value starts at 0 so that Math.Max keeps the highest rate across interfaces. It
            // remains 0 for interfaces that have only been recorded.
            value           = 0;

            // 測定値がなければ何もしない
            var list = _wmi.GetWmiInfoList("Win32_PerfRawData_Tcpip_NetworkInterface", null,
                            new string[]{"Name", "CurrentBandwidth", "BytesTotalPerSec", "Timestamp_PerfTime", "Frequency_PerfTime"});
            if (list.Count <= 0)
            {
                this.ErrorCause = "データの取得に失敗しました。";
                // With no rows, the method returns 4205 with ErrorCause set and leaves the map
                // untouched.
                return 4205;
            }

            // 値チェック
            foreach (var map in list)
            {
                var name               = map["Name"] as string;
                ulong currentBandwidth = ulong.Parse(map["CurrentBandwidth"].ToString());
                ulong bytesTotalPerSec = ulong.Parse(map["BytesTotalPerSec"].ToString());
                // The timestamp and frequency are unboxed straight to ulong, while the other
                // counters are parsed from their text.
                ulong timestamp        = (ulong)map["Timestamp_PerfTime"];
                ulong frequency        = (ulong)map["Frequency_PerfTime"];

                NetworkInfo cache = null;
                // Percent = 800 × byte delta ÷ seconds ÷ bandwidth, where 800 folds in 8 bits per
                // byte and ×100, and seconds = tick delta ÷ Frequency_PerfTime. For example,
                // 1,250,000 more bytes over one second on a 100,000,000 bps link gives 800 ×
                // 1,250,000 ÷ 1 ÷ 100,000,000 = 10.
                if (this._LastNetworkInfoMap.ContainsKey(name))
                {
                    cache = this._LastNetworkInfoMap[name];

                    // 値を求める
                    value = Math.Max(value, (800.0 * (bytesTotalPerSec - cache.BytesTotalPerSec)) / (1.0 * (timestamp - cache.Timestamp_PerfTime) / frequency) / currentBandwidth);
                    // Shows the same delta in Mbps as 8 × bytes ÷ seconds ÷ 1,000,000. Bandwidth
                    // goes through integer division, so 100,000,000 becomes 100.
                    this.Comment = this.Comment + String.Format("\n{0} : {1} {2} ({3:0.0} Mbps / {4:0.0} Mbps)", name,(800.0 * (bytesTotalPerSec - cache.BytesTotalPerSec)) / (1.0 * (timestamp - cache.Timestamp_PerfTime) / frequency) / currentBandwidth, this.UnitSymbol, 8.0 * (bytesTotalPerSec - cache.BytesTotalPerSec) / (1.0 * (timestamp - cache.Timestamp_PerfTime) / frequency) / 1000 / 1000, currentBandwidth / 1000 / 1000);

                    // Updating the cached entry in place makes the next Execute measure from this
                    // reading.
                    cache.BytesTotalPerSec   = bytesTotalPerSec;
                    cache.Timestamp_PerfTime = timestamp;
                }
                else
                {
                    // 初回測定のインターフェースは前回値として記録する
                    _LastNetworkInfoMap.Add(name, new NetworkInfo(name, bytesTotalPerSec, timestamp));
                    first = true;
                }
            }

            if (first)
            {
                // 再測定
                Thread.Sleep(500);
                // On this second pass the interfaces recorded above are cached, so rates get
                // computed. The method recurses again only if yet another unseen name appears.
                return this.Execute(out value);
            }

            // 正常終了
            return 0;
        }
    }
}
