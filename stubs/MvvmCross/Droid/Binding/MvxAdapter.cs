// Stand-in for MvvmCross 5's list adapter (not served here), written from NMBaseListViewAdapter:
// items of ItemsSource shown as rows bind-inflated from ItemTemplateId, each with its own binding
// context whose data context is the item (a row view of the same template is reused).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Platform.WeakSubscription;

namespace MvvmCross.Binding.Droid.Views
{
    public class MvxAdapter : Java.Lang.Object
    {
        private sealed class Row
        {
            public IMvxAndroidBindingContext Context;
            public int TemplateId;
        }

        private readonly ConditionalWeakTable<View, Row> _rows = new ConditionalWeakTable<View, Row>();
        private IEnumerable _itemsSource;
        private IDisposable _subscription;

        public MvxAdapter(Context context) : this(context, MvxAndroidBindingContextHelpers.Current())
        {
        }

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            BindingContext = bindingContext ?? new MvxAndroidBindingContext(context, new MvxSimpleLayoutInflaterHolder(LayoutInflater.From(context)));
        }

        protected Context Context { get; }

        public IMvxAndroidBindingContext BindingContext { get; }

        public int ItemTemplateId { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set { SetItemsSource(value); }
        }

        /// <summary>Raised when the items change (a list view shows its rows anew).</summary>
        public event EventHandler DataSetChanged;

        protected virtual void SetItemsSource(IEnumerable value)
        {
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
            NotifyDataSetChanged();
        }

        public void NotifyDataSetChanged()
        {
            DataSetChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual int Count => _itemsSource == null ? 0 : _itemsSource.Count();

        public virtual int ViewTypeCount => 1;

        public virtual int GetItemViewType(int position) => 0;

        public virtual object GetRawItem(int position) => _itemsSource.ElementAt(position);

        public virtual int GetPosition(object item)
        {
            var position = 0;
            foreach (var candidate in _itemsSource ?? new object[0])
            {
                if (Equals(candidate, item))
                {
                    return position;
                }
                position++;
            }
            return -1;
        }

        public View GetView(int position, View convertView, ViewGroup parent)
        {
            return GetView(position, convertView, parent, ItemTemplateId);
        }

        protected virtual View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            return GetBindableView(convertView, GetRawItem(position), templateId);
        }

        protected virtual View GetBindableView(View convertView, object dataContext, int templateId)
        {
            Row row;
            if (convertView == null || !_rows.TryGetValue(convertView, out row) || row.TemplateId != templateId)
            {
                row = new Row { Context = new MvxAndroidBindingContext(Context, BindingContext.LayoutInflaterHolder), TemplateId = templateId };
                convertView = row.Context.BindingInflate(templateId, null, false);
                _rows.Add(convertView, row);
            }
            row.Context.DataContext = dataContext;
            return convertView;
        }
    }
}
