/*
 * Keeps one SQLite database file open through a single connection and creates and fills three
 * kinds of tables: a key/value property table, monitor log tables keyed by timestamp, and a
 * process sample table keyed by time, process name and PID. The constructor opens the connection.
 * Each later data method locks on the stored database name string, runs its statements on that
 * shared connection, and releases the lock in a finally block. Timestamps are stored as TEXT in
 * the zero-padded form yyyy-MM-dd HH:mm:ss.fff, so string comparison and ORDER BY follow time
 * order. Most methods catch SQLiteException, log its message and return a default, but the process
 * data methods let every exception reach the caller.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Threading;
using Logger;

namespace Network
{
    /// <summary>
    /// データベースアクセスクラス.
    /// </summary>
    public class DbAccess
    {
        // データベース接続オブジェクト
        private SQLiteConnection _conn;

        // データベースファイル名
        private string _dbName;

        /// <summary>
        /// データベースアクセスクラスのコンストラクタ.
        /// </summary>
        /// <param name="dbName">データベースファイル名.</param>
        public DbAccess(string dbName)
        {
            // The connection is opened at construction, so every later method works on an
            // already-open _conn.
            Open(dbName);
        }

        /// <summary>
        /// データベースを開く.
        /// </summary>
        /// <param name="dbName">データベースファイル名.</param>
        public void Open(string dbName)
        {
            // Closing first lets Open be called again to switch to another file. On the very first
            // call _conn is null, so Close does nothing.
            Close();

            // _dbName is both the file path in the connection string and the lock object for every
            // later method, so it must be set before any of them runs. For example, "monitor.db"
            // gives "Data Source=monitor.db".
            _dbName = dbName;
            _conn   = new SQLiteConnection("Data Source=" + _dbName);
            _conn.Open();
        }

        /// <summary>
        /// データベースを閉じる.
        /// </summary>
        public void Close()
        {
            // The null check covers a call made before any Open, and the state check skips a
            // connection that is already closed. The field itself is kept, and a later Open
            // replaces it.
            if (_conn != null && _conn.State == ConnectionState.Open)
            {
                _conn.Close();
            }
        }

        /// <summary>
        /// トランザクションを開始する.
        /// </summary>
        public void TransactionBegin()
        {
            SQLiteCommand cmd;
            // The lock covers only this one statement, not the whole transaction. Statements that
            // other threads run on this object between begin and commit execute on the shared
            // connection, so they fall inside the same transaction.
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "begin;";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SQLiteException ex)
            {
                // A failed begin, such as one issued while a transaction is already active on this
                // connection, is only logged, and the caller carries on with no signal.
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
        }

        /// <summary>
        /// トランザクションを確定する.
        /// </summary>
        public void TransactionCommit()
        {
            SQLiteCommand cmd;
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "commit;";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SQLiteException ex)
            {
                // A failed commit, for example one with no active transaction, is only logged. Any
                // transaction that is still open stays open.
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
        }

        /// <summary>
        /// トランザクションを破棄する.
        /// </summary>
        public void TransactionRollback()
        {
            SQLiteCommand cmd;
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "rollback;";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SQLiteException ex)
            {
                // A failed rollback is logged and not rethrown, in the same way as begin and
                // commit.
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
        }

        /// <summary>
        /// プロパティテーブルを生成する.
        /// </summary>
        public void CreatePropertyTable()
        {
            const string TABLE_NAME = "Property";
            SQLiteCommand cmd;
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    // The existence check runs on the same connection inside the lock. Repeated
                    // calls therefore create the table once and do nothing afterwards.
                    if (!ExistsTable(_conn, TABLE_NAME))
                    {
                        // key is the primary key, so the table holds one row per key, and
                        // InsertProperty's INSERT OR REPLACE relies on that.
                        cmd.CommandText
                            = string.Format(""
                            + "CREATE TABLE {0} ("
                            + "      key                 TEXT        "
                            + ", value               TEXT        "
                            + ", PRIMARY KEY (key) )"
                            , TABLE_NAME);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
        }

        /// <summary>
        /// 統計ログテーブルを生成する.
        /// </summary>
        /// <param name="tableName">テーブル名.</param>
        public void CreateMonitorLogTable(string tableName)
        {
            SQLiteCommand cmd;
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    // tableName is placed into the SQL text by string.Format rather than bound, so
                    // it has to be a valid SQLite identifier. Each name gets its own table with
                    // this layout.
                    if (!ExistsTable(_conn, tableName))
                    {
                        // date is the primary key, so two log rows with the same millisecond
                        // timestamp cannot both exist in one table.
                        cmd.CommandText
                            = string.Format(""
                            + "CREATE TABLE {0} ("
                            + "      date                TEXT        "
                            + ", status              TEXT        "
                            + ", value               TEXT        "
                            + ", comment             TEXT        "
                            + ", PRIMARY KEY (date) )"
                            , tableName);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
        }

        /// <summary>
        /// プロセスデータテーブルを生成する.
        /// </summary>
        public void CreateProcessDataTable()
        {
            const string TABLE_NAME = "ProcessData";
            SQLiteCommand cmd;
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    if (!ExistsTable(_conn, TABLE_NAME))
                    {
                        // Every sample column is TEXT except pid. The key (date, name, pid) allows
                        // one sample per process per timestamp, and readers turn the TEXT back
                        // into numbers with ulong.Parse.
                        cmd.CommandText
                            = string.Format(""
                            + "CREATE TABLE {0} ("
                            + "      date                    TEXT        "
                            + ", name                    TEXT        "
                            + ", pid                     INTEGER     "
                            + ", percentProcessorTime    TEXT        "
                            + ", workingSet              TEXT        "
                            + ", ioDataBytesPersec       TEXT        "
                            + ", timestamp               TEXT        "
                            + ", PRIMARY KEY (date, name, pid) )"
                            , TABLE_NAME);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
        }

        /// <summary>
        /// プロパティテーブルにデータを挿入する.
        /// </summary>
        /// <param name="key">キー.</param>
        /// <param name="value">値.</param>
        public void InsertProperty(string key, string value)
        {
            const string TABLE_NAME = "Property";
            SQLiteCommand cmd;
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    // A null value takes the second branch, which writes a literal SQL NULL
                    // instead of binding a parameter.
                    if (value != null)
                    {
                        // INSERT OR REPLACE acts as an upsert on the key primary key. For example,
                        // storing ("Interval", "60") and then ("Interval", "30") leaves one row
                        // holding "30".
                        cmd.CommandText
                            = string.Format(""
                            + "INSERT OR REPLACE INTO {0} ("
                            + "      key    "
                            + ", value) "
                            + "VALUES ("
                            + "      @key    "
                            + ", @value)"
                            , TABLE_NAME);
                        // A null key is stored as the empty string, the same substitution
                        // SelectProperty makes, so the two methods agree on it.
                        cmd.Parameters.AddWithValue("@key", key ?? string.Empty);
                        cmd.Parameters.AddWithValue("@value", value);
                    }
                    else
                    {
                        cmd.CommandText
                            = string.Format(""
                            + "INSERT OR REPLACE INTO {0} ("
                            + "      key    "
                            + ", value) "
                            + "VALUES ("
                            + "      @key    "
                            + ", NULL)"
                            , TABLE_NAME);
                        cmd.Parameters.AddWithValue("@key", key ?? string.Empty);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
        }

        /// <summary>
        /// 統計ログテーブルにデータを挿入する.
        /// </summary>
        /// <param name="tableName">テーブル名.</param>
        /// <param name="dateTime">日時.</param>
        /// <param name="status">状態.</param>
        /// <param name="value">値.</param>
        /// <param name="comment">コメント.</param>
        /// <param name="preservationPeriod">保存期間.</param>
        public void InsertMonitorLog(string tableName, DateTime dateTime, string status, string value, string comment, int preservationPeriod)
        {
            SQLiteCommand cmd;
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    // The date goes into the SQL text in the sortable fixed format, while status,
                    // value and comment are bound parameters. A null in any of those three is
                    // stored as an empty string.
                    cmd.CommandText
                        = string.Format(""
                        + "INSERT INTO {0} ("
                        + "      date    "
                        + ", status    "
                        + ", value    "
                        + ", comment) "
                        + "VALUES ("
                        + "      '{1}'    "
                        + ", @status    "
                        + ", @value    "
                        + ", @comment)"
                        , tableName
                        , dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    cmd.Parameters.AddWithValue("@status", status ?? string.Empty);
                    cmd.Parameters.AddWithValue("@value", value ?? string.Empty);
                    cmd.Parameters.AddWithValue("@comment", comment ?? string.Empty);
                    // Inserting a date that already exists throws SQLiteException, which is
                    // logged, and the pruning step below is then skipped.
                    cmd.ExecuteNonQuery();

                    // Pruning runs only for a positive period. Zero or a negative number keeps
                    // every row.
                    if (preservationPeriod > 0)
                    {
                        // The insert's parameters are cleared before the same command object is
                        // reused for the delete.
                        cmd.Parameters.Clear();
                        // The cutoff is measured from DateTime.Now, not from dateTime, and
                        // compared as text. With a period of 7, every row dated seven days ago or
                        // earlier is deleted, down to the millisecond. That includes the row just
                        // inserted when dateTime is that old.
                        cmd.CommandText
                            = string.Format(""
                            + " DELETE FROM "
                            + "     {0} "
                            + "WHERE "
                            + "     date <= '{1}'"
                            , tableName, DateTime.Now.AddDays(-preservationPeriod).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
        }

        /// <summary>
        /// プロセスデータテーブルにデータを挿入する.
        /// </summary>
        /// <param name="data">プロセスデータクラス.</param>
        public void InsertProcessData(ProcessData data)
        {
            // There is no catch here. Any exception, including a duplicate (date, name, pid) key,
            // reaches the caller after the finally block releases the lock.
            Monitor.Enter(_dbName);
            try
            {
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    // The numeric fields are formatted into the SQL as quoted text, and SQLite's
                    // INTEGER affinity on pid turns that text back into a number. Only name is a
                    // bound parameter.
                    cmd.CommandText
                        = string.Format(""
                        + "INSERT INTO {0} ("
                        + "      date    "
                        + ", name    "
                        + ", pid    "
                        + ", percentProcessorTime     "
                        + ", workingSet     "
                        + ", ioDataBytesPersec     "
                        + ", timestamp ) "
                        + "VALUES ("
                        + "      '{1}'    "
                        + ", @name    "
                        + ", '{2}'    "
                        + ", '{3}'    "
                        + ", '{4}'    "
                        + ", '{5}'    "
                        + ", '{6}')"
                        , "ProcessData"
                        , data.Date.ToString("yyyy-MM-dd HH:mm:ss.fff")
                        , data.PID, data.PercentProcessorTime, data.WorkingSet, data.IODataBytesPersec, data.Timestamp);
                    cmd.Parameters.AddWithValue("@name", data.Name ?? string.Empty);
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
        }

        /// <summary>
        /// プロパティテーブルの最新データを取得する.
        /// </summary>
        /// <param name="key">キー.</param>
        /// <returns>データが存在する場合は値, 存在しない場合はnull.</returns>
        public string SelectProperty(string key)
        {
            const string TABLE_NAME = "Property";
            // result stays null when no row matches or when a SQLiteException is logged, and
            // TrySelectProperty reads either case as not found.
            string result = null;
            SQLiteCommand cmd;
            SQLiteDataReader reader;
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    cmd.CommandText
                        = string.Format(""
                        + " SELECT "
                        + "     value "
                        + "FROM "
                        + "     {0} "
                        + "WHERE "
                        + "     key = @key"
                        , TABLE_NAME);
                    cmd.Parameters.AddWithValue("@key", key ?? string.Empty);
                    using (reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // A stored SQL NULL comes back as DBNull, whose ToString returns an
                            // empty string. A key written with a null value therefore reads back
                            // as "" rather than null.
                            result = reader["value"].ToString();
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
            return result;
        }

        /// <summary>
        /// プロパティテーブルの最新データを取得する.
        /// </summary>
        /// <param name="key">キー.</param>
        /// <param name="value">値.データが存在する場合は値, 存在しない場合はnull.</param>
        /// <returns>true:見つかった false:見つからなかった</returns>
        public bool TrySelectProperty(string key, out string value)
        {
            // Found is decided only by whether SelectProperty returned null. A missing key or a
            // logged database error gives false, while a key stored with a null value gives true
            // with an empty string.
            value = this.SelectProperty(key);

            if (value == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 統計ログテーブルから最後のデータを取得する.
        /// </summary>
        /// <param name="tableName">テーブル名.</param>
        /// <returns>統計ログデータ.</returns>
        public MonitorLogData SelectLastMonitorLogData(string tableName)
        {
            MonitorLogData result = null;
            SQLiteCommand cmd;
            SQLiteDataReader reader;
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    // Rows are ordered by the date text, newest first, and LIMIT 1 keeps only the
                    // newest. tableName is placed into the SQL text by string.Format.
                    cmd.CommandText
                        = string.Format(""
                        + " SELECT "
                        + "      date "
                        + "    , status "
                        + "    , value "
                        + "    , comment "
                        + "FROM "
                        + "     {0} "
                        + "ORDER BY "
                        + "     date DESC "
                        + "LIMIT 1"
                        , tableName);
                    using (reader = cmd.ExecuteReader())
                    {
                        // An empty table leaves result null.
                        if (reader.Read())
                        {
                            // DateTime.Parse reads back the fixed-format text. Only
                            // SQLiteException is caught, so a parse failure reaches the caller
                            // after the lock is released.
                            var date    = DateTime.Parse(reader["date"].ToString());
                            var status  = reader["status"].ToString();
                            var value   = reader["value"].ToString();
                            var comment = reader["comment"].ToString();
                            result = new MonitorLogData(date, status, value, comment);
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
            return result;
        }

        /// <summary>
        /// 統計ログテーブルから対象期間のデータを取得する.
        /// </summary>
        /// <param name="tableName">テーブル名.</param>
        /// <param name="dateStart">対象開始日時.</param>
        /// <param name="dateEnd">対象終了日時.</param>
        /// <returns>統計ログデータ.</returns>
        public List<MonitorLogData> SelectMonitorLogDataList(string tableName, DateTime dateStart, DateTime dateEnd)
        {
            // The list is created up front, so an empty range or a logged error returns an empty
            // list, never null.
            var result = new List<MonitorLogData>();
            SQLiteCommand cmd;
            SQLiteDataReader reader;
            Monitor.Enter(_dbName);
            try
            {
                using (cmd = _conn.CreateCommand())
                {
                    // Both bounds are inclusive and compared as text down to the millisecond, so a
                    // row stamped exactly at dateEnd is included. Results come newest first.
                    cmd.CommandText
                        = string.Format(""
                        + " SELECT "
                        + "      date "
                        + "    , status "
                        + "    , value "
                        + "    , comment "
                        + "FROM "
                        + "     {0} "
                        + "WHERE "
                        + "     date >= '{1}' AND date <= '{2}' "
                        + "ORDER BY "
                        + "     date DESC"
                        , tableName
                        , dateStart.ToString("yyyy-MM-dd HH:mm:ss.fff")
                        , dateEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    using (reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var date    = DateTime.Parse(reader["date"].ToString());
                            var status  = reader["status"].ToString();
                            var value   = reader["value"].ToString();
                            var comment = reader["comment"].ToString();
                            result.Add(new MonitorLogData(date, status, value, comment));
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Logger.Error(ex.Message);
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
            return result;
        }

        /// <summary>
        /// プロセスデータテーブルから最後のデータを取得する.
        /// </summary>
        /// <param name="nowDateTime">測量時刻.</param>
        /// <param name="name">プロセス名.</param>
        /// <param name="pid">PID.</param>
        /// <returns>プロセスの情報.</returns>
        public ProcessData SelectLastProcessData(DateTime nowDateTime, string name, uint pid)
        {
            ProcessData result = null;
            Monitor.Enter(_dbName);
            try
            {
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    // Selects the newest sample for this name and PID at or before nowDateTime. A
                    // row returned this way can serve as the earlier sample that
                    // GetPercentProcessor and GetIODataBytes take.
                    cmd.CommandText
                        = string.Format(""
                        + " SELECT "
                        + "      date    "
                        + "    , name    "
                        + "    , pid    "
                        + "    , percentProcessorTime     "
                        + "    , workingSet     "
                        + "    , ioDataBytesPersec     "
                        + "    , timestamp "
                        + " FROM "
                        + "     {0} "
                        + "WHERE "
                        + "     name =  @name AND pid  =  '{1}' AND date <= '{2}' "
                        + "ORDER BY "
                        + "     date DESC "
                        + "LIMIT 1"
                        , "ProcessData"
                        , pid, nowDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    // A null name is bound as the empty string, matching what InsertProcessData
                    // stores for a null Name.
                    cmd.Parameters.AddWithValue("@name", name ?? string.Empty);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var date                 = DateTime.Parse(reader["date"].ToString());
                            // The stored TEXT is parsed with ulong.Parse. Text that is not an
                            // unsigned integer throws, and with no catch here the exception
                            // reaches the caller.
                            var percentProcessorTime = ulong.Parse(reader["percentProcessorTime"].ToString());
                            var workingSet           = ulong.Parse(reader["workingSet"].ToString());
                            var ioDataBytesPersec    = ulong.Parse(reader["ioDataBytesPersec"].ToString());
                            var timestamp            = ulong.Parse(reader["timestamp"].ToString());
                            // The result is built from the name and pid arguments rather than from
                            // the row's columns, since the WHERE clause already matched the row on
                            // them.
                            result = new ProcessData(date, name, pid, percentProcessorTime, workingSet, ioDataBytesPersec, timestamp);
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(_dbName);
            }
            return result;
        }

        /// <summary>
        /// テーブルの存在の有無を確認する.
        /// </summary>
        /// <param name="conn">データベース接続オブジェクト.</param>
        /// <param name="tableName">テーブル名.</param>
        /// <returns>true:存在する false:存在しない.</returns>
        private bool ExistsTable(SQLiteConnection conn, string tableName)
        {
            bool result = false;
            // This runs on the connection passed in and takes no lock of its own. Each caller here
            // already holds the lock on _dbName.
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText
                    = ""
                    + "SELECT "
                    + "   count(*) "
                    + "FROM "
                    + "   sqlite_master "
                    + "WHERE "
                    + "    type='table' AND name=@name";
                cmd.Parameters.AddWithValue("@name", tableName ?? string.Empty);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // count(*) yields a single row, and the table counts as existing when that
                    // count is not zero. For example, once Property has been created, the query
                    // returns 1 and the method returns true.
                    if (reader.Read() && int.Parse(reader[0].ToString()) == 0)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            return result;
        }
    }
}
