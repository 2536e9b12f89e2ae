/*
 * Passes each presence of one connection to a list of handlers, in the order they were added,
 * directly in the connection's event without a dispatcher. One handler answers subscription
 * requests by granting them and logging the grant under the account's login.
 */
using System.Collections.Generic;
using agsXMPP;
using agsXMPP.protocol.client;
using log4net;
using VSTalk.Logger;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.XmppConnection.PresenceObserver
{
    public interface IPresenceHandler
    {
        void Handle(XmppClientConnection connection, Presence presence);
    }

    /// <summary>
    /// Hands each presence of the connection to its handlers, on the connection's thread.
    /// </summary>
    public class PresenceObserver : IListener
    {
        private readonly XmppClientConnection _connection;
        private readonly IList<IPresenceHandler> _handlers = new List<IPresenceHandler>();

        public PresenceObserver(XmppClientConnection connection)
        {
            _connection = connection;
        }

        public void AddHandler(IPresenceHandler handler)
        {
            // Handlers added after StartListen take part from the next presence on.
            _handlers.Add(handler);
        }

        public void StartListen()
        {
            // A method group of the same instance and method yields equal delegates, so StopListen
            // removes this subscription.
            _connection.OnPresence += OnPresence;
        }

        public void StopListen()
        {
            _connection.OnPresence -= OnPresence;
        }

        private void OnPresence(object sender, Presence presence)
        {
            foreach (var handler in _handlers)
            {
                handler.Handle(_connection, presence);
            }
        }
    }

    /// <summary>
    /// Grants every contact's subscription request.
    /// </summary>
    public class AuthorizationPresenceHandler : IPresenceHandler
    {
        private static readonly ILog _log = LoggerFactory.Create(typeof (AuthorizationPresenceHandler));
        private readonly Client _client;

        public AuthorizationPresenceHandler(Client client)
        {
            _client = client;
        }

        public void Handle(XmppClientConnection connection, Presence presence)
        {
            // Every other presence type is passed over.
            if (presence.Type != PresenceType.subscribe) return;
            _log.InfoFormat("{0} grants subscription to {1}", _client.Login, presence.From);
            // The reply goes to the requester's bare JID, with the resource dropped, and grants
            // the request without asking the user.
            connection.Send(new Presence {Type = PresenceType.subscribed, To = new Jid(presence.From.Bare)});
        }
    }
}
