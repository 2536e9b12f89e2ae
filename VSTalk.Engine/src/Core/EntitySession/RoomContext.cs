/*
 * Tracks who is present in one chat room on behalf of the client that owns the room. The
 * constructor resolves that client and its connection, and StartListen attaches the room's
 * handlers. StopListen detaches them in reverse order. Presence stanzas whose sender's bare JID
 * matches the room update Members, keyed by full JID. When the client context reports
 * Disconnected, IsActive drops to false, and the self-subscription on IsActive then empties
 * Members.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using agsXMPP;
using agsXMPP.protocol.client;
using VSTalk.Engine.Core.Context;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.EntitySession
{
    public partial class RoomContext : IRoomContext, INotifyPropertyChanged,IListener
    {
        private readonly XmppClientConnection _connection;
        private ISubscription _clientContextUnit;
        private Client _client;
        private bool _isActive;
        private IActionWrapper<object, Presence> _onPresence;
        private ISubscription _selfUnit;
        public event PropertyChangedEventHandler PropertyChanged;

        private IClientContext ClientContext
        {
            // Looked up again on every access. SessionModel.GetClientContext builds, caches and
            // starts a context the first time a client is asked for, so this never needs its own
            // copy.
            get { return AppServices.Get<ISessionModel>().GetClientContext(_client); }
        }

        public Jid Bare { get; private set; }
        public ObservableCollection<IRoomMember> Members { get; private set; }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                // The setter does not compare against the old value, so every assignment notifies,
                // even one that leaves IsActive unchanged.
                PropertyChanged.Notify(() => IsActive);
            }
        }

        public VSTalk.Model.Room Room { get; set; }


        public RoomContext(Room room)
        {
            // The bare JID uses the room name as the node, the server as the domain and no
            // resource. OnPresence compares incoming senders against this value.
            Bare = new Jid(room.Name, room.Server, null);
            Room = room;
            Members = new ObservableCollection<IRoomMember>();
            _client = AppServices.Get<IModelContext>().GetClientByRoom(room);
            // The connection is resolved here, so the room's client must already be known to the
            // model context when the room context is built.
            _connection = AppServices.Get<IConnectionManager>().GetOrCreateConnection(_client).Connection;
        }

        #region Roomentry level

        public void StartListen()
        {
            Subscribe();
            StartHandling();
        }

        public void StopListen()
        {
            StopHandling();
            Unsubscribe();
        }

        #endregion

        private void StartHandling()
        {
            _clientContextUnit = ClientContext.SubscribeToChange(() => ClientContext.State,
                                                            sender =>
                                                                {
                                                                    if (ClientContext.State ==
                                                                        ClientState.Disconnected) IsActive = false;
                                                                });
            // The middle lambda gates the reaction on the room being inactive. A change to
            // IsActive that leaves it true does not clear Members.
            _selfUnit = this.SubscribeToChange(() => IsActive, sender => !IsActive, sender =>
                {
                    // Iterates over a snapshot, because removing from the collection being
                    // enumerated would throw. Removing members one at a time raises a Remove
                    // notification for each, where Clear would raise a single Reset.
                    foreach (var member in Members.ToList())
                    {
                        Members.Remove(member);
                    }
                });
        }

        private void StopHandling()
        {
            _clientContextUnit.Unsubscribe();
            _selfUnit.Unsubscribe();
        }

        private void OnPresence(object sender, Presence p)
        {
            // The cast turns the room's Jid into its bare string. Presence from any other entity
            // is ignored.
            if (!string.Equals(p.From.Bare, (string)Bare)) return;
               // The member is looked up by full JID, and its resource part becomes the display
               // name. An unavailable presence for an unknown member creates the member and
               // removes it again, so the net effect is none.
               var member= GetOrCreateMember(p.From);
               member.Name = p.From.Resource;
               
                if (p.Type == PresenceType.unavailable)
                {
                    Members.Remove(member);
                }

        }
        private IRoomMember GetOrCreateMember(Jid from)
        {
            // object.Equals defers to Jid equality. The search is linear over the current members,
            // and a miss adds a new member.
            return Members.FirstOrDefault(member => Equals(member.Jid, from)) ?? CreateMember(from);
        }

        private IRoomMember CreateMember(Jid jid)
        {
            var member = new RoomMember {Jid = jid};
            Members.Add(member);
            return member;
        }
    }

    /// <summary>
    /// A plain holder pairing a member's full JID with the name shown for it.
    /// </summary>
    class RoomMember : IRoomMember
    {
        public Jid Jid { get; set; }
        public string  Name{ get; set; }
    }
}
