/*
 * Samples every process through the raw Win32_PerfRawData_PerfProc_Process counters and writes
 * each row to the database inside a single transaction. Comment gets a fixed-width table with CPU,
 * memory and I/O for each process. Rows are keyed by process name plus PID, and each row is paired
 * with the previous call's row for the same key, so rates can be taken from two samples. After a
 * pass, the map holds exactly the rows from that pass, so processes that have ended drop out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Drawing;
using Logger ;


namespace Network
{
	/// <summary>
	/// プロセスモニタクラス。
	/// </summary>
	internal class MonitorProcess : IMonitorDouble
	{
		/// <summary>
		/// Name and PID together identify a sample, so a PID reused by another program gets its own
		/// key and starts without history. The hash XORs both parts, and equality requires both to
		/// match.
		/// </summary>
		private class ProcessDataKey : IComparable<ProcessDataKey>, IEquatable<ProcessDataKey>
		{
			public ProcessDataKey()
			{
				Name = null;
				PID  = 0;
			}
			public ProcessDataKey( string name, uint pid )
			{
				Name = name;
				PID  = pid;
			}
			public override int GetHashCode()
			{
				return( Name.GetHashCode() ^ PID.GetHashCode() );
			}
			public bool Equals( ProcessDataKey other )
			{
				return( (Name == other.Name) && (PID == other.PID) );
			}
			int IComparable<ProcessDataKey>.CompareTo( ProcessDataKey other )
			{
				if( this.Name.CompareTo( other.Name ) > 0 )
				{
					return( 1 );
				}
				if( this.Name.CompareTo( other.Name ) < 0 )
				{
					return( -1 );
				}
				if( this.PID > other.PID )
				{
					return( 1 );
				}
				if( this.PID < other.PID )
				{
					return( -1 );
				}
				return( 0 );
			}
			public string Name ;
			public uint   PID ;
		}

		/// <summary>
		/// 前回のパフォーマンスデータ、キーは 'プロセス名\tPID'
		/// </summary>
		private Dictionary<ProcessDataKey, ProcessData> _processDataMap ;

		public MonitorProcess( string machineName, string macAddress )
			: base( machineName, macAddress, "Process", "MonitorProcess", "個" )
		{
			this.ImageColor   = Color.Indigo ;
			this._processDataMap = new Dictionary<ProcessDataKey, ProcessData>() ;
		}

		public override int SetParam( WmiInformation wmi, string objectName, string value, string option )
		{
			Initialised   = true ;
			ErrorCause    = null ;
			Comment       = null ;
			ObjectName    = objectName ;
			Value         = value ;
			Option        = option ;

			_wmi          = wmi ;

			return( 0 ) ;
		}

		public override int Execute( out string value )
		{
			double valueDouble ;
			int errCode = Execute( out valueDouble ) ;
			value = valueDouble.ToString();
			return( errCode ) ;
		}


		public override int Execute( out double value )
		{
			this.ErrorCause = null ;
			value           = 0 ;

			// A null collection means the query failed, so 4205 is returned before any transaction
			// starts.
			ManagementObjectCollection objectCollection = this._wmi.GetWmiManagement( "Win32_PerfRawData_PerfProc_Process", null ) ;
			if( objectCollection == null )
			{
				ErrorCause = "データの取得に失敗しました。" ;
				return( 4205 ) ;
			}
			DateTime dateTime = DateTime.Now;
			// Columns are left-aligned with widths 32, 8, 8 and 8, and each process below adds one
			// line in the same layout.
			this.Comment = String.Format("{0,-32} {1,-8} {2,-8} {3,-8}", "ProcessName", "CPU", "Memory", "I/O");

			//データ読込
			try
			{
				//トランザクション開始
				Log.DBAccess.TransactionBegin();

				var newProcessDataMap = new Dictionary<ProcessDataKey, ProcessData>();
				foreach (ManagementObject obj in objectCollection)
				{
					//プロパティ取得
					var name              = obj["Name"] as string;       //プロセス名
					// Each counter is read through ToString and then parsed, so a property that
					// cannot be read or parsed throws and rolls back the whole pass.
					var iDProcess         =    uint.Parse(obj[ "IDProcess"          ].ToString());    //プロセスID
					var percentProcessTime=   ulong.Parse(obj[ "PercentProcessorTime"].ToString());   //CPU使用率
					var workingSet        =   ulong.Parse(obj[ "WorkingSet"         ].ToString());    //作業セット
					var ioDataBytesPersec =   ulong.Parse(obj[ "IODataBytesPersec"   ].ToString());    //I/Oデータバイト数
					var timeStampSys100ns =   ulong.Parse(obj[ "Timestamp_Sys100NS"  ].ToString());    //Timestamp_Sys100NS

					var key = new ProcessDataKey(name, iDProcess);

					//データ作成
					var processData = new ProcessData(dateTime, name, iDProcess, percentProcessTime, workingSet, ioDataBytesPersec, timeStampSys100ns);
					ProcessData lastProcessData = null;
					// A key that was not seen on the previous call leaves lastProcessData null.
					// Whenever a helper below returns no value, its column shows (N/A).
					if (_processDataMap.ContainsKey(key))
					{
						lastProcessData = _processDataMap[key];
					}

					//次回用に今回のデータを保存しておく
					newProcessDataMap.Add(key, processData);

					// Every row is written to the database, including '_Total', even though
					// '_Total' is left out of Comment.
					Log.DBAccess.InsertProcessData(processData);

					//_Totalは表示しない
					if (!name.Equals("_Total"))
					{
						// The returned value is the number of rows other than _Total.
						value++;

						//値取得
						var cpuTime = processData.GetPercentProcessor(lastProcessData);
						var ioTime = processData.GetIODataBytes(lastProcessData);

						this.Comment += String.Format("\n{0,-32} {1,-8} {2,-8} {3,-8}",
						                              processData.Name,
						                              cpuTime.HasValue ? String.Format("{0:0.00} %", cpuTime) : "(N/A)",
						                              String.Format("{0:0.00} MB", processData.WorkingSet / 1024/ 1024),
						                              ioTime.HasValue ? String.Format("{0:0.00} KB", ioTime / 1024) : "(N/A)"
							);
					}
				}

				//古いデータを消して入れ替える
				this._processDataMap.Clear();
				// The previous samples are replaced before the commit, so an exception raised
				// before this point leaves them in place for the next call.
				this._processDataMap = newProcessDataMap ;

				//データベースコミット
				Log.DBAccess.TransactionCommit ();
			}
			catch
			{
				// Any failure undoes this pass's inserts and is rethrown to the caller.
				Log.DBAccess.TransactionRollback();
				throw;
			}

			return( 0 ) ;
		}
	}
}
