/*
 * Offers a fluent way to react to one property's changes: a reaction object collects actions and
 * hands a single handler to the extension subscription helper.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using PropertyManager.Reaction;
using VSTalk.Tools;

namespace PropertyManager {
    public static class PropertyReactions {
        /// <summary>
        /// Starts a reaction to changes of the property; Do sets what runs, Build subscribes it.
        /// </summary>
        public static PropertyReaction<T> SubscribeToChange<T, TProp>( this T source, Expression<Func<TProp>> property )
            where T : INotifyPropertyChanged {
            return new PropertyReaction<T>( handler => source.SubscribeToChange( property, handler ) );
        }
    }
}

namespace PropertyManager.Reaction {
    public class PropertyReaction<T> {
        public PropertyReaction( Func<Action<T>, ISubscription> subscribe ){
            _subscribe = subscribe;
        }

        public PropertyReaction<T> Do( Action<T> action ){
            // Actions combine into one multicast delegate, so calling Do twice runs both actions
            // in the order they were added.
            _action += action;
            return this;
        }

        public ISubscription Build(){
            // The action is read when a change fires, not at Build, so a later Do still takes
            // effect and a reaction with no Do does nothing. Each Build makes a separate
            // subscription.
            return _subscribe( source => { if( _action != null ) _action( source ); } );
        }

        private readonly Func<Action<T>, ISubscription> _subscribe;
        private Action<T> _action;
    }
}
