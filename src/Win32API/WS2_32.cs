using System;
using System.Runtime.InteropServices;

namespace Win32API
{
	/// <summary>
	/// ws2_32.dllのWin32API用メソッドクラス
	/// </summary>
	public static class WS2_32
	{
		/// <summary>
		/// ドット表記のIPv4アドレス文字列を数値に変換する.
		/// </summary>
		/// <param name="cp">IPv4アドレス文字列</param>
		/// <returns>IPアドレス(ネットワークバイトオーダー)</returns>
		[DllImport("ws2_32.dll")]
		public static extern uint inet_addr(string cp);
	}
}
