/*
 * Wraps a caller-supplied stop action so that Stop and Unsubscribe both end the listener by
 * invoking that one delegate.
 */
using System;

namespace VSTalk.Tools {
    public interface IListenerUnit {
        void Stop();
    }

    class ListenerUnit : IListenerUnit, ISubscription {
        public ListenerUnit( Action stop ){
            _stop = stop;
        }

        public void Stop() {
            _stop.Invoke();
        }

        public void Unsubscribe() {
            Stop();
        }

        private readonly Action _stop;
    }
}
