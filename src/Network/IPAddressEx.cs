/*
 * Wraps hardware and IP addresses as values that can be ordered, compared and hashed. MacAddress
 * holds six bytes, taken from an array or from hex text, and orders them byte by byte from the
 * first. On construction it fills VendorId and VendorName from a cache shared by all instances;
 * when the cache misses, it fills it with a synchronous web lookup of the first three bytes.
 * IPAddressEx derives from IPAddress and adds ordering, increment and bitwise operators that work
 * on the raw bytes, so IPv4 and IPv6 ranges and masks are handled by one code path. Its Equals
 * defers to IPAddress, while ==, != and ordering use a byte-by-byte comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

namespace Network
{
	/// <summary>
	/// MACアドレスを操作するためのクラス
	/// </summary>
	public class MacAddress : IComparable<MacAddress>, IEquatable<MacAddress>, IEqualityComparer<MacAddress>
	{
		/// <summary>
		/// MACアドレスのバイト配列。変更しないこと。
		/// </summary>
		public byte[]	AddressBytes { get; private set ; }
		/// <summary>
		/// ベンダーID、以下のような形式。'xx-xx-xx'
		/// </summary>
		public string 	VendorId { get; private set ; }
		/// <summary>
		/// ベンダー名
		/// </summary>
		public string	VendorName { get; private set ; }

		/// <summary>
		/// ベンダーリスト。ベンダーID->ベンダー名
		/// </summary>
		static private Dictionary< string, string > _vendorMap = new Dictionary< string, string >() ;
		/// <summary>
		/// Guards _vendorMap, which every MacAddress instance reads and writes. The lock is held
		/// only around map access and never across the web lookup, so two instances with the same
		/// unseen prefix can both run a lookup. The ContainsKey checks before each Add keep the
		/// second one from throwing on the duplicate key.
		/// </summary>
		static private object _syncRoot = new object();

		/// <summary>
		/// バイト配列指定のコンストラクタ
		/// </summary>
		/// <param name="addressBytes">バイト配列</param>
		public MacAddress( byte[] addressBytes )
		{
			// The caller's array is stored by reference and not copied, so changing it afterwards
			// changes this address and every comparison made with it.
			this.AddressBytes = addressBytes ;

			this.VendorId      = null ;
			this.VendorName    = null ;

			bool getVendor = false ;
			// A cached prefix is used as it is, even one cached with a null name after a failed
			// lookup. Only a prefix never seen before triggers the lookup below, and that lookup
			// runs outside the lock.
			lock( _syncRoot )
			{
				if( _vendorMap.ContainsKey( GetVendorId() ) == false )
				{
					getVendor = true ;
				}
				else
				{
					// Here VendorId is the 'XX-XX-XX' form from GetVendorId. After a fresh lookup
					// it instead holds whatever the search page's first group captured.
					this.VendorId      = GetVendorId() ;
					this.VendorName    = _vendorMap[ this.VendorId ] ;
				}
			}
			if( getVendor )
			{
				// The lookup runs synchronously, so constructing an address with an unseen prefix
				// waits for the whole network round trip. The argument is ignored.
				GetMacVendor( null ) ;
			}
		}

		/// <summary>
		/// 文字列指定のコンストラクタ
		/// </summary>
		/// <param name="address">文字列。正規表現で[0-9A-Fa-f]{2}([-:]?[0-9A-Fa-f]{2}){5}</param>
		public MacAddress( string address )
		{
			// The pattern is not anchored, so it takes the first run of twelve hex digits anywhere
			// in the text. Each pair may be split by ':' or '-', and the separators may be mixed:
			// 'MAC=00:1a-2B3C:4d:5E' yields the bytes 00 1A 2B 3C 4D 5E.
			var regex = new Regex( @"([0-9A-Fa-f]{2})[:-]?([0-9A-Fa-f]{2})[:-]?([0-9A-Fa-f]{2})[:-]?([0-9A-Fa-f]{2})[:-]?([0-9A-Fa-f]{2})[:-]?([0-9A-Fa-f]{2})" ) ;
			var match = regex.Match( address );
			if( match.Success == false )
			{
				// Text that contains no such run throws a FormatException with no message.
				throw new FormatException() ;
			}
			// Each captured pair is parsed as base 16, so upper-case and lower-case digits give
			// the same byte.
			this.AddressBytes = 
				new byte[]
				{
					Convert.ToByte( match.Groups[ 1 ].Value, 16 ),
					Convert.ToByte( match.Groups[ 2 ].Value, 16 ),
					Convert.ToByte( match.Groups[ 3 ].Value, 16 ),
					Convert.ToByte( match.Groups[ 4 ].Value, 16 ),
					Convert.ToByte( match.Groups[ 5 ].Value, 16 ),
					Convert.ToByte( match.Groups[ 6 ].Value, 16 )
				 } ;
			this.VendorId      = null ;
			this.VendorName    = null ;

			bool getVendor = false ;
			lock( _syncRoot )
			{
				if( _vendorMap.ContainsKey( GetVendorId() ) == false )
				{
					getVendor = true ;
				}
				else
				{
					this.VendorId      = GetVendorId() ;
					this.VendorName    = _vendorMap[ this.VendorId ] ;
				}
			}
			if( getVendor )
			{
				GetMacVendor( null ) ;
			}
		}

		/// <summary>
		/// UInt64への変換(ビット演算で切り捨てを利用して、6バイトのみを取得する)
		/// </summary>
		/// <returns></returns>
		public UInt64 ToUInt64()
		{
			// Only the first six bytes count. A null or shorter array gives 0, which is the same
			// result as for the address 00-00-00-00-00-00.
			if( this.AddressBytes == null  ||  this.AddressBytes.Length < 6 )
			{
				return( 0 ) ;
			}
			// Byte 0 is the most significant, which matches the order used by CompareTo:
			// 00-11-22-33-44-55 becomes 0x001122334455.
			return( ((UInt64)this.AddressBytes[ 0 ] << 40) |
					((UInt64)this.AddressBytes[ 1 ] << 32) |
					((UInt64)this.AddressBytes[ 2 ] << 24) |
					((UInt64)this.AddressBytes[ 3 ] << 16) |
					((UInt64)this.AddressBytes[ 4 ] <<  8) |
					((UInt64)this.AddressBytes[ 5 ] <<  0) ) ;
		}

		/// <summary>
		/// 文字列に変換する。
		/// </summary>
		/// <returns>変換された文字列、以下のような形式。'xx-xx-xx-xx-xx-xx'</returns>
		public override string ToString()
		{
			// A null or short array gives null rather than a partial string, and any bytes past
			// the sixth are left out.
			if( this.AddressBytes == null  ||  this.AddressBytes.Length < 6 )
			{
				return( null ) ;
			}
			// X02 writes each byte as two upper-case hex digits, so a byte of 10 prints as '0A'.
			return( string.Format( "{0:X02}-{1:X02}-{2:X02}-{3:X02}-{4:X02}-{5:X02}", 
									AddressBytes[ 0 ],
									AddressBytes[ 1 ],
									AddressBytes[ 2 ],
									AddressBytes[ 3 ],
									AddressBytes[ 4 ],
									AddressBytes[ 5 ] ) ) ;
		}

		/// <summary>
		/// ベンダーIDを取得する。
		/// </summary>
		/// <returns>ベンダーID、以下のような形式。'xx-xx-xx'</returns>
		public string GetVendorId()
		{
			// Only three bytes are needed, so a five-byte address still has a vendor ID even
			// though ToString returns null for it.
			if( this.AddressBytes == null  ||  this.AddressBytes.Length < 3 )
			{
				return( null ) ;
			}
			// The first three bytes in upper-case 'XX-XX-XX' form; this string is the key that the
			// constructors look up in _vendorMap.
			return( string.Format( "{0:X02}-{1:X02}-{2:X02}", 
									AddressBytes[ 0 ],
									AddressBytes[ 1 ],
									AddressBytes[ 2 ] ) );
		}

		/// <summary>
		/// ベンダー取得
		/// </summary>
		/// <param name="obj">不使用</param>
		private void GetMacVendor(object obj)
		{
			// Failure leaves VendorId and VendorName null and is cached like a result; errors are
			// only logged.
			if( this.AddressBytes == null  ||  this.AddressBytes.Length < 3 )
			{
				return;
			}

			try
			{
				// URL生成
				string postDataStr = string.Format( "x={0}&submit2=Search%21", GetVendorId() ) ;
				// バイトデータに変換
				byte[] postData = Encoding.ASCII.GetBytes( postDataStr ) ;

				// ベンダー取得用URL
				var webRequest = WebRequest.Create( "http://standards.ieee.org/cgi-bin/ouisearch" ) ;
				// The query is sent as a URL-encoded form post, and ContentLength must equal the
				// number of bytes written to the request stream below.
				webRequest.Method        = "POST";
				webRequest.ContentType   = "application/x-www-form-urlencoded";
				webRequest.ContentLength = postData.Length;

				Logger.Logger.Info( "ouisearch : {0}", GetVendorId() );


				// リクエストのストリームに送信データを書き込む
				Stream stream = webRequest.GetRequestStream() ;
				stream.Write( postData, 0, postData.Length ) ;
				stream.Close() ;
				
				// サーバからの応答を受信するためのWebResponseオブジェクトを取得
				var webResponse = webRequest.GetResponse() ;
				// 応答データを受信するストリームを取得
				var responseStream = webResponse.GetResponseStream() ;
				// 受信したデータを読み取るStreamReaderを作成
				var streamReader = new StreamReader( responseStream ) ;
      			// 受信したデータ全体を読込む
				string resp = streamReader.ReadToEnd() ;
				// ベンダーIDと、ベンダー名を拾う
				var regexVendor = new Regex(@"<pre><b>([^<>]+)</b>\s+\(hex\)\s+([^\n]+?)\n([^\s]+)\s+\([^()]+\)\s+(.*)</pre>", RegexOptions.Singleline ) ;
				// The whole page is searched with Singleline, so '.' also matches line breaks.
				// Group 1 is the bold ID text, and group 2 is the rest of the line after '(hex)',
				// which is taken as the vendor name.
				var matchVendor = regexVendor.Match( resp ) ;
				if( matchVendor.Success )
				{
					VendorId   =      matchVendor.Groups[ 1 ].Value ;
					VendorName =      matchVendor.Groups[ 2 ].Value ;
				
					// This caches the page's own ID text. The block after the catch also caches
					// the 'XX-XX-XX' key, which is the key the constructors look up.
					lock( _syncRoot )
					{
						if( _vendorMap.ContainsKey( this.VendorId ) == false )
						{
							_vendorMap.Add( VendorId, VendorName ) ;
						}
					}
				}
				// 閉じる
				streamReader.Close();
			}
			catch( Exception ex )
			{
				// An error from the request, the response or the parse is logged at Error level
				// through the queued logger and is not rethrown, so the constructor still
				// completes.
				Logger.Logger.Error( ex.ToString() ) ;
			}
			// 見つからなかったときや失敗したときもベンダーIDを覚えておき、同じベンダーを何度も検索しない
			lock( _syncRoot )
			{
				if( _vendorMap.ContainsKey( GetVendorId() ) == false )
				{
					// VendorName may still be null here, and that null is what later instances
					// with this prefix will receive.
					_vendorMap.Add( GetVendorId(), VendorName ) ;
				}
			}
		}

		/// <summary>
		/// Compares byte 0 first, like ToUInt64. Two null arrays are equal. If other is null or not
		/// six bytes, -1 is returned before this one is examined; if this one is null or not six
		/// bytes, 1 is returned. For example, 00-11-22-33-44-55 against 00-11-23-00-00-00 returns
		/// -1 at byte 2.
		/// </summary>
		public int CompareTo(MacAddress other)
		{
			if( this.AddressBytes == null  &&  other.AddressBytes == null )
			{
				return( 0 ) ;
			}
			if( other.AddressBytes == null  ||  other.AddressBytes.Length != 6 )
			{
				return( -1 ) ;
			}
			if( this.AddressBytes == null  ||  this.AddressBytes.Length != 6 )
			{
				return( 1 ) ;
			}
			if( this.AddressBytes[ 0 ] > other.AddressBytes[ 0 ] )
			{
				return( 1 );
			}
			if( this.AddressBytes[ 0 ] < other.AddressBytes[ 0 ] )
			{
				return( -1 );
			}
			if( this.AddressBytes[ 1 ] > other.AddressBytes[ 1 ] )
			{
				return( 1 );
			}
			if( this.AddressBytes[ 1 ] < other.AddressBytes[ 1 ] )
			{
				return( -1 );
			}
			if( this.AddressBytes[ 2 ] > other.AddressBytes[ 2 ] )
			{
				return( 1 );
			}
			if( this.AddressBytes[ 2 ] < other.AddressBytes[ 2 ] )
			{
				return( -1 );
			}
			if( this.AddressBytes[ 3 ] > other.AddressBytes[ 3 ] )
			{
				return( 1 );
			}
			if( this.AddressBytes[ 3 ] < other.AddressBytes[ 3 ] )
			{
				return( -1 );
			}
			if( this.AddressBytes[ 4 ] > other.AddressBytes[ 4 ] )
			{
				return( 1 );
			}
			if( this.AddressBytes[ 4 ] < other.AddressBytes[ 4 ] )
			{
				return( -1 );
			}
			if( this.AddressBytes[ 5 ] > other.AddressBytes[ 5 ] )
			{
				return( 1 );
			}
			if( this.AddressBytes[ 5 ] < other.AddressBytes[ 5 ] )
			{
				return( -1 );
			}
			return( 0 ) ;
		}

		/// <summary>
		/// Two null arrays are equal. Otherwise both arrays must be exactly six bytes long and
		/// match at every position; any other length gives false, even when the bytes are
		/// identical.
		/// </summary>
		public bool Equals( MacAddress other )
		{
			if( this.AddressBytes == null  &&  other.AddressBytes == null )
			{
				return( true ) ;
			}
			if( other.AddressBytes == null  ||  other.AddressBytes.Length != 6 )
			{
				return( false ) ;
			}

			if( this.AddressBytes == null  ||  this.AddressBytes.Length != 6 )
			{
				return( false );
			}

			return(    (this.AddressBytes[ 0 ] == other.AddressBytes[ 0 ] )
					&& (this.AddressBytes[ 1 ] == other.AddressBytes[ 1 ] )
					&& (this.AddressBytes[ 2 ] == other.AddressBytes[ 2 ] )
					&& (this.AddressBytes[ 3 ] == other.AddressBytes[ 3 ] )
					&& (this.AddressBytes[ 4 ] == other.AddressBytes[ 4 ] )
					&& (this.AddressBytes[ 5 ] == other.AddressBytes[ 5 ] ) ) ;
		}

		/// <summary>
		/// Lets an instance act as the comparer for hashed collections. Equality is passed on to
		/// the Equals of x, so x must not be null.
		/// </summary>
		bool IEqualityComparer<MacAddress>.Equals( MacAddress x, MacAddress y )
		{
			return( x.Equals( y ) ) ;
		}

		int IEqualityComparer<MacAddress>.GetHashCode( MacAddress obj )
		{
			// Each byte is shifted left by 8 × (index mod 4) bits and XORed in, so bytes 4 and 5
			// fold onto bytes 0 and 1. For 01-02-03-04-05-06 the hash is 0x04030201 ^ 0x0605 =
			// 0x04030404. Unlike Equals, it uses every byte of the array whatever its length.
			int hash = 0 ;
			for( int i = 0 ;  i < obj.AddressBytes.Length ;  i++ )
			{
				hash ^= obj.AddressBytes[ i ] << (8 * (i % 4));
			}
			return( hash ) ;
		}
	}

	/// <summary>
	/// IPアドレスクラス(システム提供のIPAddressクラスをバイト配列を操作する用に拡張、射影)
	/// IPAddressクラスはIPv4,IPv6の切り分けが必要だった為、'IPアドレスはバイト配列型'という概念で一つに射影した。
	/// </summary>
	public class IPAddressEx : IPAddress, IComparable<IPAddressEx>, IEquatable<IPAddressEx>, IEqualityComparer<IPAddressEx>
	{
		/// <summary>
		/// IPAddressからのコンストラクタ
		/// </summary>
		/// <param name="address"></param>
		public IPAddressEx( IPAddress address ) :
			base( address.GetAddressBytes() )
		{
		}

		/// <summary>
		/// バイト配列からのコンストラクタ
		/// </summary>
		/// <param name="addressBytes"></param>
		public IPAddressEx( byte[] addressBytes ) :
			base( addressBytes )
		{
		}

		/// <summary>
		/// 文字列からのコンストラクタ
		/// </summary>
		/// <param name="address"></param>
		public IPAddressEx( string address ) :
			base( IPAddress.Parse( address ).GetAddressBytes() )
		{
		}

		/// <summary>
		/// UInt32型に変換する
		/// </summary>
		/// <returns></returns>
		public UInt32 ToUInt32()
		{
			var bytes = GetAddressBytes() ;
			// Fewer than four bytes gives 0. An IPv6 address has sixteen bytes, so only its first
			// four are packed.
			if( bytes.Length < 4 )
			{
				return( 0 ) ;
			}
			return( ((UInt32)bytes[ 0 ] <<  0) |
					((UInt32)bytes[ 1 ] <<  8) |
					((UInt32)bytes[ 2 ] << 16) |
					((UInt32)bytes[ 3 ] << 24)) ;
		}

		/// <summary>
		/// ハッシュ値を取得
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Defers to IPAddress, so equal addresses hash alike whether they are held as
			// IPAddress or as IPAddressEx.
			return( base.GetHashCode() ) ;
		}

		/// <summary>
		/// 等しいかどうかを判定する
		/// </summary>
		/// <param name="comparand"></param>
		/// <returns></returns>
		public override bool Equals( object comparand )
		{
			// Compares through IPAddress, so an IPAddressEx can be equal to a plain IPAddress. The
			// == operator below accepts only two IPAddressEx values.
			return( base.Equals( comparand ) ) ;
		}

		/// <summary>
		/// '>'
		/// </summary>
		/// <param name="address"></param>
		/// <param name="others"></param>
		/// <returns></returns>
		public static bool operator > ( IPAddressEx address, IPAddressEx others )
		{
			// Compare walks the common length, so an IPv4 address sorts before an IPv6 one that
			// starts with the same bytes.
			return( Compare( address.GetAddressBytes(), others.GetAddressBytes() ) > 0 ) ;
		}

		/// <summary>
		/// '>='
		/// </summary>
		/// <param name="address"></param>
		/// <param name="others"></param>
		/// <returns></returns>
		public static bool operator >=( IPAddressEx address, IPAddressEx others )
		{
			return( Compare( address.GetAddressBytes(), others.GetAddressBytes() ) >= 0 ) ;
		}

		/// <summary>
		/// '=='
		/// </summary>
		/// <param name="address"></param>
		/// <param name="others"></param>
		/// <returns></returns>
		public static bool operator ==( IPAddressEx address, IPAddressEx others )
		{
			// The null checks cast to object so that this operator does not call itself. Two nulls
			// are equal; one null against an address is not.
			if( ((object)address == null)  &&  ((object)others == null) )
			{
				return( true ) ;
			}
			if( ((object)address == null)  ||  ((object)others == null) )
			{
				return( false ) ;
			}
			// The result is true only when both the bytes and the length match, so an IPv4 address
			// never equals an IPv6 address.
			return( Compare( address.GetAddressBytes(), others.GetAddressBytes() ) == 0 ) ;
		}

		/// <summary>
		/// '!='
		/// </summary>
		/// <param name="address"></param>
		/// <param name="others"></param>
		/// <returns></returns>
		public static bool operator !=( IPAddressEx address, IPAddressEx others )
		{
			if( ((object)address == null)  &&  ((object)others == null) )
			{
				return( false ) ;
			}
			if( ((object)address == null)  ||  ((object)others == null) )
			{
				return( true ) ;
			}
			return( Compare( address.GetAddressBytes(), others.GetAddressBytes() ) != 0 ) ;
		}

		/// <summary>
		/// '<='
		/// </summary>
		/// <param name="address"></param>
		/// <param name="others"></param>
		/// <returns></returns>
		public static bool operator <=( IPAddressEx address, IPAddressEx others )
		{
			return( Compare( address.GetAddressBytes(), others.GetAddressBytes() ) <= 0 ) ;
		}

		/// <summary>
		/// '<'
		/// </summary>
		/// <param name="address"></param>
		/// <param name="others"></param>
		/// <returns></returns>
		public static bool operator <( IPAddressEx address, IPAddressEx others )
		{
			return( Compare( address.GetAddressBytes(), others.GetAddressBytes() ) < 0 ) ;
		}

		/// <summary>
		/// '+'
		/// </summary>
		/// <param name="address"></param>
		/// <param name="cnt"></param>
		/// <returns></returns>
		public static IPAddressEx operator+( IPAddressEx address, int cnt )
		{
			var bytes = address.GetAddressBytes() ;
			for( int i = 0 ;  i < cnt ;  i++ )
			{
				for( int j = bytes.Length - 1 ;  j >= 0 ;  j-- )
				{
					if( bytes[ j ] == 255 )
					{
						bytes[ j ] = 0 ;
					}
					else
					{
						bytes[ j ]++ ;
						break ;
					}
				}
			}
			// The result keeps the input's length, so the address family does not change.
			return( new IPAddressEx( bytes ) ) ;
		}

		/// <summary>
		/// '++'
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public static IPAddressEx operator ++( IPAddressEx address )
		{
			// Returns a new instance one higher and leaves the operand unchanged; C# assigns the
			// result back for x++ and ++x.
			return( address + 1 ) ;
		}

		/// <summary>
		/// '~'
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public static IPAddressEx operator ~( IPAddressEx address )
		{
			var bytes = address.GetAddressBytes() ;
			for( int i = 0 ;  i < bytes.Length ;  i++ )
			{
				bytes[ i ] = ( byte )((bytes[ i ] ^ 255)) ;
			}
			return( new IPAddressEx( bytes ) ) ;
		}

		/// <summary>
		/// '&'
		/// </summary>
		/// <param name="address"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public static IPAddressEx operator &( IPAddressEx address, IPAddressEx target )
		{
			var bytes  = address.GetAddressBytes() ;
			var others = target .GetAddressBytes() ;
			for( int i = 0 ;  i < bytes.Length ;  i++ )
			{
				bytes[ i ] &= others[ i ] ;
			}
			return( new IPAddressEx( bytes ) ) ;
		}

		/// <summary>
		/// '|'
		/// </summary>
		/// <param name="address"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public static IPAddressEx operator |( IPAddressEx address, IPAddressEx target )
		{
			var bytes  = address.GetAddressBytes() ;
			var others = target .GetAddressBytes() ;
			for( int i = 0 ;  i < bytes.Length ;  i++ )
			{
				bytes[ i ] |= others[ i ] ;
			}
			return( new IPAddressEx( bytes ) ) ;
		}

		/// <summary>
		/// 2つのバイト配列を比較する(static)
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		private static int Compare( byte[] a, byte[] b )
		{
			for( int i = 0 ;  i < Math.Min( a.Length, b.Length ) ;  i++ )
			{
				if( a[ i ] > b[ i ] )
				{
					return( 1 );
				}
				if( a[ i ] < b[ i ] )
				{
					return( -1 );
				}
			}
			// When the shared prefix is equal, the shorter array sorts first; equal lengths give
			// 0.
			return( a.Length.CompareTo( b.Length ) ) ;
		}

		public int CompareTo(IPAddressEx other)
		{
			// The same order as the operators: the common prefix, then the length.
			return( Compare( GetAddressBytes(), other.GetAddressBytes() ) ) ;
		}

		/// <summary>
		/// Goes through Equals(object), so code using IEquatable gets IPAddress equality rather
		/// than the byte comparison.
		/// </summary>
		public bool Equals( IPAddressEx other )
		{
			return( this.Equals( (object)other ) ) ;
		}

		/// <summary>
		/// Lets an instance act as the comparer for hashed collections. x must not be null, because
		/// its Equals is called.
		/// </summary>
		bool IEqualityComparer<IPAddressEx>.Equals( IPAddressEx x, IPAddressEx y )
		{
			return( x.Equals( y ) ) ;
		}

		/// <summary>
		/// Uses the IPAddress hash, which is consistent with the Equals used above.
		/// </summary>
		int IEqualityComparer<IPAddressEx>.GetHashCode( IPAddressEx obj )
		{
			return( obj.GetHashCode() ) ;
		}
	}
}
