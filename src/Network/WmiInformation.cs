using System;
using System.Collections.Generic;
using System.Management;

namespace Network
{
	/// <summary>
	/// WMI接続情報クラス。監視対象の計算機への接続を保持し、WMIクラスを問い合わせる
	/// </summary>
	public class WmiInformation
	{
		/// <summary>
		/// 接続先の計算機名
		/// </summary>
		public string MachineName { get; private set; }

		/// <summary>
		/// ユーザー名。既定のユーザーの場合はnull
		/// </summary>
		public string User { get; private set; }

		/// <summary>
		/// ドメイン名
		/// </summary>
		public string Domain { get; private set; }

		/// <summary>
		/// パスワード
		/// </summary>
		public string Password { get; private set; }

		/// <summary>
		/// WMI名前空間名
		/// </summary>
		public string NamespaceName { get; private set; }

		/// <summary>
		/// 接続済み
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return _scope != null && _scope.IsConnected;
			}
		}

		/// <summary>
		/// 最後に接続したスコープ
		/// </summary>
		private ManagementScope _scope;

		/// <summary>
		/// 接続する
		/// </summary>
		/// <param name="machineName">計算機名</param>
		/// <param name="user">ユーザー名。nullの場合は既定のユーザー</param>
		/// <param name="domain">ドメイン名</param>
		/// <param name="password">パスワード</param>
		/// <param name="namespaceName">WMI名前空間名</param>
		public void Connect(string machineName, string user, string domain, string password, string namespaceName)
		{
			MachineName = machineName;
			User = user;
			Domain = domain;
			Password = password;
			NamespaceName = namespaceName;

			ConnectionOptions options = new ConnectionOptions();
			if (user != null)
			{
				options.Username = user;
				options.Password = password;
				if (string.IsNullOrEmpty(domain) == false)
				{
					options.Authority = "ntlmdomain:" + domain;
				}
			}

			// The scope is kept even when Connect fails, so later queries try it again.
			_scope = new ManagementScope(string.Format("\\\\{0}\\{1}", machineName, namespaceName), options);
			_scope.Connect();
		}

		/// <summary>
		/// 前回の接続情報で再接続する
		/// </summary>
		public void ReConnect()
		{
			Connect(MachineName, User, Domain, Password, NamespaceName);
		}

		/// <summary>
		/// 切断する
		/// </summary>
		public void Close()
		{
			_scope = null;
		}

		/// <summary>
		/// WMIクラスのオブジェクトを取得する
		/// </summary>
		/// <param name="className">WMIクラス名</param>
		/// <param name="condition">条件。無しの場合はnull</param>
		/// <returns>オブジェクトのコレクション。未接続の場合はnull</returns>
		public ManagementObjectCollection GetWmiManagement(string className, string condition)
		{
			if (_scope == null)
			{
				return null;
			}

			string query = "SELECT * FROM " + className;
			if (string.IsNullOrEmpty(condition) == false)
			{
				query += " WHERE " + condition;
			}

			return new ManagementObjectSearcher(_scope, new ObjectQuery(query)).Get();
		}

		/// <summary>
		/// WMIクラスのプロパティ値を取得する
		/// </summary>
		/// <param name="className">WMIクラス名</param>
		/// <param name="condition">条件。無しの場合はnull</param>
		/// <param name="propertyNames">取得するプロパティ名</param>
		/// <returns>オブジェクト毎のプロパティ名->値。未接続の場合は空</returns>
		public List<Dictionary<string, object>> GetWmiInfoList(string className, string condition, string[] propertyNames)
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();

			ManagementObjectCollection collection = GetWmiManagement(className, condition);
			if (collection == null)
			{
				return list;
			}

			foreach (ManagementObject obj in collection)
			{
				Dictionary<string, object> map = new Dictionary<string, object>();
				foreach (string propertyName in propertyNames)
				{
					map[propertyName] = obj[propertyName];
				}
				list.Add(map);
			}

			return list;
		}
	}
}
