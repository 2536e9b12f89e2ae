/*
 * Creates and caches one ClientConnection per account, starts its listening when it is created,
 * and connects or disconnects accounts on request. After StartListen, ConnectClientEvent and
 * DisconnectClientEvent from the event bus become the same calls. The account is found in the
 * model by the event's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using agsXMPP;
using VSTalk.Engine.Core.Context;
using VSTalk.Engine.Core.Event.Events;
using VSTalk.Engine.Core.Feed;
using VSTalk.Model;
using VSTalk.Tools;
using VSTalk.Tools.Extension;

namespace VSTalk.Engine.Core.XmppConnection
{
    public interface IClientConnection
    {
        Client Client { get; }
        XmppClientConnection Connection { get; }
        XmppClientMessageProvider Provider { get; }
    }

    public interface IConnectionManager
    {
        IClientConnection GetOrCreateConnection(Client client);
        void Connect(Client client);
        void Disconnect(Client client);
    }

    /// <summary>
    /// One listening connection per account; connects and disconnects accounts on the requests of
    /// the event bus too.
    /// </summary>
    public class ConnectionManager : IConnectionManager, IListener
    {
        private readonly IDictionary<Client, ClientConnection> _connections = new Dictionary<Client, ClientConnection>();
        private IDisposable _connectUnit;
        private IDisposable _disconnectUnit;

        private static IEventAggregator EventBus
        {
            // Resolved from AppServices on each use rather than held in a field.
            get { return AppServices.Get<IEventAggregator>(); }
        }

        private static IModelContext ModelContext
        {
            get { return AppServices.Get<IModelContext>(); }
        }

        public IClientConnection GetOrCreateConnection(Client client)
        {
            ClientConnection connection;
            if (_connections.TryGetValue(client, out connection)) return connection;
            // The connection is cached before it starts listening, and listening starts only here,
            // once per account.
            connection = new ClientConnection(client);
            _connections.Add(client, connection);
            connection.StartListen();
            return connection;
        }

        /// <summary>
        /// Creates the connection first when the account has none; the cast holds because the cache
        /// stores only ClientConnection.
        /// </summary>
        public void Connect(Client client)
        {
            ((ClientConnection) GetOrCreateConnection(client)).Connect();
        }

        public void Disconnect(Client client)
        {
            ((ClientConnection) GetOrCreateConnection(client)).Disconnect();
        }

        public void StartListen()
        {
            // StopListen disposes these two subscriptions, so it must follow StartListen.
            _connectUnit = EventBus.GetEvent<ConnectClientEvent>().Subscribe(e => Connect(FindClient(e.ClientId)));
            _disconnectUnit = EventBus.GetEvent<DisconnectClientEvent>().Subscribe(e => Disconnect(FindClient(e.ClientId)));
        }

        public void StopListen()
        {
            _connectUnit.Dispose();
            _disconnectUnit.Dispose();
        }

        private static Client FindClient(Guid clientId)
        {
            // First throws InvalidOperationException when no account has the Id, so an event for a
            // removed account fails here.
            return ModelContext.Clients.First(client => client.Id == clientId);
        }
    }
}
