/*
 * Monitors one host found by ARP, on a worker thread of its own. The constructor opens a DbAccess
 * on a file named after the MAC address, loads the settings saved there, and builds seven monitors
 * that share that database for their logs. Start launches Run, which runs a polling pass every
 * MonitorInterval. Each pass ensures a WMI connection to the host and the RemoteRegistry service,
 * then executes each enabled monitor, logs the result and raises ChangeStatus. Stop only clears a
 * flag, so WaitForEnd is what confirms the thread has finished.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.InteropServices;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Text;

namespace Network
{
	public class Instance : IComparable<Instance>
	{
		public AddressInfo AddressInfo { get; private set; }

		public string MachineName
		{
			get
			{
				// The IP address text serves as the WMI target and as the key for matching grid
				// rows.
				return this.AddressInfo.IPAddress.ToString();
			}
		}

		public string MacAddress
		{
			get
			{
				return this.AddressInfo.MacAddress.ToString();
			}
		}

		/// <summary>
		/// Volatile because these may be written on another thread while Run reads them on the
		/// worker thread each pass.
		/// </summary>
		public volatile string User = null;
		public volatile string Domain = null;
		private volatile string _password = null;
		/// <summary>
		/// 設定したときに暗号化した形も作る。~Instance は暗号処理を呼ばずにそれを書くだけにする
		/// </summary>
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
				// The encrypted copy uses DPAPI with CurrentUser scope, so only the same Windows
				// user can decrypt it. Setting null clears both copies.
				_protectedPassword = value == null ? null : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
			}
		}
		private string _protectedPassword = null;
		public volatile bool DefaultUser = true;

		/// <summary>
		/// The minimum gap between the starts of two polling passes. It is loaded in whole minutes,
		/// with a default of one minute.
		/// </summary>
		public TimeSpan MonitorInterval;

		private int _LogPreservationPeriod;
		public int LogPreservationPeriod
		{
			get
			{
				return _LogPreservationPeriod;
			}
			set
			{
				// The setter also pushes the new value to every monitor's log, so a change applies
				// to all of them at once.
				_LogPreservationPeriod = value;

				foreach (IMonitor monitor in _monitorList)
				{
					monitor.Log.LogPreservationPeriod = _LogPreservationPeriod;
				}
			}
		}

		/// <summary>
		/// Reset to 0 at the start of each pass. It then holds the last failure seen in that pass,
		/// from either the connection step or a monitor.
		/// </summary>
		public int LastErrorCode { get; private set; }

		public string LastErrorCause { get; private set; }

		private DbAccess _dbAccess;
		private WmiInformation _wmiInfo;

		/// <summary>
		/// Starts at DateTime.MinValue so the first pass runs as soon as the thread starts.
		/// </summary>
		private DateTime _lastDateTime;
		private List<IMonitor> _monitorList;

		private Thread _mainThread;
		/// <summary>
		/// Set true by Start before the thread starts and cleared by Stop. Run tests it once per
		/// loop.
		/// </summary>
		private bool _continueFlag;

		public event EventHandler ChangeStatus;

		public Instance(AddressInfo addressInfo)
		{
			this.AddressInfo = addressInfo;

			// The file is keyed by MAC only, so two Instances with the same MAC but different IPs
			// share one database file.
			string path = this.AddressInfo.MacAddress.ToString() + ".db";
			_dbAccess = new DbAccess(path);

			_wmiInfo = new WmiInformation();

			_lastDateTime = DateTime.MinValue;

			_monitorList = new List<IMonitor>();

			string value;
			// The tables must exist before the property reads below.
			_dbAccess.CreatePropertyTable();
			_dbAccess.CreateProcessDataTable();

			// Missing properties fall back to defaults: default user on, no credentials, a
			// one-minute interval and 366 days of log retention.
			this.DefaultUser = _dbAccess.TrySelectProperty("DefaultUser", out value) ? value == "True" : true;
			this.User = _dbAccess.TrySelectProperty("User", out value) ? value : null;
			this.Domain = _dbAccess.TrySelectProperty("Domain", out value) ? value : null;
			// Stored passwords go through Unprotect, which also accepts plain text.
			this.Password = _dbAccess.TrySelectProperty("Password", out value) ? Unprotect(value) : null;
			this.MonitorInterval = TimeSpan.FromMinutes(_dbAccess.TrySelectProperty("MonitorInterval", out value) ? int.Parse(value) : 1);
			_LogPreservationPeriod = _dbAccess.TrySelectProperty("LogPreservationPeriod", out value) ? int.Parse(value) : 366;

			// Run executes the monitors in this list order each pass. Their MonitorName values are
			// what FormMap's column headers must match.
			_monitorList.Add(new MonitorOsVersion(this.AddressInfo.IPAddress.ToString(), this.AddressInfo.MacAddress.ToString()));
			_monitorList.Add(new MonitorCpu(this.AddressInfo.IPAddress.ToString(), this.AddressInfo.MacAddress.ToString()));
			_monitorList.Add(new MonitorMemory(this.AddressInfo.IPAddress.ToString(), this.AddressInfo.MacAddress.ToString()));
			_monitorList.Add(new MonitorDiskStress(this.AddressInfo.IPAddress.ToString(), this.AddressInfo.MacAddress.ToString()));
			_monitorList.Add(new MonitorDisk(this.AddressInfo.IPAddress.ToString(), this.AddressInfo.MacAddress.ToString()));
			_monitorList.Add(new MonitorNetwork(this.AddressInfo.IPAddress.ToString(), this.AddressInfo.MacAddress.ToString()));
			_monitorList.Add(new MonitorProcess(this.AddressInfo.IPAddress.ToString(), this.AddressInfo.MacAddress.ToString()));

			foreach (IMonitor monitor in _monitorList)
			{
				// Every monitor starts enabled and logs into the shared database with the same
				// retention period.
				monitor.Enabled = true;
				monitor.Log.LogPreservationPeriod = _LogPreservationPeriod;
				monitor.Log.DBAccess = _dbAccess;
				monitor.Log.CreateTables();
			}
		}

		/// <summary>
		/// Settings are written back only when the finalizer runs, through a connection opened
		/// afresh because the shared one may already be finalized, and it is closed after the writes.
		/// </summary>
		~Instance()
		{
			_dbAccess = new DbAccess(this.MacAddress + ".db");
			_dbAccess.InsertProperty("DefaultUser", DefaultUser.ToString());
			_dbAccess.InsertProperty("User", User);
			_dbAccess.InsertProperty("Domain", Domain);
			// The password is stored encrypted for the current user (DPAPI), in the form made when it was set.
			_dbAccess.InsertProperty("Password", _protectedPassword);
			_dbAccess.InsertProperty("MonitorInterval", MonitorInterval.TotalMinutes.ToString());
			_dbAccess.InsertProperty("LogPreservationPeriod", _LogPreservationPeriod.ToString());

			_dbAccess.Close();
			Logger.Logger.Error("DBAccess.Close()");
		}

		/// <summary>
		/// 暗号化して保存したパスワードを復号する。暗号化していない以前のファイルの値はそのまま返す
		/// </summary>
		private static string Unprotect(string value)
		{
			try
			{
				return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
			}
			catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
			{
				// A Base64 or decryption failure means the stored value is plain text, so it is
				// returned unchanged. Other exceptions reach the constructor.
				return value;
			}
		}

		public void Start()
		{
			_mainThread = new Thread(Run);
			// The flag is set before the thread starts so Run's loop test cannot see false on its
			// first check.
			_continueFlag = true;
			_mainThread.Start();
		}

		public void Stop()
		{
			// Takes effect at Run's next loop test, so the thread may still finish a pass or a
			// one-second sleep.
			_continueFlag = false;
		}

		public void WaitForEnd()
		{
			// Polls every 10 ms until the thread has ended. Start must have run first, since
			// _mainThread is assigned only there.
			while (_mainThread.ThreadState != ThreadState.Stopped)
			{
				Thread.Sleep(10);
			}
		}

		public List<string> GetMonitorNameList()
		{
			List<string> monitorNameList = new List<string>();

			foreach (IMonitor monitor in _monitorList)
			{
				// Disabled monitors are left out.
				if (monitor.Enabled)
				{
					monitorNameList.Add(monitor.MonitorName);
				}
			}

			return monitorNameList;
		}

		public IMonitor GetMonitor(string monitorName)
		{
			foreach (IMonitor monitor in _monitorList)
			{
				// Returns the first monitor whose name equals monitorName exactly, or null when
				// none does.
				if (monitor.MonitorName == monitorName)
				{
					return monitor;
				}
			}

			return null;
		}

		public bool GetLastLogData(string monitorName, out DateTime dateTime, out string status, out string value, out string comment)
		{
			// Outputs are reset first so callers see defaults on a false return.
			dateTime = DateTime.MinValue;
			status = null;
			value = null;
			comment = null;

			IMonitor monitor = GetMonitor(monitorName);
			if (monitor == null)
			{
				return false;
			}

			// A null result means the monitor has no log entry yet.
			MonitorLogData monitorLogData = monitor.Log.GetLastLogData();
			if (monitorLogData == null)
			{
				return false;
			}

			dateTime = monitorLogData.Time;
			status = monitorLogData.Status;
			value = monitorLogData.Value;
			comment = monitorLogData.Comment;

			return true;
		}

		private void Run(object obj)
		{
			while (_continueFlag)
			{
				DateTime now = System.DateTime.Now;
				// Example: with a one-minute interval and a pass at 10:00:00, the loop sleeps in
				// one-second steps until 10:01:00. The short steps let Stop take effect within
				// about a second.
				if (_lastDateTime + MonitorInterval > now)
				{
					Thread.Sleep(1000);
					continue;
				}

				// The next interval counts from this pass's start, not its end.
				_lastDateTime = now;

				LastErrorCode = 0;
				LastErrorCause = "";

				try
				{
					// Reconnects when the host or credentials differ from those of the current
					// connection. It also reconnects whenever a non-default user is set or the
					// connection holds any credentials.
					if (MachineName != _wmiInfo.MachineName ||
						User != _wmiInfo.User ||
						Domain != _wmiInfo.Domain ||
						Password != _wmiInfo.Password ||
						DefaultUser != true ||
						_wmiInfo.User != null ||
						_wmiInfo.Domain != null ||
						_wmiInfo.Password != null)
					{
						Logger.Logger.Info("{0} : setting was changed", MachineName);
						_wmiInfo.Close();

						if (DefaultUser == true)
						{
							_wmiInfo.Connect(MachineName, null, null, null, "root\\CIMV2");
						}
						else
						{
							_wmiInfo.Connect(MachineName, User, Domain, Password, "root\\CIMV2");
						}
					}
					// A dropped connection is retried here.
					if (_wmiInfo.IsConnected == false)
					{
						Logger.Logger.Info("{0} : Reconnect", MachineName);
						_wmiInfo.ReConnect();
					}

					// Queries the RemoteRegistry service and starts it if its State is not
					// "Running".
					ManagementObjectCollection mngCollection = _wmiInfo.GetWmiManagement("Win32_Service", "Name = 'RemoteRegistry'");
					foreach (ManagementObject service in mngCollection)
					{
						if (service["State"].ToString() != "Running")
						{
							Logger.Logger.Info("{0} : start service RemoteRegistry", MachineName);
							service.InvokeMethod("StartService", new object[0]);
						}
					}
				}
				catch (COMException ex)
				{
					Logger.Logger.Error("{0} : {1} : {2}", MachineName, _wmiInfo.NamespaceName, ex.Message);
					// A connection error is recorded but does not skip the monitors below, which
					// each then succeed or fail on their own.
					LastErrorCode = ex.ErrorCode;
					LastErrorCause = ex.Message;
				}
				catch (Exception ex)
				{
					Logger.Logger.Error("{0} : {1} : {2}", MachineName, _wmiInfo.NamespaceName, ex.Message);
					LastErrorCode = -1;
					LastErrorCause = ex.Message;
					// Other exceptions get -1 unless the message holds an eight-digit hex code.
					// For example, "0x80070005" parses as -2147024891, because base-16
					// Convert.ToInt32 wraps values above 0x7FFFFFFF to negatives.
					Match matchErrorCode = new Regex(@"(0x[0-9a-fA-F]{8})").Match(ex.Message);
					if (matchErrorCode.Success)
					{
						LastErrorCode = Convert.ToInt32(matchErrorCode.Groups[1].Value, 16);
					}
				}

				foreach (IMonitor monitor in _monitorList)
				{
					try
					{
						if (monitor.Enabled == false)
						{
							continue;
						}

						string objectName = null;
						string value = null;
						string option = null;
						// objectName, value and option are null here, so SetParam runs whenever
						// the monitor reports any of them as non-null. The next check also runs it
						// whenever the monitor is not initialised.
						if (monitor.ObjectName != objectName ||
							monitor.Value != value ||
							monitor.Option != option)
						{
							Logger.Logger.Error("{0} : {1} : SetParam Reinitialized", MachineName, monitor.ToString());
							monitor.SetParam(_wmiInfo, objectName, value, option);
						}
						if (monitor.Initialised == false)
						{
							Logger.Logger.Error("{0} : {1} : SetParam", MachineName, monitor.ToString());
							monitor.SetParam(_wmiInfo, objectName, value, option);
						}

						string str;
						// A nonzero return logs the monitor's error code as a decimal status
						// string, with the monitor's own error cause.
						int ret = monitor.Execute(out str);
						if (ret != 0)
						{
							Logger.Logger.Error("{0} : {1} : {2}", MachineName, monitor.ToString(), monitor.ErrorCause);
							// Only the code is copied to LastErrorCode. LastErrorCause keeps
							// whatever value it already had in this pass.
							LastErrorCode = monitor.ErrorCode;
							monitor.Log.AddMonitorLog(System.DateTime.Now, monitor.ErrorCode.ToString(), str, monitor.ErrorCause);

							// reinitialize
							monitor.Reset();
						}
						else
						{
							Logger.Logger.Info("{0} : {1} : {2}", MachineName, monitor.ToString(), str);
							// A good run logs the status "Success", the value FormMap checks for.
							monitor.Log.AddMonitorLog(System.DateTime.Now, "Success", str, monitor.Comment);
						}
					}
					catch (COMException ex)
					{
						Logger.Logger.Error("{0} : {1} : {2}", MachineName, monitor.ToString(), ex.ToString());
						// An exception from one monitor goes into that monitor's log with an empty
						// value and does not stop the others.
						LastErrorCode = ex.ErrorCode;
						LastErrorCause = ex.Message;
						monitor.Log.AddMonitorLog(System.DateTime.Now, LastErrorCode.ToString(), "", LastErrorCause);
					}
					catch (Exception ex)
					{
						Logger.Logger.Error("{0} : {1} : {2}", MachineName, monitor.ToString(), ex.ToString());
						LastErrorCode = -1;
						LastErrorCause = ex.Message;
						// The same hex-code extraction as in the connection step is applied to
						// this monitor's exception message.
						Match matchErrorCode = new Regex(@"(0x[0-9a-fA-F]{8})").Match(ex.Message);
						if (matchErrorCode.Success)
						{
							LastErrorCode = Convert.ToInt32(matchErrorCode.Groups[1].Value, 16);
						}
						monitor.Log.AddMonitorLog(System.DateTime.Now, LastErrorCode.ToString(), "", LastErrorCause);
					}
				}

				// Raised on this worker thread after every pass, whether or not anything failed.
				OnChangeStatus(new EventArgsInstance(this));
			}
		}

		private void OnChangeStatus(EventArgsInstance arg)
		{
			// With no subscriber nothing is sent. FormMap subscribes before calling Start.
			if (ChangeStatus != null)
			{
				ChangeStatus(this, arg);
			}
		}

		int IComparable<Instance>.CompareTo(Instance other)
		{
			// Orders by IPAddress using that type's comparison operators. List.Sort in FormMap's
			// report handler relies on this.
			if (this.AddressInfo.IPAddress > other.AddressInfo.IPAddress)
			{
				return 1;
			}
			else if (this.AddressInfo.IPAddress < other.AddressInfo.IPAddress)
			{
				return -1;
			}
			// Equal addresses give 0.
			return 0;
		}
	}

	/// <summary>
	/// Carries the Instance that finished a pass to ChangeStatus handlers.
	/// </summary>
	class EventArgsInstance : EventArgs
	{
		public Instance Instance { get; private set; }

		public EventArgsInstance(Instance instance)
		{
			Instance = instance;
		}
	}
}
