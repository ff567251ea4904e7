using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Lanralin.Rss
{
    /// <summary>
    /// An RSS 2.0 channel read from a file on this machine.
    /// </summary>
    public class RssFeed
    {
        private RssFeed()
        {
            Items = new List<RssItem>();
        }

        public string Title { get; private set; }

        /// <summary>
        /// The channel's image address (channel/image/url), or null.
        /// </summary>
        public string ImageUrl { get; private set; }

        public List<RssItem> Items { get; private set; }

        /// <summary>
        /// Turns an address into a file path on this machine: a path (relative ones are taken
        /// from baseFolder) or a file:// URL. Any other address gives null.
        /// </summary>
        public static string GetLocalPath(string address, string baseFolder)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return null;
            }
            address = address.Trim();
            Uri uri;
            if (Uri.TryCreate(address, UriKind.Absolute, out uri) && !(uri.IsFile && Path.IsPathRooted(address)))
            {
                return uri.IsFile && (uri.IsLoopback || string.IsNullOrEmpty(uri.Host)) ? uri.LocalPath : null;
            }
            if (address.IndexOf("://", StringComparison.Ordinal) >= 0)
            {
                return null;
            }
            return Path.GetFullPath(Path.IsPathRooted(address) || baseFolder == null ? address : Path.Combine(baseFolder, address));
        }

        /// <summary>
        /// Reads the channel of an RSS 2.0 file. Throws when the file cannot be read or is not RSS.
        /// </summary>
        public static RssFeed Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            XmlElement channel = doc.DocumentElement["channel"];
            if (doc.DocumentElement.LocalName != "rss" || channel == null)
            {
                throw new FormatException("Not an RSS 2.0 file: " + path);
            }
            RssFeed feed = new RssFeed();
            feed.Title = Text(channel, "title");
            XmlElement image = channel["image"];
            if (image != null)
            {
                feed.ImageUrl = Text(image, "url");
            }
            foreach (XmlNode node in channel.ChildNodes)
            {
                XmlElement el = node as XmlElement;
                if (el == null || el.LocalName != "item")
                {
                    continue;
                }
                RssItem item = new RssItem();
                item.Title = Text(el, "title");
                item.Link = Text(el, "link");
                item.Description = Text(el, "description");
                item.Author = Text(el, "author") ?? Text(el, "creator");
                item.Published = ParseDate(Text(el, "pubDate"));
                foreach (XmlNode c in el.ChildNodes)
                {
                    if (c is XmlElement && c.LocalName == "category" && c.InnerText.Trim().Length > 0)
                    {
                        item.Categories.Add(new KeyValuePair<string, string>(((XmlElement)c).GetAttribute("domain"), c.InnerText.Trim()));
                    }
                }
                string guid = Text(el, "guid");
                item.Key = guid ?? item.Link ?? (item.Title + "|" + Text(el, "pubDate"));
                feed.Items.Add(item);
            }
            return feed;
        }

        private static string Text(XmlElement parent, string localName)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement && node.LocalName == localName)
                {
                    string s = node.InnerText.Trim();
                    return s.Length == 0 ? null : s;
                }
            }
            return null;
        }

        private static readonly Dictionary<string, string> s_Zones = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "GMT", "+00:00" }, { "UT", "+00:00" }, { "UTC", "+00:00" }, { "Z", "+00:00" },
            { "EST", "-05:00" }, { "EDT", "-04:00" }, { "CST", "-06:00" }, { "CDT", "-05:00" },
            { "MST", "-07:00" }, { "MDT", "-06:00" }, { "PST", "-08:00" }, { "PDT", "-07:00" }
        };

        /// <summary>
        /// Reads an RFC 822 date ("Tue, 05 May 2026 09:30:00 +0300") as local time; null when the
        /// text is not such a date.
        /// </summary>
        public static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            Match m = Regex.Match(text.Trim(), @"^(?:[A-Za-z]+,\s*)?(\d{1,2}\s+[A-Za-z]{3}\s+\d{2,4}\s+\d{1,2}:\d{2}(?::\d{2})?)\s*([+-]\d{4}|[A-Za-z]+)?$");
            DateTimeOffset dto;
            if (m.Success)
            {
                string zone = "+00:00";
                string z = m.Groups[2].Value;
                if (z.Length == 5 && (z[0] == '+' || z[0] == '-'))
                {
                    zone = z.Substring(0, 3) + ":" + z.Substring(3);
                }
                else if (z.Length > 0 && !s_Zones.TryGetValue(z, out zone))
                {
                    zone = "+00:00";
                }
                string[] formats = { "d MMM yyyy H:mm:ss zzz", "d MMM yyyy H:mm zzz", "d MMM yy H:mm:ss zzz", "d MMM yy H:mm zzz" };
                if (DateTimeOffset.TryParseExact(m.Groups[1].Value + " " + zone, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dto))
                {
                    return dto.LocalDateTime;
                }
            }
            if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dto))
            {
                return dto.LocalDateTime;
            }
            return null;
        }
    }

    /// <summary>
    /// One item of an RSS channel.
    /// </summary>
    public class RssItem
    {
        public RssItem()
        {
            Categories = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// What identifies the item within its channel: its guid, else its link, else its title
        /// and date.
        /// </summary>
        public string Key { get; set; }

        public string Title { get; set; }

        public string Link { get; set; }

        public string Description { get; set; }

        public string Author { get; set; }

        public DateTime? Published { get; set; }

        /// <summary>
        /// The item's categories as (domain, name); the domain is empty when not given.
        /// </summary>
        public List<KeyValuePair<string, string>> Categories { get; private set; }
    }
}
