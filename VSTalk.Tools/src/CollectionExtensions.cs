/*
 * Turns an observable collection's change events into per-item added and removed callbacks. The
 * returned subscription's Unsubscribe detaches the handler.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace VSTalk.Tools {
    public static class CollectionExtensions {
        public static ISubscription HandleRemoveChanges<T>( this ObservableCollection<T> collection, Action<T> removed ){
            // Existing items are not reported and adds are ignored, so only later removals reach
            // the callback.
            return Handle( collection, item => { }, removed );
        }

        /// <summary>
        /// Reports the items already there as added, then every later add and remove.
        /// </summary>
        public static ISubscription HandleCollectionChanges<T>( this ObservableCollection<T> collection, Action<T> added, Action<T> removed ){
            // The copy keeps the loop valid if an added callback changes the collection.
            foreach( var item in collection.ToList() ) added( item );
            return Handle( collection, added, removed );
        }

        private static ISubscription Handle<T>( ObservableCollection<T> collection, Action<T> added, Action<T> removed ){
            NotifyCollectionChangedEventHandler onChanged = ( sender, e ) => {
                // Removals come before additions, so a replace gives removed(old) and then
                // added(new). A reset carries neither list, so Clear reports nothing.
                if( e.OldItems != null ) foreach( T item in e.OldItems ) removed( item );
                if( e.NewItems != null ) foreach( T item in e.NewItems ) added( item );
            };
            collection.CollectionChanged += onChanged;
            return new ListenerUnit( () => collection.CollectionChanged -= onChanged );
        }
    }
}
