/*
 * Tracks one contact's presence from the presences that arrive on its account's connection. An
 * available presence from the contact's bare JID adds that full JID to Resources and sets Show. An
 * unavailable one removes it, and an empty list makes the contact Offline with no show. When the
 * account's context reports Disconnected, all resources are cleared the same way. The constructor
 * resolves the account and its connection, so the services must be registered and the contact must
 * already belong to an account.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using agsXMPP;
using agsXMPP.protocol.client;
using VSTalk.Engine.Core.Context;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Model;
using VSTalk.Tools;
using ShowType = VSTalk.Model.ShowType;

namespace VSTalk.Engine.Core.EntitySession
{
    /// <summary>
    /// A contact's presence: Online while one of its resources is available, with the show of the
    /// last available presence; all offline when the account disconnects.
    /// </summary>
    public class InterlocutorContext : IInterlocutorContext
    {
        private readonly Client _client;
        private readonly XmppClientConnection _connection;
        private IActionWrapper<object, Presence> _onPresence;
        private ISubscription _clientStateUnit;
        private ContactState _state = ContactState.Offline;
        private ShowType _show = ShowType.NONE;

        public event PropertyChangedEventHandler PropertyChanged;

        public Interlocutor Interlocutor { get; private set; }
        public ObservableCollection<IInterlocutorResource> Resources { get; private set; }

        public ContactState State
        {
            get { return _state; }
            private set
            {
                _state = value;
                // Notify is called on every set, with no check for an unchanged value.
                PropertyChanged.Notify(() => State);
            }
        }

        public ShowType Show
        {
            get { return _show; }
            private set
            {
                _show = value;
                PropertyChanged.Notify(() => Show);
            }
        }

        public InterlocutorContext(Interlocutor interlocutor)
        {
            Interlocutor = interlocutor;
            Resources = new ObservableCollection<IInterlocutorResource>();
            _client = AppServices.Get<IModelContext>().GetClientByContact(interlocutor);
            _connection = AppServices.Get<IConnectionManager>().GetOrCreateConnection(_client).Connection;
        }

        public void StartListen()
        {
            _onPresence = DispatcherHelper.Wrap<object, Presence>(Dispatcher.CurrentDispatcher, OnPresence);
            _connection.OnPresence += _onPresence.Exec;
            var clientContext = AppServices.Get<ISessionModel>().GetClientContext(_client);
            // Reacts only when the account context's State is Disconnected; Resources is cleared
            // before Update, so Update sets Show to NONE and State to Offline.
            _clientStateUnit = clientContext.SubscribeToChange(() => clientContext.State,
                                                               context => context.State == ClientState.Disconnected,
                                                               context =>
                                                                   {
                                                                       Resources.Clear();
                                                                       Update(ShowType.NONE);
                                                                   });
        }

        public void StopListen()
        {
            _clientStateUnit.Unsubscribe();
            _connection.OnPresence -= _onPresence.Exec;
        }

        private void OnPresence(object sender, Presence presence)
        {
            // The contact's bare JID, built without a resource, is compared case-insensitively
            // with the sender's bare JID, so presences of other contacts on the same connection
            // are ignored.
            var bare = new Jid(Interlocutor.User, Interlocutor.Server, null).Bare;
            if (!string.Equals(presence.From.Bare, bare, StringComparison.OrdinalIgnoreCase)) return;
            var resource = Resources.FirstOrDefault(r => Equals(r.Jid, presence.From));
            if (presence.Type == PresenceType.unavailable)
            {
                // Removing an unknown resource does nothing, and Update(Show) keeps the current
                // show while resources remain. For example, with two resources online, one
                // unavailable presence leaves one and stays Online; the second empties the list
                // and gives Offline with NONE.
                Resources.Remove(resource);
                Update(Show);
            }
            else if (presence.Type == PresenceType.available)
            {
                if (resource == null) Resources.Add(new InterlocutorResource {Interlocutor = Interlocutor, Jid = presence.From});
                // The cast maps agsXMPP's show to the model's enum by number, so both enums must
                // keep the same values. The last available presence sets the show for the whole
                // contact. Other presence types, such as subscribe or error, change nothing.
                Update((ShowType) presence.Show);
            }
        }

        private void Update(ShowType show)
        {
            // Show is set before State, so listeners to State already see the matching show.
            Show = Resources.Count > 0 ? show : ShowType.NONE;
            State = Resources.Count > 0 ? ContactState.Online : ContactState.Offline;
        }
    }

    class InterlocutorResource : IInterlocutorResource
    {
        public Interlocutor Interlocutor { get; set; }
        public Jid Jid { get; set; }
    }
}
