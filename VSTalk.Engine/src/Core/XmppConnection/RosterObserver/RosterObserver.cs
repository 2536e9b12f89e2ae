/*
 * Applies each roster item received on the account's connection to the account's contact list,
 * removing, updating or creating the matching contact. Handling is wrapped with the starting
 * thread's dispatcher.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using agsXMPP;
using agsXMPP.protocol.iq.roster;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.XmppConnection.RosterObserver
{
    /// <summary>
    /// Keeps the account's contacts in step with its server roster, on the thread that starts it.
    /// </summary>
    public class RosterObserver : IListener
    {
        private readonly Client _client;
        private readonly XmppClientConnection _connection;
        private IActionWrapper<object, RosterItem> _onRosterItem;

        public RosterObserver(Client client, XmppClientConnection connection)
        {
            _client = client;
            _connection = connection;
        }

        public void StartListen()
        {
            _onRosterItem = DispatcherHelper.Wrap<object, RosterItem>(Dispatcher.CurrentDispatcher, OnRosterItem);
            _connection.OnRosterItem += _onRosterItem.Exec;
        }

        public void StopListen()
        {
            _connection.OnRosterItem -= _onRosterItem.Exec;
        }

        private void OnRosterItem(object sender, RosterItem item)
        {
            var jid = item.Jid;
            // Contacts are matched on user and server, ignoring case; the resource part plays no
            // role.
            var contact = _client.Contacts.FirstOrDefault(c => string.Equals(c.User, jid.User, StringComparison.OrdinalIgnoreCase)
                                                               && string.Equals(c.Server, jid.Server, StringComparison.OrdinalIgnoreCase));
            if (item.Subscription == SubscriptionType.remove)
            {
                // A removal for an unknown contact is ignored.
                if (contact != null) _client.Contacts.Remove(contact);
                return;
            }
            bool added = contact == null;
            // A new contact gets a fresh Id and its user part as name; a non-null roster name then
            // replaces it. GroupName becomes null when the item has no group.
            if (added) contact = new Interlocutor {Id = Guid.NewGuid(), User = jid.User, Server = jid.Server, Name = jid.User};
            if (item.Name != null) contact.Name = item.Name;
            contact.GroupName = item.GetGroups().FirstOrDefault();
            // Only both and to count as subscribed; from or none give false, so an update clears
            // the flag.
            contact.Subscribed = item.Subscription == SubscriptionType.both || item.Subscription == SubscriptionType.to;
            // The contact is added only when complete, so listeners on Contacts, such as
            // ModelContext's combined list, see it filled.
            if (added) _client.Contacts.Add(contact);
        }
    }
}
