// Stand-in for MvvmCross 5's Support.V7 RecyclerView support (not served here), written from this
// app's adapters: a RecyclerView whose ItemsSource, ItemTemplateId (local:MvxItemTemplate) and
// ItemClick go to its adapter; the adapter bind-inflates each row with the row's own binding
// context, whose data context is the row's item, follows collection changes, and runs ItemClick
// with the item when a row is clicked.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platform.WeakSubscription;

namespace MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int ItemTemplateId { get; set; }
        int GetItemViewType(object forItemObject);
        int GetItemLayoutId(int fromViewType);
    }

    /// <summary>One layout for every item; its id is also the view type.</summary>
    public class MvxDefaultTemplateSelector : IMvxTemplateSelector
    {
        public int ItemTemplateId { get; set; }

        public int GetItemViewType(object forItemObject) => ItemTemplateId;

        public int GetItemLayoutId(int fromViewType) => ItemTemplateId;
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    using AndroidRecyclerView = Android.Support.V7.Widget.RecyclerView;

    public interface IMvxRecyclerAdapter
    {
        IEnumerable ItemsSource { get; set; }
        IMvxTemplateSelector ItemTemplateSelector { get; set; }
        ICommand ItemClick { get; set; }
    }

    public class MvxRecyclerView : AndroidRecyclerView
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public MvxRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            var adapter = new MvxRecyclerAdapter();
            var template = attrs?.GetAttributeValue(null, "MvxItemTemplate");
            if (!string.IsNullOrEmpty(template))
            {
                adapter.ItemTemplateId = context.Resources.GetIdentifier(template.TrimStart('@'), "layout", context.PackageName);
            }
            SetAdapter(adapter);
        }

        /// <summary>A new adapter takes over the items, template and commands of the one it replaces.</summary>
        public new IMvxRecyclerAdapter Adapter
        {
            get { return GetAdapter() as IMvxRecyclerAdapter; }
            set
            {
                var existing = Adapter;
                if (existing == value)
                {
                    return;
                }
                if (existing != null && value != null)
                {
                    value.ItemTemplateSelector = existing.ItemTemplateSelector;
                    value.ItemClick = value.ItemClick ?? existing.ItemClick;
                    if (existing.ItemsSource != null)
                    {
                        value.ItemsSource = existing.ItemsSource;
                        existing.ItemsSource = null;
                    }
                }
                SetAdapter((AndroidRecyclerView.Adapter)value);
            }
        }

        public IEnumerable ItemsSource
        {
            get { return Adapter?.ItemsSource; }
            set { Adapter.ItemsSource = value; }
        }

        public ICommand ItemClick
        {
            get { return Adapter?.ItemClick; }
            set { Adapter.ItemClick = value; }
        }
    }

    public class MvxRecyclerAdapter : AndroidRecyclerView.Adapter, IMvxRecyclerAdapter
    {
        private IEnumerable _itemsSource;
        private IDisposable _subscription;

        /// <summary>The context current when the adapter was made (the rows' inflater comes from it).</summary>
        public IMvxAndroidBindingContext BindingContext { get; } = MvxAndroidBindingContextHelpers.Current();

        public IMvxTemplateSelector ItemTemplateSelector { get; set; } = new MvxDefaultTemplateSelector();

        public int ItemTemplateId
        {
            get { return ItemTemplateSelector.ItemTemplateId; }
            set
            {
                ItemTemplateSelector.ItemTemplateId = value;
                NotifyDataSetChanged();
            }
        }

        public ICommand ItemClick { get; set; }

        /// <summary>The host does not press long: nothing binds a long-click command.</summary>
        public ICommand ItemLongClick => null;

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set { SetItemsSource(value); }
        }

        protected virtual void SetItemsSource(IEnumerable value)
        {
            if (ReferenceEquals(_itemsSource, value))
            {
                return;
            }
            _subscription?.Dispose();
            _subscription = null;
            _itemsSource = value;
            var observable = value as INotifyCollectionChanged;
            if (observable != null)
            {
                _subscription = observable.WeakSubscribe(OnItemsSourceCollectionChanged);
            }
            NotifyDataSetChanged();
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyDataSetChanged(e);
        }

        public virtual void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    NotifyItemRangeInserted(e.NewStartingIndex, e.NewItems.Count);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    NotifyItemRangeRemoved(e.OldStartingIndex, e.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    NotifyItemRangeChanged(e.NewStartingIndex, e.NewItems.Count);
                    break;
                // A Move is handled here as a full refresh, whereas MvvmCross's adapter reports
                // each moved item with NotifyItemMoved.
                default:
                    NotifyDataSetChanged();
                    break;
            }
        }

        public virtual object GetItem(int position) => _itemsSource.ElementAt(position);

        public override int ItemCount => _itemsSource == null ? 0 : _itemsSource.Count();

        public override int GetItemViewType(int position) => ItemTemplateSelector.GetItemViewType(GetItem(position));

        public override AndroidRecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, InflaterHolderFor(parent));
            // Only Click is handed to the new holder, whereas MvvmCross's adapter also passes its
            // ItemLongClick as the holder's LongClick.
            return new MvxRecyclerViewHolder(InflateViewForHolder(parent, viewType, itemBindingContext), itemBindingContext)
            {
                Click = ItemClick
            };
        }

        private IMvxLayoutInflaterHolder InflaterHolderFor(ViewGroup parent)
        {
            return BindingContext?.LayoutInflaterHolder ?? new MvxSimpleLayoutInflaterHolder(LayoutInflater.From(parent.Context));
        }

        protected virtual View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
        {
            return bindingContext.BindingInflate(ItemTemplateSelector.GetItemLayoutId(viewType), parent, false);
        }

        public override void OnBindViewHolder(AndroidRecyclerView.ViewHolder holder, int position)
        {
            ((IMvxRecyclerViewHolder)holder).DataContext = GetItem(position);
        }

        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            (holder as IMvxRecyclerViewHolder)?.OnViewRecycled();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _subscription?.Dispose();
                _subscription = null;
            }
            base.Dispose(disposing);
        }
    }

    public interface IMvxRecyclerViewHolder : IMvxBindingContextOwner
    {
        object DataContext { get; set; }
        void OnViewRecycled();
    }

    /// <summary>A row: its binding context follows DataContext; a click on the row runs Click with the item.</summary>
    public class MvxRecyclerViewHolder : AndroidRecyclerView.ViewHolder, IMvxRecyclerViewHolder
    {
        private ICommand _click;

        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView)
        {
            BindingContext = context;
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        public ICommand Click
        {
            get { return _click; }
            set
            {
                if (_click == null && value != null)
                {
                    ItemView.Click += OnItemViewClick;
                }
                else if (_click != null && value == null)
                {
                    ItemView.Click -= OnItemViewClick;
                }
                _click = value;
            }
        }

        /// <summary>The host does not press long: the command the app's adapters pass on is not kept.</summary>
        public ICommand LongClick
        {
            // The setter discards the command in this stub, whereas MvvmCross's view holder keeps
            // it and runs it with the row's item on a long click.
            set { }
        }

        private void OnItemViewClick(object sender, EventArgs e)
        {
            var item = DataContext;
            if (_click != null && _click.CanExecute(item))
            {
                _click.Execute(item);
            }
        }

        public virtual void OnViewRecycled()
        {
            DataContext = null;
        }
    }
}
