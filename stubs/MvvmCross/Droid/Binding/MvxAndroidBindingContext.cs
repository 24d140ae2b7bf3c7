// Stand-in for MvvmCross 5's Android binding context (not served here), written from this app's
// calls: BindingInflate inflates a layout through a clone of the holder's inflater whose Factory2
// binds every view that has a "local:MvxBind" attribute to this context's data context.
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.Exceptions;

namespace MvvmCross.Binding.Droid.BindingContext
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public class MvxSimpleLayoutInflaterHolder : IMvxLayoutInflaterHolder
    {
        public MvxSimpleLayoutInflaterHolder(LayoutInflater layoutInflater)
        {
            LayoutInflater = layoutInflater;
        }

        public LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Context _droidContext;

        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflaterHolder layoutInflaterHolder)
        {
            _droidContext = droidContext;
            LayoutInflaterHolder = layoutInflaterHolder;
        }

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }

        /// <summary>
        /// While the layout inflates, this context is the current one (so adapters made by the
        /// views inflated take it); each view with MvxBind is bound as soon as it is built.
        /// </summary>
        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var source = LayoutInflaterHolder?.LayoutInflater;
            if (source == null)
            {
                throw new MvxException("No layout inflater to bind-inflate layout " + resourceId + " with");
            }
            var inflater = source.CloneInContext(_droidContext ?? source.Context);
            inflater.Factory2 = new BindingFactory(this, inflater, source.Factory2, source.Factory);
            using (new MvxBindingContextStackRegistration<IMvxAndroidBindingContext>(this))
            {
                return inflater.Inflate(resourceId, viewGroup, attachToRoot);
            }
        }

        private sealed class BindingFactory : Java.Lang.Object, LayoutInflater.IFactory2
        {
            private readonly MvxAndroidBindingContext _context;
            private readonly LayoutInflater _inflater;
            private readonly LayoutInflater.IFactory2 _factory2;
            private readonly LayoutInflater.IFactory _factory;

            public BindingFactory(MvxAndroidBindingContext context, LayoutInflater inflater, LayoutInflater.IFactory2 factory2, LayoutInflater.IFactory factory)
            {
                _context = context;
                _inflater = inflater;
                _factory2 = factory2;
                _factory = factory;
            }

            public View OnCreateView(string name, Context context, IAttributeSet attrs)
            {
                return OnCreateView(null, name, context, attrs);
            }

            public View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
            {
                var view = _factory2?.OnCreateView(parent, name, context, attrs)
                           ?? _factory?.OnCreateView(name, context, attrs)
                           ?? _inflater.CreateView(name, null, attrs);
                // Only the MvxBind attribute is read here. MvvmCross also binds views from the
                // MvxLang attribute.
                var bindingText = attrs?.GetAttributeValue(null, "MvxBind");
                if (!string.IsNullOrWhiteSpace(bindingText))
                {
                    _context.Bind(view, bindingText);
                }
                return view;
            }
        }
    }

    public static class MvxAndroidBindingContextHelpers
    {
        /// <summary>The binding context whose layout is being inflated (or that a view registered), if any.</summary>
        public static IMvxAndroidBindingContext Current()
        {
            return MvxBindingContextStackRegistration<IMvxAndroidBindingContext>.Current;
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            return AndroidContextOf(owner).BindingInflate(resourceId, viewGroup, viewGroup != null);
        }

        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            return AndroidContextOf(owner).BindingInflate(resourceId, viewGroup, attachToRoot);
        }

        private static IMvxAndroidBindingContext AndroidContextOf(IMvxBindingContextOwner owner)
        {
            var context = owner.BindingContext as IMvxAndroidBindingContext;
            if (context == null)
            {
                throw new MvxException("BindingInflate needs an IMvxAndroidBindingContext on " + owner.GetType().Name);
            }
            return context;
        }
    }
}
