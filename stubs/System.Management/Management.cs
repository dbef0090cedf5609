// Stand-in for Windows' WMI, as System.Management: WMI is Windows' own service and Mono's
// System.Management throws NotImplementedException. Only what the program calls is here. It answers
// for this machine only, building each class's rows from Linux (see LinuxClasses.cs) at query time;
// any other machine does not answer, as a Windows host whose RPC server is unreachable.
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>接続の資格情報。このマシンにはWMIのアカウントが無いため、そのまま受け付ける</summary>
    public class ConnectionOptions
    {
        /// <summary>
        /// ManagementObjectSearcher.Get connects the scope if needed and matches the query against
        /// one WQL pattern. It asks LinuxClasses for the class's rows, drops those that fail the
        /// optional equality, keeps only the selected properties, and wraps each row in a
        /// ManagementObject whose lookups ignore case.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
        public string Authority { get; set; }
    }

    /// <summary>計算機のWMI名前空間。\\計算機名\名前空間 の形式で指定する</summary>
    public class ManagementScope
    {
        private readonly string _machineName;

        /// <summary>
        /// The options are never read, so any user name and password are accepted, whereas real WMI
        /// rejects credentials on a local connection.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            Match match = Regex.Match(path, @"^\\\\([^\\]+)\\");
            _machineName = match.Success ? match.Groups[1].Value : ".";
        }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            if (!IsThisMachine(_machineName))
            {
                throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
            }
            IsConnected = true;
        }

        private static bool IsThisMachine(string machineName)
        {
            if (machineName == "." ||
                string.Equals(machineName, "localhost", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(machineName, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            IPAddress address;
            if (!IPAddress.TryParse(machineName, out address))
            {
                return false;
            }
            foreach (NetworkInterface iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicast in iface.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.Equals(address))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>WQLクエリ。SELECT 名前または* FROM クラス [WHERE 名前 = 値]</summary>
    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObjectSearcher
    {
        /// <summary>
        /// Only a single equality may follow WHERE, so AND, OR, LIKE and other operators fail to
        /// match and give Invalid query, although real WQL accepts them.
        /// </summary>
        private static readonly Regex Wql = new Regex(
            @"^\s*SELECT\s+(?<names>\*|\w+(\s*,\s*\w+)*)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<key>\w+)\s*=\s*(?<value>'[^']*'|""[^""]*""|\S+))?\s*$",
            RegexOptions.IgnoreCase);

        private readonly ManagementScope _scope;
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _scope = scope;
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            // As in WMI, a query on a scope that isn't connected connects it first.
            if (!_scope.IsConnected)
            {
                _scope.Connect();
            }
            Match match = Wql.Match(_query.QueryString);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }
            List<Dictionary<string, object>> rows = LinuxClasses.GetRows(match.Groups["class"].Value);
            if (rows == null)
            {
                throw new ManagementException("Invalid class");
            }

            var objects = new List<ManagementObject>();
            foreach (Dictionary<string, object> row in rows)
            {
                var properties = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
                if (match.Groups["key"].Success)
                {
                    object actual;
                    if (!properties.TryGetValue(match.Groups["key"].Value, out actual))
                    {
                        throw new ManagementException("Invalid query");
                    }
                    string expected = match.Groups["value"].Value.Trim('\'', '"');
                    if (!string.Equals(Convert.ToString(actual), expected, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                }
                if (match.Groups["names"].Value != "*")
                {
                    var selected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (string name in match.Groups["names"].Value.Split(','))
                    {
                        object value;
                        if (!properties.TryGetValue(name.Trim(), out value))
                        {
                            throw new ManagementException("Invalid query");
                        }
                        selected[name.Trim()] = value;
                    }
                    properties = selected;
                }
                objects.Add(new ManagementObject(properties));
            }
            return new ManagementObjectCollection(objects);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public int Count
        {
            get { return _objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>プロパティ値。WMIと同じく名前の大文字と小文字を区別しない</summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!_properties.TryGetValue(propertyName, out value))
                {
                    throw new ManagementException("Not found");
                }
                return value;
            }
        }

        /// <summary>メソッド呼出し。ここで提供するクラスにはメソッドが無い</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            throw new ManagementException("Invalid method");
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }
}
