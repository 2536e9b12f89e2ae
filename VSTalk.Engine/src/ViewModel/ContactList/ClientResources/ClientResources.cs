/*
 * Wraps a room or a contact, each with its session context looked up once in the constructor and
 * kept, as entries the contact list can filter and sort. The contact wrapper also exposes its
 * context's property changes as a trigger the list manager subscribes to. The empty class carries
 * no data and is told apart only by its type.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using VSTalk.Engine.Core.EntitySession;
using VSTalk.Model;

namespace VSTalk.Engine.ViewModel.ContactList.ClientResources
{
    public class RoomResourceViewModel : IClientResource
    {
        public RoomResourceViewModel(Room room)
        {
            Room = room;
            Context = AppServices.Get<ISessionModel>().GetRoomContext(room);
        }

        public Room Room { get; private set; }
        public IRoomContext Context { get; private set; }
    }

    /// <summary>
    /// Triggers whenever its contact's context changes.
    /// </summary>
    public class InterlocutorResourceViewModel : IClientResource, IObservableResource
    {
        public InterlocutorResourceViewModel(Interlocutor interlocutor)
        {
            Interlocutor = interlocutor;
            Context = AppServices.Get<ISessionModel>().GetInterlocutorContext(interlocutor);
        }

        public Interlocutor Interlocutor { get; private set; }
        public IInterlocutorContext Context { get; private set; }

        public IObservable<Unit> Trigger
        {
            get
            {
                // Each read of Trigger builds a new observable. The handler is attached to Context
                // on subscribe and detached when that subscription is disposed. Every
                // PropertyChanged event, whatever property it names, yields one Unit.
                return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => Context.PropertyChanged += h,
                    h => Context.PropertyChanged -= h)
                    .Select(_ => Unit.Default);
            }
        }
    }

    /// <summary>
    /// Stands for no resource; it sorts after every other.
    /// </summary>
    public class NullClientResource : IClientResource
    {
    }
}
