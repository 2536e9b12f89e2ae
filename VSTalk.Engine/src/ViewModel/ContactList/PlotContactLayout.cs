/*
 * Presents the flat, search-driven contact list. It exposes the model context's rooms and
 * interlocutors as sources and ActiveResources as its output. Filling and ordering that output is
 * delegated to a ClientResourcesManager built with a SearchQueryBehavior over the shared query
 * source. IsActive is switched from outside through Activate and Deactivate.
 */
namespace VSTalk.Engine.ViewModel.ContactList
{
    using PropertyManager;
    using PropertyManager.Reaction;
    using VSTalk.Engine.Core.Context;
    using Tools;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using VSTalk.Model;

    public class PlotContactLayout : IContactListLayout, IPresentationSource, IListener, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Layout logic

        private bool _isActive;

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            private set
            {
                _isActive = value;
                // The notification is raised on every assignment, even when the value does not
                // change.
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

        #region Sources

        /// <summary>
        /// The context is looked up in AppServices on each access and not cached, so RoomSource and
        /// InterlocutorSource read whatever context is registered at that moment.
        /// </summary>
        public static IModelContext ModelContext
        {
            get { return AppServices.Get<IModelContext>(); }
        }

        #endregion

        #region Layout

        private IQuerySource _querySource;

        public ClientResourcesManager ResourcesManager { get; set; }

        public PlotContactLayout(IQuerySource querySource)
        {
            _querySource = querySource;
            // The collection is created before the manager, which receives this layout, so it
            // already exists when the manager is built.
            ActiveResources = new ObservableCollection<IClientResource>();
            ResourcesManager = CreateResourceManager();
        }

        private ClientResourcesManager CreateResourceManager()
        {
            var querySourceBehavior = new SearchQueryBehavior(_querySource);
            // One SearchQueryBehavior instance fills two of the manager's parameters, so both
            // roles read the same query source.
            return new ClientResourcesManager(this, querySourceBehavior, querySourceBehavior);
        }

        public void StartListen()
        {
            ResourcesManager.StartListen();
        }

        public void StopListen()
        {
            ResourcesManager.StopListen();
        }

        public ObservableCollection<Room> RoomSource
        {
            get { return ModelContext.Rooms; }
        }

        public ObservableCollection<Interlocutor> InterlocutorSource
        {
            get { return ModelContext.Interlocutors; }
        }

        public ObservableCollection<IClientResource> ActiveResources { get; private set; }

        #endregion
    }
}
