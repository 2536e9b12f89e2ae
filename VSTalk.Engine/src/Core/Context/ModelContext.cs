/*
 * Keeps the accounts read from an XML file through DataContractSerializer and writes them back to
 * the same file on Dispose. It also maintains two flat collections holding the contacts and rooms
 * of all accounts. Adding an account subscribes to its own contact and room lists; removing it
 * drops those subscriptions and its entries. Lookups go the other way, from a contact or room to
 * the account that lists it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.Context
{
    public interface IModelContext
    {
        ObservableCollection<Client> Clients { get; }
        ObservableCollection<Interlocutor> Interlocutors { get; }
        ObservableCollection<Room> Rooms { get; }
        Client GetClientByContact(Interlocutor interlocutor);
        Client GetClientByRoom(Room room);
    }

    /// <summary>
    /// The persistent model: the accounts are loaded from a file and saved to it on Dispose.
    /// Interlocutors and Rooms hold the contacts and rooms of every account and follow their changes.
    /// </summary>
    public class ModelContext : IModelContext, IDisposable
    {
        private readonly string _path;
        private readonly Account _account;
        /// <summary>
        /// For each account, its two list subscriptions, kept so RemoveClient can cancel exactly
        /// those.
        /// </summary>
        private readonly IDictionary<Client, ISubscription[]> _clientUnits = new Dictionary<Client, ISubscription[]>();

        public ObservableCollection<Client> Clients { get { return _account.XmppClients; } }
        public ObservableCollection<Interlocutor> Interlocutors { get; private set; }
        public ObservableCollection<Room> Rooms { get; private set; }

        public ModelContext(string path)
        {
            _path = path;
            _account = Load();
            // Both lists are created before the account handler is attached, since AddClient
            // writes into them.
            Interlocutors = new ObservableCollection<Interlocutor>();
            Rooms = new ObservableCollection<Room>();
            Clients.HandleCollectionChanges(AddClient, RemoveClient);
        }

        private Account Load()
        {
            // A missing file yields an empty account, so the first run starts with no accounts.
            if (!File.Exists(_path)) return new Account();
            using (var stream = File.OpenRead(_path))
            {
                return (Account) new DataContractSerializer(typeof (Account)).ReadObject(stream);
            }
        }

        private void AddClient(Client client)
        {
            _clientUnits[client] = new[]
                {
                    client.Contacts.HandleCollectionChanges(Interlocutors.Add, contact => Interlocutors.Remove(contact)),
                    client.Rooms.HandleCollectionChanges(Rooms.Add, room => Rooms.Remove(room))
                };
        }

        private void RemoveClient(Client client)
        {
            // The indexer throws KeyNotFoundException for an account that was never added.
            // Subscriptions are dropped first so that later edits to the removed account's lists
            // no longer reach the combined lists.
            foreach (var unit in _clientUnits[client]) unit.Unsubscribe();
            _clientUnits.Remove(client);
            foreach (var contact in client.Contacts) Interlocutors.Remove(contact);
            foreach (var room in client.Rooms) Rooms.Remove(room);
        }

        public Client GetClientByContact(Interlocutor interlocutor)
        {
            // Returns null when no account lists the contact; when several do, the first in
            // Clients wins.
            return Clients.FirstOrDefault(client => client.Contacts.Contains(interlocutor));
        }

        public Client GetClientByRoom(Room room)
        {
            return Clients.FirstOrDefault(client => client.Rooms.Contains(room));
        }

        public void Dispose()
        {
            // File.Create truncates any existing file, so the saved account replaces the previous
            // contents.
            using (var stream = File.Create(_path))
            {
                new DataContractSerializer(typeof (Account)).WriteObject(stream, _account);
            }
        }
    }
}
