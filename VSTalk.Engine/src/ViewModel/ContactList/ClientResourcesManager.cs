/*
 * Subscribes to the source's room and contact collections and mirrors each item into a wrapper in
 * a private list. It keeps one trigger subscription per wrapper in a dictionary keyed by that
 * wrapper. Every add, every remove and every trigger rebuilds the shown collection from scratch.
 * StopListen disposes the subscriptions StartListen stores, so it must only follow a StartListen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using VSTalk.Engine.ViewModel.ContactList.ClientResources;
using VSTalk.Engine.ViewModel.ContactList.Filter;
using VSTalk.Engine.ViewModel.ContactList.Order;
using VSTalk.Tools;

namespace VSTalk.Engine.ViewModel.ContactList
{
    /// <summary>
    /// Keeps one resource view model per room and contact of the source; the source's
    /// ActiveResources are those the filter accepts, in the comparator's order, made anew when the
    /// sources change and when the filter, the comparator or a resource triggers.
    /// </summary>
    public class ClientResourcesManager : IListener
    {
        private readonly IPresentationSource _source;
        private readonly IResourceFilter _filter;
        private readonly IResourceComparator _comparator;
        private readonly List<IClientResource> _resources = new List<IClientResource>();
        /// <summary>
        /// Holds exactly one entry per wrapper in _resources, kept in step by Add and Remove. The
        /// wrappers keep default equality, so lookups go by instance.
        /// </summary>
        private readonly IDictionary<IClientResource, IDisposable> _triggers = new Dictionary<IClientResource, IDisposable>();
        private ISubscription _roomUnit;
        private ISubscription _interlocutorUnit;
        private IDisposable _filterTrigger;
        private IDisposable _comparatorTrigger;

        public ClientResourcesManager(IPresentationSource source, IResourceFilter filter, IResourceComparator comparator)
        {
            _source = source;
            _filter = filter;
            _comparator = comparator;
        }

        public void StartListen()
        {
            // HandleCollectionChanges first reports the rooms already present as added, so their
            // wrappers are made here, each followed by a Refresh. A removed room is matched to its
            // wrapper with ==.
            _roomUnit = _source.RoomSource.HandleCollectionChanges(
                room => Add(new RoomResourceViewModel(room)),
                room => Remove(resource => resource is RoomResourceViewModel && ((RoomResourceViewModel) resource).Room == room));
            _interlocutorUnit = _source.InterlocutorSource.HandleCollectionChanges(
                interlocutor => Add(new InterlocutorResourceViewModel(interlocutor)),
                interlocutor => Remove(resource => resource is InterlocutorResourceViewModel && ((InterlocutorResourceViewModel) resource).Interlocutor == interlocutor));
            _filterTrigger = Observe(_filter);
            // The search list passes one behaviour as both filter and comparator: observed once.
            _comparatorTrigger = ReferenceEquals(_comparator, _filter) ? Disposable.Empty : Observe(_comparator);
            // Needed when both collections start empty: no Add runs then, so without this call
            // ActiveResources would keep whatever it held before.
            Refresh();
        }

        public void StopListen()
        {
            // The filter and comparator triggers go first so they cannot fire a Refresh during
            // teardown. Remove(all) then disposes each resource trigger, and its final Refresh
            // leaves ActiveResources empty.
            _comparatorTrigger.Dispose();
            _filterTrigger.Dispose();
            _interlocutorUnit.Unsubscribe();
            _roomUnit.Unsubscribe();
            Remove(resource => true);
        }

        private IDisposable Observe(object source)
        {
            var observable = source as IObservableResource;
            // Objects that are not IObservableResource get Disposable.Empty, so every caller can
            // Dispose the result without a null check.
            return observable == null ? Disposable.Empty : observable.Trigger.Subscribe(_ => Refresh());
        }

        private void Add(IClientResource resource)
        {
            _resources.Add(resource);
            _triggers.Add(resource, Observe(resource));
            Refresh();
        }

        private void Remove(Func<IClientResource, bool> match)
        {
            // ToList takes a snapshot, because the loop removes from _resources and enumerating
            // the live Where would throw. Refresh still runs once even when nothing matched.
            foreach (var resource in _resources.Where(match).ToList())
            {
                _triggers[resource].Dispose();
                _triggers.Remove(resource);
                _resources.Remove(resource);
            }
            Refresh();
        }

        private void Refresh()
        {
            // For example, given [offline contact A, room R, online contact B], the offline filter
            // drops A, and R and B are ordered by the comparator. OrderBy is stable, so items that
            // compare equal keep their insertion order.
            var active = _resources.Where(resource => _filter.Apply(resource) == FilterResult.Accepted)
                                   .OrderBy(resource => resource, _comparator.Comparator)
                                   .ToList();
            // Clearing and then re-adding raises a reset followed by one add per item, even when a
            // single resource changed.
            _source.ActiveResources.Clear();
            foreach (var resource in active)
            {
                _source.ActiveResources.Add(resource);
            }
        }
    }
}
