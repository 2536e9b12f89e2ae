/*
 * Save and Cancel are commands that finish by raising Saved or Rejected. Both events start with
 * empty handlers, so raising them needs no null check. Saving always stores the contact locally
 * and contacts the server only when the client's session reports Connected.
 */
using System;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.roster;
using VSTalk.Engine.Core.EntitySession;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Engine.Utils;
using VSTalk.Model;

namespace VSTalk.Engine.ViewModel.Editors.ContactEditor
{
    /// <summary>
    /// Adds a contact to the account, and, while it is connected, to its server roster with a
    /// subscription request.
    /// </summary>
    public class ContactEditorViewModel
    {
        private readonly Client _client;

        public ContactEditorViewModel(Client client)
        {
            _client = client;
            Save = new RelayCommand(SaveExecuted, () => !string.IsNullOrEmpty(Jid));
            Cancel = new RelayCommand(() => Rejected());
        }

        public string Jid { get; set; }
        public string Name { get; set; }
        public RelayCommand Save { get; private set; }
        public RelayCommand Cancel { get; private set; }
        public event Action Saved = delegate { };
        public event Action Rejected = delegate { };

        private void SaveExecuted()
        {
            var jid = new agsXMPP.Jid(Jid);
            var contact = new Interlocutor {Id = Guid.NewGuid(), User = jid.User, Server = jid.Server, Name = string.IsNullOrEmpty(Name) ? jid.User : Name};
            // Added before the state check, so a contact saved while offline stays local and no
            // roster request is sent for it later from here.
            _client.Contacts.Add(contact);
            if (AppServices.Get<ISessionModel>().GetClientContext(_client).State == ClientState.Connected)
            {
                var connection = AppServices.Get<IConnectionManager>().GetOrCreateConnection(_client).Connection;
                // The roster set carries one item with the address as typed and the contact's
                // name. The subscribe presence below goes to the bare address.
                var roster = new Element("query", "jabber:iq:roster");
                roster.AddChild(new RosterItem {Jid = jid, Name = contact.Name});
                connection.Send(new IQ(IqType.set) {Query = roster});
                connection.Send(new Presence {Type = PresenceType.subscribe, To = new agsXMPP.Jid(jid.Bare)});
            }
            Saved();
        }
    }
}
