using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;

namespace Win32API
{
	/// <summary>
	/// Kernel32.dllのWin32API用メソッドクラス
	/// </summary>
	public static class Kernel32
	{
		/// <summary>
		/// 出力バッファへのポインタを取得する
		/// </summary>
		public const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
		/// <summary>
		/// 無視
		/// </summary>
		public const uint FORMAT_MESSAGE_IGNORE_INSERTS  = 0x00000200;
		/// <summary>
		/// lpSourceは書式文字列
		/// </summary>
		public const uint FORMAT_MESSAGE_FROM_STRING     = 0x00000400;
		/// <summary>
		/// HMODULEを検索
		/// </summary>
		public const uint FORMAT_MESSAGE_FROM_HMODULE    = 0x00000800;
		/// <summary>
		/// エラー文字列をシステムから取得する
		/// </summary>
		public const uint FORMAT_MESSAGE_FROM_SYSTEM     = 0x00001000;
		/// <summary>
		/// Arguments引数で配列を使用
		/// </summary>
		public const uint FORMAT_MESSAGE_ARGUMENT_ARRAY  = 0x00002000;

		/// <summary>
		/// メッセージ取得用メソッド。指定したエラー文字列を取得する.
		/// </summary>
		/// <param name="dwFlags">フラグ</param>
		/// <param name="lpSource">メッセージ定義の位置</param>
		/// <param name="dwMessageId">エラーID</param>
		/// <param name="dwLanguageId">言語ID</param>
		/// <param name="lpBuffer">取得結果の出力先StringBuilderインスタンス</param>
		/// <param name="nSize">出力先バッファの長さ</param>
		/// <param name="Arguments">挿入引数</param>
		/// <returns>実行結果</returns>
		[DllImport("kernel32.dll", EntryPoint = "FormatMessage")]
		public static extern uint FormatMessage(
			uint dwFlags,
			IntPtr lpSource,
			uint dwMessageId,
			uint dwLanguageId,
			StringBuilder lpBuffer,
			int nSize,
			IntPtr Arguments);

		/// <summary>
		/// エラーメッセージ文字列取得
		/// </summary>
		/// <param name="messageId">エラー番号</param>
		/// <returns>エラーメッセージ</returns>
		public static string GetErrorString(uint messageId)
		{
			// Capacity is passed as nSize, so a longer system message is not written past the
			// buffer.
			var sb = new StringBuilder(256);
			// Language 0 lets the system pick its default language; inserts are not ignored, so
			// messages with placeholders may fail.
			uint hr = Kernel32.FormatMessage(
				Kernel32.FORMAT_MESSAGE_FROM_SYSTEM,
				IntPtr.Zero,
				messageId,
				0,
				sb,
				sb.Capacity,
				IntPtr.Zero);
			
			// A return of 0 means no characters were written, for example an unknown message ID.
			if(hr == 0)
			{
				// error
				return null;
			}
			return sb.ToString();
		}
	}
}
