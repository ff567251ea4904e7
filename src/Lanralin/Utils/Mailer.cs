/*
 * Sends mail through SmtpClient. The constructor splits an optional port off the server string
 * once. Each Send builds a message, attaches the files and delivers it over the network with a
 * 30-second timeout, logging in only when a user name was given.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace Lanralin.Utils
{
    /// <summary>
    /// Sends mail through an SMTP server.
    /// </summary>
    public class Mailer
    {
        private readonly string m_Host;
        /// <summary>
        /// Kept when the server string has no port that parses.
        /// </summary>
        private readonly int m_Port = 25;
        private readonly string m_UserName;
        private readonly string m_Password;

        /// <summary>
        /// server is "host" or "host:port"; with a user name the server is logged in to.
        /// </summary>
        public Mailer(string server, string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(server))
            {
                throw new ArgumentException("No mail server address");
            }
            m_Host = server.Trim();
            int colon = m_Host.LastIndexOf(':');
            int port;
            // The ']' test lets a bracketed IPv6 host keep its colons: "[::1]:587" splits into
            // "[::1]" and 587, while "[::1]" alone stays whole; "host:abc" also stays whole with
            // port 25.
            if (colon > 0 && m_Host.IndexOf(']') < colon && int.TryParse(m_Host.Substring(colon + 1), out port))
            {
                m_Port = port;
                m_Host = m_Host.Substring(0, colon);
            }
            m_UserName = userName;
            m_Password = password;
        }

        /// <summary>
        /// Sends one message to the addresses of to (separated by ',' or ';') with the given
        /// files attached. Throws SmtpException when the server refuses it.
        /// </summary>
        public void Send(string from, string to, string subject, string body, string[] attachments)
        {
            using (MailMessage message = new MailMessage())
            {
                message.From = new MailAddress(from);
                // The split drops empty pieces; pieces of only spaces, as in "a@x, ;b@x", are
                // dropped by the trim test below.
                foreach (string address in to.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (address.Trim().Length > 0)
                    {
                        message.To.Add(address.Trim());
                    }
                }
                message.Subject = subject ?? string.Empty;
                message.Body = body ?? string.Empty;
                if (attachments != null)
                {
                    foreach (string path in attachments)
                    {
                        if (!string.IsNullOrEmpty(path))
                        {
                            // Each Attachment opens its file; disposing the message at the end of
                            // the using releases them.
                            message.Attachments.Add(new Attachment(path));
                        }
                    }
                }
                using (SmtpClient client = new SmtpClient(m_Host, m_Port))
                {
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    client.Timeout = 30000;
                    if (!string.IsNullOrEmpty(m_UserName))
                    {
                        client.Credentials = new NetworkCredential(m_UserName, m_Password);
                    }
                    client.Send(message);
                }
            }
        }
    }
}
