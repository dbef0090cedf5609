/*
 * Shows one grid row per host found on the network and keeps one monitoring Instance per IP/MAC
 * pair. Load starts an ArpSender whose callback, OnChangeList, runs on the UI thread. The callback
 * adds or updates rows, then creates, subscribes and starts an Instance for each new pair, keyed
 * by AddressInfo.ToString(). After every polling pass each Instance reports through
 * ChangeMonitorStatus, which fills the error and monitor cells of the matching row. Clicking a
 * cell opens a log or settings dialog for that row's Instance. Closing the form stops the ARP
 * sender and every Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using Network.Properties;

namespace Network
{
	public class FormMap : Form
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Columns 0 to 3 hold IP, MAC, vendor and error code. From index 4 on, each column's
		/// HeaderText must equal an IMonitor's MonitorName, because ChangeMonitorStatus and the
		/// click handler both look monitors up by that text.
		/// </summary>
		private System.Windows.Forms.DataGridView dataGridViewInstance;

		/// <summary>
		/// アイコンイベント
		/// </summary>
		private System.Windows.Forms.NotifyIcon notifyIcon;

		private System.Windows.Forms.MenuStrip menuStripMain;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemReportOutput;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnIpAddress;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMacAddress;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVendor;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnLastError;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMonitorOs;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMonitorCpu;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMonitorMemory;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMonitorDisk;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMonitorDiskStress;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMonitorNetwork;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMonitorProcess;


		/// <summary>
		/// ARP送信
		/// </summary>
		private ArpSender _arpSender;

		/// <summary>
		/// 監視対象
		/// </summary>
		private Dictionary<string, Instance> _instanceMap;

		/// <summary>
		/// リスト操作同期
		/// </summary>
		private object _syncRoot;

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// 使用されているリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMap));
			this.dataGridViewInstance = new System.Windows.Forms.DataGridView();
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.menuStripMain = new System.Windows.Forms.MenuStrip();
			this.ToolStripMenuItemReportOutput = new System.Windows.Forms.ToolStripMenuItem();
			this.ColumnIpAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnMacAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnVendor = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnLastError = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnMonitorOs = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnMonitorCpu = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnMonitorMemory = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnMonitorDisk = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnMonitorDiskStress = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnMonitorNetwork = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnMonitorProcess = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewInstance)).BeginInit();
			this.menuStripMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// dataGridViewInstance
			// 
			this.dataGridViewInstance.AllowUserToAddRows = false;
			this.dataGridViewInstance.AllowUserToDeleteRows = false;
			this.dataGridViewInstance.AllowUserToResizeRows = false;
			this.dataGridViewInstance.CausesValidation = false;
			this.dataGridViewInstance.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewInstance.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnIpAddress,
            this.ColumnMacAddress,
            this.ColumnVendor,
            this.ColumnLastError,
            this.ColumnMonitorOs,
            this.ColumnMonitorCpu,
            this.ColumnMonitorMemory,
            this.ColumnMonitorDisk,
            this.ColumnMonitorDiskStress,
            this.ColumnMonitorNetwork,
            this.ColumnMonitorProcess});
			this.dataGridViewInstance.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridViewInstance.Location = new System.Drawing.Point(0, 26);
			this.dataGridViewInstance.MultiSelect = false;
			this.dataGridViewInstance.Name = "dataGridViewInstance";
			this.dataGridViewInstance.ReadOnly = true;
			this.dataGridViewInstance.RowHeadersVisible = false;
			this.dataGridViewInstance.RowTemplate.Height = 21;
			this.dataGridViewInstance.ShowCellErrors = false;
			this.dataGridViewInstance.ShowEditingIcon = false;
			this.dataGridViewInstance.ShowRowErrors = false;
			this.dataGridViewInstance.Size = new System.Drawing.Size(1008, 420);
			this.dataGridViewInstance.TabIndex = 0;
			this.dataGridViewInstance.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewInstance_CellClick);
			// 
			// notifyIcon
			// 
			this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
			this.notifyIcon.Text = "Idle Monitor 2";
			this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
			// 
			// menuStripMain
			// 
			this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemReportOutput});
			this.menuStripMain.Location = new System.Drawing.Point(0, 0);
			this.menuStripMain.Name = "menuStripMain";
			this.menuStripMain.ShowItemToolTips = true;
			this.menuStripMain.Size = new System.Drawing.Size(1008, 26);
			this.menuStripMain.TabIndex = 1;
			this.menuStripMain.Text = "menuStripMain";
			// 
			// ToolStripMenuItemReportOutput
			// 
			this.ToolStripMenuItemReportOutput.AutoToolTip = true;
			this.ToolStripMenuItemReportOutput.Image = global::Network.Properties.Resources.report;
			this.ToolStripMenuItemReportOutput.Name = "ToolStripMenuItemReportOutput";
			this.ToolStripMenuItemReportOutput.Size = new System.Drawing.Size(108, 22);
			this.ToolStripMenuItemReportOutput.Text = "レポート出力";
			this.ToolStripMenuItemReportOutput.Click += new System.EventHandler(this.ToolStripMenuItemReportOutput_Click);
			// 
			// ColumnIpAddress
			// 
			this.ColumnIpAddress.HeaderText = "IPアドレス";
			this.ColumnIpAddress.Name = "ColumnIpAddress";
			this.ColumnIpAddress.ReadOnly = true;
			// 
			// ColumnMacAddress
			// 
			this.ColumnMacAddress.HeaderText = "MACアドレス";
			this.ColumnMacAddress.Name = "ColumnMacAddress";
			this.ColumnMacAddress.ReadOnly = true;
			// 
			// ColumnVendor
			// 
			this.ColumnVendor.HeaderText = "NIC Vendor";
			this.ColumnVendor.Name = "ColumnVendor";
			this.ColumnVendor.ReadOnly = true;
			// 
			// ColumnLastError
			// 
			this.ColumnLastError.HeaderText = "エラーコード";
			this.ColumnLastError.Name = "ColumnLastError";
			this.ColumnLastError.ReadOnly = true;
			// 
			// ColumnMonitorOs
			// 
			this.ColumnMonitorOs.HeaderText = "Name";
			this.ColumnMonitorOs.Name = "ColumnMonitorOs";
			this.ColumnMonitorOs.ReadOnly = true;
			this.ColumnMonitorOs.ToolTipText = "コンピューター名";
			// 
			// ColumnMonitorCpu
			// 
			this.ColumnMonitorCpu.HeaderText = "CPU";
			this.ColumnMonitorCpu.Name = "ColumnMonitorCpu";
			this.ColumnMonitorCpu.ReadOnly = true;
			this.ColumnMonitorCpu.ToolTipText = "CPU使用率（平均値）";
			this.ColumnMonitorCpu.Width = 50;
			// 
			// ColumnMonitorMemory
			// 
			this.ColumnMonitorMemory.HeaderText = "Memory";
			this.ColumnMonitorMemory.Name = "ColumnMonitorMemory";
			this.ColumnMonitorMemory.ReadOnly = true;
			this.ColumnMonitorMemory.ToolTipText = "メモリー使用率（最悪値）";
			this.ColumnMonitorMemory.Width = 50;
			// 
			// ColumnMonitorDisk
			// 
			this.ColumnMonitorDisk.HeaderText = "Disk";
			this.ColumnMonitorDisk.Name = "ColumnMonitorDisk";
			this.ColumnMonitorDisk.ReadOnly = true;
			this.ColumnMonitorDisk.ToolTipText = "ディスク使用率（最悪値）";
			this.ColumnMonitorDisk.Width = 50;
			// 
			// ColumnMonitorDiskStress
			// 
			this.ColumnMonitorDiskStress.HeaderText = "Disk Stress";
			this.ColumnMonitorDiskStress.Name = "ColumnMonitorDiskStress";
			this.ColumnMonitorDiskStress.ReadOnly = true;
			this.ColumnMonitorDiskStress.ToolTipText = "ディスクアクセス率（最悪値）";
			this.ColumnMonitorDiskStress.Width = 50;
			// 
			// ColumnMonitorNetwork
			// 
			this.ColumnMonitorNetwork.HeaderText = "Network";
			this.ColumnMonitorNetwork.Name = "ColumnMonitorNetwork";
			this.ColumnMonitorNetwork.ReadOnly = true;
			this.ColumnMonitorNetwork.ToolTipText = "ネットワーク使用率（最悪値）";
			this.ColumnMonitorNetwork.Width = 50;
			// 
			// ColumnMonitorProcess
			// 
			this.ColumnMonitorProcess.HeaderText = "Process";
			this.ColumnMonitorProcess.Name = "ColumnMonitorProcess";
			this.ColumnMonitorProcess.ReadOnly = true;
			this.ColumnMonitorProcess.ToolTipText = "起動しているプロセス数";
			this.ColumnMonitorProcess.Width = 50;
			// 
			// FormMap
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1008, 446);
			this.Controls.Add(this.dataGridViewInstance);
			this.Controls.Add(this.menuStripMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStripMain;
			this.Name = "FormMap";
			this.Text = "Idle Monitor 2";
			this.Load += new System.EventHandler(this.FormMap_Load);
			this.SizeChanged += new System.EventHandler(this.FormMap_SizeChanged);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMap_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewInstance)).EndInit();
			this.menuStripMain.ResumeLayout(false);
			this.menuStripMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public FormMap()
		{
			// The designer setup comes first so the grid and menu exist before Load fires.
			InitializeComponent();

			// Keyed by AddressInfo.ToString(). Entries are added only in OnChangeList and never
			// removed, so each Instance runs until the form closes.
			_instanceMap = new Dictionary<string, Instance>();

			// Guards only the check-and-add in OnChangeList. The other readers of the map are UI
			// event handlers, which run on the same thread.
			_syncRoot = new object();
		}

		private void OnChangeList()
		{
			// Invoke blocks the ARP caller until the lambda has run on the UI thread, where the
			// grid may be touched. The lambda is cast to ArpSender.CallBack only to give it a
			// delegate type.
			this.Invoke((ArpSender.CallBack)(() =>
			{
				try
				{
					List<AddressInfo> addressInfoList = _arpSender.AddressInfoList;

					foreach (AddressInfo addressInfo in addressInfoList)
					{
						bool isChanged = false;
						
						foreach (DataGridViewRow row in dataGridViewInstance.Rows)
						{
							// A row matches only when both IP and MAC agree. A known IP that
							// appears with a new MAC gets a second row and a second Instance
							// instead of replacing the first.
							if (row.Cells.Count >= 3 &&
								row.Cells[0].Value != null &&
								row.Cells[1].Value != null &&
								addressInfo.IPAddress.ToString() == row.Cells[0].Value.ToString() &&
								addressInfo.MacAddress.ToString() == row.Cells[1].Value.ToString())
							{
								// NIC Vendor
								row.Cells[2].Value = addressInfo.MacAddress.VendorName;

								isChanged = true;
								break;
							}
						}

						// New rows fill only the first three cells. Error and monitor cells stay
						// empty until the Instance's first pass reports through
						// ChangeMonitorStatus.
						if (isChanged == false)
						{
							dataGridViewInstance.Rows.Add(new object[] {
									addressInfo.IPAddress,
									addressInfo.MacAddress.ToString(),
									addressInfo.MacAddress.VendorName});
						}

						lock(_syncRoot)
						{
							// Repeated addresses in later ARP lists find their key here, so each
							// IP/MAC pair gets one Instance.
							if (_instanceMap.ContainsKey(addressInfo.ToString()) == false)
							{
								Instance instance = new Instance(addressInfo);

								// Subscribing before Start means the first pass's ChangeStatus is
								// not missed.
								instance.ChangeStatus += new EventHandler(ChangeMonitorStatus);

								_instanceMap.Add(addressInfo.ToString(), instance);

								instance.Start();
							}
						}
					}
				}
				catch (System.Exception ex)
				{
					// An exception skips the remaining addresses of this callback and is only
					// logged.
					Logger.Logger.Error(ex.ToString());
				}
			}));
		}

		/// <summary>
		/// Raised by Instance.OnChangeStatus once at the end of each polling pass. MachineName is
		/// the IP string, so it is compared against column 0. It is raised on the Instance's thread
		/// and passed on to the UI thread with BeginInvoke, which does not wait, so FormMap_FormClosed
		/// can wait for the Instance's thread to end.
		/// </summary>
		private void ChangeMonitorStatus(object sender, EventArgs obj)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new EventHandler(ChangeMonitorStatus), sender, obj);
				return;
			}

			EventArgsInstance eventArgsInstance = obj as EventArgsInstance;
			// Any other EventArgs type is logged as fatal and ignored.
			if (eventArgsInstance == null)
			{
				Logger.Logger.Fatal("Error ChangeMonitorStatus Param 1");
				
				return;
			}

			Instance instance = eventArgsInstance.Instance;

			foreach(DataGridViewRow row in dataGridViewInstance.Rows)
			{
				// Rows are matched the same way OnChangeList matches them: the IP string in column
				// 0 and the MAC string in column 1.
				if (row.Cells.Count >= 4 &&
					row.Cells[0].Value != null &&
					row.Cells[1].Value != null &&
					instance.MachineName == row.Cells[0].Value.ToString() &&
					instance.MacAddress == row.Cells[1].Value.ToString())
				{
					// The code is shown as eight hex digits, so -1 becomes 0xFFFFFFFF and 0
					// becomes 0x00000000.
					row.Cells[3].Value = string.Format("0x{0:X08}", instance.LastErrorCode);
					row.Cells[3].ToolTipText = instance.LastErrorCause;

					foreach (DataGridViewColumn column in dataGridViewInstance.Columns)
					{
						// Columns below index 4 are address and error cells, so only monitor
						// columns are refreshed here.
						if (column.Index >= 4)
						{
							DateTime time;
							string status;
							string value;
							string comment;
							// A false return (no monitor with this header text, or no log entry
							// yet) leaves the cell grey and blank. Inside the true branch,
							// GetMonitor therefore cannot return null.
							if (instance.GetLastLogData(column.HeaderText, out time, out status, out value, out comment))
							{
								// Instance.Run logs "Success" for a good run and the error code as
								// a decimal string otherwise, so any other status counts as a
								// failure.
								if (status == "Success")
								{
									IMonitor monitor = instance.GetMonitor(column.HeaderText);

									// セル条件付き書式
									row.Cells[column.Index].Style.BackColor = Color.FromKnownColor(KnownColor.Window);

									double d;
									// Numeric values are rounded to two decimals using the current
									// culture, so "12.345" shows as 12.35 plus the unit.
									// Non-numeric text is shown as it is.
									if (double.TryParse(value, out d))
									{
										row.Cells[column.Index].Value = string.Format("{0:0.00} {1}", d, monitor.UnitSymbol);
									}
									else
									{
										row.Cells[column.Index].Value = string.Format("{0} {1}", value, monitor.UnitSymbol);
									}
									// The tooltip shows the raw, unrounded value along with the
									// time of the log entry.
									row.Cells[column.Index].ToolTipText = string.Format(
											"監視値　: {0} {1}\n" +
											"監視時刻: {2:MM/dd HH:mm:ss}\n" +
											"{3}",
											value,
											monitor.UnitSymbol,
											time,
											comment);
								}
								else
								{
									// セル条件付き書式
									row.Cells[column.Index].Style.BackColor = Color.Gray;
									row.Cells[column.Index].Value = "Failed";
									row.Cells[column.Index].ToolTipText = string.Format("{0}", comment);
								}
							}
							else
							{
								// セル条件付き書式
								row.Cells[column.Index].Style.BackColor = Color.Gray;
								row.Cells[column.Index].Value = "";
								row.Cells[column.Index].ToolTipText = null;
							}
						}
					}
					// Only the first matching row is updated.
					break;
				}
			}
		}

		/// <summary>
		/// Crystal Report サポート チェック
		/// </summary>
		/// <returns></returns>
		private bool IsSupportCrystalReport()
		{
			// Constructing a ReportDocument only checks that the Crystal Reports assembly loads.
			// If it cannot load, the exception surfaces at the call in FormMap_Load and is caught
			// there.
			new CrystalDecisions.CrystalReports.Engine.ReportDocument();

			return true;
		}
		private void FormMap_Load(object sender, EventArgs e)
		{
			try
			{
				ToolStripMenuItemReportOutput.Enabled = IsSupportCrystalReport();
			}
			catch
			{
				ToolStripMenuItemReportOutput.Enabled = false;
				ToolStripMenuItemReportOutput.ToolTipText = "レポート出力を行なうにはCrystal Reportsが必要です。";
			}
			
			// _arpSender is assigned before Start because OnChangeList reads
			// _arpSender.AddressInfoList as soon as the first callback arrives.
			_arpSender = new ArpSender(new ArpSender.CallBack(OnChangeList));
			_arpSender.Start();
		}

		private void FormMap_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Hiding first removes the window while each Instance finishes its current pass.
			this.Visible = false;

			_arpSender.Stop();

			// Every Instance is told to stop before any is waited on, so they wind down together
			// rather than one after another.
			foreach(KeyValuePair<string, Instance> pair in _instanceMap)
			{
				pair.Value.Stop();
			}

			foreach (KeyValuePair<string, Instance> pair in _instanceMap)
			{
				pair.Value.WaitForEnd();
			}

			Logger.Logger.EndToWaitForWrite();
		}

		private void dataGridViewInstance_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0 && dataGridViewInstance.RowCount >= e.RowIndex)
				return;

			DataGridViewRow row = dataGridViewInstance.Rows[e.RowIndex];

			// Cells 0 and 1 are filled for every row, since OnChangeList adds rows with IP and
			// MAC.
			string ipAddress = row.Cells[0].Value.ToString();
			string macAddress = row.Cells[1].Value.ToString();

			// Rebuilds the map key from the cell text. The lookup succeeds only if
			// AddressInfo.ToString() yields the same key for these strings as for the ARP-built
			// AddressInfo.
			AddressInfo addressInfo = new AddressInfo(macAddress, ipAddress, "");

			// Clicks on a row whose key is not in the map do nothing.
			if (_instanceMap.ContainsKey(addressInfo.ToString()) == false)
				return;

			Instance instance = _instanceMap[addressInfo.ToString()];

			// Each monitor column opens the log window for the monitor named by its header. Clicks
			// on the IP, MAC, vendor or error columns fall through to the settings dialog.
			if (e.ColumnIndex == ColumnMonitorOs.Index)
			{
				FormWatchLog formWatchLog = new FormWatchLog(instance.GetMonitor(ColumnMonitorOs.HeaderText));
				formWatchLog.ShowDialog();
				// A form shown with ShowDialog is hidden, not disposed, when it closes, so it is
				// disposed here.
				formWatchLog.Dispose();
			}
			else if (e.ColumnIndex == ColumnMonitorCpu.Index)
			{
				FormWatchLog formWatchLog = new FormWatchLog(instance.GetMonitor(ColumnMonitorCpu.HeaderText));
				formWatchLog.ShowDialog();
				formWatchLog.Dispose();
			}
			else if (e.ColumnIndex == ColumnMonitorMemory.Index)
			{
				FormWatchLog formWatchLog = new FormWatchLog(instance.GetMonitor(ColumnMonitorMemory.HeaderText));
				formWatchLog.ShowDialog();
				formWatchLog.Dispose();
			}
			else if (e.ColumnIndex == ColumnMonitorDisk.Index)
			{
				FormWatchLog formWatchLog = new FormWatchLog(instance.GetMonitor(ColumnMonitorDisk.HeaderText));
				formWatchLog.ShowDialog();
				formWatchLog.Dispose();
			}
			else if (e.ColumnIndex == ColumnMonitorDiskStress.Index)
			{
				FormWatchLog formWatchLog = new FormWatchLog(instance.GetMonitor(ColumnMonitorDiskStress.HeaderText));
				formWatchLog.ShowDialog();
				formWatchLog.Dispose();
			}
			else if (e.ColumnIndex == ColumnMonitorNetwork.Index)
			{
				FormWatchLog formWatchLog = new FormWatchLog(instance.GetMonitor(ColumnMonitorNetwork.HeaderText));
				formWatchLog.ShowDialog();
				formWatchLog.Dispose();
			}
			else if (e.ColumnIndex == ColumnMonitorProcess.Index)
			{
				FormWatchLog formWatchLog = new FormWatchLog(instance.GetMonitor(ColumnMonitorProcess.HeaderText));
				formWatchLog.ShowDialog();
				formWatchLog.Dispose();
			}
			else
			{
				FormSetting formSetting = new FormSetting();
				// The dialog receives the live Instance, the same object its worker thread reads
				// each pass.
				formSetting.Instance = instance;
				formSetting.ShowDialog();
				formSetting.Dispose();
			}
		}

		private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Acts only when minimized. Show must come before restoring WindowState because
			// FormMap_SizeChanged hid the form.
			if (WindowState == FormWindowState.Minimized)
			{
				Show();
				WindowState = FormWindowState.Normal;

				this.notifyIcon.Visible = false;
			}
		}

		private void FormMap_SizeChanged(object sender, EventArgs e)
		{
			if (WindowState == FormWindowState.Minimized)
			{
				// Minimizing moves the app to the tray: the window leaves the screen and taskbar,
				// and the tray icon stays until it is double-clicked.
				this.Hide();
				this.notifyIcon.Visible = true;
			}
		}

		private void ToolStripMenuItemReportOutput_Click(object sender, EventArgs e)
		{
			// Copies the map's values so they can be sorted without changing the map.
			List<Instance> instanceList = new List<Instance>();

			foreach (Instance instance in _instanceMap.Values)
			{
				instanceList.Add(instance);
			}

			// Sorts by IP address through Instance's IComparable implementation.
			instanceList.Sort();

			FormReport form = new FormReport(instanceList);
			form.ShowDialog();
			form.Dispose();
		}
	}
}
