/*
 * Builds a report of the latest log entry for every monitor of each given instance and shows it in
 * a Crystal Reports viewer. The constructor does all the work: it lays out the viewer, fills an
 * in-memory DataTable named Report with one row per monitor, and hands that table to a
 * ReportDocument that becomes the viewer's source. Nothing refreshes later, so newer data needs a
 * new form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;

namespace Network
{
	/// <summary>
	/// レポート画面。全監視対象の監視項目の最新ログを一覧で表示する
	/// </summary>
	public class FormReport : Form
	{
		private System.ComponentModel.IContainer components = null;

		private CrystalDecisions.Windows.Forms.CrystalReportViewer crystalReportViewer;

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
			this.crystalReportViewer = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
			this.SuspendLayout();
			// 
			// crystalReportViewer
			// 
			this.crystalReportViewer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.crystalReportViewer.Location = new System.Drawing.Point(0, 0);
			this.crystalReportViewer.Name = "crystalReportViewer";
			this.crystalReportViewer.Size = new System.Drawing.Size(984, 562);
			this.crystalReportViewer.TabIndex = 0;
			// 
			// FormReport
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(984, 562);
			this.Controls.Add(this.crystalReportViewer);
			this.Name = "FormReport";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "レポート";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="instanceList">レポートに出力する監視対象（出力順）</param>
		public FormReport(List<Instance> instanceList)
		{
			InitializeComponent();

			DataTable table = new DataTable("Report");
			table.Columns.Add("IPアドレス", typeof(string));
			table.Columns.Add("MACアドレス", typeof(string));
			table.Columns.Add("監視項目", typeof(string));
			table.Columns.Add("監視時刻", typeof(DateTime));
			table.Columns.Add("状態", typeof(string));
			table.Columns.Add("監視値", typeof(string));
			table.Columns.Add("コメント", typeof(string));

			// One row per instance and enabled monitor, in the order of the list.
			foreach (Instance instance in instanceList)
			{
				foreach (string monitorName in instance.GetMonitorNameList())
				{
					IMonitor monitor = instance.GetMonitor(monitorName);

					DateTime time;
					string status;
					string value;
					string comment;
					// GetLastLogData reports through its return value whether a last entry exists,
					// and its out values are used only when it returns true.
					if (instance.GetLastLogData(monitorName, out time, out status, out value, out comment))
					{
						// The value cell joins the value and the monitor's unit with a space, for
						// example 42.5 and % give "42.5 %".
						table.Rows.Add(instance.MachineName, instance.MacAddress, monitorName, time, status, string.Format("{0} {1}", value, monitor.UnitSymbol), comment);
					}
					else
					{
						// A monitor with no entry still gets a row: DBNull.Value leaves the typed
						// DateTime cell empty, and the null string cells are stored as empty too.
						table.Rows.Add(instance.MachineName, instance.MacAddress, monitorName, DBNull.Value, null, null, null);
					}
				}
			}

			ReportDocument reportDocument = new ReportDocument();
			reportDocument.SetDataSource(table);
			crystalReportViewer.ReportSource = reportDocument;
		}
	}
}
