/*
 * Shows one monitor's log entries between two chosen times in a read-only grid. Either picker's
 * ValueChanged event calls LoadLog, which clears the grid and reloads it from the monitor's Log
 * for the current range. The constructor seeds the range with the last 24 hours, and setting the
 * pickers itself triggers those loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Network
{
	/// <summary>
	/// 監視ログ画面。監視項目のログを期間を指定して表示する
	/// </summary>
	public class FormWatchLog : Form
	{
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Panel panelPeriod;
		private System.Windows.Forms.Label labelPeriod;
		private System.Windows.Forms.DateTimePicker dateTimePickerStart;
		private System.Windows.Forms.Label labelTo;
		private System.Windows.Forms.DateTimePicker dateTimePickerEnd;
		private System.Windows.Forms.DataGridView dataGridViewLog;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnTime;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnStatus;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnValue;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnComment;

		/// <summary>
		/// 表示する監視項目
		/// </summary>
		private IMonitor _monitor;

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
			this.panelPeriod = new System.Windows.Forms.Panel();
			this.labelPeriod = new System.Windows.Forms.Label();
			this.dateTimePickerStart = new System.Windows.Forms.DateTimePicker();
			this.labelTo = new System.Windows.Forms.Label();
			this.dateTimePickerEnd = new System.Windows.Forms.DateTimePicker();
			this.dataGridViewLog = new System.Windows.Forms.DataGridView();
			this.ColumnTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnComment = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.panelPeriod.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewLog)).BeginInit();
			this.SuspendLayout();
			// 
			// panelPeriod
			// 
			this.panelPeriod.Controls.Add(this.labelPeriod);
			this.panelPeriod.Controls.Add(this.dateTimePickerStart);
			this.panelPeriod.Controls.Add(this.labelTo);
			this.panelPeriod.Controls.Add(this.dateTimePickerEnd);
			this.panelPeriod.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelPeriod.Location = new System.Drawing.Point(0, 0);
			this.panelPeriod.Name = "panelPeriod";
			this.panelPeriod.Size = new System.Drawing.Size(784, 36);
			this.panelPeriod.TabIndex = 0;
			// 
			// labelPeriod
			// 
			this.labelPeriod.AutoSize = true;
			this.labelPeriod.Location = new System.Drawing.Point(12, 12);
			this.labelPeriod.Name = "labelPeriod";
			this.labelPeriod.Size = new System.Drawing.Size(29, 12);
			this.labelPeriod.TabIndex = 0;
			this.labelPeriod.Text = "期間";
			// 
			// dateTimePickerStart
			// 
			this.dateTimePickerStart.CustomFormat = "yyyy/MM/dd HH:mm";
			this.dateTimePickerStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTimePickerStart.Location = new System.Drawing.Point(56, 8);
			this.dateTimePickerStart.Name = "dateTimePickerStart";
			this.dateTimePickerStart.Size = new System.Drawing.Size(140, 19);
			this.dateTimePickerStart.TabIndex = 1;
			this.dateTimePickerStart.ValueChanged += new System.EventHandler(this.dateTimePicker_ValueChanged);
			// 
			// labelTo
			// 
			this.labelTo.AutoSize = true;
			this.labelTo.Location = new System.Drawing.Point(204, 12);
			this.labelTo.Name = "labelTo";
			this.labelTo.Size = new System.Drawing.Size(17, 12);
			this.labelTo.TabIndex = 2;
			this.labelTo.Text = "～";
			// 
			// dateTimePickerEnd
			// 
			this.dateTimePickerEnd.CustomFormat = "yyyy/MM/dd HH:mm";
			this.dateTimePickerEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTimePickerEnd.Location = new System.Drawing.Point(228, 8);
			this.dateTimePickerEnd.Name = "dateTimePickerEnd";
			this.dateTimePickerEnd.Size = new System.Drawing.Size(140, 19);
			this.dateTimePickerEnd.TabIndex = 3;
			this.dateTimePickerEnd.ValueChanged += new System.EventHandler(this.dateTimePicker_ValueChanged);
			// 
			// dataGridViewLog
			// 
			this.dataGridViewLog.AllowUserToAddRows = false;
			this.dataGridViewLog.AllowUserToDeleteRows = false;
			this.dataGridViewLog.AllowUserToResizeRows = false;
			this.dataGridViewLog.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewLog.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnTime,
            this.ColumnStatus,
            this.ColumnValue,
            this.ColumnComment});
			this.dataGridViewLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridViewLog.Location = new System.Drawing.Point(0, 36);
			this.dataGridViewLog.MultiSelect = false;
			this.dataGridViewLog.Name = "dataGridViewLog";
			this.dataGridViewLog.ReadOnly = true;
			this.dataGridViewLog.RowHeadersVisible = false;
			this.dataGridViewLog.RowTemplate.Height = 21;
			this.dataGridViewLog.Size = new System.Drawing.Size(784, 386);
			this.dataGridViewLog.TabIndex = 4;
			// 
			// ColumnTime
			// 
			this.ColumnTime.HeaderText = "監視時刻";
			this.ColumnTime.Name = "ColumnTime";
			this.ColumnTime.ReadOnly = true;
			this.ColumnTime.Width = 130;
			// 
			// ColumnStatus
			// 
			this.ColumnStatus.HeaderText = "状態";
			this.ColumnStatus.Name = "ColumnStatus";
			this.ColumnStatus.ReadOnly = true;
			this.ColumnStatus.Width = 80;
			// 
			// ColumnValue
			// 
			this.ColumnValue.HeaderText = "監視値";
			this.ColumnValue.Name = "ColumnValue";
			this.ColumnValue.ReadOnly = true;
			this.ColumnValue.Width = 150;
			// 
			// ColumnComment
			// 
			this.ColumnComment.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.ColumnComment.HeaderText = "コメント";
			this.ColumnComment.Name = "ColumnComment";
			this.ColumnComment.ReadOnly = true;
			// 
			// FormWatchLog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 422);
			this.Controls.Add(this.dataGridViewLog);
			this.Controls.Add(this.panelPeriod);
			this.Name = "FormWatchLog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "監視ログ";
			this.panelPeriod.ResumeLayout(false);
			this.panelPeriod.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewLog)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="monitor">ログを表示する監視項目</param>
		public FormWatchLog(IMonitor monitor)
		{
			InitializeComponent();

			// This is set before the pickers below because their ValueChanged handler reads this
			// field through LoadLog.
			_monitor = monitor;

			this.Text = string.Format("監視ログ - {0}", _monitor.MonitorName);

			// 初期表示は24時間前から現在まで
			DateTime now = DateTime.Now;
			// Both ends come from the same now, so the range is exactly 24 hours; the end is set
			// first, and each changed value reloads the grid.
			dateTimePickerEnd.Value = now;
			dateTimePickerStart.Value = now.AddHours(-24);
		}

		/// <summary>
		/// 期間のログを読み込み直す
		/// </summary>
		private void LoadLog()
		{
			// Without clearing, each range change would append new rows below the previous ones.
			dataGridViewLog.Rows.Clear();

			// DbAccess returns the rows newest first.
			List<MonitorLogData> logDataList = _monitor.Log.GetLogDataList(dateTimePickerStart.Value, dateTimePickerEnd.Value);
			foreach (MonitorLogData logData in logDataList)
			{
				// Times show seconds even though the pickers show minutes, and leading newlines
				// are trimmed so that a comment built from newline-prefixed lines does not open
				// with a blank line.
				dataGridViewLog.Rows.Add(new object[] {
						logData.Time.ToString("yyyy/MM/dd HH:mm:ss"),
						logData.Status,
						string.Format("{0} {1}", logData.Value, _monitor.UnitSymbol),
						logData.Comment.TrimStart('\n')});
			}
		}

		private void dateTimePicker_ValueChanged(object sender, EventArgs e)
		{
			LoadLog();
		}
	}
}
