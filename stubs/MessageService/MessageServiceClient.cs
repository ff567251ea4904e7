// Stand-in for the WCF client of the message (RSS) service "LanralinRssServer" and its contract.
// The client reaches, in this process, the MessageServer started at the endpoint's host and port
// on this machine; there is no network channel.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Lanralin.Message
{
    /// <summary>
    /// The operations of the message service.
    /// </summary>
    [ServiceContract]
    public interface IMessageService
    {
        [OperationContract]
        int GetUserId(string userName);

        [OperationContract]
        int AddUser(string userName);

        [OperationContract]
        string GetUserSourcesTree(int userId);

        [OperationContract]
        string SetUserDefaultFeedsTree(int userId);

        [OperationContract]
        bool SaveUserFeedsTree(int userId, string treeXml);

        [OperationContract]
        List<LanralinMessageSource> GetSources(string sourceIds);

        [OperationContract]
        LanralinMessageSource GetSource(int sourceId);

        [OperationContract]
        LanralinMessageSource AddSource(int userId, LanralinMessageType messageType, string caption, string url);

        [OperationContract]
        string EditSource(int userId, int sourceId, string caption, string url);

        [OperationContract]
        string DeleteSource(int userId, int sourceId);

        [OperationContract]
        string GetMessagesRequestId(int userId, string sourceIds, int daysBack, int topN, LanralinReadState readFilter,
            string secSymbols, string filterByString, int bodyLength, int lastMessageId, int timeoutMinutes);

        [OperationContract]
        LanralinMessagesResult GetMessagesRequestUpdates(string requestId, string readIds, string unreadIds);

        [OperationContract]
        void CloseMessagesRequest(string requestId);

        [OperationContract]
        LanralinMessagesResult GetMessages(int userId, string sourceIds, int daysBack, int topN, LanralinReadState readFilter,
            string secSymbols, string filterByString, int bodyLength, int lastMessageId);
    }

    public class MessageServiceClient : IMessageService
    {
        private MessageServer m_Server;

        public MessageServiceClient(Binding binding, EndpointAddress remoteAddress)
        {
            Endpoint = new ServiceEndpoint(ContractDescription.GetContract(typeof(IMessageService)), binding, remoteAddress);
            foreach (OperationDescription op in Endpoint.Contract.Operations)
            {
                if (op.Behaviors.Find<DataContractSerializerOperationBehavior>() == null)
                {
                    op.Behaviors.Add(new DataContractSerializerOperationBehavior(op));
                }
            }
            State = CommunicationState.Created;
        }

        public ServiceEndpoint Endpoint { get; private set; }

        public CommunicationState State { get; private set; }

        /// <summary>
        /// Connects to the service at the endpoint address; throws EndpointNotFoundException when
        /// no service runs there.
        /// </summary>
        public void Open()
        {
            // Open also throws CommunicationObjectFaultedException for a client that is already
            // opened or was aborted, where WCF gives InvalidOperationException or
            // ObjectDisposedException, so a client is good for one Open only.
            if (State != CommunicationState.Created)
            {
                throw new CommunicationObjectFaultedException("The client cannot be opened in state " + State);
            }
            State = CommunicationState.Opening;
            m_Server = MessageServer.Find(Endpoint.Address.Uri);
            if (m_Server == null)
            {
                State = CommunicationState.Faulted;
                throw new EndpointNotFoundException("No message service listens at " + Endpoint.Address.Uri.AbsoluteUri);
            }
            State = CommunicationState.Opened;
        }

        public void Abort()
        {
            m_Server = null;
            State = CommunicationState.Closed;
        }

        private MessageServer Server
        {
            get
            {
                // A client still in the Created state throws here instead of being opened by its
                // first call, as WCF's ClientBase does, so Open must come before any operation.
                if (State != CommunicationState.Opened)
                {
                    throw new CommunicationObjectFaultedException("The client is " + State);
                }
                if (!m_Server.Running)
                {
                    State = CommunicationState.Faulted;
                    throw new CommunicationException("The message service at " + Endpoint.Address.Uri.AbsoluteUri + " has stopped");
                }
                return m_Server;
            }
        }

        public int GetUserId(string userName)
        {
            return Server.GetUserId(userName);
        }

        public int AddUser(string userName)
        {
            return Server.AddUser(userName);
        }

        public string GetUserSourcesTree(int userId)
        {
            return Server.GetUserSourcesTree(userId);
        }

        public string SetUserDefaultFeedsTree(int userId)
        {
            return Server.SetUserDefaultFeedsTree(userId);
        }

        public bool SaveUserFeedsTree(int userId, string treeXml)
        {
            return Server.SaveUserFeedsTree(userId, treeXml);
        }

        public List<LanralinMessageSource> GetSources(string sourceIds)
        {
            return Server.GetSources(sourceIds);
        }

        public LanralinMessageSource GetSource(int sourceId)
        {
            return Server.GetSource(sourceId);
        }

        public LanralinMessageSource AddSource(int userId, LanralinMessageType messageType, string caption, string url)
        {
            return Server.AddSource(userId, messageType, caption, url);
        }

        public string EditSource(int userId, int sourceId, string caption, string url)
        {
            return Server.EditSource(userId, sourceId, caption, url);
        }

        public string DeleteSource(int userId, int sourceId)
        {
            return Server.DeleteSource(userId, sourceId);
        }

        public string GetMessagesRequestId(int userId, string sourceIds, int daysBack, int topN, LanralinReadState readFilter,
            string secSymbols, string filterByString, int bodyLength, int lastMessageId, int timeoutMinutes)
        {
            return Server.GetMessagesRequestId(userId, sourceIds, daysBack, topN, readFilter, secSymbols, filterByString,
                bodyLength, lastMessageId, timeoutMinutes);
        }

        public LanralinMessagesResult GetMessagesRequestUpdates(string requestId, string readIds, string unreadIds)
        {
            return Server.GetMessagesRequestUpdates(requestId, readIds, unreadIds);
        }

        public void CloseMessagesRequest(string requestId)
        {
            Server.CloseMessagesRequest(requestId);
        }

        public LanralinMessagesResult GetMessages(int userId, string sourceIds, int daysBack, int topN, LanralinReadState readFilter,
            string secSymbols, string filterByString, int bodyLength, int lastMessageId)
        {
            return Server.GetMessages(userId, sourceIds, daysBack, topN, readFilter, secSymbols, filterByString, bodyLength, lastMessageId);
        }
    }
}
