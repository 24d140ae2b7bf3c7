using System;

namespace QuasaDex.Misc.Core.WeakReferences
{
    /// <summary>
    /// Class NMCallableWeakRef.
    /// </summary>
    /// <typeparam name="TRefType">The type of the ref type.</typeparam>
    public class NMCallableWeakRef<TRefType> where TRefType : class
    {
        /// <summary>
        /// Null when constructed with a null target, so Target returns null without allocating a
        /// weak reference.
        /// </summary>
        private WeakReference<TRefType> _weakReference;

        /// <summary>
        /// Initializes a new instance of the <see cref="NMCallableWeakRef{TRefType}" /> class.
        /// </summary>
        /// <param name="target">The target.</param>
        public NMCallableWeakRef(TRefType target)
        {
            Target = target;
        }

        /// <summary>
        /// Calls with null safe target.
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void CallWithNullSafeTarget(Action<TRefType> callback)
        {
            // Reads the target once into a strong local so it cannot be collected between the
            // check and the call.
            var target = Target;
            if (target != null)
            {
                callback.Invoke(target);
            }
        }

        /// <summary>
        /// Gets the target.
        /// </summary>
        /// <value>The target.</value>
        public TRefType Target
        {
            get
            {
                TRefType target;
                if (_weakReference != null && _weakReference.TryGetTarget(out target))
                {
                    return target;
                }

                return null;
            }
            private set
            {
                if (value == null)
                {
                    _weakReference = null;
                    return;
                }

                _weakReference = new WeakReference<TRefType>(value);
            }
        }
    }
}
