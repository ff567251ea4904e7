// Stand-in for the message (RSS) service "LanralinRssServer": keeps users, a source tree per user,
// the sources (the data file's default ones and those users add), read marks and open message
// requests, and reads each source's messages from the RSS 2.0 file its address names on this
// machine. It runs in this process; MessageServiceClient reaches it by host and port.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Lanralin.Rss;

namespace Lanralin.Message
{
    public class MessageServer : IMessageService
    {
        public const string ServicePath = "/Lanralin/Rss/Mesg";
        private const string RootName = "RSS";

        private static readonly Dictionary<string, MessageServer> s_Servers = new Dictionary<string, MessageServer>();

        private readonly object m_Lock = new object();
        private readonly string m_StateFile;
        private readonly Dictionary<int, SourceEntry> m_Sources = new Dictionary<int, SourceEntry>();
        private readonly Dictionary<int, UserEntry> m_Users = new Dictionary<int, UserEntry>();
        private readonly Dictionary<string, MessageId> m_MessageIds = new Dictionary<string, MessageId>();
        private readonly Dictionary<string, RequestSession> m_Requests = new Dictionary<string, RequestSession>();
        private string m_DefaultTree;
        private int m_NextSourceId = 1;
        private int m_NextUserId = 1;
        private int m_NextMessageId = 1;
        private int m_NextRequestId = 1;

        private MessageServer(string key, string dataFile, string stateFile)
        {
            Address = key;
            DataFolder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            m_StateFile = stateFile;

            XElement data = XElement.Load(dataFile);
            foreach (XElement s in data.Elements("Source"))
            {
                SourceEntry src = ReadSource(s);
                src.IsDefault = true;
                m_Sources[src.Id] = src;
                m_NextSourceId = Math.Max(m_NextSourceId, src.Id + 1);
            }
            XElement tree = data.Element("DefaultTree");
            m_DefaultTree = new XElement("Rss", tree == null ? null : tree.Elements()).ToString(SaveOptions.DisableFormatting);

            if (m_StateFile != null && File.Exists(m_StateFile))
            {
                LoadState(XElement.Load(m_StateFile));
            }
            Running = true;
        }

        /// <summary>
        /// "host:port" the service listens at.
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Folder of the data file; relative source addresses are read from it.
        /// </summary>
        public string DataFolder { get; private set; }

        public bool Running { get; private set; }

        /// <summary>
        /// Starts a service at address ("127.0.0.1:8523" or "net.tcp://127.0.0.1:8523") with the
        /// default sources and tree of dataFile. With a stateFile, users, their trees and sources,
        /// read marks and message ids are kept there across starts.
        /// </summary>
        public static MessageServer Start(string address, string dataFile, string stateFile = null)
        {
            string key = GetKey(ToUri(address));
            if (key == null)
            {
                throw new ArgumentException("The message service runs on this machine only: " + address);
            }
            lock (s_Servers)
            {
                if (s_Servers.ContainsKey(key))
                {
                    throw new InvalidOperationException("A message service already runs at " + key);
                }
                MessageServer server = new MessageServer(key, dataFile, stateFile);
                s_Servers[key] = server;
                return server;
            }
        }

        public void Stop()
        {
            lock (s_Servers)
            {
                Running = false;
                s_Servers.Remove(Address);
            }
        }

        /// <summary>
        /// The running service that serves this endpoint address, or null.
        /// </summary>
        public static MessageServer Find(Uri endpoint)
        {
            string key = GetKey(endpoint);
            if (key == null || !string.Equals(endpoint.AbsolutePath.TrimEnd('/'), ServicePath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            lock (s_Servers)
            {
                MessageServer server;
                return s_Servers.TryGetValue(key, out server) ? server : null;
            }
        }

        private static Uri ToUri(string address)
        {
            return new Uri(address.Contains("://") ? address : "net.tcp://" + address);
        }

        private static string GetKey(Uri uri)
        {
            IPAddress ip;
            bool local = uri.IsLoopback || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip));
            return local ? uri.Host.ToLowerInvariant() + ":" + uri.Port : null;
        }

        #region Users and trees

        public int GetUserId(string userName)
        {
            lock (m_Lock)
            {
                UserEntry user = m_Users.Values.FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
                return user == null ? 0 : user.Id;
            }
        }

