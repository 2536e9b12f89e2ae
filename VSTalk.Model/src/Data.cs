/*
 * Defines the serializable data model for an XMPP chat setup: an Account owns a list of Client
 * connections, and each Client owns its contacts (Interlocutor) and chat rooms (Room). Every class
 * is a DataContract whose settable members are DataMembers, so the whole tree can be saved and
 * loaded with the DataContractSerializer. Client, Interlocutor and Room implement
 * INotifyPropertyChanged; each setter stores the value and then passes the PropertyChanged event
 * and a lambda naming the property to the Notify helper from VSTalk.Tools. The enums give
 * connection state, presence show type and contact online state.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using VSTalk.Tools;
using System.Linq.Expressions;
using System.Collections.ObjectModel;

namespace VSTalk.Model
{
    public enum ClientState
    {
        Connected,
        Connecting,
        Disconnected
    };

    /// <summary>
    /// NONE is set to -1, so the remaining members number on from 0: away is 0, chat 1, dnd 2 and
    /// xa 3, and NONE sorts below every real show value. The lowercase names match the XMPP
    /// presence show values.
    /// </summary>
    public enum ShowType
    {
        NONE = -1,
        away,
        chat,
        dnd,
        xa
    };

    public enum ContactState
    {
        Online,
        Offline
    };

    /// <summary>
    /// Root of the saved model; its only member is the collection of clients.
    /// </summary>
    [DataContract]
    public class Account
    {
        private ObservableCollection<Client> _xmppClients;
        [DataMember]
        public ObservableCollection<Client> XmppClients
        {
            get { return _xmppClients; }
            set
            {
                _xmppClients = value;
            }
        }

        /// <summary>
        /// DataContractSerializer does not run this constructor when loading, so after
        /// deserialization XmppClients holds whatever the stream supplied.
        /// </summary>
        public Account()
        {
            _xmppClients = new ObservableCollection<Client>();
        }
    }

    [DataContract]
    public class Client : INotifyPropertyChanged
    {
        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        /// <summary>
        /// Carries no DataMember itself; the Id property below is what gets serialized.
        /// </summary>
        private Guid _id;

        private string _server;
        [DataMember]
        public string Server
        {
            get { return _server; }
            set
            {
                _server = value;
                // The lambda names the property in a form checked by the compiler, so renaming
                // Server also updates the name the notification reports.
                PropertyChanged.Notify(() => Server);
            }
        }

        /// <summary>
        /// Identifies the client; Id is a Guid, so the unset default is Guid.Empty.
        /// </summary>
        [DataMember] 
        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                PropertyChanged.Notify(() => Id);
            }
        }

        private string _login;
        [DataMember]
        public string Login
        {
            get { return _login; }
            set
            {
                _login = value;
                PropertyChanged.Notify(() => Login);
            }
        }


        private string _resource;
        [DataMember]
        public string Resource
        {
            get { return _resource; }
            set
            {
                _resource = value;
                PropertyChanged.Notify(() => Resource);                
            }
        }

        private string _password;
        [DataMember]
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                PropertyChanged.Notify(() => Password);
            }
        }

        private ObservableCollection<Interlocutor> _contacts;
        [DataMember]
        public ObservableCollection<Interlocutor> Contacts
        {
            get { return _contacts; }
            set
            {
                _contacts = value;
                PropertyChanged.Notify(() => Contacts);
            }
        }

        private ObservableCollection<Room> _rooms;
        [DataMember]
        public ObservableCollection<Room> Rooms
        {
            get { return _rooms; }
            set
            {
                _rooms = value;
                PropertyChanged.Notify(() => Rooms);
            }
        }

        /// <summary>
        /// Assigns through the setters, so PropertyChanged is raised here too, before any handler
        /// can have subscribed.
        /// </summary>
        public Client()
        {
            Contacts = new ObservableCollection<Interlocutor>();
            Rooms = new ObservableCollection<Room>();
        }

        /// <summary>
        /// The serializer creates Client without calling its constructor, so both collections start
        /// out null. This hook runs before members are read and fills in empty collections; a
        /// stream that contains Contacts or Rooms then replaces them, and one that lacks them still
        /// leaves non-null collections to add to.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            if (Contacts == null)
            {
                Contacts = new ObservableCollection<Interlocutor>();
            }

            if (Rooms == null)
            {
                Rooms = new ObservableCollection<Room>();
            }
        }
    }

    /// <summary>
    /// A single contact of a client, with its user, display name, roster group and subscription
    /// flag.
    /// </summary>
    [DataContract]
    public class Interlocutor : INotifyPropertyChanged
    {
        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private Guid _id;
        [DataMember]
        public Guid Id
        {
            get { return _id; }
            set
            {
                _id = value;
                PropertyChanged.Notify(() => Id);
            }
        }

        private string _user;
        [DataMember]
        public string User
        {
            get { return _user; }
            set
            {
                _user = value;
                PropertyChanged.Notify(() => User);
            }
        }

        private string _name;
        [DataMember]
        public string Name
        {
            get { return _name; }
            set 
            {
                _name = value;
                PropertyChanged.Notify(() => Name);
            }
        }

        private string _groupName;
        [DataMember]
        public string GroupName
        {
            get { return _groupName; }
            set
            {
                _groupName = value;
                PropertyChanged.Notify(() => GroupName);
            }
        }

        /// <summary>
        /// A bool member, so a contact saved without this value loads as false.
        /// </summary>
        private bool _subscribed;
        [DataMember]
        public bool Subscribed
        {
            get { return _subscribed; }
            set
            {
                _subscribed = value;
                PropertyChanged.Notify(() => Subscribed);
            }
        }

        private string _server;
        [DataMember]
        public string Server
        {
            get { return _server; }
            set 
            {
                _server = value;
                PropertyChanged.Notify(() => Server);  
            }
        }
    }

    /// <summary>
    /// A chat room a client can join, identified by Id, with its name, server and the nickname used
    /// inside it.
    /// </summary>
    [DataContract]
    public class Room : INotifyPropertyChanged
    {
        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private Guid _id;
        [DataMember]
        public Guid Id
        {
            get { return _id; }
            set
            {
                _id = value;
                PropertyChanged.Notify(() => Id);
            }
        }

        private string _name;
        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                PropertyChanged.Notify(() => Name);
            }
        }

        private string _nickname;
        [DataMember]
        public string Nickname
        {
            get { return _nickname; }
            set
            {
                _nickname = value;
                PropertyChanged.Notify(() => Nickname);
            }
        }

        private string _server;
        [DataMember]
        public string Server
        {
            get { return _server; }
            set
            {
                _server = value;
                PropertyChanged.Notify(() => Server);
            }
        }
    }
}
