/*
 * Maps a section-and-row model onto the flat positions a ListView uses. Each section takes one
 * header position followed by its rows. Count adds these up, and
 * TryGetSectionAndRowForAdapterPosition walks the sections to turn a position back into a section,
 * a header flag and a row. By default there is one section whose rows are all of ItemsSource. Its
 * header's view type maps to the sentinel layout id, so GetView renders it as an empty View.
 * GetView picks the item and view type, resolves the layout, binds through GetBindableView, and
 * then calls the matching post-bind hook.
 */
using Android.Content;
using Android.Views;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Binding.ExtensionMethods;

namespace QuasaDex.Core.Droid
{
    /// <summary>
    /// A Section/Row based adapter that is be accessed in a flat (position) hierarchy
    /// for compatibility with default <see cref="ListView"/>.
    /// </summary>
    public class NMBaseListViewAdapter : MvxAdapter
    {
        /// <summary>
        /// Headers use type 0 by default and rows use type 1; both must stay below ViewTypeCount.
        /// </summary>
        public const int EmptyViewViewType = 0;
        public const int ItemTemplateViewType = 1;
        /// <summary>
        /// This is a sentinel, not a real layout. GetView answers it with a plain, unbound View.
        /// </summary>
        public const int EmptyViewResourceId = -23;

        public NMBaseListViewAdapter(Context context) : base(context)
        {
        }

        protected virtual int Sections => 1;

        protected virtual int GetRowsInSection(int section)
        {
            return ItemsSource.Count();
        }

        /// <summary>
        /// A ListView requires GetItemViewType to return values from 0 to ViewTypeCount - 1, so a
        /// subclass adding view types must raise this.
        /// </summary>
        public override int ViewTypeCount => 2;

        protected virtual int GetItemViewTypeForSectionHeader(int section)
        {
            return EmptyViewViewType;
        }

        protected virtual int GetItemViewTypeForSectionAndRow(int section, int row)
        {
            return ItemTemplateViewType;
        }

        protected virtual int GetLayoutResourceIdForItemViewType(int viewType)
        {
            if (viewType == EmptyViewViewType)
            {
                return EmptyViewResourceId;
            }

            return ItemTemplateId;
        }

        protected virtual object GetItemForSectionHeader(int section)
        {
            return null; // No header.
        }

        protected virtual object GetItemForSectionAndRow(int section, int row)
        {
            // The default ignores the section and indexes ItemsSource by row, which matches the
            // single default section.
            return ItemsSource.ElementAt(row);
        }

        protected virtual void OnPostBindViewForSectionHeader(int section, object item, View view)
        {
        }

        protected virtual void OnPostBindViewForSectionAndRow(int section, int row, object item, View view)
        {
        }

        public override int GetItemViewType(int position)
        {
            int section;
            bool isHeader;
            int row;
            var success = this.TryGetSectionAndRowForAdapterPosition(position, out section, out isHeader, out row);
            if (success)
            {
                if (isHeader)
                {
                    return this.GetItemViewTypeForSectionHeader(section);
                }

                return this.GetItemViewTypeForSectionAndRow(section, row);
            }

            // A position beyond Count yields -1, which is outside the 0..1 range reported by
            // ViewTypeCount.
            return -1;
        }

        protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            int section;
            bool isHeader;
            int row;
            var success = this.TryGetSectionAndRowForAdapterPosition(position, out section, out isHeader, out row);
            if (success)
            {
                object item;
                int itemViewType;
                if (isHeader)
                {
                    item = this.GetItemForSectionHeader(section);
                    itemViewType = this.GetItemViewTypeForSectionHeader(section);
                }
                else
                {
                    item = this.GetItemForSectionAndRow(section, row);
                    itemViewType = this.GetItemViewTypeForSectionAndRow(section, row);
                }

                int layoutResourceId = this.GetLayoutResourceIdForItemViewType(itemViewType);
                if (layoutResourceId == EmptyViewResourceId)
                {
                    // A new empty View is created on every call, and convertView is not reused for
                    // this case.
                    return new View(parent.Context);
                }

                // A recycled convertView is passed in so the base adapter can rebind it instead of
                // inflating again.
                View bindableView = this.GetBindableView(convertView, item, layoutResourceId);
                if (isHeader)
                {
                    this.OnPostBindViewForSectionHeader(section, item, bindableView);
                }
                else
                {
                    this.OnPostBindViewForSectionAndRow(section, row, item, bindableView);
                }

                return bindableView;
            }

            // Out-of-range positions produce no view.
            return null;
        }

        /// <summary>
        /// Example with two sections of 3 and 2 rows: positions 0 to 3 belong to section 0, with 0
        /// as its header, and positions 4 to 6 belong to section 1. For position 5, section 0 spans
        /// 4 slots, so currentAdapterPosition becomes 4; position 5 falls in 4..6 with offset 1,
        /// which is a row, so row becomes 0. Position 7 matches no section and returns false.
        /// </summary>
        public bool TryGetSectionAndRowForAdapterPosition(int adapterPosition, out int section, out bool isHeader, out int row)
        {
            isHeader = false;

            int currentAdapterPosition = 0;
            for (int i = 0; i < this.Sections; i++)
            {
                // Each section always takes one header slot, even when the header item is null, so
                // an empty section still occupies one position.
                int numberOfRowsInSection = 1/*header*/ + this.GetRowsInSection(i);
                if (currentAdapterPosition <= adapterPosition && adapterPosition < currentAdapterPosition + numberOfRowsInSection)
                {
                    section = i;
                    row = adapterPosition - currentAdapterPosition;

                    if (row == 0)
                    {
                        isHeader = true;
                        // A header reports row -1 so it cannot be mistaken for the first data row.
                        row = -1;
                    }
                    else
                    {
                        isHeader = false;
                        // Subtracting one skips the header slot, so data rows are zero-based.
                        row -= 1;
                    }

                    return true;
                }

                currentAdapterPosition += numberOfRowsInSection;
            }

            section = -1;
            row = -1;
            return false;
        }

        public override int GetPosition(object item)
        {
            // Always -1, so looking up a position by item never finds a match in this adapter.
            return -1;
        }

        public override object GetRawItem(int position)
        {
            int section;
            bool isHeader;
            int row;
            var success = this.TryGetSectionAndRowForAdapterPosition(position, out section, out isHeader, out row);
            if (success)
            {
                if (isHeader)
                {
                    return this.GetItemForSectionHeader(section);
                }

                return this.GetItemForSectionAndRow(section, row);
            }

            return null;
        }

        public override int Count
        {
            get
            {
                // This must agree with TryGetSectionAndRowForAdapterPosition: one header plus the
                // rows for each section, so 3 and 2 rows give 7.
                int count = 0;
                for (int i = 0; i < this.Sections; ++i)
                {
                    count += 1 + this.GetRowsInSection(i);
                }

                return count;
            }
        }
    }
}
