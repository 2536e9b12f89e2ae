/*
 * Switches the contact list between a tree of clients and a flat list of search results, depending
 * on whether the query source's SearchQuery is empty. The constructor builds both layouts and
 * picks the active one once. StartListen starts both layouts and then subscribes to SearchQuery
 * changes, so the choice is made again on every change. StopListen tears these down in reverse
 * order.
 */
namespace VSTalk.Engine.ViewModel.ContactList
{
    using PropertyManager;
    using PropertyManager.Reaction;
    using Tools;
    using System.ComponentModel;
    using VSTalk.Engine.Core.Context;
    using VSTalk.Engine.ViewModel.ContactList.Filter;
    using VSTalk.Engine.ViewModel.ContactList.Order;
    using VSTalk.Model;

    public class ContactListViewModel : IListener, INotifyPropertyChanged
    {
        private TreeContactLayout _treeLayout;
        private PlotContactLayout _plotLayout;

        public PlotContactLayout PlotLayout
        {
            get { return _plotLayout; }
        }
        public TreeContactLayout TreeLayout
        {
            get { return _treeLayout; }
        }
        private IQuerySource _querySource;

        public ContactListViewModel(IQuerySource querySource)
        {
            _querySource = querySource;
            _treeLayout = new TreeContactLayout();
            _plotLayout = new PlotContactLayout(querySource);
            // Runs here so that one layout is already active before StartListen is called.
            AttemptToSetLayout();
        }

        private void AttemptToSetLayout()
        {
            // Exactly one layout is active at a time: a null or empty query shows the tree, and
            // any text shows the search results.
            if (string.IsNullOrEmpty(_querySource.SearchQuery))
            {
                _treeLayout.Activate();
                _plotLayout.Deactivate();
            }
            else
            {
                _treeLayout.Deactivate();
                _plotLayout.Activate();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private ISubscription _layoutSwitcherUnit;

        public void StartListen()
        {
            _treeLayout.StartListen();
            _plotLayout.StartListen();
            _layoutSwitcherUnit = _querySource.SubscribeToChange(() => _querySource.SearchQuery)
            .Do((IQuerySource _) =>
            {
                AttemptToSetLayout();
            })
            .Build();
        }

        public void StopListen()
        {
            // _layoutSwitcherUnit is assigned only in StartListen, so StopListen needs a prior
            // StartListen call.
            _layoutSwitcherUnit.Unsubscribe();
            _plotLayout.StopListen();
            _treeLayout.StopListen();
        }
    }
}
