using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Logger
{
	/// <summary>
	/// ロガークラス
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// Order matters: each level includes the ones above it, and None is used as the stop
		/// signal for the writer.
		/// </summary>
		public enum LogLevel : int
		{
			None,
			Fatal,
			Error,
			Warning,
			Info,
			Debug,
			Trace,
		}

		/// <summary>
		/// 出力するキューデータ
		/// </summary>
		private class QueueData
		{
			/// <summary>
			/// 出力時間
			/// </summary>
			public DateTime Time { get; private set ; }
			/// <summary>
			/// 出力ログレベル
			/// </summary>
			public LogLevel Level { get; private set ; }
			/// <summary>
			/// 出力メッセージ
			/// </summary>
			public string Message { get; private set ; }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="logLevel">出力ログレベル</param>
			/// <param name="format">書式化文字列</param>
			/// <param name="args">書式化引数</param>
			public QueueData( LogLevel logLevel, string format, params object[] args )
			{
				Time    = DateTime.Now ;
				Level   = logLevel ;
				// Formatted at enqueue time. A message with no args is taken as it is, so braces in
				// it (an exception's text, say) are not read as format items.
				Message = ( args != null  &&  args.Length > 0 ) ? string.Format( format, args ) : format ;
			}
		}

		/// <summary>
		/// 書き込みキュー
		/// </summary>
		static private Queue<QueueData> logQueue = new Queue<QueueData>();
		/// <summary>
		/// ロックオブジェクト
		/// </summary>
		static private object syncRoot = new object();

		/// <summary>
		/// ログレベル
		/// </summary>
		static private LogLevel logLevel = LogLevel.Info ;
		/// <summary>
		/// ログファイル出力先フォルダパス
		/// </summary>
		static private string folderPath = "C:\\" ;
		/// <summary>
		/// ログファイル書式
		/// </summary>
		static private string fileFormat = "log_{0:yyyyMMdd}.txt" ;


		/// <summary>
		/// コンストラクタ(static)
		/// </summary>
		static Logger()
		{
			// One background writer drains the queue so callers never block on file I/O; it polls
			// every 100 ms when idle.
			writeThread = new Thread(
				() =>
				{
					while( true )
					{
						QueueData queueData = null ;
						lock( syncRoot )
						{
							if( logQueue.Count > 0 )
							{
								queueData = logQueue.Dequeue() ;
							}
						}
						if( queueData != null )
						{
							// A None entry stops the thread; anything queued after it is never
							// written.
							if( queueData.Level == LogLevel.None )
							{
								break ;
							}
							WriteToFile( queueData.Time, queueData.Level, queueData.Message ) ;
						}
						else
						{
							Thread.Sleep( 100 ) ;
						}
					}
				}
			) ;
			writeThread.Start() ;
		}

		/// <summary>
		/// ログレベルを設定する
		/// </summary>
		/// <param name="logLevel"></param>
		static public void SetLogLevel( LogLevel logLevel )
		{
			Logger.logLevel = logLevel ;
		}

		/// <summary>
		/// ログレベルを文字列で設定する
		/// </summary>
		/// <param name="logLevel"></param>
		static public void SetLogLevel( string logLevel )
		{
			// Unknown text falls back to Warning, not the Info default. Null input throws.
			switch( logLevel.ToLower() )
			{
				case "fatal":
					Logger.logLevel = LogLevel.Fatal ;
					break ;
				case "error":
					Logger.logLevel = LogLevel.Error ;
					break ;
				case "warning":
					Logger.logLevel = LogLevel.Warning ;
					break ;
				case "info":
				case "information":
					Logger.logLevel = LogLevel.Info ;
					break ;
				case "debug":
					Logger.logLevel = LogLevel.Debug ;
					break ;
				case "trace":
					Logger.logLevel = LogLevel.Trace ;
					break ;
				default:
					Logger.logLevel = LogLevel.Warning ;
					break ;
			}
		}

		/// <summary>
		/// ログファイルの出力先パスを変更する
		/// </summary>
		/// <param name="folderPath">変更先フォルダパス</param>
		static public void SetFolder( string folderPath )
		{
			Logger.folderPath = folderPath ;
		}

		// ログ出力ラッパーメソッド
		static public void Fatal( string format, params object[] args )
		{
			// Fatal is written at every level except None.
			switch( logLevel )
			{
				case LogLevel.Fatal:
				case LogLevel.Error:
				case LogLevel.Warning:
				case LogLevel.Info:
				case LogLevel.Debug:
				case LogLevel.Trace:
					Write( LogLevel.Fatal, format, args ) ;
					break ;
			}
		}
		// ログ出力ラッパーメソッド
		static public void Error( string format, params object[] args )
		{
			switch( logLevel )
			{
				case LogLevel.Error:
				case LogLevel.Warning:
				case LogLevel.Info:
				case LogLevel.Debug:
				case LogLevel.Trace:
					Write( LogLevel.Error, format, args ) ;
					break ;
			}
		}
		// ログ出力ラッパーメソッド
		static public void Warning( string format, params object[] args )
		{
			switch( logLevel )
			{
				case LogLevel.Warning:
				case LogLevel.Info:
				case LogLevel.Debug:
				case LogLevel.Trace:
					Write( LogLevel.Warning, format, args ) ;
					break ;
			}
		}
		// ログ出力ラッパーメソッド
		static public void Info( string format, params object[] args )
		{
			switch( logLevel )
			{
				case LogLevel.Info:
				case LogLevel.Debug:
				case LogLevel.Trace:
					Write( LogLevel.Info, format, args ) ;
					break ;
			}
		}
		// ログ出力ラッパーメソッド
		static public void Debug( string format, params object[] args )
		{
			switch( logLevel )
			{
				case LogLevel.Debug:
				case LogLevel.Trace:
					Write( LogLevel.Debug, format, args ) ;
					break ;
			}
		}
		// ログ出力ラッパーメソッド
		static public void Trace( string format, params object[] args )
		{
			switch( logLevel )
			{
				case LogLevel.Trace:
					Write( LogLevel.Trace, format, args ) ;
					break ;
			}
		}

		/// <summary>
		/// 書き込みスレッド。
		/// '終了'でQueueDataが入ってきたらログ出力を終了しても良い。
		/// </summary>
		static private Thread	writeThread = null;

		/// <summary>
		/// 終了時ログ書き込み待ち
		/// </summary>
		static public void EndToWaitForWrite()
		{
			// Queues the stop marker, then waits until the queue empties or the writer has exited.
			Write( LogLevel.None, "" ) ;
			while( true )
			{
				lock( syncRoot )
				{
					if( logQueue.Count <= 0 )
					{
						break ;
					}
					if( writeThread.IsAlive == false )
					{
						break ;
					}
				}
				Thread.Sleep( 10 ) ;
			}
			// Runs even after a normal exit; then the thread is already stopped.
			writeThread.Abort() ;
		}

		/// <summary>
		/// ログ文字列書き込み。
		/// </summary>
		/// <param name="logLevel"></param>
		/// <param name="format"></param>
		/// <param name="args"></param>
		static public void Write( LogLevel logLevel, string format, params object[] args )
		{
			lock( syncRoot )
			{
				logQueue.Enqueue( new QueueData( logLevel, format, args ) ) ;
			}
		}

		/// <summary>
		/// ログ文字列ファイル書き込み
		/// </summary>
		/// <param name="time">時間</param>
		/// <param name="logLevel">ログレベル</param>
		/// <param name="message">ログメッセージ</param>
		static private void WriteToFile( DateTime time, LogLevel logLevel, string message )
		{
			try
			{
				// コンソールが無いとき(ウィンドウアプリケーション)は、出力を捨てずに下のファイルへ書く
				if( Console.OpenStandardOutput() == Stream.Null )
				{
					throw new IOException( "コンソールがありません。" ) ;
				}
				// コンソールがあるとき(デバッグで実行時)
				if( Console.Out != null)
				{
					// Normal output goes only to the console; the file below is written when there
					// is no console or console output throws.
					Console.Out.WriteLine( message );
				}
			}
			catch( Exception ex )
			{
				try
				{
					// The fallback file goes under folderPath and is named by today's date.
					var path = Path.Combine(
						folderPath,
						string.Format( fileFormat, DateTime.Now ) ) ;
					StreamWriter sw = null ;
					if( File.Exists( path ) )
					{
						sw = File.AppendText( path ) ;
					}
					else
					{
						sw = File.CreateText( path ) ;
					}

					sw.WriteLine( string.Format( "\"{0:yyyy/MM/dd HH:mm:ss}\"\t\"{1}\"\t\"{2}\"", time, logLevel, message ) ) ;
					// A second line records the console error, or the missing console, that sent
					// output to the file.
					sw.WriteLine( string.Format( "\"{0:yyyy/MM/dd HH:mm:ss}\"\t\"{1}\"\t\"{2}\"", DateTime.Now, LogLevel.Fatal, ex.Message ) ) ;

					sw.Close() ;
				}
				catch
				{
					// 処理無
				}
			}
		}
	}
}
