/*
 * Collects a one-time description of the machine through WMI. The first Win32_OperatingSystem row
 * gives the computer name, OS caption, service pack, version and memory, and the first
 * Win32_Processor row gives the CPU name. The computer name is returned as the value, and
 * everything is laid out line by line in Comment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using Logger ;


namespace Network
{
	internal class MonitorOsVersion : IMonitor
	{

        public MonitorOsVersion(string machineName, string macAddress)
            : base(machineName, macAddress, "Name", "MonitorOsVersion", null)
		{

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
			this.ErrorCause = null ;
			value           = "" ;

			// データ取得
			List<Dictionary<string,object>> dicList = this._wmi.GetWmiInfoList( "Win32_OperatingSystem", null, new string[]{ "CSName", "Caption", "CSDVersion", "Version", "TotalVisibleMemorySize" } ) ;
			// With no OS row the method returns 4205, and the processor query is never made.
			if( dicList.Count <= 0 )
			{
				this.ErrorCause = "データの取得に失敗しました。" ;
				return( 4205 ) ;
			}

			Dictionary<string,object> dic ;
			string     machineName ;
			string     caption ;
			string     servicePack ;
			string     version ;
			UInt64     totalVisibleMemorySize ;

			dic   = dicList[ 0 ] ;
			machineName            = dic[ "CSName"                ].ToString() ;
			caption                = dic[ "Caption"               ].ToString() ;
			servicePack            = dic[ "CSDVersion"            ].ToString() ;
			version                = dic[ "Version"               ].ToString() ;
			totalVisibleMemorySize = (UInt64)dic[ "TotalVisibleMemorySize" ] ;

			// The memory figure is in kilobytes, so dividing by 1024 gives whole megabytes:
			// 16,706,600 KB becomes 16315 MB.
			totalVisibleMemorySize /= 1024;

			string cpu = "";

			dicList = this._wmi.GetWmiInfoList( "Win32_Processor", null, new string[]{ "Name" } );
			// If there is no processor row, the CPU line is left empty instead of the call
			// failing.
			if( dicList.Count > 0 )
			{
				cpu = dicList[0]["Name"].ToString();
			}

			value = machineName ;
			this.Comment = String.Format(
				"Name : {0}\nOS : {1}\nServicePack : {2}\nVersion : {3}\nCPU : {4}\nPhysicalMemory : {5} MB",
				machineName, caption, servicePack, version, cpu, totalVisibleMemorySize );

			return( 0 ) ;
		}
	}
}
