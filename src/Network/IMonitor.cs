namespace Network
{
    using System.Drawing;

    /// <summary>
    /// Monitorの基底クラス
    /// </summary>
    public abstract class IMonitor
    {
        /// <summary>
        /// Set by a subclass's SetParam. Execute in the shown monitors reads it without a null
        /// check, so SetParam must run before Execute.
        /// </summary>
        protected WmiInformation _wmi;
        /// <summary>
        /// 引数、環境初期化
        /// </summary>
        /// <param name="wmi"></param>
        /// <param name="objectName"></param>
        /// <param name="value">objectName - instanceを対応したvalue内容必要；valueが無しの場合はnull</param>
        /// <param name="option"></param>
        /// <returns>0：正常終了</returns>
        public abstract int SetParam(WmiInformation wmi, string objectName, string value, string option);

        /// <summary>
        /// 検出
        /// </summary>
        /// <param name="value">検出中のValue</param>
        /// <returns>0：正常終了</returns>
        public abstract int Execute(out string value);

        /// <summary>
        /// 有効・無効
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// ログ
        /// </summary>
        public MonitorLog Log { get; protected set; }

        /// <summary>
        /// default monitor名前
        /// </summary>
        public string MonitorName { get; protected set; }

        /// <summary>
        /// monitor名前；default名前との違いがあるなら、定義必要
        /// <seealso cref="IMonitor.MonitorName"/>
        /// </summary>
        public string MonitorNameUnique { get; protected set; }

        /// <summary>
        /// 単位
        /// </summary>
        public string UnitSymbol { get; protected set; }

        /// <summary>
        /// パラメータ初期化完了
        /// </summary>
        public bool Initialised { get; protected set; }

        /// <summary>
        /// error code
        /// </summary>
        public int ErrorCode { get; protected set; }

        /// <summary>
        /// error cause
        /// </summary>
        public string ErrorCause { get; protected set; }

        /// <summary>
        /// コメント
        /// </summary>
        public string Comment { get; protected set; }

        /// <summary>
        /// object名前
        /// </summary>
        public string ObjectName { get; protected set; }

        /// <summary>
        /// valueを取得の名前
        /// </summary>
        public string Value { get; protected set; }

        /// <summary>
        /// オプション
        /// </summary>
        public string Option { get; protected set; }

        /// <summary>
        /// 色
        /// </summary>
        public Color ImageColor { get; protected set; }

        /// <summary>
        /// 初期化・コンストラクタ
        /// </summary>
        /// <param name="machineName">計算機名前・ConsolePage関わる</param>
        /// <param name="macAddress">MACアドレス・ConsolePage関わる</param>
        /// <param name="monitorName">監視項目名前</param>
        /// <param name="monitorNameUnique">監視項目名前(ユニーク)・ユーザーコンフィグ読込みでの一意を区別</param>
        /// <param name="unitSymbol">監視項目の単位</param>
        public IMonitor(string machineName, string macAddress, string monitorName, string monitorNameUnique, string unitSymbol)
        {
            // The log is keyed by the unique name, so two instances of one monitor type keep
            // separate logs.
            Log = new MonitorLog(monitorNameUnique);
            MonitorName = monitorName;
            MonitorNameUnique = monitorNameUnique;
            UnitSymbol = unitSymbol;

            // Every monitor starts uninitialised with no error and no collected data; SetParam
            // fills these in.
            Initialised = false;
            ErrorCode = 0;
            ErrorCause = null;
            Comment = null;
            ObjectName = null;
            Value = null;
            Option = null;
            // Black is the default; subclasses override it in their own constructor.
            ImageColor = Color.Black;
        }

        /// <summary>
        /// 再起動
        /// </summary>
        /// <returns></returns>
        public virtual int Reset()
        {
            // This only clears the flag. Subclass state such as sampling history stays until the
            // next SetParam.
            Initialised = false;
            return 0;
        }
    }
}
