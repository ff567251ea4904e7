// Stand-in for the mail (SMTP) server: listens on 127.0.0.1, takes messages with the plain SMTP
// commands (no authentication, no TLS) and stores each one as an .eml file in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpStandIn
{
    public class SmtpServer : IDisposable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private readonly TcpListener m_Listener;
        private readonly List<string> m_Received = new List<string>();
        private int m_Count;

        /// <summary>
        /// Starts listening on 127.0.0.1:port (port 0 takes a free one) and stores messages in
        /// folder, which is created when missing.
        /// </summary>
        public SmtpServer(string folder, int port = 0)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "SmtpStandIn" }.Start();
        }

        public string Folder { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// "127.0.0.1:port", the form MailServerOptions.Address takes.
        /// </summary>
        public string Address
        {
            get { return "127.0.0.1:" + Port; }
        }

        /// <summary>
        /// Paths of the .eml files stored so far, oldest first.
        /// </summary>
        public string[] Received
        {
            get
            {
                lock (m_Received)
                {
                    return m_Received.ToArray();
                }
            }
        }

        /// <summary>
        /// Waits until at least count messages are stored; false on timeout.
        /// </summary>
        public bool WaitForMessages(int count, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            lock (m_Received)
            {
                while (m_Received.Count < count)
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }
                    Monitor.Wait(m_Received, left);
                }
                return true;
            }
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = m_Listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (StreamReader reader = new StreamReader(stream, Latin1))
            using (StreamWriter writer = new StreamWriter(stream, Latin1) { NewLine = "\r\n", AutoFlush = true })
            {
                try
                {
                    Session(reader, writer);
                }
                catch (IOException)
                {
                }
            }
        }

        private void Session(StreamReader reader, StreamWriter writer)
        {
            string from = null;
            List<string> to = new List<string>();
            writer.WriteLine("220 127.0.0.1 SMTP stand-in ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Commands are told apart by their first four characters only, and MAIL is taken
                // without a HELO or EHLO first, which SMTP servers may demand.
                string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                string arg = line.Length > 4 ? line.Substring(4).Trim() : string.Empty;
                switch (verb)
                {
                    case "EHLO":
                        writer.WriteLine("250-127.0.0.1 Hello " + arg);
                        writer.WriteLine("250 8BITMIME");
                        break;
                    case "HELO":
                        writer.WriteLine("250 127.0.0.1 Hello " + arg);
                        break;
                    case "MAIL":
                        from = AddressOf(arg, "FROM:");
                        to.Clear();
                        writer.WriteLine(from == null ? "501 Syntax: MAIL FROM:<address>" : "250 OK");
                        break;
                    case "RCPT":
                        string rcpt = AddressOf(arg, "TO:");
                        if (from == null)
                        {
                            writer.WriteLine("503 MAIL first");
                        }
                        else if (string.IsNullOrEmpty(rcpt))
                        {
                            writer.WriteLine("501 Syntax: RCPT TO:<address>");
                        }
                        else
                        {
                            // Any recipient is accepted, with no check that the mailbox exists and
                            // no limit on how many are given.
                            to.Add(rcpt);
                            writer.WriteLine("250 OK");
                        }
                        break;
                    case "DATA":
                        if (to.Count == 0)
                        {
                            writer.WriteLine("503 RCPT first");
                            break;
                        }
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        StringBuilder data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            data.Append(line.StartsWith(".", StringComparison.Ordinal) ? line.Substring(1) : line).Append("\r\n");
                        }
                        if (line == null)
                        {
                            return;
                        }
                        // The message is only written to a file here; it is never delivered to the
                        // recipients or relayed on, as a real mail server would do.
                        string file = Store(from, to, data.ToString());
                        writer.WriteLine("250 OK stored as " + Path.GetFileName(file));
                        from = null;
                        to.Clear();
                        break;
                    case "RSET":
                        from = null;
                        to.Clear();
                        writer.WriteLine("250 OK");
                        break;
                    case "NOOP":
                        writer.WriteLine("250 OK");
                        break;
                    case "QUIT":
                        writer.WriteLine("221 Bye");
                        return;
                    default:
                        writer.WriteLine("502 Command not implemented");
                        break;
                }
            }
        }

        /// <summary>
        /// The address of "FROM:&lt;a@b&gt;" or "TO:&lt;a@b&gt;" (parameters after it are
        /// dropped); null when arg does not start with prefix.
        /// </summary>
        private static string AddressOf(string arg, string prefix)
        {
            if (!arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string address = arg.Substring(prefix.Length).Trim();
            int end = address.IndexOf('>');
            if (address.StartsWith("<", StringComparison.Ordinal) && end > 0)
            {
                return address.Substring(1, end - 1);
            }
            int space = address.IndexOf(' ');
            return space < 0 ? address : address.Substring(0, space);
        }

        private string Store(string from, List<string> to, string data)
        {
            int n = Interlocked.Increment(ref m_Count);
            string file = Path.Combine(Folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + n + ".eml");
            // The file starts with these two envelope lines; X-Envelope-To is not a standard
            // header, and no Received trace line is added as an SMTP server adds on receipt.
            string envelope = "Return-Path: <" + from + ">\r\nX-Envelope-To: " + string.Join(", ", to) + "\r\n";
            File.WriteAllText(file, envelope + data, Latin1);
            lock (m_Received)
            {
                m_Received.Add(file);
                Monitor.PulseAll(m_Received);
            }
            return file;
        }
    }
}
