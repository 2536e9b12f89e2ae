/*
 * Keeps one live session context per client, interlocutor and room. Each context is created and
 * started on its first Get call, and the same instance is returned afterwards. Initialize hooks
 * removal notifications on the persistent model, so a context is stopped and evicted when its
 * entity is removed. Dispose detaches those hooks.
 */
using System.Collections.Generic;
using VSTalk.Engine.Core.Context;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.EntitySession
{
    public class SessionModel : ISessionModel
    {
        /// <summary>
        /// Each cache is keyed by the model object itself, so lookups follow that type's equality.
        /// </summary>
        private readonly IDictionary<Client, IClientContext> _clients = new Dictionary<Client, IClientContext>();
        private readonly IDictionary<Interlocutor, InterlocutorContext> _interlocutors = new Dictionary<Interlocutor, InterlocutorContext>();
        private readonly IDictionary<Room, RoomContext> _rooms = new Dictionary<Room, RoomContext>();
        private ISubscription _clientUnit;
        private ISubscription _interlocutorUnit;
        private ISubscription _roomUnit;

        public void Initialize(IModelContext model)
        {
            _clientUnit = model.Clients.HandleRemoveChanges(client =>
                                                                {
                                                                    // A removed entity that was never requested has no
                                                                    // context, so the removal is ignored.
                                                                    if (!_clients.ContainsKey(client)) return;
                                                                    // The context is stopped before eviction so that its
                                                                    // subscriptions are released while it is still
                                                                    // reachable.
                                                                    _clients[client].StopListen();
                                                                    _clients.Remove(client);
                                                                });
            _interlocutorUnit = model.Interlocutors.HandleRemoveChanges(interlocutor =>
                {
                    if (!_interlocutors.ContainsKey(interlocutor)) return;
                    _interlocutors[interlocutor].StopListen();
                    _interlocutors.Remove(interlocutor);
                });
            _roomUnit = model.Rooms.HandleRemoveChanges(room =>
                {
                    if (!_rooms.ContainsKey(room)) return;
                    _rooms[room].StopListen();
                    _rooms.Remove(room);
                });
        }

        public IClientContext GetClientContext(Client client)
        {
            // A repeat request returns the cached context without starting it again.
            if (_clients.ContainsKey(client)) return _clients[client];

            var context = new ClientContext(client);
            // The context is cached before StartListen runs. A lookup for the same key made during
            // start-up therefore gets this instance instead of building a second one.
            _clients.Add(client, context);
            context.StartListen();
            return context;
        }

        public IInterlocutorContext GetInterlocutorContext(Interlocutor interlocutor)
        {
            if (_interlocutors.ContainsKey(interlocutor)) return _interlocutors[interlocutor];

            var context = new InterlocutorContext(interlocutor);
            _interlocutors.Add(interlocutor, context);
            context.StartListen();
            return context;
        }

        public IRoomContext GetRoomContext(Room room)
        {
            if (_rooms.ContainsKey(room)) return _rooms[room];

            var context =  new RoomContext(room);
            _rooms.Add(room, context);
            context.StartListen();
            return context;
        }

        /// <summary>
        /// Detaches the three removal handlers set up by Initialize. After this, removals from the
        /// model no longer stop or evict contexts.
        /// </summary>
        public void Dispose()
        {
            _clientUnit.Unsubscribe();
            _interlocutorUnit.Unsubscribe();
            _roomUnit.Unsubscribe();
        }
    }
}
