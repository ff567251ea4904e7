/*
 * Base for browser controls that load a local HTML page and talk to it by evaluating OnAceMessage
 * calls. Messages sent before the page reports ready are queued under m_SyncObj and go out in
 * order ahead of the next send once it is ready. HTML templates from the app-data templates folder
 * go into a static table when the type is first used or on ReloadHtmlSource, and each is pushed to
 * the page at most once per navigation. GetUrl builds the page's file URL with session, server,
 * skin, layout and control query parameters.
 */
using System;
using System.Collections.Generic;
using System.Web;
using fastJSON;
using Solvelin.AIEBrowser;
using Solvelin.Ace;
using Lanralin;
using Lanralin.CoreClient;
using Lanralin.Core;
using Lanralin.Collections;
using Lanralin.Misc;

namespace Solvelin.Ace.UI
{
	public abstract class HtmlCtrlBase : WebBrowserControl
	{
		/// <summary>
		/// Maps each template name to its JS-string-encoded file content; shared by all instances
		/// and rebuilt as a whole on reload.
		/// </summary>
		protected static DSi<string> m_htmlSources;

		protected static fastJSON.JSONParameters jsonParams;

		public HtmlCtrlBase(string html_page) 
		{
			SupportSetCodeJS = true;

		    m_HtmlPage = html_page;

            Cluster.Enabled = false;
        }

		/// <summary>
		/// Runs before the type is first used; if the templates folder is missing, the exception
		/// from Directory.GetFiles surfaces as a TypeInitializationException and no control of this
		/// type can be created.
		/// </summary>
		static HtmlCtrlBase()
		{
			jsonParams = new fastJSON.JSONParameters();
			jsonParams.SerializeNullValues = false;
			jsonParams.EnableAnonymousTypes = true;
			jsonParams.UseEscapedUnicode = false;

			LoadHtmlSource();
		}

		protected string m_HtmlPage = string.Empty;
		/// <summary>
		/// Names of templates already sent in the current navigation; OnNavigate clears it.
		/// </summary>
		protected HashSet<string> m_ppdPushed = new HashSet<string>();
		protected bool HasOptionToolbar;

		protected object m_SyncObj = new object();
		protected bool m_HtmlReady;
		protected Queue<JSMessage> m_PendingMessages = new Queue<JSMessage>();

		protected string m_HtmlLayoutParameters = "";

		private object m_EvalSyncObj = new object();

		private static void LoadHtmlSource()
		{
			m_htmlSources = new DSi<string>();

			// Each *.htm file is keyed by its name without extension, so chat.htm becomes "chat".
			string folder = System.IO.Path.Combine(AceFile.Instance.AceAppData, @"web\html\templates");

			string[] files = System.IO.Directory.GetFiles(folder, "*.htm");
			foreach (var fileName in files)
			{
				var name = System.IO.Path.GetFileNameWithoutExtension(fileName);
				var fileContent = System.IO.File.ReadAllText(fileName);
				// Encoded as a JS string body so it can sit inside the quotes DoSend adds.
				var json = HttpUtility.JavaScriptStringEncode(fileContent);

				m_htmlSources[name] = json;
			}
		}

		public static void ReloadHtmlSource()
		{
			LoadHtmlSource();
		}

		protected virtual void TrySendTemplate(string template)
		{
			string json = null;
			// Marked as pushed before the lookup, so a missing template throws only on the first
			// attempt in each navigation.
			if (m_ppdPushed.Contains(template)) return;
			m_ppdPushed.Add(template);

			if (!m_htmlSources.TryGetValue(template, out json))
				throw (E)("missing html source " + template);

			Send("ppd.load", template, json);
        }

		protected virtual void OnNavigate()
		{
			lock (m_SyncObj)
			{
				// Drops unsent messages and the pushed-template marks, so the new page receives
				// its templates again.
				m_PendingMessages.Clear();
				m_ppdPushed.Clear();
			}
		}

		[System.ComponentModel.DefaultValue("")]
		[Saveable]
		public string HtmlLayoutParameters
		{
			get	{ return m_HtmlLayoutParameters; }
			set
			{
				m_HtmlLayoutParameters = value;
			}
		}

		protected override Solvelin.AIEBrowser.aiebrowser GetBrowser()
		{
			var bt = aiefarm.BROWSER_TYPE.Chromium;

            Logger.WriteVerbose("{0}.GetBrowser({1})", GetType(), bt);

			return aiefarm.GetBrowser(System.Windows.Forms.Form.ActiveForm, bt);
		}

		protected override void browser__HTMLNotify(aieBrowserEventArgs e)
		{
			if (e.Url == "ready")
			{
				lock (m_SyncObj)
				{
					// OnHtmlReady runs after this, outside the lock, so subclasses can push
					// templates once the page can receive them.
					m_HtmlReady = true;
				}
				OnHtmlReady();
				return;
			}

            if (e.Url == (rx)@"^layout=")
            {
                // Layout notifications go to OnHtmlLayout, which stores the new parameters.
                this.OnHtmlLayout();
                return;
            }

			base.browser__HTMLNotify(e);
		}

