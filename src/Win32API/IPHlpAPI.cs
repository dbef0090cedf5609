using System;
using System.Runtime.InteropServices;

namespace Win32API
{
	/// <summary>
	/// iphlpapi.dllのWin32API用メソッドクラス
	/// </summary>
	public static class IPHlpAPI
	{
		/// <summary>
		/// ARP要求を送信し、送信先IPアドレスのMACアドレスを取得する.
		/// </summary>
		/// <param name="destIp">送信先IPアドレス(ネットワークバイトオーダー)</param>
		/// <param name="srcIp">送信元IPアドレス(ネットワークバイトオーダー)</param>
		/// <param name="macAddr">取得したMACアドレスの出力先</param>
		/// <param name="physicalAddrLen">出力先の長さ。取得したMACアドレスの長さが返る</param>
		/// <returns>0：正常終了</returns>
		[DllImport("iphlpapi.dll")]
		public static extern int SendARP(uint destIp, uint srcIp, byte[] macAddr, ref int physicalAddrLen);
	}
}
