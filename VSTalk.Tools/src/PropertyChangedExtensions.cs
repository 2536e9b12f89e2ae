using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace VSTalk.Tools {
    public static class PropertyChangedExtensions {
        /// <summary>
        /// Raises the event, if anyone listens, with the object the lambda reads from as sender and
        /// the read property's name.
        /// </summary>
        public static void Notify<T>( this PropertyChangedEventHandler handler, Expression<Func<T>> property ){
            if( handler == null ) return;
            var member = (MemberExpression) property.Body;
            var owner = member.Expression as ConstantExpression;
            object sender = owner != null ? owner.Value : Expression.Lambda( member.Expression ).Compile().DynamicInvoke();
            handler( sender, new PropertyChangedEventArgs( member.Member.Name ) );
        }

        public static string NameOf<T>( Expression<Func<T>> property ){
            return ((MemberExpression) property.Body).Member.Name;
        }

        public static ISubscription SubscribeToChange<T, TProp>( this T source, Expression<Func<TProp>> property, Action<T> handler )
            where T : INotifyPropertyChanged {
            return source.SubscribeToChange( property, s => true, handler );
        }

        /// <summary>
        /// Calls the handler with the source each time the property changes and the condition holds.
        /// </summary>
        public static ISubscription SubscribeToChange<T, TProp>( this T source, Expression<Func<TProp>> property, Func<T, bool> condition, Action<T> handler )
            where T : INotifyPropertyChanged {
            string name = NameOf( property );
            PropertyChangedEventHandler onChanged = ( sender, e ) => {
                if( e.PropertyName == name && condition( source ) ) handler( source );
            };
            source.PropertyChanged += onChanged;
            return new ListenerUnit( () => source.PropertyChanged -= onChanged );
        }
    }
}
