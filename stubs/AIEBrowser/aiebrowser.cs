// Stand-in for the third-party Solvelin.AIEBrowser browser wrapper (aiebrowser, aiefarm,
// aieBrowserEventArgs, iemessage). It renders nothing: the control records the address navigated
// to and the scripts evaluated, shows the address as text, and lets a page's notifications, Ace
// messages and function keys be raised back to it by a call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Solvelin.AIEBrowser
{
    /// <summary>A message from the page to its host.</summary>
    public class iemessage
    {
        public enum Notification
        {
            HTMLNotify,
            HTMLAceEvent,
            HTMLContextMenuClick,
            FKeyDown,
        }

        public iemessage(Notification notifyCode, string strParam = null, int intParam = 0, long longParam = 0)
        {
            NotifyCode = notifyCode;
            StrParam = strParam;
            IntParam = intParam;
            LongParam = longParam;
        }

        public Notification NotifyCode { get; private set; }
        public string StrParam { get; private set; }
        public int IntParam { get; private set; }
        public long LongParam { get; private set; }
    }

    public class aieBrowserEventArgs : EventArgs
    {
        public aieBrowserEventArgs(string url, iemessage message)
        {
            Url = url;
            Message = message;
        }

        /// <summary>The address, or for a page notification the text the page sent.</summary>
        public string Url { get; private set; }
        public iemessage Message { get; private set; }
    }

    public class aiebrowser : Control
    {
        public delegate void aieBrowserMessageHandler(aieBrowserEventArgs e);

        private readonly List<string> m_History = new List<string>();
        private readonly List<string> m_Scripts = new List<string>();

        public aiebrowser(aiefarm.BROWSER_TYPE browserType)
        {
            BrowserType = browserType;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        public event aieBrowserMessageHandler AddressChanged;
        public event aieBrowserMessageHandler aieMessageReceived;
        public event aieBrowserMessageHandler FKeyDown;
        public event aieBrowserMessageHandler HTMLNotify;

        public aiefarm.BROWSER_TYPE BrowserType { get; private set; }
        /// <summary>The address last navigated to.</summary>
        public string Url { get; private set; }
        /// <summary>Every address navigated to, oldest first.</summary>
        public IList<string> History { get { return m_History.AsReadOnly(); } }
        /// <summary>Every script evaluated, oldest first.</summary>
        public IList<string> EvaluatedScripts { get { lock (m_Scripts) return m_Scripts.ToArray(); } }

        public void Navigate(string url)
        {
            Url = url;
            m_History.Add(url);
            Text = url;
            Invalidate();
            Raise(AddressChanged, url, null);
        }

        public void EvalScript(string script)
        {
            lock (m_Scripts)
                m_Scripts.Add(script);
        }

        /// <summary>Tells the browser that its window moved, so the page is laid out again.</summary>
        public void Moved()
        {
            PerformLayout();
            Invalidate();
        }

        /// <summary>Raises a notification from the page (e.g. "ready", "columns.resized=[...]").</summary>
        public void RaiseHTMLNotify(string text)
        {
            Raise(HTMLNotify, text, new iemessage(iemessage.Notification.HTMLNotify, text));
        }

        /// <summary>Raises a message from the page, as an Ace event or a context menu click.</summary>
        public void RaiseMessage(string url, iemessage message)
        {
            Raise(aieMessageReceived, url, message);
        }

        /// <summary>Raises a function key pressed in the page: the key code and its modifier keys.</summary>
        public void RaiseFKeyDown(Keys key, Keys modifiers)
        {
            Raise(FKeyDown, Url, new iemessage(iemessage.Notification.FKeyDown, null, (int)key, (long)modifiers));
        }

        private void Raise(aieBrowserMessageHandler h, string url, iemessage msg)
        {
            if (h != null)
                h(new aieBrowserEventArgs(url, msg));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            TextRenderer.DrawText(e.Graphics, Url ?? string.Empty, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
        }
    }

    /// <summary>Makes the browsers.</summary>
    public static class aiefarm
    {
        public enum BROWSER_TYPE
        {
            ABB_IE9_EMBEDDED,
            ABB_CHROME,
            InternetExplorer = ABB_IE9_EMBEDDED,
            Chromium = ABB_CHROME,
        }

        /// <summary>A new browser of the given kind; it takes its place when added to a window of the owner.</summary>
        public static aiebrowser GetBrowser(Form owner, BROWSER_TYPE type)
        {
            return new aiebrowser(type);
        }
    }
}
