using System;

namespace Network
{
    /// <summary>
    /// プロセスデータクラス.
    /// </summary>
    public class ProcessData
    {
        // 日時
        public DateTime Date;

        // プロセス名
        public string Name;

        // PID
        public uint PID;

        // % Processor Time
        public ulong PercentProcessorTime;

        // プロセスが直近に使用しているメモリ容量
        public ulong WorkingSet;

        // IO Data Bytes/sec
        public ulong IODataBytesPersec;

        // 時刻
        public ulong Timestamp;

        /// <summary>
        /// プロセスデータクラスのコンストラクタ.
        /// </summary>
        /// <param name="date">日時.</param>
        /// <param name="name">プロセス名.</param>
        /// <param name="pid">PID.</param>
        /// <param name="percentProcessorTime">%Processor Time.</param>
        /// <param name="workingSet">プロセスが直近に使用しているメモリ容量.</param>
        /// <param name="ioDataBytesPersec">IO Data Bytes/sec.</param>
        /// <param name="timestamp">時刻.</param>
        public ProcessData(DateTime date, string name, uint pid, ulong percentProcessorTime, ulong workingSet, ulong ioDataBytesPersec, ulong timestamp)
        {
            Date                  = date;
            Name                  = name;
            PID                   = pid;
            PercentProcessorTime  = percentProcessorTime;
            WorkingSet            = workingSet;
            IODataBytesPersec     = ioDataBytesPersec;
            Timestamp             = timestamp;
        }

        /// <summary>
        /// プロセスの%Processor Timeを取得する.
        /// </summary>
        /// <param name="lastData">前回以前のデータ.</param>
        /// <returns>プロセスの%Processor Time.</returns>
        public double? GetPercentProcessor(ProcessData lastData)
        {
            // 前回データが無い場合は取得出来ない
            if (lastData == null)
            {
                // Null means no rate can be formed yet, not zero.
                return null;
            }

            // PIDが異なる場合は取得出来ない
            if (PID != lastData.PID)
            {
                return null;
            }

            // 計測時刻の間隔がゼロの場合は取得出来ない
            if (Timestamp - lastData.Timestamp <= 0)
            {
                return null;
            }

            // % Processor Time
            // 1プロセスあたりのプロセッサ時間の割合 ＝ 100 * (前回測定時からのプロセスプロセッサ時間の差) / (前回測定時からの時間の差)
            // 参照：http://msdn.microsoft.com/ja-jp/library/ms406223(v=VS.85).aspx
            double percentProcessorTime = 100 * ((1.0 * (PercentProcessorTime - lastData.PercentProcessorTime)) / (Timestamp - lastData.Timestamp));
            return percentProcessorTime;
        }

        /// <summary>
        /// プロセスのIO Data Bytesを取得する.
        /// </summary>
        /// <param name="lastData">前回以前のデータ.</param>
        /// <returns>プロセスのIO Data Bytes.</returns>
        public double? GetIODataBytes(ProcessData lastData)
        {
            // 前回データが無い場合は取得出来ない
            if (lastData == null)
            {
                return null;
            }

            // PIDが異なる場合は取得出来ない
            if (PID != lastData.PID)
            {
                return null;
            }

            // 計測時刻の間隔がゼロの場合は取得出来ない
            if (Timestamp - lastData.Timestamp <= 0)
            {
                return null;
            }

            // IO Data Bytes
            // 1プロセスあたりの入出力データ転送率（データ入出力要求の入力操作）
            // Win32_PerfRawData_PerfProc_Process.IODataBytesPersecから算出する
            // 速度(Byte/sec) ＝ 10000000 * (前回測定時からのIO Data Bytesの差) / (前回測定時からの時間の差(100ns単位))
            // 参照：http://msdn.microsoft.com/ja-jp/library/cc280121.aspx
            //      http://msdn.microsoft.com/ja-jp/library/ms406223(v=VS.85).aspx
            double ioDataBytes = 10000000 * ((1.0 * (IODataBytesPersec - lastData.IODataBytesPersec)) / (Timestamp - lastData.Timestamp));
            return ioDataBytes;
        }
    }
}
