using System;
using System.Linq;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Delegate event berkaitan dengan Notification.
    /// </summary>
    public class DeskAlertEventArgs: EventArgs
    {
        #region deklarasi

        /// <summary>
        /// Holds the message passed to the constructor unchanged; AceMessage returns it as given,
        /// so it is null whenever the caller passes null.
        /// </summary>
        private Lanralin.Message.LanralinMessage m_Message = null;
        
        /// <summary>
        /// These defaults are always overwritten by the constructor.
        /// </summary>
        private String m_from = String.Empty;
        private String m_title = String.Empty;
        private String m_descr = String.Empty;
        
        #endregion

        /// <summary>
        /// No argument is checked, so a null from, title or descr replaces the String.Empty default
        /// and the matching property then returns null.
        /// </summary>
        public DeskAlertEventArgs(String from, String title, String descr, Lanralin.Message.LanralinMessage msg)
        {
            m_from = from;
            m_title = title;
            m_descr = descr;
            m_Message = msg;
        }

        /// <summary>
        /// Menunjukan sumber dari alert
        /// </summary>
        public String From
        {
            get { return m_from; }
        }

        /// <summary>
        /// Menunjukan judul dari alert
        /// </summary>
        public String Title
        {
            get { return m_title; }
        }

        /// <summary>
        /// Menunjukan penjelasan dari alert
        /// </summary>
        public String Description
        {
            get { return m_descr; }
        }

        public Lanralin.Message.LanralinMessage AceMessage
        {
            get { return m_Message; }
        }
    }
}
