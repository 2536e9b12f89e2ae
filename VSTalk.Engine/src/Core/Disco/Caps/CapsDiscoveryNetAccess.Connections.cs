/*
 * Tracks the connection of each account that has sent a feature request. The shared IQ handler is
 * attached once per connection and detached when the account is removed or listening stops.
 */
using System.Linq;
using agsXMPP;

namespace VSTalk.Engine.Core.Disco.Caps
{
    public partial class CapsDiscoveryNetAccess
    {
        public void StopListen()
        {
            _clientSub.Unsubscribe();
            // Keys are copied because ClientRemoved removes from the dictionary during the loop.
            foreach (var client in _clientConnections.Keys.ToList())
            {
                ClientRemoved(client);
            }
        }

        /// <summary>
        /// The account's connection, whose answers are taken from the first request on.
        /// </summary>
        private XmppClientConnection GetConnection(Model.Client client)
        {
            XmppClientConnection connection;
            if (_clientConnections.TryGetValue(client, out connection)) return connection;
            connection = ConnectionManager.GetOrCreateConnection(client).Connection;
            connection.OnIq += _onIq.Exec;
            _clientConnections.Add(client, connection);
            return connection;
        }

        private void ClientRemoved(Model.Client client)
        {
            XmppClientConnection connection;
            // An account with no cached connection is ignored.
            if (!_clientConnections.TryGetValue(client, out connection)) return;
            connection.OnIq -= _onIq.Exec;
            _clientConnections.Remove(client);
        }
    }
}
