/*
 * Contracts of the session layer, which pairs the persistent model's accounts, contacts and rooms
 * with live contexts. A factory builds the session model from the model context. Each context
 * reports property changes and starts and stops its own listening, and a contact context exposes
 * its online resources.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using agsXMPP;
using VSTalk.Engine.Core.Context;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.EntitySession
{
    /// <summary>
    /// The live contexts of the model's accounts, contacts and rooms.
    /// </summary>
    public interface ISessionModel : IDisposable
    {
        IClientContext GetClientContext(Client client);
        IInterlocutorContext GetInterlocutorContext(Interlocutor interlocutor);
        IRoomContext GetRoomContext(Room room);
    }

    public interface ISessionModelFactory
    {
        ISessionModel Create(IModelContext persistentModel);
    }

    public interface IClientContext : INotifyPropertyChanged, IListener
    {
        Jid Jid { get; }
        Client Client { get; }
        ClientState State { get; }
    }

    public interface IInterlocutorContext : INotifyPropertyChanged, IListener
    {
        Interlocutor Interlocutor { get; }
        ContactState State { get; }
        ShowType Show { get; }
        /// <summary>
        /// In InterlocutorContext this holds one entry per full JID with an available presence, and
        /// it is cleared when the account disconnects.
        /// </summary>
        ObservableCollection<IInterlocutorResource> Resources { get; }
    }

    /// <summary>
    /// One online resource of a contact.
    /// </summary>
    public interface IInterlocutorResource
    {
        Interlocutor Interlocutor { get; }
        Jid Jid { get; }
    }

    public interface IRoomContext : INotifyPropertyChanged, IListener
    {
        Jid Bare { get; }
        ObservableCollection<IRoomMember> Members { get; }
        bool IsActive { get; set; }
        Room Room { get; set; }
    }

    public interface IRoomMember
    {
        Jid Jid { get; }
        string Name { get; set; }
    }
}
