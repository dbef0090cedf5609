using System;
using System.Windows.Forms;

namespace Network
{
	/// <summary>
	/// アプリケーションの開始点
	/// </summary>
	static class Program
	{
		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new FormMap());
		}
	}
}
