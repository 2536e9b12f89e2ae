/*
 * Forwards presences from every account's connection through one event that carries the account.
 * It follows the model's account list: an added account gets a handler on its connection, and a
 * removed one loses it.
 */
using System;
using System.Collections.Generic;
using agsXMPP;
using agsXMPP.protocol.client;
using VSTalk.Engine.Core.Context;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.XmppConnection.PresenceListener
{
    /// <summary>
    /// Presences of every account, each with the account it came to.
    /// </summary>
    public interface IPresenceListener : IListener
    {
        event Action<Client, Presence> PresenceReceived;
    }

    public class MultiClientPresenceListener : IPresenceListener
    {
        private readonly IDictionary<Client, PresenceHandler> _handlers = new Dictionary<Client, PresenceHandler>();
        private ISubscription _clientUnit;

        public event Action<Client, Presence> PresenceReceived;

        public void StartListen()
        {
            _clientUnit = AppServices.Get<IModelContext>().Clients.HandleCollectionChanges(AddClient, RemoveClient);
        }

        public void StopListen()
        {
            _clientUnit.Unsubscribe();
            foreach (var client in new List<Client>(_handlers.Keys))
            {
                RemoveClient(client);
            }
        }

        private static XmppClientConnection GetConnection(Client client)
        {
            return AppServices.Get<IConnectionManager>().GetOrCreateConnection(client).Connection;
        }

        private void AddClient(Client client)
        {
            // The closure captures the account, which is how each presence is paired with the
            // account it came to.
            PresenceHandler handler = (sender, presence) =>
                {
                    // Copying the event to a local keeps the null check and the call on the same
                    // delegate if a subscriber leaves in between.
                    var received = PresenceReceived;
                    if (received != null) received(client, presence);
                };
            _handlers[client] = handler;
            GetConnection(client).OnPresence += handler;
        }

        private void RemoveClient(Client client)
        {
            // Removes the exact handler stored for the account; an account that was never added
            // throws KeyNotFoundException.
            GetConnection(client).OnPresence -= _handlers[client];
            _handlers.Remove(client);
        }
    }
}
