/*
 * Represents one chat client as a node in the contact list. It exposes the client's rooms and
 * contacts, holds a collection of active resources, and offers commands to connect, disconnect and
 * open the room and contact editors. The constructor first fetches the client's session context,
 * then builds a resources manager, then creates the commands. Starting and stopping notifications
 * is passed on to that manager. Services are looked up through AppServices.
 */
using System.Collections.ObjectModel;
using System.Windows;
using VSTalk.Engine.Core.EntitySession;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Engine.Utils;
using VSTalk.Engine.ViewModel.ContactList.Filter;
using VSTalk.Engine.ViewModel.ContactList.Order;
using VSTalk.Engine.ViewModel.Editors.ContactEditor;
using VSTalk.Engine.ViewModel.Editors.RoomEditor;
using VSTalk.Engine.Windows;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.ViewModel.ContactList
{
    public class ClientNodeViewModel : IListener, IPresentationSource
    {
        public Client Model { get; private set; }
        public IClientContext Context { get; private set; }
        public ClientResourcesManager ResourcesManager { get; set; }

        /// <summary>
        /// RoomSource and InterlocutorSource return the model's own collection objects rather than
        /// copies.
        /// </summary>
        public ObservableCollection<Room> RoomSource { get { return Model.Rooms; } }
        public ObservableCollection<Interlocutor> InterlocutorSource { get { return Model.Contacts; } }
        public ObservableCollection<IClientResource> ActiveResources { get; private set; } 

        public RelayCommand ShowContactEditor { get; private set; }
        public RelayCommand ShowRoomEditor { get; private set; }
        public RelayCommand ConnectClient { get; private set; }
        public RelayCommand DisconnectClient { get; private set; }

        /// <summary>
        /// Both services are resolved from AppServices on every access rather than cached in a
        /// field.
        /// </summary>
        private static ISessionModel SessionModel
        {
            get { return AppServices.Get<ISessionModel>(); }

        }
        private static IConnectionManager ConnectionManager
        {
            get { return AppServices.Get<IConnectionManager>(); }
        }

        public ClientNodeViewModel(Client client)
        {
            Model = client;
            Context = SessionModel.GetClientContext(client);
            // ActiveResources is created before the resources manager, which receives this node as
            // its source.
            ActiveResources = new ObservableCollection<IClientResource>();
            ResourcesManager = CreateResourceManager();
            // Commands are created last, so the command properties stay null until this call.
            SetCommands();
        }

        /// <summary>
        /// Сообщить о готовности получать уведомления.
        /// </summary>
        public void StartListen()
        {
            // Listening is passed wholly to the resources manager, as it is in StopListen.
            ResourcesManager.StartListen();
        }

        /// <summary>
        /// Сообщить о невозможности получать уведомления, отлистаться.
        /// </summary>
        public void StopListen()
        {
            ResourcesManager.StopListen();
        }

        #region private
        private ClientResourcesManager CreateResourceManager()
        {
            var filter = new HideOfflineContactFilter();
            var order = new DefaultResourceComparator();

            // The manager gets this node as its presentation source, a filter that hides offline
            // contacts, and the default resource order.
            return new ClientResourcesManager(this, filter, order);
        }
        #endregion

        #region Commands
        private void SetCommands()
        {
            ShowContactEditor = new RelayCommand(ShowContactEditorExecuted);
            ShowRoomEditor = new RelayCommand(ShowRoomEditorExecuted);
            ConnectClient = new RelayCommand(ConnectClientExecuted);
            DisconnectClient = new RelayCommand(DisconnectClientExecuted);
        }
        private void DisconnectClientExecuted()
        {
            // Connecting and disconnecting are left to the connection manager, keyed by this
            // node's Client model.
            ConnectionManager.Disconnect(Model);
        }

        private void ConnectClientExecuted()
        {
            ConnectionManager.Connect(Model);
        }

        private void ShowRoomEditorExecuted()
        {
            var roomEditor = new RoomEditorViewModel(Model);
            var roomWindow = new RoomEditorWindow {DataContext = roomEditor};

            // Both Rejected and Saved close the window, so either outcome ends the editor. Show is
            // non-modal, so the command returns at once.
            roomEditor.Rejected += roomWindow.Close;
            roomEditor.Saved += roomWindow.Close;

            roomWindow.Show();
        }

        private void ShowContactEditorExecuted()
        {
            // Follows the same pattern as the room editor, with a contact editor bound to this
            // client.
            var editor = new ContactEditorViewModel(Model);
            var window = new ContactEditorWindow { DataContext = editor };

            editor.Rejected += window.Close;
            editor.Saved += window.Close;

            window.Show();
        }
        #endregion
    }
}
