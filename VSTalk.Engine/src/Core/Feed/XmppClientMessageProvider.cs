/*
 * Listens to one account's connection and forwards qualifying incoming messages, tagged with that
 * account's Id, to the application-wide message provider.
 */
using System.Windows.Threading;
using agsXMPP.protocol.client;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.Feed
{
    /// <summary>
    /// Emits each chat message with a body that reaches the account into the application's feed,
    /// on the thread that starts listening.
    /// </summary>
    public class XmppClientMessageProvider : IListener
    {
        private readonly ClientConnection _connection;
        private IActionWrapper<object, Message> _onMessage;

        public XmppClientMessageProvider(ClientConnection connection)
        {
            _connection = connection;
        }

        public void StartListen()
        {
            _onMessage = DispatcherHelper.Wrap<object, Message>(Dispatcher.CurrentDispatcher, OnMessage);
            // The wrapper is kept so StopListen removes the same Exec delegate.
            _connection.Connection.OnMessage += _onMessage.Exec;
        }

        public void StopListen()
        {
            _connection.Connection.OnMessage -= _onMessage.Exec;
        }

        private void OnMessage(object sender, Message message)
        {
            // Messages of other types, such as groupchat or normal, and messages with a null or
            // empty body are dropped.
            if (message.Type != MessageType.chat || string.IsNullOrEmpty(message.Body)) return;
            // The feed provider is resolved from AppServices on each message.
            AppServices.Get<IMessageProvider>().EmitMessage(new FeedMessage {ClientId = _connection.Client.Id, From = message.From, Body = message.Body});
        }
    }
}
