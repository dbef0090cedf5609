using System;
using System.Collections.Generic;

namespace Network
{
	/// <summary>
	/// モニター管理クラス
	/// </summary>
	public class MonitorLog
	{
		/// <summary>
		/// モニタ種別
		/// </summary>
		public string MonitorType { get; private set; }
		/// <summary>
		/// ログ保存期間
		/// </summary>
		public int LogPreservationPeriod;

		public DbAccess DBAccess;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="monitorName">モニタ名文字列</param>
		public MonitorLog( string monitorName )
		{
			this.MonitorType          = monitorName ;
			// Default keep period, passed with each insert.
			this.LogPreservationPeriod = 366 ;
		}

		/// <summary>
		/// テーブルを作成する
		/// </summary>
		public void CreateTables()
		{
			// DBAccess is a public field and must be assigned before any of these methods run.
			DBAccess.CreateMonitorLogTable( MonitorType ) ;
		}

		/// <summary>
		/// ログを追加する
		/// </summary>
		/// <param name="dateTime">日時</param>
		/// <param name="value">値</param>
		public void AddMonitorLog( DateTime dateTime, string status, string value, string comment )
		{
			DBAccess.InsertMonitorLog( MonitorType, dateTime, status, value, comment, this.LogPreservationPeriod ) ;
		}

		/// <summary>
		/// 最新のログを取得する
		/// </summary>
		/// <returns></returns>
		public MonitorLogData GetLastLogData()
		{
			return( DBAccess.SelectLastMonitorLogData( this.MonitorType ) ) ;
		}

		/// <summary>
		/// ログを日時で取得する
		/// </summary>
		/// <param name="dateStart">開始日</param>
		/// <param name="dateEnd">終了日</param>
		/// <returns></returns>
		public List<MonitorLogData> GetLogDataList( DateTime dateStart, DateTime dateEnd )
		{
			return( DBAccess.SelectMonitorLogDataList( this.MonitorType, dateStart, dateEnd ) ) ;
		}
	}

	/// <summary>
	/// モニターログデータ
	/// </summary>
	public class MonitorLogData
	{
		/// <summary>
		/// 日時
		/// </summary>
		public DateTime	Time { get; private set ; }
		/// <summary>
		/// ステータス
		/// </summary>
		public string Status { get; private set ; }
		/// <summary>
		/// 値
		/// </summary>
		public string	Value { get; private set ; }
		/// <summary>
		/// コメント
		/// </summary>
		public string	Comment { get; private set ; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="dateTime">日時</param>
		/// <param name="value">値</param>
		public MonitorLogData( DateTime dateTime, string status, string value, string comment )
		{
			this.Time     = dateTime ;
			this.Status   = status ;
			this.Value    = value ;
			this.Comment  = comment ;
		}
	}
}
