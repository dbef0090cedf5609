/*
 * Discovers live IPv4 hosts on the local Ethernet networks by sending ARP requests to every
 * address in each interface's subnet and collecting the MAC and IP pairs that answer. Start
 * launches one long-running thread per Ethernet interface. Each thread records the interface's own
 * address, queues one thread-pool work item per subnet address, and then repeats the sweep every
 * 60 seconds. The pool items call SendARP and add each responding host to AddressInfoList. Every
 * addition is made under _syncRoot and raises the optional callback, and Stop aborts the
 * per-interface threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using Logger;
using Win32API;

namespace Network
{
    /// <summary>ネットワーク上のAliveアドレスを取得するクラス</summary>
    class ArpSender
    {
        /// <summary>
        /// 取得が完了した際にコールされるコールバック
        /// </summary>
        public delegate void CallBack();

        /// <summary>検索結果のアドレスリスト</summary>
        public List<AddressInfo> AddressInfoList { get; private set; }

        /// <summary>コールバック</summary>
        private CallBack _callBackMethod;

        /// <summary>検索結果リスト参照時の排他用オブジェクト</summary>
        private object _syncRoot;

        /// <summary>スレッドオブジェクトリスト</summary>
        private List<Thread> _threadList;

        /// <summary>初期化・コンストラクタ</summary>
        public ArpSender()
        {
            // The list is created only here and never replaced, so entries accumulate across
            // sweeps and across Start and Stop cycles.
            AddressInfoList = new List<AddressInfo>();
            _callBackMethod = null;
            _syncRoot = new object();
            _threadList = new List<Thread>();
        }

        /// <summary>初期化・コンストラクタ</summary>
        /// <param name="callBackMethod"></param>
        public ArpSender(CallBack callBackMethod)
            : this()
        {
            _callBackMethod = callBackMethod;
        }

        /// <summary>動作開始</summary>
        public void Start()
        {
            _threadList.Clear();
            Dns.GetHostAddresses(Dns.GetHostName());
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface iface in interfaces)
            {
                // Only Ethernet-type interfaces are scanned; every other interface type gets no
                // thread.
                if (iface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    Thread thread = new Thread(new ParameterizedThreadStart(Run));
                    // The interface object is passed as the thread argument, and Run casts it
                    // back.
                    thread.Start(iface);
                    _threadList.Add(thread);
                }
            }
        }

        /// <summary>動作終了</summary>
        public void Stop()
        {
            foreach (Thread thread in _threadList)
            {
                // Abort ends the per-interface sweep loops. Work items already queued to the
                // thread pool are not tracked in _threadList, so they can still complete and add
                // entries afterwards.
                thread.Abort();
            }
            _threadList.Clear();
        }

        /// <summary>個々のNICで検索を行う</summary>
        /// <param name="obj">Arguments</param>
        private void Run(object obj)
        {
            // --NetworkInterfaceと引数チェック
            NetworkInterface iface = obj as NetworkInterface;
            if (iface == null)
            {
                Logger.Logger.Fatal("Error Run Param 1");
                return;
            }
            // The IP properties are read once, before the loop, and the same object is reused for
            // every 60-second sweep.
            IPInterfaceProperties ip = iface.GetIPProperties();

            do
            {
                foreach (UnicastIPAddressInformation ipInfo in ip.UnicastAddresses)
                {
                    // --IP・マスク
                    IPAddressEx ipEx = new IPAddressEx(ipInfo.Address);
                    // Skips addresses that are not 4 bytes long, such as IPv6, and addresses
                    // without an IPv4 mask, because the subnet range below needs both.
                    if (ipEx.GetAddressBytes().Length != 4 || ipInfo.IPv4Mask == null)
                    {
                        continue;
                    }
                    IPAddressEx maskEx = new IPAddressEx(ipInfo.IPv4Mask);

                    // --Send Arp用のenvironment
                    uint ip_uint = WS2_32.inet_addr(ipEx.ToString());
                    // The local host is recorded from the interface's own physical address rather
                    // than from an ARP reply.
                    AddressInfo ownAddress = new AddressInfo(iface.GetPhysicalAddress().GetAddressBytes(), ipEx, "");
                    lock (_syncRoot)
                    {
                        // The Contains check stops entries that compare equal from being added
                        // again on later sweeps. The callback fires only for a new entry, and it
                        // runs on this thread while _syncRoot is held.
                        if (!AddressInfoList.Contains(ownAddress))
                        {
                            AddressInfoList.Add(ownAddress);
                            _callBackMethod?.Invoke();
                        }
                    }

                    IPAddressEx networkAddress = ipEx & new IPAddressEx(maskEx);
                    IPAddressEx broadCastAddress = ipEx | ~new IPAddressEx(maskEx);

                    // --networkAddressからbroadCastAddressまで順次ArpSenderを発行
                    for (IPAddressEx ipAddress = networkAddress; ipAddress < broadCastAddress; ipAddress++)
                    {
                        // The target and source addresses reach the work item through the state
                        // array built at queue time, not through variables captured by the
                        // delegate.
                        ThreadPool.QueueUserWorkItem(

                        delegate(object objArray)
                        {
                            StartArp(objArray);
                        },
                        new object[] { ipAddress, ip_uint });
                    }
                }

                // 60秒毎に更新
                Thread.Sleep(60 * 1000);
            } while (true);
        }

        /// <summary>ArpSender発行</summary>
        /// <remarks>
        /// objは
        /// 1.送信先IPアドレス
        /// 2.送信元IPアドレスIP
        /// </remarks>
        /// <param name="obj">param</param>
        private void StartArp(object obj)
        {
            try
            {
                // --Param Check
                object[] argument = obj as object[];
                if (argument == null)
                {
                    Logger.Logger.Fatal("Error StartArp Param 1");
                    return;
                }
                if (argument.Length < 2)
                {
                    Logger.Logger.Fatal("Error StartArp Param 2");
                    return;
                }
                IPAddressEx destination = argument[0] as IPAddressEx;
                if (destination == null)
                {
                    Logger.Logger.Fatal("Error StartArp Param 3");
                }
                // The source address arrives as a boxed uint, so this unboxing cast only succeeds
                // for exactly that type.
                uint ip_uint = (uint)argument[1];

                // --実際のArp要求発行
                byte[] mac = new byte[6];
                // mac_length carries the buffer size into SendARP and receives the number of bytes
                // written. A return value of 0 means a reply was received and mac is filled.
                int mac_length = mac.Length;
                if (IPHlpAPI.SendARP(destination.ToUInt32(), ip_uint, mac, ref mac_length) == 0)
                {
                    AddressInfo addressInfo = new AddressInfo(mac, destination, "");
                    lock (_syncRoot)
                    {
                        if (!AddressInfoList.Contains(addressInfo))
                        {
                            AddressInfoList.Add(addressInfo);
                            _callBackMethod?.Invoke();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a failed cast of the arguments, is logged, and the work
                // item ends without adding an entry.
                Logger.Logger.Error(e.ToString());
            }
        }
    }
}
