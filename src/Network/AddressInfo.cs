using System;

namespace Network
{
	/// <summary>
	/// ネットワーク上で見つかった機器のアドレス情報
	/// </summary>
	public class AddressInfo
	{
		/// <summary>
		/// IPアドレス
		/// </summary>
		public IPAddressEx IPAddress { get; private set; }

		/// <summary>
		/// MACアドレス
		/// </summary>
		public MacAddress MacAddress { get; private set; }

		/// <summary>
		/// ホスト名
		/// </summary>
		public string HostName { get; private set; }

		/// <summary>
		/// ARPの結果からのコンストラクタ
		/// </summary>
		/// <param name="macAddress">MACアドレスのバイト配列</param>
		/// <param name="ipAddress">IPアドレス</param>
		/// <param name="hostName">ホスト名</param>
		public AddressInfo(byte[] macAddress, IPAddressEx ipAddress, string hostName)
		{
			this.MacAddress = new MacAddress(macAddress);
			this.IPAddress = ipAddress;
			this.HostName = hostName;
		}

		/// <summary>
		/// 文字列からのコンストラクタ
		/// </summary>
		/// <param name="macAddress">MACアドレス文字列</param>
		/// <param name="ipAddress">IPアドレス文字列</param>
		/// <param name="hostName">ホスト名</param>
		public AddressInfo(string macAddress, string ipAddress, string hostName)
		{
			this.MacAddress = new MacAddress(macAddress);
			this.IPAddress = new IPAddressEx(ipAddress);
			this.HostName = hostName;
		}

		/// <summary>
		/// IPアドレスとMACアドレスが等しいかどうかを判定する
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			AddressInfo other = obj as AddressInfo;
			if (other == null)
			{
				return false;
			}
			return this.IPAddress == other.IPAddress && this.MacAddress.Equals(other.MacAddress);
		}

		/// <summary>
		/// ハッシュ値を取得
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return this.IPAddress.GetHashCode() ^ this.MacAddress.ToUInt64().GetHashCode();
		}

		/// <summary>
		/// 監視対象のキー文字列。IPアドレスとMACアドレスの文字列だけから作る
		/// </summary>
		/// <returns>'IPアドレス MACアドレス'</returns>
		public override string ToString()
		{
			return string.Format("{0} {1}", this.IPAddress, this.MacAddress);
		}
	}
}
