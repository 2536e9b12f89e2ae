/*
 * Attaches connection state and error handlers, wrapped with the calling thread's dispatcher, to
 * the account's connection, and detaches them in StopListen.
 */
using System;
using System.Windows.Threading;
using VSTalk.Tools;
using XmppConnectionState = agsXMPP.XmppConnectionState;

namespace VSTalk.Engine.Core.EntitySession
{
    public partial class ClientContext
    {
        /// <summary>
        /// State changes and errors of the connection are handled on the thread that starts
        /// listening.
        /// </summary>
        public void StartListen()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            // The wrappers are kept in fields so StopListen removes the same Exec delegates, which
            // means StopListen must follow StartListen.
            _onXmppConnectionStateChanged = DispatcherHelper.Wrap<object, XmppConnectionState>(dispatcher, OnXmppConnectionStateChanged);
            _onError = DispatcherHelper.Wrap<object, Exception>(dispatcher, OnError);
            _connection.OnXmppConnectionStateChanged += _onXmppConnectionStateChanged.Exec;
            _connection.OnError += _onError.Exec;
        }

        public void StopListen()
        {
            _connection.OnError -= _onError.Exec;
            _connection.OnXmppConnectionStateChanged -= _onXmppConnectionStateChanged.Exec;
        }
    }
}
