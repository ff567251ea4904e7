using System.Collections.Generic;

namespace Lanralin.Message
{
    /// <summary>
    /// What a listener asks the message service for: which sources, how far back, how many,
    /// which read state, and which symbols or text the messages must hold.
    /// </summary>
    public class LanralinMessageRequest
    {
        public LanralinMessageRequest(LanralinTypeServer typeServer, string[] sourcesIds, int daysBack, int topN,
            LanralinReadState readFilter, string secSymbols, string filterByString)
        {
            TypeServer = typeServer;
            SourcesIds = sourcesIds ?? new string[0];
            DaysBack = daysBack;
            TopN = topN;
            ReadFilter = readFilter;
            SecSymbols = secSymbols;
            FilterByString = filterByString;
        }

        /// <summary>
        /// The last topN messages of the sources within daysBack days.
        /// </summary>
        public LanralinMessageRequest(LanralinTypeServer typeServer, string[] sourcesIds, int topN, int daysBack, LanralinReadState readFilter)
            : this(typeServer, sourcesIds, daysBack, topN, readFilter, null, null)
        {
        }

        public LanralinTypeServer TypeServer { get; private set; }

        public string[] SourcesIds { get; private set; }

        /// <summary>
        /// 1 is today only; int.MaxValue is every day.
        /// </summary>
        public int DaysBack { get; private set; }

        /// <summary>
        /// Newest messages to send; int.MaxValue is all of them.
        /// </summary>
        public int TopN { get; private set; }

        public LanralinReadState ReadFilter { get; private set; }

        /// <summary>
        /// Comma list of symbols; messages must name one of them. Null for no filter.
        /// </summary>
        public string SecSymbols { get; private set; }

        /// <summary>
        /// Text the subject, sender or body must hold. Null or empty for no filter.
        /// </summary>
        public string FilterByString { get; private set; }

        /// <summary>
        /// Longest body sent, in characters; 0 sends whole bodies.
        /// </summary>
        public int BodyLength { get; set; }

        /// <summary>
        /// Only messages with a greater id are sent; 0 sends all.
        /// </summary>
        public int LastMessageId { get; set; }

        public override string ToString()
        {
            return string.Format("{0} [{1}] days={2} top={3} read={4} symbols={5} text={6} body={7} after={8}",
                TypeServer, string.Join(",", SourcesIds), DaysBack, TopN, ReadFilter, SecSymbols, FilterByString,
                BodyLength, LastMessageId);
        }
    }

    /// <summary>
    /// Answer of the message service to a messages request: the messages, or an error text.
    /// </summary>
    public class LanralinMessagesResult
    {
        public LanralinMessagesResult(List<LanralinMessage> messages, string error)
        {
            Messages = messages ?? new List<LanralinMessage>();
            Error = error;
        }

        public List<LanralinMessage> Messages { get; private set; }

        public string Error { get; private set; }
    }
}
