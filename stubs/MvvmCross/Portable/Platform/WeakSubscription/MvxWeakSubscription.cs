// Stand-in for MvvmCross 5's weak subscriptions (not served here): the source holds only this
// subscription; the subscriber (the handler's target) is held weakly, so a subscriber that is
// otherwise gone stops hearing and the subscription ends.
using System;
using System.Collections.Specialized;

namespace MvvmCross.Platform.WeakSubscription
{
    public sealed class MvxNotifyCollectionChangedEventSubscription : IDisposable
    {
        private readonly WeakReference _source;
        private readonly WeakReference _target;
        private readonly System.Reflection.MethodInfo _method;

        /// <summary>The handler is an instance method (the adapter's).</summary>
        public MvxNotifyCollectionChangedEventSubscription(INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> handler)
        {
            _source = new WeakReference(source);
            _target = new WeakReference(handler.Target);
            _method = handler.Method;
            source.CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var target = _target.Target;
            if (target == null)
            {
                Dispose();
                return;
            }
            ((EventHandler<NotifyCollectionChangedEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<NotifyCollectionChangedEventArgs>), target, _method))(sender, e);
        }

        public void Dispose()
        {
            var source = _source.Target as INotifyCollectionChanged;
            if (source != null)
            {
                source.CollectionChanged -= OnCollectionChanged;
            }
        }
    }

    public static class MvxWeakSubscriptionExtensionMethods
    {
        public static MvxNotifyCollectionChangedEventSubscription WeakSubscribe(this INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> eventHandler)
        {
            return new MvxNotifyCollectionChangedEventSubscription(source, eventHandler);
        }
    }
}
