/*
 * Hosts the chat web page inside an HTML control and serves as the native side of its message
 * exchange. The constructor makes sure a user "chat" folder exists and loads the saved user and
 * room list from it. The page asks for these through notifications, and its save requests replace
 * them in memory and rewrite both files. A GUI timer sends a status request every ten seconds, and
 * a reply of disconnected or connecting triggers a reconnect message. Outgoing message ids come
 * from one static counter shared by all instances, and ToJson serializes for both the page and the
 * files.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Solvelin.AIEBrowser;
using Solvelin.Ace;
using Lanralin;
using System.Web;
using fastJSON;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Envelope of a saveuser notification; only its data member is kept, and it replaces the
    /// stored user.
    /// </summary>
    public class ChatUserDataJs
    {
        public string type;
        public ChatUserJs data;
    }

    /// <summary>
    /// User record saved as chatusers.ace and sent to the page on getchatuser; every field, flags
    /// included, is a string, so the JSON round-trips as text.
    /// </summary>
    public class ChatUserJs
    {
        public string name;
        public string nick;
        public string publicKey;
        public string privateKey;
        public string email;
        public string online;
    }

    /// <summary>
    /// Room list envelope; the whole object is written to chatrooms.ace, but only its data array is
    /// sent to the page.
    /// </summary>
    public class ChatRoomsDataJs
    {
        public string type;
        public ChatRoomsJs[] data;
    }

    public class ChatRoomsJs
    {
        public string key;
        public string name;
        public string isPublic;
        public string isUser;
        public string[] onlineUsers;
    }

    [MziControl("Chat", "Chat", "__Chat.png", MziControlUsage.All, "Chat")]
    [TypeConverter(typeof(MziControlTypeConverter))]
    public class AceChatControl : HtmlCtrlBase
    {
        /// <summary>
        /// Null until a file loads or the page saves one; while null, both the saved file and the
        /// reply to the page are an empty object {}.
        /// </summary>
        private ChatUserJs m_User;
        private ChatRoomsDataJs m_Rooms;
        private string m_usersFname = "chatusers.ace";
        private string m_roomsFname = "chatrooms.ace";
        /// <summary>
        /// Static, so every chat control draws from one sequence; post-increment means the first
        /// message sent carries id 0.
        /// </summary>
        private static int m_MsgId;
        private string m_ChatFolder = "chat";

        public AceChatControl()
            : base(AceBase.ApplicationOptions.ChatControlPage)
        {
            // With m_SupportItems false, GetUrl never appends the item symbol, so seccode stays
            // empty for chat.
            m_SupportAccount = false;
            m_SupportItems = false;

            // Replaces the page name the base constructor stored from ChatControlPage; GetUrl
            // looks this file up under web\html.
            m_HtmlPage = "app.ace.chat.htm";
            // Ten seconds between HandleGuiTimer calls, which drive the chatstatus polling.
            TimerInterval = 10000;

            // A failed folder creation is only logged; ReadData still runs, and finding no files
            // leaves both fields null.
            if (AceFile.Instance.CreateUserFolder("", m_ChatFolder) == null)
                Logger.WriteError("fail to create Chat folder");

            ReadData();
        }

        /// <summary>
        /// Rewrites both files on every call, even when only one changed; ToJson runs with
        /// save2File true, so the page-only step is skipped.
        /// </summary>
        void SaveData()
        {
            var filePath = AceFile.Instance.GetFilePathForWrite("", m_ChatFolder, m_usersFname);
            var json = "{}";

            if (m_User != null) json = ToJson(m_User, true);
            Lanralin.Misc.Misc.WriteTextFile(filePath, json);

            filePath = AceFile.Instance.GetFilePathForWrite("", m_ChatFolder, m_roomsFname);
            json = "{}";
            if (m_Rooms != null) json = ToJson(m_Rooms, true);
            Lanralin.Misc.Misc.WriteTextFile(filePath, json);
        }

        /// <summary>
        /// A missing file leaves the field unchanged (null at construction), while unparsable
        /// content, or JSON that is not of the expected type after the as cast, resets it to null.
        /// </summary>
        void ReadData()
        {
            var filePath = AceFile.Instance.GetFile("", m_ChatFolder, m_usersFname);
            var json = "";

            if (!string.IsNullOrEmpty(filePath))
            {
                json = Lanralin.Misc.Misc.ReadTextFile(filePath);
                try
                {
                    m_User = fastJSON.JSON.Instance.ToObject(json, typeof(ChatUserJs)) as ChatUserJs;
                }
                catch
                {
                    m_User = null;
                }
            }

            filePath = AceFile.Instance.GetFile("", m_ChatFolder, m_roomsFname);
            if (!string.IsNullOrEmpty(filePath))
            {
                json = Lanralin.Misc.Misc.ReadTextFile(filePath);
                try
                {
                    m_Rooms = fastJSON.JSON.Instance.ToObject(json, typeof(ChatRoomsDataJs)) as ChatRoomsDataJs;
                }
                catch (Exception)
                {
                    m_Rooms = null;
                }
            }
        }

        protected override string GetServerIp()
        {
            var s = Lanralin.CoreClient.CoreClient.GetChatUrl();
            if (string.IsNullOrEmpty(s))
                return null;


            s = s.Replace(@"http://", "");

            return s;
        }


        /// <summary>
        /// Falls back to the active item, then to a placeholder "chatitem", so base navigation
        /// always receives an item.
        /// </summary>
        protected override void DoItemNavigate(Lanralin.Core.Item it)
        {
            Lanralin.Core.Item x = it;
            if (x == null)
                x = GetActiveItem();

            if (x == null)
                x = new Lanralin.Core.Item("chatitem");

            base.DoItemNavigate(x);
        }

        /// <summary>
        /// Entry point used by ChatControlWindow once the core client is connected.
        /// </summary>
        public void StartNavigate()
        {
            var it = GetActiveItem();
            if (it == null)
                it = new Lanralin.Core.Item("chatitem");

            DoItemNavigate(it);
        }

        /// <summary>
        /// Handles the chat requests from the page and hands anything else to the base, which deals
        /// with ready and layout notifications.
        /// </summary>
        protected override void browser__HTMLNotify(aieBrowserEventArgs e)
        {
            Logger.WriteLine("browser__HTMLNotify: {0}", e.Url);

            if (e.Url == @"getchatuser")
            {
                var json = @"{}";
                if (m_User != null) json = ToJson(m_User);

                this.Send("chatuser", (m_MsgId++).ToString(), json);
                return;
            }


            if (e.Url == @"getchatrooms")
            {
                var json = @"{}";
                // Only the room array is sent, so the page gets a JSON array, or {} when no rooms
                // are stored.
                if (m_Rooms != null) json = ToJson(m_Rooms.data);

                this.Send("chatrooms", (m_MsgId++).ToString(), json);
                return;
            }

            if (e.Url == (rx)(rx_i)@"saveuser")
            {
                // The whole notification text is deserialized as ChatUserDataJs, and its data
                // member replaces the stored user before both files are rewritten.
                var u = fastJSON.JSON.Instance.ToObject(e.Url, typeof(ChatUserDataJs)) as ChatUserDataJs;
                m_User = u.data;
                SaveData();
                return;
            }

            if (e.Url == (rx)(rx_i)@"saverooms")
            {
                // The parsed envelope replaces the stored list as a whole, then both files are
                // rewritten.
                m_Rooms = fastJSON.JSON.Instance.ToObject(e.Url, typeof(ChatRoomsDataJs)) as ChatRoomsDataJs;
                SaveData();
                return;
            }

            if (e.Url == (rx)(rx_i)@"^chatstatus\.")
            {
                var status = rx.Post;

                // Answers to the timer's chatstatus request arrive here; as long as the page
                // reports disconnected or connecting, every ten-second poll ends in another
                // chatreconnect message.
                if (status == @"disconnected" || status == @"connecting")
                {
                    Send("chatreconnect", (m_MsgId++).ToString());
                }

                return;
            }


            // Page log lines are copied to the application log and go no further.
            if (e.Url.StartsWith(@"log:"))
            {
                Logger.WriteLine("JS {0}", e.Url);
                return;
            }
            
            
            base.browser__HTMLNotify(e);
        }

        protected override void OnHtmlReady()
        {
            // The base has already marked the page ready; TrySendTemplate then pushes the chat
            // template once per navigation.
            base.OnHtmlReady();
            TrySendTemplate("chat");
        }


        protected override void HandleGuiTimer(object sender, EventArgs eArgs)
        {
            base.HandleGuiTimer(sender, eArgs);
            // Each tick asks the page for its status; before the page is ready these requests wait
            // in the Send queue.
            this.Send("chatstatus", (m_MsgId++).ToString());
        }

        /// <summary>
        /// Null members are left out and fastJSON extensions are off, so the output carries no type
        /// metadata; a serialization failure is logged and returns null.
        /// </summary>
        public static string ToJson(object o, bool save2File = false)
        {
            fastJSON.JSONParameters p = new JSONParameters();
            p.SerializeNullValues = false;
            p.UseExtensions = false;

            try
            {
                string json = fastJSON.JSON.Instance.ToJSON(o, p);
                // Only text bound for the page gets this extra step; file output stays exactly as
                // the serializer produced it.
                if (!save2File)
                    json += (rx)"\\\\n" / "\\\\n";

                return json;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, "ChatControl: Fail to parse JSon object");
                return null;
            }
        }
    }
}
