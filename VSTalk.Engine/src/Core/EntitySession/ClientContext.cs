/*
 * Exposes one account's connection state as a bindable ClientState, mapping the XMPP connection's
 * states to Disconnected, Connecting or Connected and forcing Disconnected on any error. The
 * constructor fetches the account's connection from the connection manager, and Jid reads that
 * connection's own JID each time. The two handlers write State, and each assignment raises
 * PropertyChanged for State.
 */
using System.ComponentModel;
using agsXMPP;
using log4net;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Logger;
using VSTalk.Model;
using VSTalk.Tools;
using XmppConnectionState = agsXMPP.XmppConnectionState;

namespace VSTalk.Engine.Core.EntitySession
{
    public partial class ClientContext : IClientContext, INotifyPropertyChanged, IListener
    {
        private readonly XmppClientConnection _connection;
        private IActionWrapper<object, XmppConnectionState> _onXmppConnectionStateChanged;
        private IActionWrapper<object, System.Exception> _onError;

        static readonly ILog _log = LoggerFactory.Create(typeof (ClientContext));

        public Jid Jid
        {
            get { return _connection.MyJID; }
        }

        public Client Client { get; private set; }

        public ClientState State
        {
            get { return _state; }
            set
            {
                _state = value;
                // Nothing checks for an equal value first, so setting the same state again still
                // raises a notification.
                PropertyChanged.Notify(() => State);
            }
        }

        /// <summary>
        /// Starts as Disconnected until the connection reports a state.
        /// </summary>
        private ClientState _state = ClientState.Disconnected;

        public ClientContext(Client client)
        {
            Client = client;

            // GetOrCreateConnection returns the connection the manager holds for this client, or
            // makes one, so Jid follows whatever JID that connection has.
            _connection = AppServices.Get<IConnectionManager>().GetOrCreateConnection(Client).Connection;
        }

        private void OnXmppConnectionStateChanged(object sender, XmppConnectionState state)
        {
            _log.InfoFormat("State changed client {0} state {1}", Client.Id, state);
            // For example, SessionStarted maps to Connected, while Connected or Authenticating,
            // like any state other than Disconnected and SessionStarted, maps to Connecting.
            if (state == XmppConnectionState.Disconnected)
            {
                State = ClientState.Disconnected;
            }
            else if (state == XmppConnectionState.SessionStarted)
            {
                State = ClientState.Connected;
            }
            else
            {
                State = ClientState.Connecting;
            }
        }

        protected void OnError(object sender, System.Exception ex)
        {
            // Any connection error puts the account in Disconnected, whatever state the connection
            // itself reports.
            State = ClientState.Disconnected;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
