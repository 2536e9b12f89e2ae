/*
 * Collects listener units in the order they were added and exposes them for enumeration; the
 * generic and non-generic enumerators both walk the same list.
 */
using System.Collections;
using System.Collections.Generic;

namespace VSTalk.Tools {
    public interface IPrologue {
        void Add( IListenerUnit unit );
    }


    class Prologue : IPrologue, IEnumerable<IListenerUnit> {
        /// <summary>
        /// Duplicates and null are stored as given.
        /// </summary>
        public void Add( IListenerUnit unit ){
            _listeners.Add( unit );
        }

        IEnumerator<IListenerUnit> IEnumerable<IListenerUnit>.GetEnumerator() {
            return _listeners.GetEnumerator();
        }

        public IEnumerator GetEnumerator() {
            return _listeners.GetEnumerator();
        }

        private readonly IList<IListenerUnit> _listeners = new List<IListenerUnit>();
    }
}
