using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace VSTalk.Tools.Extension {
    public interface IEventAggregator {
        IObservable<T> GetEvent<T>();
        void Publish<T>( T sampleEvent );
    }

    /// <summary>
    /// One subject per event type: a published event reaches the subscribers of its own type only.
    /// </summary>
    public class EventAggregator : IEventAggregator {
        public IObservable<T> GetEvent<T>(){
            return ((ISubject<T>) _subjects.GetOrAdd( typeof( T ), t => new Subject<T>() )).AsObservable();
        }

        public void Publish<T>( T sampleEvent ){
            object subject;
            if( _subjects.TryGetValue( typeof( T ), out subject ) ) ((ISubject<T>) subject).OnNext( sampleEvent );
        }

        private readonly ConcurrentDictionary<Type, object> _subjects = new ConcurrentDictionary<Type, object>();
    }
}
