/*
 * Dialog that edits one instance's connection user, monitoring interval in minutes and log
 * retention in days. Assigning Instance copies the current settings into the controls. The OK
 * button's Click handler writes them back before the dialog closes with DialogResult.OK, while
 * Cancel closes without touching the instance. Instance must therefore be set before the dialog is
 * shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Network
{
	/// <summary>
	/// 監視設定画面。監視対象の接続ユーザー、監視間隔、ログ保存期間を設定する
	/// </summary>
	public class FormSetting : Form
	{
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.CheckBox checkBoxDefaultUser;
		private System.Windows.Forms.Label labelUser;
		private System.Windows.Forms.TextBox textBoxUser;
		private System.Windows.Forms.Label labelDomain;
		private System.Windows.Forms.TextBox textBoxDomain;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label labelMonitorInterval;
		private System.Windows.Forms.NumericUpDown numericUpDownMonitorInterval;
		private System.Windows.Forms.Label labelMonitorIntervalUnit;
		private System.Windows.Forms.Label labelLogPreservationPeriod;
		private System.Windows.Forms.NumericUpDown numericUpDownLogPreservationPeriod;
		private System.Windows.Forms.Label labelLogPreservationPeriodUnit;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// 設定対象
		/// </summary>
		private Instance _instance;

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
			this.checkBoxDefaultUser = new System.Windows.Forms.CheckBox();
			this.labelUser = new System.Windows.Forms.Label();
			this.textBoxUser = new System.Windows.Forms.TextBox();
			this.labelDomain = new System.Windows.Forms.Label();
			this.textBoxDomain = new System.Windows.Forms.TextBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.labelMonitorInterval = new System.Windows.Forms.Label();
			this.numericUpDownMonitorInterval = new System.Windows.Forms.NumericUpDown();
			this.labelMonitorIntervalUnit = new System.Windows.Forms.Label();
			this.labelLogPreservationPeriod = new System.Windows.Forms.Label();
			this.numericUpDownLogPreservationPeriod = new System.Windows.Forms.NumericUpDown();
			this.labelLogPreservationPeriodUnit = new System.Windows.Forms.Label();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMonitorInterval)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownLogPreservationPeriod)).BeginInit();
			this.SuspendLayout();
			// 
			// checkBoxDefaultUser
			// 
			this.checkBoxDefaultUser.AutoSize = true;
			this.checkBoxDefaultUser.Location = new System.Drawing.Point(14, 14);
			this.checkBoxDefaultUser.Name = "checkBoxDefaultUser";
			this.checkBoxDefaultUser.Size = new System.Drawing.Size(156, 16);
			this.checkBoxDefaultUser.TabIndex = 0;
			this.checkBoxDefaultUser.Text = "既定のユーザーで接続する";
			this.checkBoxDefaultUser.UseVisualStyleBackColor = true;
			// 
			// labelUser
			// 
			this.labelUser.AutoSize = true;
			this.labelUser.Location = new System.Drawing.Point(12, 44);
			this.labelUser.Name = "labelUser";
			this.labelUser.Size = new System.Drawing.Size(53, 12);
			this.labelUser.TabIndex = 1;
			this.labelUser.Text = "ユーザー名";
			// 
			// textBoxUser
			// 
			this.textBoxUser.Location = new System.Drawing.Point(120, 41);
			this.textBoxUser.Name = "textBoxUser";
			this.textBoxUser.Size = new System.Drawing.Size(180, 19);
			this.textBoxUser.TabIndex = 2;
			// 
			// labelDomain
			// 
			this.labelDomain.AutoSize = true;
			this.labelDomain.Location = new System.Drawing.Point(12, 72);
			this.labelDomain.Name = "labelDomain";
			this.labelDomain.Size = new System.Drawing.Size(41, 12);
			this.labelDomain.TabIndex = 3;
			this.labelDomain.Text = "ドメイン";
			// 
			// textBoxDomain
			// 
			this.textBoxDomain.Location = new System.Drawing.Point(120, 69);
			this.textBoxDomain.Name = "textBoxDomain";
			this.textBoxDomain.Size = new System.Drawing.Size(180, 19);
			this.textBoxDomain.TabIndex = 4;
			// 
			// labelPassword
			// 
			this.labelPassword.AutoSize = true;
			this.labelPassword.Location = new System.Drawing.Point(12, 100);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(52, 12);
			this.labelPassword.TabIndex = 5;
			this.labelPassword.Text = "パスワード";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(120, 97);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(180, 19);
			this.textBoxPassword.TabIndex = 6;
			// 
			// labelMonitorInterval
			// 
			this.labelMonitorInterval.AutoSize = true;
			this.labelMonitorInterval.Location = new System.Drawing.Point(12, 132);
			this.labelMonitorInterval.Name = "labelMonitorInterval";
			this.labelMonitorInterval.Size = new System.Drawing.Size(53, 12);
			this.labelMonitorInterval.TabIndex = 7;
			this.labelMonitorInterval.Text = "監視間隔";
			// 
			// numericUpDownMonitorInterval
			// 
			this.numericUpDownMonitorInterval.Location = new System.Drawing.Point(120, 129);
			this.numericUpDownMonitorInterval.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
			this.numericUpDownMonitorInterval.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownMonitorInterval.Name = "numericUpDownMonitorInterval";
			this.numericUpDownMonitorInterval.Size = new System.Drawing.Size(80, 19);
			this.numericUpDownMonitorInterval.TabIndex = 8;
			this.numericUpDownMonitorInterval.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// labelMonitorIntervalUnit
			// 
			this.labelMonitorIntervalUnit.AutoSize = true;
			this.labelMonitorIntervalUnit.Location = new System.Drawing.Point(206, 132);
			this.labelMonitorIntervalUnit.Name = "labelMonitorIntervalUnit";
			this.labelMonitorIntervalUnit.Size = new System.Drawing.Size(17, 12);
			this.labelMonitorIntervalUnit.TabIndex = 9;
			this.labelMonitorIntervalUnit.Text = "分";
			// 
			// labelLogPreservationPeriod
			// 
			this.labelLogPreservationPeriod.AutoSize = true;
			this.labelLogPreservationPeriod.Location = new System.Drawing.Point(12, 160);
			this.labelLogPreservationPeriod.Name = "labelLogPreservationPeriod";
			this.labelLogPreservationPeriod.Size = new System.Drawing.Size(77, 12);
			this.labelLogPreservationPeriod.TabIndex = 10;
			this.labelLogPreservationPeriod.Text = "ログ保存期間";
			// 
			// numericUpDownLogPreservationPeriod
			// 
			this.numericUpDownLogPreservationPeriod.Location = new System.Drawing.Point(120, 157);
			this.numericUpDownLogPreservationPeriod.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
			this.numericUpDownLogPreservationPeriod.Name = "numericUpDownLogPreservationPeriod";
			this.numericUpDownLogPreservationPeriod.Size = new System.Drawing.Size(80, 19);
			this.numericUpDownLogPreservationPeriod.TabIndex = 11;
			// 
			// labelLogPreservationPeriodUnit
			// 
			this.labelLogPreservationPeriodUnit.AutoSize = true;
			this.labelLogPreservationPeriodUnit.Location = new System.Drawing.Point(206, 160);
			this.labelLogPreservationPeriodUnit.Name = "labelLogPreservationPeriodUnit";
			this.labelLogPreservationPeriodUnit.Size = new System.Drawing.Size(125, 12);
			this.labelLogPreservationPeriodUnit.TabIndex = 12;
			this.labelLogPreservationPeriodUnit.Text = "日（0：削除しない）";
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(144, 194);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 13;
			this.buttonOk.Text = "OK";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(225, 194);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 14;
			this.buttonCancel.Text = "キャンセル";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// FormSetting
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(344, 231);
			this.Controls.Add(this.checkBoxDefaultUser);
			this.Controls.Add(this.labelUser);
			this.Controls.Add(this.textBoxUser);
			this.Controls.Add(this.labelDomain);
			this.Controls.Add(this.textBoxDomain);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.labelMonitorInterval);
			this.Controls.Add(this.numericUpDownMonitorInterval);
			this.Controls.Add(this.labelMonitorIntervalUnit);
			this.Controls.Add(this.labelLogPreservationPeriod);
			this.Controls.Add(this.numericUpDownLogPreservationPeriod);
			this.Controls.Add(this.labelLogPreservationPeriodUnit);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSetting";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "監視設定";
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMonitorInterval)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownLogPreservationPeriod)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FormSetting()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 設定対象。設定すると現在の設定値を画面に読み込む
		/// </summary>
		public Instance Instance
		{
			get
			{
				return _instance;
			}
			set
			{
				_instance = value;

				// Every line from here reads the assigned object, so Instance must not be set to
				// null.
				this.Text = string.Format("監視設定 - {0}", _instance.MachineName);
				checkBoxDefaultUser.Checked = _instance.DefaultUser;
				textBoxUser.Text = _instance.User;
				textBoxDomain.Text = _instance.Domain;
				textBoxPassword.Text = _instance.Password;
				// NumericUpDown rejects values outside its range, so the interval must lie between
				// 1 and int.MaxValue minutes; for example 30 seconds gives 0.5, which is below the
				// minimum of 1.
				numericUpDownMonitorInterval.Value = (decimal)_instance.MonitorInterval.TotalMinutes;
				// Retention ranges from 0 to int.MaxValue days, and the unit label tells the user
				// that 0 means no deletion.
				numericUpDownLogPreservationPeriod.Value = _instance.LogPreservationPeriod;
			}
		}

		/// <summary>
		/// 画面の設定値を監視対象に書き戻す。空欄はnullとする
		/// </summary>
		private void buttonOk_Click(object sender, EventArgs e)
		{
			_instance.DefaultUser = checkBoxDefaultUser.Checked;
			// Empty boxes become null, so a null user, which the box shows as empty text, goes
			// back to null.
			_instance.User = textBoxUser.Text.Length > 0 ? textBoxUser.Text : null;
			_instance.Domain = textBoxDomain.Text.Length > 0 ? textBoxDomain.Text : null;
			_instance.Password = textBoxPassword.Text.Length > 0 ? textBoxPassword.Text : null;
			// Minutes from the control become a TimeSpan, for example 5 gives 00:05:00, and the
			// int cast below drops any fraction of a day.
			_instance.MonitorInterval = TimeSpan.FromMinutes((double)numericUpDownMonitorInterval.Value);
			_instance.LogPreservationPeriod = (int)numericUpDownLogPreservationPeriod.Value;
		}
	}
}
