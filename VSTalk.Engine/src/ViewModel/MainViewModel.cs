/*
 * Hands itself to the contact list it creates as the query source, so SearchQuery changes raise
 * PropertyChanged for the list to follow. StartListen and StopListen are passed on to the list
 * alone. Messages is fetched from the notification queue service on each read.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using VSTalk.Engine.Core.Notifications;
using VSTalk.Engine.Core.Notifications.SystemMessages;
using VSTalk.Engine.ViewModel.ContactList;
using VSTalk.Tools;

namespace VSTalk.Engine.ViewModel
{
    /// <summary>
    /// The main control: the search query, the contact list that follows it and the notifications.
    /// </summary>
    public class MainViewModel : IQuerySource, IListener
    {
        private string _searchQuery;

        public MainViewModel()
        {
            ContactList = new ContactListViewModel(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string SearchQuery
        {
            get { return _searchQuery; }
            set
            {
                _searchQuery = value;
                // Notify takes this as the sender and "SearchQuery" as the name, and raises the
                // event even when the value is unchanged.
                PropertyChanged.Notify(() => SearchQuery);
            }
        }

        public ContactListViewModel ContactList { get; private set; }

        public ObservableCollection<InternalClientErrorMessage> Messages
        {
            get { return AppServices.Get<INotificationQueue>().Messages; }
        }

        public void StartListen()
        {
            ContactList.StartListen();
        }

        public void StopListen()
        {
            ContactList.StopListen();
        }
    }
}
