using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using VSTalk.Model;

namespace VSTalk.Engine.ViewModel.ContactList
{
    public interface IQuerySource : INotifyPropertyChanged
    {
        string SearchQuery { get; }
    }

    public interface IContactListLayout
    {
        bool IsActive { get; }
        void Activate();
        void Deactivate();
    }

    /// <summary>
    /// The rooms and contacts a list is made of, and the resources it shows.
    /// </summary>
    public interface IPresentationSource
    {
        ObservableCollection<Room> RoomSource { get; }
        ObservableCollection<Interlocutor> InterlocutorSource { get; }
        ObservableCollection<IClientResource> ActiveResources { get; }
    }

    /// <summary>
    /// A room or contact as the contact list shows it.
    /// </summary>
    public interface IClientResource
    {
    }

    /// <summary>
    /// Fires when what it offers to a list has changed.
    /// </summary>
    public interface IObservableResource
    {
        IObservable<Unit> Trigger { get; }
    }
}
