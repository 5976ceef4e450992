/*
 * Wraps WeakReference so that Target is typed as T; it yields null once the referent is gone.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;

namespace L2AutoTradeCommn
{
    public class WeakRefTyped<T> : WeakReference
        where T : class
    {
        public WeakRefTyped( T target ) : base( target )
        {
        }

        public new T Target
        {
            get { return ( T )base.Target; }
        }
    }
}