		/// <summary>
		/// Queues the message while not ready; once ready, the queue is drained first in FIFO order
		/// and then the new message is sent, all under one lock so concurrent sends cannot
		/// interleave.
		/// </summary>
		public virtual void Send(string message, string info, object data = null)
		{
			lock (m_SyncObj)
			{
				var msg = new JSMessage(message, info, data);

				if (!m_HtmlReady)
				{
					m_PendingMessages.Enqueue(msg);
					return;
				}

				// Queued messages are flushed only by a later Send; becoming ready does not send
				// them by itself.
				while (m_PendingMessages.Count > 0)
				{
					var pending = m_PendingMessages.Dequeue();
					DoSend(pending);
				}

				DoSend(msg);
			}
		}

		/// <summary>
		/// Builds OnAceMessage({...}), quoting data with ' for any browser except Internet Explorer
		/// and leaving it bare there; kind chatstatus, info 5 and data {} give data: '{}' under
		/// Chromium. A null data string or any exception sends nothing.
		/// </summary>
		protected virtual void DoSend(JSMessage msg)
		{
			try
			{
				var data = StringifyMessageData(msg);
				if (data == null) return;

				var json = string.Format("{{\"revision\":{0}, \"message\":\"{1}\", \"info\":\"{2}\", \"data\": {4}{3}{4}}}", msg.Revision, msg.Kind, msg.Info, data, 
					(browser_.BrowserType != aiefarm.BROWSER_TYPE.InternetExplorer) ? @"'" : "");

				lock (m_EvalSyncObj)
				{
					browser_.EvalScript("OnAceMessage(" + json + ")");
				}
			}
			catch { }
		}

		protected virtual string StringifyMessageData(JSMessage msg)
		{
			// Any data object is sent through ToString, and null becomes {}.
			return (msg.Data ?? "{}").ToString();
		}

		protected virtual string GetServerIp()
		{
			return CoreClient.GetCoreHttpUrl();
		}

		protected virtual string GetTypeName()
		{
			return this.GetType().Name;
		}

		protected virtual string GetUrl(Item it)
		{
			// Returns null without an item or when the page file is not found under web\html;
			// otherwise each optional query part is left out when empty, and control= is always
			// added last.
			if (it == null) return null;

			string url = "";
			string htmlFile = AceFile.Instance.GetFile(null, @"web\html", m_HtmlPage);
			if (htmlFile == null)
				return null;

			string serverIp = GetServerIp();
			var session = CoreClient.SessionId;

			var ub = new System.UriBuilder() { Path = htmlFile, Host="", Scheme = "file://"};
			url = ub.ToString() + "?seccode=";

			// Symbols containing # are not added, which leaves seccode empty.
			if (m_SupportItems && it.FullSymbol != null && !it.FullSymbol.Contains("#"))
			{
				url += it.FullSymbol;
			}

			if (!string.IsNullOrEmpty(serverIp))
				url += "&ip=" + serverIp;

			if (!string.IsNullOrEmpty(session))
				url += "&session=" + session;

			var skinCss = AceSkinManager.Instance.CurrentSkin.GetCssFname(this.PrivateColorRef);
			if (!string.IsNullOrEmpty(skinCss))
				url += "&skin=" + skinCss;

			var layout = this.HtmlLayoutParameters;
			if (!string.IsNullOrEmpty(layout))
				url += "&layout=" + layout;

			if (SupportAccount && Context != null && !string.IsNullOrEmpty(Context.Symbol))
				url += "&context={" + Context.ToString() + "}";

			url += "&control=" + GetTypeName();

			return url;
		}

        protected override Uri GetUri(Lanralin.Core.Item it)
        {
            var url = GetUrl(it);
            if (url == null)
                return null;

            return new System.Uri(url);
        }

		protected void OnHtmlSkinChanged()
		{
			var skinCss = AceSkinManager.Instance.CurrentSkin.GetCssFname(this.PrivateColorRef);
			// Backslashes are doubled because the path ends up inside a JS string literal built by
			// DoSend.
			skinCss = skinCss.Replace(@"\", @"\\");

			Send("skin.load", "", skinCss);
		}

		protected override void OnSkinChanged()
		{
			base.OnSkinChanged();
			// Nothing is sent to the page while m_FirstTime is set.
			if (m_FirstTime)
				return;

			this.OnHtmlSkinChanged();

			var it = GetActiveItem();
			if (it != null && it != Item.Empty)
				Cluster.GetNewClusterId(true);
		}

        /// <summary>
        /// Returns null for null and true/false for bools; anything else is quoted after all ' and
        /// " characters are removed, then JS-string-encoded, so it's "x" becomes \"its x\".
        /// </summary>
        protected string NormalizeJson(object value)
        {
            if (value == null)
                return "null";

            var tostr = value.ToString();

            if (value is bool)
                return tostr.ToLower();

            if (tostr == null)
                return "null";

            tostr = tostr.Replace(@"""", "");
            tostr = tostr.Replace(@"'", "");

            return HttpUtility.JavaScriptStringEncode("\"" + tostr + "\"");
        }

		protected override void OnResize(EventArgs e)
		{
			// Reports the new size to the page, or queues the report if the page isn't ready yet.
			string data = string.Format("{{ \"width\":{0}, \"height\":{1} }}", this.Width, this.Height);
			Send("resize", "", data);
			
			base.OnResize(e);
		}

		protected virtual void OnHtmlReady()
		{
		}

        protected virtual void OnHtmlLayout()
        {
            // The stored text is appended as layout= to URLs built afterwards by GetUrl.
            HtmlLayoutParameters = rx.Post;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Tells the page that the control got focus.
            Send("focus", "on", "{}");
        }
    }
}
