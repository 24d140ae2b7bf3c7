// Stand-in for MvvmCross 5's list adapter (not served here), written from NMBaseListViewAdapter, its
// only subclass, with the members that class overrides and calls: items of ItemsSource as rows
// bind-inflated from a template, each with its own binding context whose data context is the item
// (a row view of the same template is reused). No list view of the app shows one.
using System.Collections;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.ExtensionMethods;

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

        public MvxAdapter(Context context)
        {
            Context = context;
            BindingContext = MvxAndroidBindingContextHelpers.Current() ?? new MvxAndroidBindingContext(context, new MvxSimpleLayoutInflaterHolder(LayoutInflater.From(context)));
        }

        protected Context Context { get; }

        public IMvxAndroidBindingContext BindingContext { get; }

        public int ItemTemplateId { get; set; }

        public IEnumerable ItemsSource { get; set; }

        public virtual int Count => ItemsSource == null ? 0 : ItemsSource.Count();

        public virtual int ViewTypeCount => 1;

        public virtual int GetItemViewType(int position) => 0;

        public virtual object GetRawItem(int position) => ItemsSource.ElementAt(position);

        public virtual int GetPosition(object item)
        {
            var position = 0;
            foreach (var candidate in ItemsSource ?? new object[0])
            {
                if (Equals(candidate, item))
                {
                    return position;
                }
                position++;
            }
            return -1;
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
