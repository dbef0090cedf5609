/*
 * Measures a monitored machine's memory load through WMI's Win32_OperatingSystem and reports the
 * higher of physical and virtual memory usage as a percentage. SetParam keeps the WmiInformation
 * connection and must run before Execute, and the string Execute delegates to the double one. Each
 * successful Execute replaces Comment with two lines, physical first and then virtual.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Network
{
    /// <summary>
    /// メモリ使用率モニタクラス.
    /// </summary>
    internal class MonitorMemory : IMonitorDouble
    {
        /// <summary>
        /// メモリ使用率モニタのコンストラクタ.
        /// </summary>
        /// <param name="machineName">マシン名.</param>
        /// <param name="macAddress">MACアドレス.</param>
        public MonitorMemory(string machineName, string macAddress)
            : base(machineName, macAddress, "Memory", "MonitorMemory", "%")
        {
            ImageColor = Color.Orange;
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

            // This always returns 0, and the connection is not checked here.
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
            // On failure the text is "0", because the double overload sets its value to 0 before
            // it queries.
            value = resultValue.ToString();
            return result;
        }

        /// <summary>
        /// モニタ値を取得する. 物理メモリと仮想メモリの使用率の高い方を返す.
        /// </summary>
        /// <param name="value">モニタ値.</param>
        /// <returns>処理結果（モニタ値取得結果）.</returns>
        override public int Execute(out double value)
        {
            this.ErrorCause = null;
            this.Comment    = null;
            value           = 0;

            // 測定値がなければ何もしない
            var list = _wmi.GetWmiInfoList("Win32_OperatingSystem", null,
                            new string[]{"TotalVisibleMemorySize", "FreePhysicalMemory", "TotalVirtualMemorySize", "FreeVirtualMemory"});
            // An empty list means either that no instance came back or that the connection has no
            // scope; in both cases the value stays 0.
            if (list.Count <= 0)
            {
                this.ErrorCause = "データの取得に失敗しました。";
                return 4205;
            }

            // 単位はKB
            var map = list[0];
            // Only the first row is used, since the operating system class is queried without a
            // condition.
            ulong totalPhysical = (ulong)map["TotalVisibleMemorySize"];
            ulong freePhysical  = (ulong)map["FreePhysicalMemory"];
            ulong totalVirtual  = (ulong)map["TotalVirtualMemorySize"];
            ulong freeVirtual   = (ulong)map["FreeVirtualMemory"];

            // 値を求める
            double physical = 100.0 * (totalPhysical - freePhysical) / totalPhysical;
            double virtualMemory = 100.0 * (totalVirtual - freeVirtual) / totalVirtual;
            // For example, 8388608 KB physical with 2097152 free gives 75, and 16777216 virtual
            // with 8388608 free gives 50, so the value is 75.
            value = Math.Max(physical, virtualMemory);
            // The MB figures use integer division and drop fractions, so the example prints 6144
            // MB / 8192 MB and 8192 MB / 16384 MB, each line starting with a newline.
            this.Comment = String.Format("\n物理メモリ : {0} {1} ({2} MB / {3} MB)", physical, this.UnitSymbol, (totalPhysical - freePhysical) / 1024, totalPhysical / 1024)
                         + String.Format("\n仮想メモリ : {0} {1} ({2} MB / {3} MB)", virtualMemory, this.UnitSymbol, (totalVirtual - freeVirtual) / 1024, totalVirtual / 1024);

            // 正常終了
            return 0;
        }
    }
}
