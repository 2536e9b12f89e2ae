/*
 * A static registry mapping a type to one service instance, filled with Set, read with Get and
 * torn down with Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace VSTalk.Engine
{
    public static class AppServices
    {
        public static void Set<T>(object service)
        {
            // A second Set for the same T throws ArgumentException from Add on the dictionary
            // interface. An object that is not a T is rejected before storing.
            if (service is T)
                _container.Add(typeof(T), service);
            else
                throw new ArgumentException("Unable to set service", "service");
        }

        public static T Get<T>()
        {
            // Throws KeyNotFoundException when T was never set.
            return (T) _container[typeof (T)];
        }

        public static void Dispose()
        {
            // Only values implementing IDisposable are disposed, and every entry stays in the
            // dictionary afterwards.
            foreach (var value in _container.Values)
            {
                var dispValue = value as IDisposable;
                if (dispValue != null)
                    dispValue.Dispose();
            }
        }

        static readonly IDictionary<Type, object> _container = new ConcurrentDictionary<Type, object>();
    }
}
