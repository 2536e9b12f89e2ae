/*
 * Wraps one XMPP account's connection. The constructor builds the roster and presence observers,
 * advertises service-discovery identity, features and capabilities, and creates the message
 * provider. Connect copies the account's credentials and options onto the connection and opens it.
 * The handlers below answer version and ping requests and turn errors into notifications pushed to
 * the front of the queue held in AppServices. These handlers are attached by StartListen in
 * ClientConnectionEvents.
 */
using System;
using agsXMPP;
using agsXMPP.Net;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;
using agsXMPP.protocol.extensions.caps;
using agsXMPP.protocol.extensions.ping;
using agsXMPP.protocol.iq.disco;
using agsXMPP.protocol.iq.roster;
using agsXMPP.protocol.iq.version;
using log4net;
using VSTalk.Engine.Core.Disco;
using VSTalk.Engine.Core.Feed;
using VSTalk.Engine.Core.Notifications;
using VSTalk.Engine.Core.Notifications.SystemMessages;
using VSTalk.Engine.Core.XmppConnection.PresenceObserver;
using VSTalk.Logger;
using VSTalk.Model;
using VSTalk.Tools;
using Version = agsXMPP.protocol.iq.version.Version;

namespace VSTalk.Engine.Core.XmppConnection
{
    public partial class ClientConnection : IClientConnection, IListener
    {
        #region logger
        private static readonly ILog _log = LoggerFactory.Create(typeof(ClientConnection));
        #endregion


        private const string VERSION = "2.2.1";
        private const string NAME = "VSTalk";
        private readonly Client _client;
        private readonly XmppClientConnection _connection = new XmppClientConnection(SocketConnectionType.Direct);
        private XmppClientMessageProvider _provider;
        private IActionWrapper<object, Exception> _onError;
        private IActionWrapper<object, Exception> _onSocketError;
        private readonly Version _version = new Version { Name = NAME, Ver = VERSION };
        private IActionWrapper<object, Element> _onAuthError;
        private PresenceObserver.PresenceObserver _presenceObserver;
        private RosterObserver.RosterObserver _rosterObserver;

        /// <summary>
        /// Resolved on every access, so an INotificationQueue must be registered through
        /// AppServices.Set before any error handler runs, or Get throws.
        /// </summary>
        private INotificationQueue NotificationQueue
        {
            get { return AppServices.Get<INotificationQueue>(); }
        }

        public Client Client { get { return _client; } }

        public XmppClientConnection Connection { get { return _connection; } }

        public XmppClientMessageProvider Provider { get { return _provider; } }

        public ClientConnection(Client client)
        {
            _client = client;
            // The observers and provider are all bound to the single readonly _connection, which
            // exists from field initialization. The provider is created last and receives this
            // instance with the observers already in place.
            SetRosterObserver();
            SetPresenceObserver();
            SetDiscoInfo();
            _provider = new XmppClientMessageProvider(this);
        }

        private void SetPresenceObserver()
        {
            _presenceObserver = new PresenceObserver.PresenceObserver(_connection);
            _presenceObserver.AddHandler(new AuthorizationPresenceHandler(_client));
        }

        private void SetRosterObserver()
        {
            _rosterObserver = new RosterObserver.RosterObserver(_client, _connection);
        }

        /// <summary>
        /// Logs and notifies like OnError but leaves the connection open.
        /// </summary>
        private void OnSocketError(object sender, Exception ex)
        {
            _log.Error("Socket error", ex);
            NotificationQueue.PushToFront(new InternalClientErrorMessage(ex.Message));
        }

        /// <summary>
        /// Credentials come from the Client model. SSL and compression are off, no account is
        /// registered, and the connect server is resolved automatically. Capabilities, automatic
        /// presence and automatic roster are on. Events raised during Open are handled here only if
        /// StartListen ran first.
        /// </summary>
        internal void Connect()
        {
            _connection.Username = _client.Login;
            _connection.Resource = _client.Resource;
            _connection.Server = _client.Server;
            _connection.Password = _client.Password;
            _connection.UseSSL = false;
            _connection.RegisterAccount = false;
            _connection.AutoResolveConnectServer = true;
            _connection.UseCompression = false;
            _connection.EnableCapabilities = true;
            _connection.AutoPresence = true;
            _connection.AutoRoster = true;
            _log.InfoFormat("Connecting to {0}", _client.Id);
            _connection.Open();
        }

