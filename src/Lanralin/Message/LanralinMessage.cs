using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Lanralin.Message
{
    /// <summary>
    /// One message of a message source, as the message service sends it.
    /// </summary>
    public class LanralinMessage
    {
        public int Id { get; set; }

        public int SourceId { get; set; }

        public LanralinMessageType MessageType { get; set; }

        public LanralinMessageLevel Level { get; set; }

        public string Sender { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// Body as the source gave it, usually HTML.
        /// </summary>
        public string MessageBody { get; set; }

        /// <summary>
        /// Address of the full message; null when the message has none.
        /// </summary>
        public Uri Link { get; set; }

        /// <summary>
        /// Time the source published the message.
        /// </summary>
        public DateTime Published { get; set; }

        /// <summary>
        /// Time the service first saw the message.
        /// </summary>
        public DateTime Received { get; set; }

        public bool Read { get; set; }

        public LanralinMessage Clone()
        {
            return (LanralinMessage)MemberwiseClone();
        }

        /// <summary>
        /// The body as plain text with its white space folded, cut to maxLength characters
        /// (the last three being "...").
        /// </summary>
        public string GetShortDescription(int maxLength)
        {
            string text = ToPlainText(MessageBody);
            if (maxLength > 3 && text.Length > maxLength)
            {
                text = text.Substring(0, maxLength - 3).TrimEnd() + "...";
            }
            return text;
        }

        /// <summary>
        /// The body as an HTML fragment: HTML bodies are returned as they are, plain text is
        /// encoded with its line breaks kept.
        /// </summary>
        public string GetBodyAsHtml()
        {
            string body = MessageBody ?? string.Empty;
            if (Regex.IsMatch(body, @"<\s*/?\s*[a-zA-Z][^>]*>"))
            {
                return body;
            }
            return WebUtility.HtmlEncode(body).Replace("\r\n", "\n").Replace("\n", "<br>");
        }

        public static string ToPlainText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }
            string text = Regex.Replace(html, @"<\s*(br|/p|/div|/li)\b[^>]*>", " ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            text = WebUtility.HtmlDecode(text);
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>
        /// Two messages are equal when they are the same message of the same source with the
        /// same content.
        /// </summary>
        public override bool Equals(object obj)
        {
            LanralinMessage other = obj as LanralinMessage;
            if (other == null)
            {
                return false;
            }
            return Id == other.Id && SourceId == other.SourceId && MessageType == other.MessageType &&
                Subject == other.Subject && MessageBody == other.MessageBody && Sender == other.Sender &&
                Equals(Link, other.Link) && Published == other.Published;
        }

        public override int GetHashCode()
        {
            return Id ^ (SourceId << 16);
        }
    }
}
