/*
 * Reports processor load from raw WMI counters, which give a usage figure only as the difference
 * between two samples. Each Execute call queries every Win32_PerfRawData_PerfOS_Processor instance
 * and matches each one by Name to the sample kept in _lastCpuInfoMap. It adds each instance's load
 * to Comment, returns the '_Total' load as the value, and stores the new sample for the next call.
 * If any instance has no earlier sample, it records one, waits 500 ms and runs again. SetParam
 * must run before Execute, since it sets _wmi and creates the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Management;
using System.Drawing;
using Logger ;


namespace Network
{
	/// <summary>
	/// CPUモニタクラス
	/// </summary>
	internal class MonitorCpu : IMonitorDouble
	{
		/// <summary>
		/// CPU情報取得用の構造体
		/// </summary>
		private class CpuInfo
		{
			/// <summary>
			/// プロセッサ名
			/// </summary>
			public string Name ;
			/// <summary>
			/// CPU使用率
			/// </summary>
			public ulong PercentProcessorTime ;
			/// <summary>
			/// タイムスタンプ
			/// </summary>
			public ulong Timestamp_Sys100NS ;

			public CpuInfo( string name, ulong percentProcessorTime, ulong timestamp_Sys100NS )
			{
				this.Name                   = name ;
				this.PercentProcessorTime   = percentProcessorTime ;
				this.Timestamp_Sys100NS     = timestamp_Sys100NS ;
			}
		}

		/// <summary>
		/// 前回のCPU情報マップ
		/// </summary>
		private Dictionary< string, CpuInfo >	_lastCpuInfoMap ;

		public MonitorCpu(string machineName, string macAddress)
            : base(machineName, macAddress, "CPU", "MonitorCpu", "%")
		{
			this.ImageColor  = Color.Red ;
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

			// 前回の取得値
			_lastCpuInfoMap = new Dictionary< string, CpuInfo >() ;

			return( 0 ) ;
		}

		public override int Execute( out string value )
		{
			// The text is the double's ToString, so it follows the current culture and carries no
			// unit.
			double valueDouble ;
			int errCode = Execute( out valueDouble ) ;
			value = valueDouble.ToString();
			return( errCode ) ;
		}


		public override int Execute( out double value )
		{
			bool needMoreGet   = false ;
			this.ErrorCause    = null ;
			value              = 0 ;
			this.Comment       = "";

			// データ取得
			List<Dictionary<string,object>> dicList = this._wmi.GetWmiInfoList( "Win32_PerfRawData_PerfOS_Processor", null, new string[]{ "Name", "PercentProcessorTime", "TimeStamp_Sys100NS" } ) ;
			// No rows means the query returned nothing, so 4205 is returned with ErrorCause set
			// and value left at 0.
			if( dicList.Count <= 0 )
			{
				this.ErrorCause = "データの取得に失敗しました。" ;
				return( 4205 ) ;
			}

			foreach( var dic in dicList )
			{
				string name                  = ( dic[ "Name"                  ] ) as string ;
				// The raw counters arrive boxed as ulong, and these casts unbox them.
				ulong  percentProcessorTime  = ( ulong )dic[ "PercentProcessorTime"  ] ;
				ulong  timestamp_Sys100NS    = ( ulong )dic[ "TimeStamp_Sys100NS"    ] ;
				// 前回分取得
				CpuInfo cpuInfo = null ;
				if( _lastCpuInfoMap.ContainsKey( name ) )
				{
					cpuInfo = _lastCpuInfoMap[ name ] ;
					if( name == "_Total" )
					{
						// The raw counter is treated as time not spent busy, so load = 100 × (1 −
						// Δcounter / Δtimestamp). A counter that rose by 8,000,000 while the
						// timestamp rose by 10,000,000 gives 20 percent.
						value = 100.0 * (1 - (1.0 * ( percentProcessorTime - cpuInfo.PercentProcessorTime ) / ( timestamp_Sys100NS - cpuInfo.Timestamp_Sys100NS ))) ;
					}
					this.Comment += string.Format( "\n{0} : {1} {2}", name, 100.0 * (1 - (1.0 * ( percentProcessorTime - cpuInfo.PercentProcessorTime ) / ( timestamp_Sys100NS - cpuInfo.Timestamp_Sys100NS ))), UnitSymbol ) ;
					// The stored sample is overwritten in place, so the next call measures only
					// the interval since this one.
					cpuInfo.PercentProcessorTime  = percentProcessorTime ;
					cpuInfo.Timestamp_Sys100NS    = timestamp_Sys100NS ;
				}
				else
				{
					// An instance first seen here has no difference to report yet, so it adds no
					// line to Comment in this pass and forces the re-run below.
					this._lastCpuInfoMap.Add( name, new CpuInfo( name, percentProcessorTime, timestamp_Sys100NS ) ) ;
					needMoreGet = true ;
				}
			}
			// 1回目の取得の場合は、500msかけてもう一度取得する(前回値を作る為)
			if( needMoreGet )
			{
				Thread.Sleep( 500 ) ;
				// The re-run resets value and Comment at its start, so only the second pass's
				// output is returned.
				return( Execute( out value ) ) ;
			}
			return( 0 ) ;
		}
	}
}
