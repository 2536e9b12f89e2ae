using System;

namespace VSTalk.Tools {
    public interface IListenerUnit {
        void Stop();
    }

    /// <summary>
    /// Wraps a stop action; each Stop call runs it again, so callers must stop a unit only once if
    /// the action isn't repeatable.
    /// </summary>
    class ListenerUnit : IListenerUnit {
        public ListenerUnit( Action stop ){
            _stop = stop;
        }

        public void Stop() {
            _stop.Invoke();
        }

        private readonly Action _stop;
    }
}
