// Stand-in for the IEEE OUI search page (no internet here). It listens on 127.0.0.1 at the port
// given on its command line, reads Debian's OUI registry /usr/share/ieee-data/oui.txt once at start,
// and answers each POST of x=XX-XX-XX with that OUI's block of oui.txt inside <pre>, its ID wrapped
// in <b>; for an OUI that oui.txt lacks, with a page that has no <pre> block. The program reaches it
// as its HTTP proxy, so the request line holds the search page's full URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace OuiSearch
{
    /// <summary>
    /// Main builds Blocks in one pass over the registry: a (hex) line starts a new block, each
    /// following non-blank line is appended to it, and the next blank line, or the end of the file,
    /// stores the block under its OUI. It then accepts connections in an endless loop and hands
    /// each one to a thread-pool worker running Answer. Answer reads header lines up to the blank
    /// one, replies 100 Continue to an Expect header, and reads exactly Content-Length body bytes.
    /// It uses the last x= pair, upper-cased and with colons turned into dashes, as the key.
    /// </summary>
    static class Program
    {
        private const string Registry = "/usr/share/ieee-data/oui.txt";

        private static readonly Regex HexLine = new Regex(@"^([0-9A-F]{2}-[0-9A-F]{2}-[0-9A-F]{2})(\s+\(hex\).*)$");

        /// <summary>OUI(XX-XX-XX)->oui.txtのブロック。(hex)行のIDは&lt;b&gt;で囲む</summary>
        private static readonly Dictionary<string, string> Blocks = new Dictionary<string, string>();

        static void Main(string[] args)
        {
            string oui = null;
            var block = new StringBuilder();
            foreach (string rawLine in File.ReadLines(Registry))
            {
                string line = rawLine.TrimEnd();
                Match match = HexLine.Match(line);
                if (match.Success)
                {
                    oui = match.Groups[1].Value;
                    block.Clear().Append("<b>").Append(oui).Append("</b>").Append(match.Groups[2].Value);
                }
                else if (oui != null && line.Length > 0)
                {
                    block.Append('\n').Append(line);
                }
                else if (oui != null)
                {
                    Blocks[oui] = block.ToString();
                    oui = null;
                }
            }
            if (oui != null)
            {
                Blocks[oui] = block.ToString();
            }

            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(state => Answer((TcpClient)state), client);
            }
        }

        private static void Answer(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    int contentLength = 0;
                    string line;
                    while ((line = ReadLine(stream)).Length > 0)
                    {
                        string[] header = line.Split(new[] { ':' }, 2);
                        if (header.Length < 2)
                        {
                            continue;
                        }
                        if (header[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        {
                            contentLength = int.Parse(header[1].Trim());
                        }
                        else if (header[0].Trim().Equals("Expect", StringComparison.OrdinalIgnoreCase))
                        {
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        }
                    }
                    var body = new byte[contentLength];
                    for (int read = 0; read < contentLength; )
                    {
                        int count = stream.Read(body, read, contentLength - read);
                        if (count <= 0)
                        {
                            return;
                        }
                        read += count;
                    }

                    string query = null;
                    foreach (string pair in Encoding.ASCII.GetString(body).Split('&'))
                    {
                        if (pair.StartsWith("x="))
                        {
                            query = Uri.UnescapeDataString(pair.Substring(2).Replace('+', ' ')).Trim().ToUpperInvariant().Replace(':', '-');
                        }
                    }
                    string found;
                    string html = query != null && Blocks.TryGetValue(query, out found)
                        ? "<html><body><p>Search results</p>\n<pre>" + found + "\n</pre></body></html>\n"
                        : "<html><body><p>The registry holds no OUI that matches the search.</p></body></html>\n";
                    byte[] content = Encoding.UTF8.GetBytes(html);
                    Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(content, 0, content.Length);
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
