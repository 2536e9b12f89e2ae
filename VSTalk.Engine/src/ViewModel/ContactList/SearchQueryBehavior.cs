/*
 * Filters and orders contact-list resources by the query source's SearchQuery. Apply accepts a
 * room or interlocutor only when its name contains the query, ignoring case. Compare ranks names
 * by where the query occurs in them. Trigger signals each property change of the query source, so
 * the caller can redo filtering and ordering. Both the filter and the comparator read the query
 * live on each call.
 */
namespace VSTalk.Engine.ViewModel.ContactList
{
    using VSTalk.Engine.ViewModel.ContactList.ClientResources;
    using VSTalk.Engine.ViewModel.ContactList.Filter;
    using VSTalk.Engine.ViewModel.ContactList.Order;
    using Tools;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reactive;
    using System.Reactive.Linq;

    public class SearchQueryBehavior : IResourceComparator, IResourceFilter, IObservableResource
    {
        private readonly IQuerySource _querySource;

        public SearchQueryBehavior(IQuerySource querySource)
        {
            _querySource = querySource;
        }

        public IObservable<Unit> Trigger
        {
            get
            {
                // Each PropertyChanged event of the query source, for any property, becomes one
                // Unit. The handler is attached when the observable is subscribed and detached
                // when that subscription is disposed.
                return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                        h => _querySource.PropertyChanged += h,
                        h => _querySource.PropertyChanged -= h)
                    .SelectMany(_ => Observable.Return(Unit.Default));
            }
        }

        public IComparer<IClientResource> Comparator
        {
            get
            {
                return new DelegateComparer<IClientResource>(Compare);
            }
        }

        private int Compare(IClientResource x, IClientResource y)
        {
            var xname = GetName(x);
            var yname = GetName(y);

            // A resource with no name compares equal to anything.
            if (xname == null
                || yname == null)
            {
                return 0;
            }

            var xmeasure = NameMeasure(xname);
            var ymeasure = NameMeasure(yname);


            // Earlier matches sort first. Example: with the query "an", "Anna" measures 0 and
            // "Diana" measures 3, so Anna precedes Diana. A name without a match measures
            // int.MaxValue and goes last. Equal measures return 0, with no tie-break on the name.
            if (xmeasure != ymeasure)
            {
                return xmeasure <= ymeasure ? -1 : 1;
            }
            else
            {
                return 0;
            }
        }

        public string GetName(IClientResource resource)
        {
            if (resource is RoomResourceViewModel)
            {
                return (resource as RoomResourceViewModel).Room.Name;
            }
            else if (resource is InterlocutorResourceViewModel)
            {
                return (resource as InterlocutorResourceViewModel).Interlocutor.Name;
            }
            else
            {
                return null;
            }
        }

        public int NameMeasure(string name)
        {
            if (string.IsNullOrEmpty(_querySource.SearchQuery))
            {
                return 0;
            }
            else
            {
                // name must not be null here; Compare calls this only after its null check.
                var position = name.IndexOf(_querySource.SearchQuery, StringComparison.OrdinalIgnoreCase);
                return position != -1 ? position : int.MaxValue;
            }
        }

        #region IFilter implementation

        public FilterResult Apply(IClientResource clientResource)
        {
            string nodeName = GetName(clientResource);

            if (nodeName == null)
            {
                return FilterResult.Rejected;
            }

            // An empty query accepts nothing, so the resulting list holds entries only while the
            // query has text.
            if (string.IsNullOrEmpty(_querySource.SearchQuery))
            {
                return FilterResult.Rejected;
            }

            if (nodeName.IndexOf(_querySource.SearchQuery, StringComparison.OrdinalIgnoreCase) == -1)
            {
                return FilterResult.Rejected;
            }
            else
            {
                return FilterResult.Accepted;
            }
        }

        #endregion
    }
}
