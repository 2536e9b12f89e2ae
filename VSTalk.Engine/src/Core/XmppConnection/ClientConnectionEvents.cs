/*
 * Attaches and detaches handlers for the connection's events and the listeners of the roster
 * observer, presence observer and message provider. StopListen removes subscriptions in the
 * reverse of the order StartListen adds them, then raises OnStopListen.
 */
using System;
using System.Windows.Threading;
using agsXMPP;
using agsXMPP.Xml.Dom;
using VSTalk.Engine.Core.Notifications;
using VSTalk.Logger;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.XmppConnection
{
    public partial class ClientConnection
    {
        /// <summary>
        /// Static fields shared by all instances, so each StartListen overwrites them. Because they
        /// point at static methods, the delegates compare equal, and removal in StopListen still
        /// matches.
        /// </summary>
        private static XmlHandler _onReadHandler;
        private static XmlHandler _onWriteHandler;
        public event EventHandler OnStopListen;

        /// <summary>
        /// Errors are handled on the thread that starts listening; iq and the xml log on the
        /// connection's own.
        /// </summary>
        public void StartListen()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            // Wrappers are kept in fields so StopListen can unsubscribe the very same Exec
            // delegates. StopListen therefore needs a prior StartListen, since it reads Exec from
            // these fields.
            _onError = DispatcherHelper.Wrap<object, Exception>(dispatcher, OnError);
            _onSocketError = DispatcherHelper.Wrap<object, Exception>(dispatcher, OnSocketError);
            _onAuthError = DispatcherHelper.Wrap<object, Element>(dispatcher, OnAuthError);
            _onReadHandler = OnReadXML;
            _onWriteHandler = OnWriteXML;
            _connection.OnError += _onError.Exec;
            _connection.OnSocketError += _onSocketError.Exec;
            _connection.OnAuthError += _onAuthError.Exec;
            _connection.OnIq += OnIq;
            _connection.OnReadXml += _onReadHandler;
            _connection.OnWriteXml += _onWriteHandler;
            _rosterObserver.StartListen();
            _presenceObserver.StartListen();
            _provider.StartListen();
        }

        public void StopListen()
        {
            _provider.StopListen();
            _presenceObserver.StopListen();
            _rosterObserver.StopListen();
            _connection.OnWriteXml -= _onWriteHandler;
            _connection.OnReadXml -= _onReadHandler;
            _connection.OnIq -= OnIq;
            _connection.OnAuthError -= _onAuthError.Exec;
            _connection.OnSocketError -= _onSocketError.Exec;
            _connection.OnError -= _onError.Exec;
            var handler = OnStopListen;
            // Copied to a local before the null check so a concurrent unsubscribe cannot null it
            // between check and call.
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private static void OnReadXML(object sender, string xml)
        {
            // Logs the raw XML of every stanza received at Info level; OnWriteXML does the same
            // for sent ones.
            _log.Info(string.Format("RECV: {0}", xml));
        }

        private static void OnWriteXML(object sender, string xml)
        {
            _log.Info(string.Format("SEND: {0}", xml));
        }
    }
}
