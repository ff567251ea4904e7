/*
 * Describes a source of popup messages. AcePopupManager passes its CoreBranch to CoreClient when
 * polling, and all values are fixed in the constructor.
 */
using Lanralin.Message;

namespace Solvelin.Ace.UI
{
    public class PopupMessageSource
    {
        private static PopupMessageSource m_DefaultSource;

        public PopupMessageSource(int id, LanralinMessageType mtype, string name, string coreBranch, string url)
        {
            this.Id = id;
            this.MessageType = mtype;
            this.Name = name;
            this.CoreBranch = coreBranch;
            this.Url = url;
        }

        public int Id { get; private set; }

        public LanralinMessageType MessageType { get; private set; }

        public string Name { get; private set; }

        public string CoreBranch { get; private set; }

        public string Url { get; private set; }

        /// <summary>
        /// Created on first read and reused afterward; ReadResources adds this instance as the only
        /// polled source.
        /// </summary>
        public static PopupMessageSource DefaultSource
        {
            get
            {
                if (m_DefaultSource == null)
                    m_DefaultSource = new PopupMessageSource(1, LanralinMessageType.PopupMessage, "הודעות מתפרצות", "2160001", "solvelin:bursting");
                return m_DefaultSource;
            }
        }
    }
}
