/*
 * Lays out a RecyclerView adapter as a list of sections. In the flat adapter index, each section
 * takes one header position, then its rows, then one footer position. The row count of each
 * section is cached in _cachedSectionRowCounts, and every position lookup walks that cache to map
 * an adapter position to a header, row or footer. The cache is rebuilt after the items source is
 * set and after most notify calls. GetItemViewType, GetItem and OnBindViewHolder all resolve the
 * position through TryGetSectionAndRowForAdapterPosition and then dispatch to virtual per-part
 * hooks that subclasses override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Binding.Droid.BindingContext;

namespace QuasaDex.Core.Droid
{
    public class NMBaseRecyclerViewAdapter : MvxRecyclerAdapter
    {
        /// <summary>
        /// Sentinel view type and layout id. GetLayoutResourceIdForItemViewType passes it through
        /// unchanged by default, and InflateViewForHolder then creates a bare View instead of
        /// inflating a layout. Headers and footers use it by default.
        /// </summary>
        public const int EmptyViewResourceId = -23;

        /// <summary>
        /// Data-row count of each section, excluding header and footer, indexed by section.
        /// ItemCount and all position arithmetic read it, so it has to be rebuilt whenever the
        /// source or the section layout changes, before the RecyclerView asks about positions
        /// again.
        /// </summary>
        private readonly IList<int> _cachedSectionRowCounts = new List<int>();

        /// <summary>
        /// Both TryGetSectionAndRowForAdapterPosition and CalculateCachedSectionRowCounts loop over
        /// this value, so an override must agree with the cached counts. The default is a single
        /// section.
        /// </summary>
        protected virtual int Sections
        {
            get { return 1; }
        }

        /// <summary>
        /// Data rows only, without header and footer. The default ignores the section index and
        /// counts the whole items source.
        /// </summary>
        protected virtual int GetRowsInSection(int section)
        {
            return ItemsSource.Count();
        }

        protected virtual int GetItemViewTypeForSectionHeader(int section)
        {
            return EmptyViewResourceId;
        }

        /// <summary>
        /// The returned view type doubles as the layout resource id through
        /// GetLayoutResourceIdForItemViewType. A default template selector's ItemTemplateId takes
        /// precedence over the adapter's own ItemTemplateId.
        /// </summary>
        protected virtual int GetItemViewTypeForSectionAndRow(int section, int row)
        {
            // Assume we have a resource id per datatype, not using MvxTemplateSelector
            var defaultTemplateSelector = this.ItemTemplateSelector as MvxDefaultTemplateSelector;
            if (defaultTemplateSelector != null)
            {
                return defaultTemplateSelector.ItemTemplateId;
            }

            return this.ItemTemplateId;
        }

        protected virtual int GetItemViewTypeForSectionFooter(int section)
        {
            return EmptyViewResourceId;
        }

        /// <summary>
        /// Identity mapping by default: a view type is itself a layout id, so an override returning
        /// EmptyViewResourceId gets an empty view.
        /// </summary>
        protected virtual int GetLayoutResourceIdForItemViewType(int viewType)
        {
            return viewType;
        }

        /// <summary>
        /// A null header or footer item makes OnBindViewHolder set that view to Gone.
        /// </summary>
        protected virtual object GetItemForSectionHeader(int section)
        {
            return null;
        }

        protected virtual object GetItemForSectionAndRow(int section, int row)
        {
            // Row is already the index inside the section, past the header, so for the single
            // default section it indexes the items source directly.
            return this.ItemsSource.ElementAt(row);
        }

        protected virtual object GetItemForSectionFooter(int section)
        {
            return null;
        }

        /// <summary>
        /// Runs after the holder's DataContext is set and after the header's visibility is
        /// adjusted. Empty by default.
        /// </summary>
        protected virtual void OnPostBindViewHolderForSectionHeader (int section, object item, RecyclerView.ViewHolder holder)
        {
        }

        protected virtual void OnPostBindViewHolderForSectionAndRow(int section, int row, object item, RecyclerView.ViewHolder holder)
        {
        } 

        protected virtual void OnPostBindViewHolderForSectionFooter (int section, object item, RecyclerView.ViewHolder holder)
        {
        }

        /// <summary>
        /// Returns -1 for a position that falls in no section.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            int section;
            bool isHeader;
            int row;
            bool isFooter;
            if (this.TryGetSectionAndRowForAdapterPosition(position, out section, out isHeader, out row, out isFooter))
            {
                if (isHeader)
                {
                    return this.GetItemViewTypeForSectionHeader(section);
                }
                if (isFooter)
                {
                    return this.GetItemViewTypeForSectionFooter(section);
                }
                return this.GetItemViewTypeForSectionAndRow(section, row);
            }

            return -1;
        }

        /// <summary>
        /// Called when a view holder is created. The empty sentinel produces a plain View that
        /// skips the binding inflater altogether.
        /// </summary>
        protected override View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
        {
            var resourceId = this.GetLayoutResourceIdForItemViewType(viewType);

            if (resourceId == EmptyViewResourceId)
            {
                return new View(parent.Context);
            }

            return bindingContext.BindingInflate(resourceId, parent, false);
        }

        /// <summary>
        /// DataContext is assigned before any hook runs, so the hooks see the bound item. Header
        /// and footer views are set to either Gone or Visible on every bind, because a reused
        /// holder may still carry the other state.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = this.GetItem(position);
            ((IMvxRecyclerViewHolder)holder).DataContext = item;

            int section;
            bool isHeader;
            int row;
            bool isFooter;
            if (this.TryGetSectionAndRowForAdapterPosition(position, out section, out isHeader, out row, out isFooter))
            {
                if (isHeader)
                {
                    SetItemViewVisibilityToGoneForNullItem(holder, item);
                    this.OnPostBindViewHolderForSectionHeader(section, item, holder);
                }
                else if (isFooter)
                {
                    SetItemViewVisibilityToGoneForNullItem(holder, item);
                    this.OnPostBindViewHolderForSectionFooter(section, item, holder);
                }
                else
                {
                    this.OnPostBindViewHolderForSectionAndRow(section, row, item, holder);
                }                
            }
        }

        /// <summary>
        /// Null is returned for positions outside every section as well as for the default header
        /// and footer items.
        /// </summary>
        public override object GetItem(int position)
        {
            int section;
            bool isHeader;
            int row;
            bool isFooter;
            if (this.TryGetSectionAndRowForAdapterPosition(position, out section, out isHeader, out row, out isFooter))
            {
                if (isHeader)
                {
                    return GetItemForSectionHeader(section);
                }
                if (isFooter)
                {
                    return GetItemForSectionFooter(section);
                }

                return GetItemForSectionAndRow(section, row);
            }
            return null;
        }

        /// <summary>
        /// Sums n + 2 per cached section; with sections of 3 and 0 rows the count is 5 + 2 = 7, and
        /// before any items source it is 0.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                var itemCount = 0;
                for(var i = 0; i < _cachedSectionRowCounts.Count; i++)
                {
                    itemCount += this.GetAdapterItemCountOfSection(i);
                }

                return itemCount;
            }
        }

        /// <summary>
        /// Walks the sections in order; each spans its cached row count plus 2 positions. Offset 0
        /// in a span is the header, the last offset is the footer, and the offsets in between are
        /// rows shifted down by one; row is -1 for a header or footer. Example with cached counts 3
        /// and 0: section 0 covers positions 0-4, so position 2 gives section 0, row 1. Section 1
        /// covers positions 5-6, so position 6 is its footer.
        /// </summary>
        public bool TryGetSectionAndRowForAdapterPosition(int adapterPosition, out int section, out bool isHeader, out int row, out bool isFooter)
        {
            isHeader = false;
            isFooter = false;
            var sectionStartIndex = 0;

            for (var i = 0; i < this.Sections; i++)
            {
                var rowsInSection = this.GetAdapterItemCountOfSection(i);

                // each section has rows plus one header plus one footer
                if (sectionStartIndex <= adapterPosition && adapterPosition < sectionStartIndex + rowsInSection)
                {
                    section = i;
                    row = adapterPosition - sectionStartIndex;
                    // Here rowsInSection holds the adapter count including header and footer, so
                    // the footer's offset is rowsInSection - 1.
                    if (row == 0)
                    {
                        isHeader = true;
                        row = -1;
                    }
                    else if (row == rowsInSection - 1)
                    {
                        isFooter = true;
                        row = -1;
                    }
                    else
                    {
                        isHeader = false;
                        row -= 1;
                    }

                    return true;
                }

                sectionStartIndex += rowsInSection;
            }

            // Positions that are negative or lie past the last section fall through to here.
            section = -1;
            row = -1;
            return false;
        }

        /// <summary>
        /// A header sits at its section's first adapter position.
        /// </summary>
        public int GetAdapterPositionForSectionHeader(int section)
        {
            return this.GetAdapterPositionOfSection(section);
        }

        public int GetAdapterPositionForSectionAndRow(int section, int row)
        {
            var sectionStartPosition = this.GetAdapterPositionOfSection(section);
            // Example: with cached counts 3 and 2, section 1 starts at 5, so its row 0 is at
            // position 6.
            return sectionStartPosition + 1 + row;
        }

        public int GetAdapterPositionForSectionFooter(int section)
        {
            var sectionStartPosition = this.GetAdapterPositionOfSection(section);
            // The footer follows the header and every cached row. With 3 rows in section 0 it sits
            // at 0 + 1 + 3 = 4.
            return sectionStartPosition + 1 + _cachedSectionRowCounts[section];
        }

        protected override void SetItemsSource(System.Collections.IEnumerable value)
        {
            base.SetItemsSource(value);

            // Rebuilt right after the base stores the source, so later position lookups use the
            // new source's counts.
            this.CalculateCachedSectionRowCounts();
        }

        /// <summary>
        /// Events from the items source are mapped onto section 0, matching the single-section
        /// default, with each row index shifted past the header. The cache is rebuilt only after
        /// the notification, so positions are computed from the counts before the change.
        /// </summary>
        public override void NotifyDataSetChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // Single Section Insert:
                this.NotifyRowsInserted(0, e.NewStartingIndex, e.NewItems.Count);
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                // Single Section Move:
                this.NotifyRowsMoved(0, e.OldStartingIndex, e.NewStartingIndex, e.OldItems.Count);
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                // Single Section Replace:
                this.NotifyRowsChanged(0, e.NewStartingIndex, e.NewItems.Count);
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                // Single Section Remove:
                this.NotifyRowsRemoved(0, e.OldStartingIndex, e.OldItems.Count);
            }
            else
            {
                // Refresh (Or any other not supported) everything on any other kind of change:
                base.NotifyDataSetChanged();
            }

            CalculateCachedSectionRowCounts();
        }

        /// <summary>
        /// The section must already be present in the source. The inserted count is read live from
        /// GetRowsInSection plus header and footer, while the start position comes from the cached
        /// counts of the earlier sections.
        /// </summary>
        public void NotifySectionInserted(int section)
        {
            var adapterPosition = this.GetAdapterPositionOfSection(section);
            var insertCount = 1 + this.GetRowsInSection(section) + 1;
            base.NotifyItemRangeInserted(adapterPosition, insertCount);

            this.CalculateCachedSectionRowCounts();
        }

        public void NotifySectionCleared(int section)
        {
            // Note: just to refresh all rows within the same section.
            var rowsInSection = _cachedSectionRowCounts[section];
            // Uses the count cached before the clear, so it removes the old rows but keeps the
            // header and footer positions.
            this.NotifyRowsRemoved(section, 0, rowsInSection);

            this.CalculateCachedSectionRowCounts();
        }

        public void NotifySectionRemoved(int section)
        {
            // Note: itemCount of section plus header and footer
            var rowsInSection = _cachedSectionRowCounts[section];
            // note: position of section's header
            var adapterPosition = this.GetAdapterPositionOfSection(section);
            // Removes the header, the rows and the footer: for example 1 + 3 + 1 = 5 positions for
            // a three-row section.
            base.NotifyItemRangeRemoved(adapterPosition, 1 + rowsInSection + 1);

            this.CalculateCachedSectionRowCounts();
        }

        /// <summary>
        /// firstInsertIndex is a row index within the section. Example: a section starting at 5
        /// with index 2 gives position 8.
        /// </summary>
        public void NotifyRowsInserted(int section, int firstInsertIndex, int count)
        {
            var sectionAdapterPosition = this.GetAdapterPositionOfSection(section);
            // position of section's first item is plus one due to each section having a header
            var firstInsertAdapterPosition = sectionAdapterPosition + 1 + firstInsertIndex;
            base.NotifyItemRangeInserted(firstInsertAdapterPosition, count);

            this.CalculateCachedSectionRowCounts();
        }

        /// <summary>
        /// Each item is reported as a separate move from old + i to new + i, and the row cache is
        /// not rebuilt afterwards.
        /// </summary>
        public void NotifyRowsMoved(int section, int firstOldRowIndex, int firstNewRowIndex, int count)
        {
            var sectionAdapterPosition = this.GetAdapterPositionOfSection(section);
            // position of section's first item is plus one due to each section having a header
            var firstOldAdapterPosition = sectionAdapterPosition + 1 + firstOldRowIndex;
            var firstNewAdapterPosition = sectionAdapterPosition + 1 + firstNewRowIndex;
            // note: can't use item range there, we don't know weather data will end in the same section or another
            for (var i = 0; i < count; i++)
            {
                base.NotifyItemMoved(firstOldAdapterPosition + i, firstNewAdapterPosition + i);
            }                
        }

        /// <summary>
        /// A change keeps the row counts, so no cache rebuild follows.
        /// </summary>
        public void NotifyRowsChanged(int section, int firstChangeIndex, int count)
        {
            var sectionAdapterPosition = this.GetAdapterPositionOfSection(section);
            // position of section's first item is plus one due to each section having a header
            var firstChange = sectionAdapterPosition + 1 + firstChangeIndex;
            base.NotifyItemRangeChanged(firstChange, count);
        }

        /// <summary>
        /// Example: a section starting at 0 with firstRemoveIndex 1 and count 2 removes positions 2
        /// and 3.
        /// </summary>
        public void NotifyRowsRemoved(int section, int firstRemoveIndex, int count)
        {
            var sectionAdapterPosition = this.GetAdapterPositionOfSection(section);
            // position of section's first item is plus one due to each section having a header
            var firstRemove = sectionAdapterPosition + 1 + firstRemoveIndex;
            base.NotifyItemRangeRemoved(firstRemove, count);

            this.CalculateCachedSectionRowCounts();
        }

        public void NotifyAllDataChanged()
        {
            base.NotifyDataSetChanged();

            this.CalculateCachedSectionRowCounts();
        }

        private void SetItemViewVisibilityToGoneForNullItem(RecyclerView.ViewHolder holder, object item)
        {
            if (item == null)
            {
                holder.ItemView.Visibility = ViewStates.Gone;
            }
            else
            {
                holder.ItemView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Adds header + rows + footer for each earlier section from the cache. With cached counts
        /// 3 and 1, section 2 starts at 5 + 3 = 8.
        /// </summary>
        private int GetAdapterPositionOfSection(int section)
        {
            var sectionStartPosition = 0;
            for (var i = 0; i < section; i++)
            {
                sectionStartPosition += this.GetAdapterItemCountOfSection(i);
            }

            return sectionStartPosition;
        }

        /// <summary>
        /// Requires a section index below the cached count; otherwise the list indexer throws.
        /// </summary>
        private int GetAdapterItemCountOfSection(int section)
        {
            return 1 + _cachedSectionRowCounts[section] + 1;
        }

        /// <summary>
        /// Rebuilds from scratch by asking the virtual Sections and GetRowsInSection, so it
        /// reflects whatever the subclass reports at the moment of the call.
        /// </summary>
        protected void CalculateCachedSectionRowCounts()
        {
            _cachedSectionRowCounts.Clear();
            for(var i = 0; i < this.Sections; i++)
            {
                _cachedSectionRowCounts.Add(this.GetRowsInSection(i));
            }
        }
    }
}