        private void SetDiscoInfo()
        {
            // The node must be set before the caps version is computed below, since DiscoInfo.Node
            // is built from it.
            _connection.Capabilities = new Capabilities { Node = ExtUri.APP };

            DiscoManager discoManager = new DiscoManager(_connection);
            _connection.DiscoInfo.AddIdentity(new DiscoIdentity("pc", "vstalk", "client"));
            _connection.DiscoInfo.AddFeature(new DiscoFeature("http://jabber.org/protocol/caps"));
            _connection.DiscoInfo.AddFeature(new DiscoFeature("http://jabber.org/protocol/chatstates"));
            _connection.DiscoInfo.AddFeature(new DiscoFeature("http://jabber.org/protocol/disco#info"));
            _connection.DiscoInfo.AddFeature(new DiscoFeature("http://jabber.org/protocol/disco#items"));
            _connection.DiscoInfo.AddFeature(new DiscoFeature("http://jabber.org/protocol/muc"));
            _connection.DiscoInfo.AddFeature(new DiscoFeature("jabber:iq:version"));
            _connection.DiscoInfo.AddFeature(new DiscoFeature("urn:xmpp:ping"));
            _connection.DiscoInfo.AddFeature(new DiscoFeature(ExtUri.XAML));

            // Runs after every identity and feature is added, so the computed caps version covers
            // them all. The node then becomes "node#version", e.g. node N with version V gives
            // "N#V".
            _connection.UpdateCapsVersion();
            _connection.DiscoInfo.Node = string.Format("{0}#{1}", _connection.Capabilities.Node, _connection.Capabilities.Version);

            // With this enabled, incoming disco#info queries are answered from the DiscoInfo
            // filled in above.
            discoManager.AutoAnswerDiscoInfoRequests = true;
        }

        /// <summary>
        /// The two checks are independent rather than else-if. A version get is answered with the
        /// shared _version (VSTalk, 2.2.1), and a ping get with an empty result. Both replies reuse
        /// the request Id and address the sender so the requester can match them. Any other iq gets
        /// no reply here.
        /// </summary>
        private void OnIq(object sender, IQ iq)
        {
            if (iq.Query != null
                && iq.Type == IqType.get
                && iq.Query.Namespace == "jabber:iq:version")
            {
                _connection.IqGrabber.SendIq(new IQ
                {
                    Id = iq.Id,
                    To = iq.From,
                    From = _connection.MyJID,
                    Query = _version,
                    Type = IqType.result
                });
            }

            if (iq.Type == IqType.get 
                && iq.FirstChild is Ping)
            {
                _connection.IqGrabber.SendIq(new IQ
                {
                    Id = iq.Id,
                    From = _connection.MyJID,
                    To = iq.From,
                    Type = IqType.result
                });
            }
        }

        /// <summary>
        /// Unlike the socket error handler, this closes the connection after notifying. The message
        /// is prefixed with the login, e.g. "user : Connection reset".
        /// </summary>
        protected void OnError(object sender, Exception ex)
        {
            _log.Error("Unexpected error", ex);
            NotificationQueue.PushToFront(new InternalClientErrorMessage(string.Format("{0} : {1}", _client.Login, ex.Message)));
            _connection.Close();
        }

        internal void Disconnect()
        {
            _connection.Close();
        }

        private void OnAuthError(object sender, Element rp)
        {
            var msg = string.Format("Authentication failed {0}!", _client.Login);
            // The raw error element rp goes only to the log; the user sees just the message.
            _log.ErrorFormat("{0} {1}", msg, rp);
            NotificationQueue.PushToFront(new InternalClientErrorMessage(msg));
            Disconnect();
        }
    }
}
