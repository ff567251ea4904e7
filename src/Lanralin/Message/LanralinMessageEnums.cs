namespace Lanralin.Message
{
    /// <summary>
    /// Kind of a message, a message source or a group of sources. Feed is an RSS feed; callers
    /// name it Rss or RSS as well.
    /// </summary>
    public enum LanralinMessageType
    {
        Root = 0,
        Feed = 1,
        Rss = Feed,
        RSS = Feed,
        InfoPage = 2,
        MessageSource = 3,
        PopupMessage = 4,
        /// <summary>
        /// An update that tells the listener to drop the message with this id.
        /// </summary>
        Remove = 5
    }

    /// <summary>
    /// Importance of a message; a higher value is more important.
    /// </summary>
    public enum LanralinMessageLevel
    {
        Normal = 0,
        Critical = 1
    }

    /// <summary>
    /// Read filter of a request. The values match Solvelin.Ace.UI.ReadFilter.
    /// </summary>
    public enum LanralinReadState
    {
        All = 0,
        Read = 1,
        Unread = 2
    }

    /// <summary>
    /// Which sources a request is served from.
    /// </summary>
    public enum LanralinTypeServer
    {
        UserSources = 0
    }
}
