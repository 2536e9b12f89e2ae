/*
 * Adapts a comparison function into an IComparer, for example for OrderBy; the result's sign
 * follows the function.
 */
using System;
using System.Collections.Generic;

namespace VSTalk.Tools {
    public class DelegateComparer<T> : IComparer<T> {
        public DelegateComparer( Func<T, T, int> compare ){
            _compare = compare;
        }

        public int Compare( T x, T y ){
            return _compare( x, y );
        }

        private readonly Func<T, T, int> _compare;
    }
}
