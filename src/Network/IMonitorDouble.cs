namespace Network
{
    /// <summary>
    /// 戻るが_valueはdouble幅の場合
    /// </summary>
    /// <seealso cref="IMonitor"/>
    public abstract class IMonitorDouble : IMonitor
    {
        /// <summary>
        /// 初期化・コンストラクタ
        /// </summary>
        /// <param name="machineName">計算機名前・ConsolePage関わる</param>
        /// <param name="macAddress">MACアドレス・ConsolePage関わる</param>
        /// <param name="monitorName">監視項目名前</param>
        /// <param name="monitorNameUnique">監視項目名前(ユニーク)・ユーザーコンフィグ読込みでの一意を区別</param>
        /// <param name="unitSymbol">監視項目の単位</param>
        public IMonitorDouble(string machineName, string macAddress, string monitorName, string monitorNameUnique, string unitSymbol)
            : base(machineName, macAddress, monitorName, monitorNameUnique, unitSymbol)
        {
        }

        /// <summary>
        /// double幅ので返るを重装
        /// </summary>
        /// <param name="value">検出中のValue</param>
        /// <returns></returns>
        public virtual int Execute(out double value)
        {
            string string_value;
            int result;

            // This dispatches to the string overload. A subclass that overrides both overloads
            // must not route each back into the other, or they would recurse forever.
            result = this.Execute(out string_value);
            // If parsing fails or the string is null, value becomes 0 and the call's result code
            // is still returned unchanged.
            double.TryParse(string_value, out value);

            return result;
        }
    }
}
