/*
 * Returns a two-argument wrapper that queues each call onto a given dispatcher at normal priority.
 */
using System;
using System.Windows.Threading;

namespace VSTalk.Tools {
    public interface IActionWrapper<T1, T2> {
        void Exec( T1 arg1, T2 arg2 );
    }

    /// <summary>
    /// Wraps an action so that, called from any thread, it runs on the dispatcher's own thread.
    /// </summary>
    public static class DispatcherHelper {
        public static IActionWrapper<T1, T2> Wrap<T1, T2>( Dispatcher dispatcher, Action<T1, T2> action ){
            return new DispatcherActionWrapper<T1, T2>( dispatcher, action );
        }

        class DispatcherActionWrapper<T1, T2> : IActionWrapper<T1, T2> {
            public DispatcherActionWrapper( Dispatcher dispatcher, Action<T1, T2> action ){
                _dispatcher = dispatcher;
                _action = action;
            }

            public void Exec( T1 arg1, T2 arg2 ){
                // BeginInvoke returns at once, even on the dispatcher's own thread, so the action
                // runs later in queue order. Its exceptions surface on the dispatcher, not in the
                // caller, and the arguments are captured at call time.
                _dispatcher.BeginInvoke( DispatcherPriority.Normal, (Action) (() => _action( arg1, arg2 )) );
            }

            private readonly Dispatcher _dispatcher;
            private readonly Action<T1, T2> _action;
        }
    }
}
