/*
 * Measures a monitored machine's disk usage through WMI, as the highest used-space percentage
 * among its local fixed disks. SetParam stores the WmiInformation connection and the caller's
 * settings, and it must run before Execute, which reads that connection. The string Execute wraps
 * the double one, and each call rebuilds Comment with one line per disk.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Network
{
    /// <summary>
    /// ディスク使用率モニタクラス.
    /// </summary>
    internal class MonitorDisk : IMonitorDouble
    {
        /// <summary>
        /// ディスク使用率モニタのコンストラクタ.
        /// </summary>
        /// <param name="machineName">マシン名.</param>
        /// <param name="macAddress">MACアドレス.</param>
        public MonitorDisk(string machineName, string macAddress)
            : base(machineName, macAddress, "Disk", "MonitorDisk", "%")
        {
            ImageColor = Color.Brown;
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

            // Nothing here can fail, so the result is always 0.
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
            // The text is the double's ToString, for example 87.5 gives "87.5"; on failure it is
            // "0".
            value = resultValue.ToString();
            return result;
        }

        /// <summary>
        /// モニタ値を取得する. 固定ディスクの中で最も高い使用率を返す.
        /// </summary>
        /// <param name="value">モニタ値.</param>
        /// <returns>処理結果（モニタ値取得結果）.</returns>
        override public int Execute(out double value)
        {
            this.ErrorCause = null;
            this.Comment    = null;
            value           = 0;

            // 測定値がなければ何もしない（DriveType 3 はローカルディスク）
            var list = _wmi.GetWmiInfoList("Win32_LogicalDisk", "DriveType = 3",
                            new string[]{"DeviceID", "Size", "FreeSpace"});
            // An empty list also comes back when the connection has no scope, so an unconnected
            // machine yields 4205 with a value of 0.
            if (list.Count <= 0)
            {
                this.ErrorCause = "データの取得に失敗しました。";
                return 4205;
            }

            // 値チェック
            foreach (var map in list)
            {
                var name        = map["DeviceID"] as string;
                ulong size      = (ulong)map["Size"];
                ulong freeSpace = (ulong)map["FreeSpace"];

                // 値を求める
                double usage = 100.0 * (size - freeSpace) / size;
                // The value starts at 0 and keeps the largest usage, for example C: at 75 and D:
                // at 40 give 75.
                value = Math.Max(value, usage);
                // Comment starts as null, and concatenating null gives an empty string, so the
                // lines build up from the first disk. Sizes are in bytes: for example 536870912000
                // with 134217728000 free prints "C: : 75 % (375.0 GB / 500.0 GB)".
                this.Comment = this.Comment + String.Format("\n{0} : {1} {2} ({3:0.0} GB / {4:0.0} GB)", name, usage, this.UnitSymbol, (size - freeSpace) / 1024.0 / 1024 / 1024, size / 1024.0 / 1024 / 1024);
            }

            // 正常終了
            return 0;
        }
    }
}
