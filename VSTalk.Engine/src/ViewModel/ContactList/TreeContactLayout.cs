/*
 * Presents the contact list as a tree with one ClientNodeViewModel per client in the model
 * context. StartListen subscribes to the context's Clients collection. When clients are added,
 * node view models are created and started; when clients are removed, their nodes are stopped and
 * removed. StopListen ends that subscription. Activate and Deactivate set IsActive to mark whether
 * this layout is the one shown.
 */
namespace VSTalk.Engine.ViewModel.ContactList
{
    using PropertyManager;
    using PropertyManager.Reaction;
    using VSTalk.Engine.Core.Context;
    using Tools;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using VSTalk.Model;

    #region Bindings

    public class TreeContactLayout : IContactListLayout, INotifyPropertyChanged, IListener
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Sources

        public static IModelContext ModelContext
        {
            get { return AppServices.Get<IModelContext>(); }
        }

        #endregion

        #region Presentation

        private ObservableCollection<ClientNodeViewModel> _clients = new ObservableCollection<ClientNodeViewModel>();
        public ObservableCollection<ClientNodeViewModel> Clients
        {
            get { return _clients; }
            set
            {
                _clients = value;
                PropertyChanged.Notify(() => Clients);
            }
        }

        private ISubscription _clientUnit;

        public void StartListen()
        {
            _clientUnit = ModelContext.Clients.HandleCollectionChanges(
                client => AddClientPresentation(client),
                client => RemoveClientPresentation(client));
        }

        public void StopListen()
        {
            // _clientUnit is assigned only in StartListen, so StartListen must have run before
            // this is called.
            _clientUnit.Unsubscribe();
        }

        private void AddClientPresentation(Client client)
        {
            var viewModel = new ClientNodeViewModel(client);
            Clients.Add(viewModel);
            // The node is added to Clients before it starts listening; removal below reverses this
            // order.
            viewModel.StartListen();
        }

        private void RemoveClientPresentation(Client client)
        {
            // First throws InvalidOperationException if no node's Model equals the removed client.
            var viewModel = Clients.First(model => model.Model == client);
            viewModel.StopListen();
            Clients.Remove(viewModel);
        }

        #endregion

        #region Layout logic

        private bool _isActive;

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;
                // The notification is raised on every assignment, even when the value is
                // unchanged.
                PropertyChanged.Notify(() => IsActive);
            }
        }

        public void Deactivate()
        {
            this.IsActive = false;
        }

        public void Activate()
        {
            this.IsActive = true;
        }

        #endregion
    }

    #endregion
}