        public int AddUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return 0;
            }
            lock (m_Lock)
            {
                int id = GetUserId(userName);
                if (id > 0)
                {
                    return id;
                }
                UserEntry user = new UserEntry { Id = m_NextUserId++, Name = userName };
                m_Users[user.Id] = user;
                SaveState();
                return user.Id;
            }
        }

        /// <summary>
        /// The user's tree (the default tree until the user saves one): &lt;Rss&gt; holding
        /// &lt;Group Name=".."&gt; and &lt;RssFeed Id=".."/&gt; elements, after a comment that names
        /// the root. Null for an unknown user.
        /// </summary>
        public string GetUserSourcesTree(int userId)
        {
            lock (m_Lock)
            {
                UserEntry user;
                if (!m_Users.TryGetValue(userId, out user))
                {
                    return null;
                }
                XElement tree = XElement.Parse(user.Tree ?? m_DefaultTree);
                foreach (XElement group in tree.DescendantsAndSelf("Group").Where(g => g.IsEmpty).ToList())
                {
                    group.Value = string.Empty;
                }
                return new XComment(RootName).ToString() + tree.ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>
        /// Gives the user the default tree again and deletes the sources the user added.
        /// </summary>
        public string SetUserDefaultFeedsTree(int userId)
        {
            lock (m_Lock)
            {
                UserEntry user;
                if (!m_Users.TryGetValue(userId, out user))
                {
                    return null;
                }
                foreach (SourceEntry src in m_Sources.Values.Where(s => s.Owner == userId).ToList())
                {
                    RemoveSource(src);
                }
                user.Tree = null;
                SaveState();
                return GetUserSourcesTree(userId);
            }
        }

        /// <summary>
        /// Keeps the user's tree; feeds of sources that do not exist are left out.
        /// </summary>
        public bool SaveUserFeedsTree(int userId, string treeXml)
        {
            lock (m_Lock)
            {
                UserEntry user;
                if (!m_Users.TryGetValue(userId, out user) || string.IsNullOrEmpty(treeXml))
                {
                    return false;
                }
                try
                {
                    XElement tree = XElement.Parse(treeXml);
                    tree.Descendants("RssFeed").Where(f => !ParseIds((string)f.Attribute("Id")).Any(m_Sources.ContainsKey)).Remove();
                    user.Tree = tree.ToString(SaveOptions.DisableFormatting);
                }
                catch (System.Xml.XmlException)
                {
                    return false;
                }
                SaveState();
                return true;
            }
        }

        #endregion

        #region Sources

        /// <summary>
        /// The sources whose ids are in the comma list, or all sources when it is null or empty.
        /// </summary>
        public List<LanralinMessageSource> GetSources(string sourceIds)
        {
            lock (m_Lock)
            {
                IEnumerable<SourceEntry> sources = string.IsNullOrEmpty(sourceIds)
                    ? m_Sources.Values
                    : ParseIds(sourceIds).Where(m_Sources.ContainsKey).Select(id => m_Sources[id]);
                return sources.OrderBy(s => s.Id).Select(s => s.ToSource()).ToList();
            }
        }

        public LanralinMessageSource GetSource(int sourceId)
        {
            lock (m_Lock)
            {
                SourceEntry src;
                return m_Sources.TryGetValue(sourceId, out src) ? src.ToSource() : null;
            }
        }

        /// <summary>
        /// Adds a source of the user. On error the answer is a Root source whose caption is the
        /// error.
        /// </summary>
        public LanralinMessageSource AddSource(int userId, LanralinMessageType messageType, string caption, string url)
        {
            lock (m_Lock)
            {
                string err = !m_Users.ContainsKey(userId) ? "!error!unknown user " + userId : CheckUrl(url);
                if (err != null)
                {
                    return new LanralinMessageSource(LanralinMessageType.Root, 0, err, url, false, null);
                }
                SourceEntry src = new SourceEntry
                {
                    Id = m_NextSourceId++,
                    Type = messageType,
                    Caption = string.IsNullOrEmpty(caption) ? url : caption,
                    Url = url.Trim(),
                    Owner = userId
                };
                m_Sources[src.Id] = src;
                Refresh(src);
                SaveState();
                return src.ToSource();
            }
        }

        /// <summary>
        /// Changes the caption and address of a source the user added; a null caption or
        /// address is kept. Returns null, or the error.
        /// </summary>
        public string EditSource(int userId, int sourceId, string caption, string url)
        {
            lock (m_Lock)
            {
                SourceEntry src;
                string err = CheckOwner(userId, sourceId, out src) ?? (url == null ? null : CheckUrl(url));
                if (err != null)
                {
                    return err;
                }
                if (!string.IsNullOrEmpty(caption))
                {
                    src.Caption = caption;
                }
                if (url != null && url.Trim() != src.Url)
                {
                    src.Url = url.Trim();
                    ForgetMessages(src);
                    Refresh(src);
                }
                SaveState();
                return null;
            }
        }

        /// <summary>
        /// Deletes a source the user added, also from every user's tree. Returns null, or the
        /// error.
        /// </summary>
        public string DeleteSource(int userId, int sourceId)
        {
            lock (m_Lock)
            {
                SourceEntry src;
                string err = CheckOwner(userId, sourceId, out src);
                if (err != null)
                {
                    return err;
                }
                RemoveSource(src);
                SaveState();
                return null;
            }
        }

        private string CheckOwner(int userId, int sourceId, out SourceEntry src)
        {
            if (!m_Sources.TryGetValue(sourceId, out src))
            {
                return "!error!no source " + sourceId;
            }
            if (src.IsDefault)
            {
                return "!error!source " + sourceId + " is a default source";
            }
            return src.Owner == userId ? null : "!error!source " + sourceId + " belongs to another user";
        }

        private string CheckUrl(string url)
        {
            string path = RssFeed.GetLocalPath(url, DataFolder);
            if (path == null)
            {
                return "!error!not a file on this machine: " + url;
            }
            return File.Exists(path) ? null : "!error!no such file: " + path;
        }

        private void RemoveSource(SourceEntry src)
        {
            m_Sources.Remove(src.Id);
            ForgetMessages(src);
            string feed = src.Id.ToString(CultureInfo.InvariantCulture);
            foreach (UserEntry user in m_Users.Values.Where(u => u.Tree != null))
            {
                XElement tree = XElement.Parse(user.Tree);
                tree.Descendants("RssFeed").Where(f => (string)f.Attribute("Id") == feed).Remove();
                user.Tree = tree.ToString(SaveOptions.DisableFormatting);
            }
        }

        private void ForgetMessages(SourceEntry src)
        {
            string prefix = src.Id + "|";
            foreach (string key in m_MessageIds.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
            {
                m_MessageIds.Remove(key);
            }
            src.Stamp = null;
            src.Items = new List<Item>();
        }

        /// <summary>
        /// Reads the source's file again when it has changed since the last reading.
        /// </summary>
        private void Refresh(SourceEntry src)
        {
            string path = RssFeed.GetLocalPath(src.Url, DataFolder);
            FileInfo fi = path == null ? null : new FileInfo(path);
            if (fi == null || !fi.Exists)
            {
                src.Items = new List<Item>();
                src.Stamp = null;
                return;
            }
            string stamp = fi.LastWriteTimeUtc.Ticks + ":" + fi.Length;
            if (stamp == src.Stamp)
            {
                return;
            }
            RssFeed feed;
            try
            {
                feed = RssFeed.Load(path);
            }
            catch (Exception ex)
            {
                // A file in the middle of being written is read again on the next request.
                Logger.WriteException(ex, "Message service: cannot read " + path);
                return;
            }
            src.Stamp = stamp;
            string image = RssFeed.GetLocalPath(feed.ImageUrl, Path.GetDirectoryName(path));
            src.ImageData = image != null && File.Exists(image) ? File.ReadAllBytes(image) : null;

            List<Item> items = new List<Item>();
            HashSet<int> ids = new HashSet<int>();
            foreach (RssItem ri in feed.Items)
            {
                string key = src.Id + "|" + ri.Key;
                MessageId mid;
                if (!m_MessageIds.TryGetValue(key, out mid))
                {
                    mid = new MessageId { Id = m_NextMessageId++, Received = DateTime.Now };
                    m_MessageIds[key] = mid;
                    m_Dirty = true;
                }
                if (!ids.Add(mid.Id))
                {
                    continue;
                }
                Uri link;
                LanralinMessage m = new LanralinMessage
                {
                    Id = mid.Id,
                    SourceId = src.Id,
                    MessageType = src.Type,
                    Level = ri.Categories.Any(c => c.Key == "level" && string.Equals(c.Value, "critical", StringComparison.OrdinalIgnoreCase))
                        ? LanralinMessageLevel.Critical : LanralinMessageLevel.Normal,
                    Sender = ri.Author ?? feed.Title,
                    Subject = ri.Title ?? string.Empty,
                    MessageBody = ri.Description ?? string.Empty,
                    Link = Uri.TryCreate(ri.Link, UriKind.RelativeOrAbsolute, out link) ? link : null,
                    Published = ri.Published ?? mid.Received,
                    Received = mid.Received
                };
                items.Add(new Item
                {
                    Message = m,
                    Symbols = ri.Categories.Where(c => c.Key == "" || c.Key == "symbol").Select(c => c.Value).ToArray(),
                    Text = (m.Subject + " " + m.Sender + " " + LanralinMessage.ToPlainText(m.MessageBody)).ToLowerInvariant(),
                    Version = string.Join("\u0001", m.Subject, m.Sender, m.MessageBody, ri.Link, m.Published.Ticks, m.Level)
                });
            }
            src.Items = items;
        }

        #endregion

        #region Messages

        /// <summary>
        /// Opens a request; its updates are then fetched with GetMessagesRequestUpdates. A request
        /// not polled for timeoutMinutes (10 when 0) is dropped. Returns the request id, or an
        /// "!error!" text.
        /// </summary>
        public string GetMessagesRequestId(int userId, string sourceIds, int daysBack, int topN, LanralinReadState readFilter,
            string secSymbols, string filterByString, int bodyLength, int lastMessageId, int timeoutMinutes)
        {
            lock (m_Lock)
            {
                if (!m_Users.ContainsKey(userId))
                {
                    return "!error!unknown user " + userId;
                }
                DropExpiredRequests();
                RequestSession rs = new RequestSession
                {
                    Id = "rq" + m_NextRequestId++,
                    Filter = new Filter(userId, sourceIds, daysBack, topN, readFilter, secSymbols, filterByString, bodyLength, lastMessageId),
                    Timeout = TimeSpan.FromMinutes(timeoutMinutes > 0 ? timeoutMinutes : 10),
                    LastUsed = DateTime.Now
                };
                m_Requests[rs.Id] = rs;
                return rs.Id;
            }
        }

        /// <summary>
        /// Marks the messages of the comma lists read and unread for the request's user, then
        /// answers what changed since the request's last answer: new and changed messages, and a
        /// Remove message for each one that no longer matches. The first answer holds all that
        /// match.
        /// </summary>
        public LanralinMessagesResult GetMessagesRequestUpdates(string requestId, string readIds, string unreadIds)
        {
            lock (m_Lock)
            {
                DropExpiredRequests();
                RequestSession rs;
                if (requestId == null || !m_Requests.TryGetValue(requestId, out rs))
                {
                    return new LanralinMessagesResult(null, "!error!RssReqId unknown request " + requestId);
                }
                rs.LastUsed = DateTime.Now;
                UserEntry user;
                if (!m_Users.TryGetValue(rs.Filter.UserId, out user))
                {
                    return new LanralinMessagesResult(null, "!error!unknown user " + rs.Filter.UserId);
                }
                int before = user.Read.Count;
                user.Read.UnionWith(ParseIds(readIds));
                user.Read.ExceptWith(ParseIds(unreadIds));
                m_Dirty |= before != user.Read.Count || !string.IsNullOrEmpty(unreadIds);

                List<Item> current = Select(rs.Filter, user);
                List<LanralinMessage> updates = new List<LanralinMessage>();
                Dictionary<int, string> sent = new Dictionary<int, string>();
                foreach (Item item in current)
                {
                    LanralinMessage m = item.Message;
                    string version = item.Version + "\u0001" + m.Read;
                    sent[m.Id] = version;
                    string old;
                    if (!rs.Sent.TryGetValue(m.Id, out old) || old != version)
                    {
                        updates.Add(m);
                    }
                }
                foreach (KeyValuePair<int, int> gone in rs.SentSources.Where(kv => !sent.ContainsKey(kv.Key)))
                {
                    updates.Add(new LanralinMessage { Id = gone.Key, SourceId = gone.Value, MessageType = LanralinMessageType.Remove });
                }
                rs.Sent = sent;
                rs.SentSources = current.ToDictionary(i => i.Message.Id, i => i.Message.SourceId);
                Flush();
                return new LanralinMessagesResult(updates, null);
            }
        }

        public void CloseMessagesRequest(string requestId)
        {
            lock (m_Lock)
            {
                if (requestId != null)
                {
                    m_Requests.Remove(requestId);
                }
            }
        }

        /// <summary>
        /// The messages that match, at once and without a request.
        /// </summary>
        public LanralinMessagesResult GetMessages(int userId, string sourceIds, int daysBack, int topN, LanralinReadState readFilter,
            string secSymbols, string filterByString, int bodyLength, int lastMessageId)
        {
            lock (m_Lock)
            {
                UserEntry user;
                if (!m_Users.TryGetValue(userId, out user))
                {
                    return new LanralinMessagesResult(null, "!error!unknown user " + userId);
                }
                Filter f = new Filter(userId, sourceIds, daysBack, topN, readFilter, secSymbols, filterByString, bodyLength, lastMessageId);
                List<LanralinMessage> messages = Select(f, user).Select(i => i.Message).ToList();
                Flush();
                return new LanralinMessagesResult(messages, null);
            }
        }

        /// <summary>
        /// The messages of the filter's sources that pass it, newest first, as copies carrying the
        /// user's read marks.
        /// </summary>
        private List<Item> Select(Filter f, UserEntry user)
        {
            DateTime from = f.DaysBack >= 1 && f.DaysBack < 36500 ? DateTime.Today.AddDays(1 - f.DaysBack) : DateTime.MinValue;
            List<Item> found = new List<Item>();
            foreach (int id in f.SourceIds)
            {
                SourceEntry src;
                if (!m_Sources.TryGetValue(id, out src))
                {
                    continue;
                }
                Refresh(src);
                foreach (Item item in src.Items)
                {
                    bool read = user.Read.Contains(item.Message.Id);
                    if (item.Message.Published < from || item.Message.Id <= f.LastMessageId ||
                        (f.ReadFilter == LanralinReadState.Read && !read) || (f.ReadFilter == LanralinReadState.Unread && read) ||
                        (f.Symbols.Length > 0 && !item.Symbols.Any(s => f.Symbols.Contains(s, StringComparer.OrdinalIgnoreCase))) ||
                        (f.Text.Length > 0 && !item.Text.Contains(f.Text)))
                    {
                        continue;
                    }
                    found.Add(item);
                }
            }
            IEnumerable<Item> newest = found.OrderByDescending(i => i.Message.Published).ThenByDescending(i => i.Message.Id);
            if (f.TopN > 0)
            {
                newest = newest.Take(f.TopN);
            }
            List<Item> result = new List<Item>();
            foreach (Item item in newest)
            {
                LanralinMessage m = item.Message.Clone();
                m.Read = user.Read.Contains(m.Id);
                if (f.BodyLength > 0 && m.MessageBody.Length > f.BodyLength)
                {
                    m.MessageBody = m.MessageBody.Substring(0, f.BodyLength);
                }
                result.Add(new Item { Message = m, Version = item.Version });
            }
            return result;
        }

        private void DropExpiredRequests()
        {
            DateTime now = DateTime.Now;
            foreach (string id in m_Requests.Values.Where(r => now - r.LastUsed > r.Timeout).Select(r => r.Id).ToList())
            {
                m_Requests.Remove(id);
            }
        }

        private static IEnumerable<int> ParseIds(string ids)
        {
            int id;
            return (ids ?? string.Empty).Split(',')
                .Where(s => int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                .Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture));
        }

        #endregion

        #region State file

        private bool m_Dirty;

        private void SaveState()
        {
            m_Dirty = true;
            Flush();
        }

        /// <summary>
        /// Writes the state file when something kept in it has changed.
        /// </summary>
        private void Flush()
        {
            if (!m_Dirty || m_StateFile == null)
            {
                return;
            }
            XElement state = new XElement("State",
                new XAttribute("NextSourceId", m_NextSourceId),
                new XAttribute("NextUserId", m_NextUserId),
                new XAttribute("NextMessageId", m_NextMessageId),
                m_Users.Values.Select(u => new XElement("User", new XAttribute("Id", u.Id), new XAttribute("Name", u.Name),
                    new XAttribute("Read", string.Join(",", u.Read.OrderBy(i => i))), u.Tree == null ? null : new XElement("Tree", u.Tree))),
                m_Sources.Values.Where(s => !s.IsDefault).Select(s => new XElement("Source", new XAttribute("Id", s.Id),
                    new XAttribute("Type", s.Type), new XAttribute("Caption", s.Caption), new XAttribute("Url", s.Url),
                    new XAttribute("Owner", s.Owner))),
                m_MessageIds.Select(kv => new XElement("Message", new XAttribute("Key", kv.Key), new XAttribute("Id", kv.Value.Id),
                    new XAttribute("Received", kv.Value.Received.ToString("o", CultureInfo.InvariantCulture)))));
            string dir = Path.GetDirectoryName(Path.GetFullPath(m_StateFile));
            Directory.CreateDirectory(dir);
            state.Save(m_StateFile);
            m_Dirty = false;
        }

        private void LoadState(XElement state)
        {
            m_NextSourceId = Math.Max(m_NextSourceId, (int)state.Attribute("NextSourceId"));
            m_NextUserId = (int)state.Attribute("NextUserId");
            m_NextMessageId = (int)state.Attribute("NextMessageId");
            foreach (XElement u in state.Elements("User"))
            {
                UserEntry user = new UserEntry { Id = (int)u.Attribute("Id"), Name = (string)u.Attribute("Name"), Tree = (string)u.Element("Tree") };
                user.Read.UnionWith(ParseIds((string)u.Attribute("Read")));
                m_Users[user.Id] = user;
            }
            foreach (XElement s in state.Elements("Source"))
            {
                SourceEntry src = ReadSource(s);
                src.Owner = (int)s.Attribute("Owner");
                m_Sources[src.Id] = src;
            }
            foreach (XElement m in state.Elements("Message"))
            {
                m_MessageIds[(string)m.Attribute("Key")] = new MessageId
                {
                    Id = (int)m.Attribute("Id"),
                    Received = DateTime.Parse((string)m.Attribute("Received"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                };
            }
        }

        private static SourceEntry ReadSource(XElement s)
        {
            return new SourceEntry
            {
                Id = (int)s.Attribute("Id"),
                Type = (LanralinMessageType)Enum.Parse(typeof(LanralinMessageType), (string)s.Attribute("Type") ?? "Feed", true),
                Caption = (string)s.Attribute("Caption"),
                Url = (string)s.Attribute("Url")
            };
        }

        #endregion

        private class SourceEntry
        {
            public int Id;
            public LanralinMessageType Type;
            public string Caption;
            public string Url;
            public bool IsDefault;
            public int Owner;
            public byte[] ImageData;
            public string Stamp;
            public List<Item> Items = new List<Item>();

            public LanralinMessageSource ToSource()
            {
                return new LanralinMessageSource(Type, Id, Caption, Url, IsDefault, ImageData);
            }
        }

        private class Item
        {
            public LanralinMessage Message;
            public string[] Symbols;
            public string Text;
            public string Version;
        }

        private class MessageId
        {
            public int Id;
            public DateTime Received;
        }

        private class UserEntry
        {
            public int Id;
            public string Name;
            public string Tree;
            public HashSet<int> Read = new HashSet<int>();
        }

        private class Filter
        {
            public Filter(int userId, string sourceIds, int daysBack, int topN, LanralinReadState readFilter,
                string secSymbols, string filterByString, int bodyLength, int lastMessageId)
            {
                UserId = userId;
                SourceIds = ParseIds(sourceIds).Distinct().ToArray();
                DaysBack = daysBack;
                TopN = topN;
                ReadFilter = readFilter;
                Symbols = (secSymbols ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
                Text = (filterByString ?? string.Empty).Trim().ToLowerInvariant();
                BodyLength = bodyLength;
                LastMessageId = lastMessageId;
            }

            public readonly int UserId;
            public readonly int[] SourceIds;
            public readonly int DaysBack;
            public readonly int TopN;
            public readonly LanralinReadState ReadFilter;
            public readonly string[] Symbols;
            public readonly string Text;
            public readonly int BodyLength;
            public readonly int LastMessageId;
        }

        private class RequestSession
        {
            public string Id;
            public Filter Filter;
            public TimeSpan Timeout;
            public DateTime LastUsed;
            public Dictionary<int, string> Sent = new Dictionary<int, string>();
            public Dictionary<int, int> SentSources = new Dictionary<int, int>();
        }
    }
}
