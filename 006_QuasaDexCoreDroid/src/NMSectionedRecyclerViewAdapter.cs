/*
 * Specializes the base sectioned adapter so that each element of the items source is a section
 * view item supplying a header, a footer and a collection of rows. Besides handling notifications
 * for the sections list itself, it subscribes to each section's PropertyChanged. When a section's
 * Items collection is observable, it also subscribes to that collection through a weak
 * subscription stored per section. Changes inside a section become row-level notifications of the
 * base class, and a replaced Items collection triggers a full refresh. Subscriptions are dropped
 * when sections leave the list, when the source is replaced and when the adapter is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using MvvmCross.Platform.WeakSubscription;
using QuasaDex.Core.Core;
using MvvmCross.Binding.ExtensionMethods;
using System.Collections.Specialized;
using System.Linq;
using MvvmCross.Core.ViewModels;
using System.ComponentModel;

namespace QuasaDex.Core.Droid
{
    public partial class NMSectionedRecyclerViewAdapter<TSectionViewItem> : NMBaseRecyclerViewAdapter
        where TSectionViewItem : NMSectionViewItem
    {
        /// <summary>
        /// Null before a source is set, and also null for a source that does not implement
        /// IEnumerable&lt;TSectionViewItem&gt;.
        /// </summary>
        protected IEnumerable<TSectionViewItem> ViewItems
        {
            get { return this.ItemsSource as IEnumerable<TSectionViewItem>; }
        }

        /// <summary>
        /// At most one weak collection subscription per section item, keyed by that item so it can
        /// be disposed on unregister.
        /// </summary>
        IDictionary<object, IDisposable> _observableCollectionSubscriptions = new Dictionary<object, IDisposable>();

        protected override int Sections
        {
            get
            {
                // No sections until the view model has set its list.
                return this.ViewItems == null ? 0 : this.ViewItems.Count();
            }
        }

        /// <summary>
        /// Counts the section's Items on each call; the base caches the result.
        /// </summary>
        protected override int GetRowsInSection(int section)
        {
            var viewItem = this.GetSectionItemAt(section);
            return viewItem.Items.Count();
        }

        protected override object GetItemForSectionHeader(int section)
        {
            var viewItem = this.GetSectionItemAt(section);
            return viewItem.Header;
        }

        /// <summary>
        /// ElementAt walks a sequence from the start unless it implements IList.
        /// </summary>
        protected override object GetItemForSectionAndRow(int section, int row)
        {
            var viewItem = this.GetSectionItemAt(section);
            return viewItem.Items.ElementAt(row);
        }

        protected override object GetItemForSectionFooter(int section)
        {
            var viewItem = this.GetSectionItemAt(section);
            return viewItem.Footer;
        }

        /// <summary>
        /// Unsubscribes from the old sections before the base swaps the source and rebuilds counts,
        /// then subscribes to the new sections.
        /// </summary>
        protected override void SetItemsSource(System.Collections.IEnumerable value)
        {
            this.UnregisterPropertyChangedEventsFromSections(this.ViewItems);            

            base.SetItemsSource(value);

            this.RegisterPropertyChangedEventsForSections(this.ViewItems);
        }

        /// <summary>
        /// An Add or Remove of sections is reported as the single section at the event's starting
        /// index, and the called notify method rebuilds the counts. Subscriptions then follow the
        /// event's old and new items.
        /// </summary>
        public override void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                NotifySectionInserted(e.NewStartingIndex);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                NotifySectionRemoved(e.OldStartingIndex);
            }
            else 
            {
                // Refresh (Or any other not supported) everything on any other kind of change:
                NotifyAllDataChanged();
            }

            this.UnregisterPropertyChangedEventsFromSections(e.OldItems);
            this.RegisterPropertyChangedEventsForSections(e.NewItems);
        }

        void RegisterPropertyChangedEventsForSections(IEnumerable items)
        {
            if (items != null)
            {
                // Entries that are not section view items are skipped.
                foreach (var section in items)
                {
                    var sectionViewItem = section as NMSectionViewItem;
                    if (sectionViewItem != null)
                    {
                        // A normal event handler: the section holds a reference to the adapter
                        // until the handler is removed again.
                        sectionViewItem.PropertyChanged += this.OnSectionItemPropertyChanged;

                        var observableSectionData = sectionViewItem.Items as INotifyCollectionChanged;
                        if (observableSectionData != null)
                        {
                            // Assigning by key replaces any entry already stored for this section.
                            _observableCollectionSubscriptions[sectionViewItem] = observableSectionData
                            .WeakSubscribe(this.OnSectionItemItemsCollectionChanged);
                        }
                    }
                }
            }
        }

        void UnregisterPropertyChangedEventsFromSections(IEnumerable items)
        {
            if (items != null)
            {
                foreach (var section in items)
                {
                    var sectionViewItem = section as NMSectionViewItem;
                    if (sectionViewItem != null)
                    {
                        sectionViewItem.PropertyChanged -= this.OnSectionItemPropertyChanged;

                        IDisposable subscription;
                        if (_observableCollectionSubscriptions.TryGetValue(sectionViewItem, out subscription))
                        {
                            _observableCollectionSubscriptions.Remove(sectionViewItem);
                            subscription.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Other property names are ignored here.
        /// </summary>
        protected virtual void OnSectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Items"))
            {
                // The section's new Items collection is followed in place of the old one.
                this.UnregisterPropertyChangedEventsFromSections(new[] { sender });
                this.RegisterPropertyChangedEventsForSections(new[] { sender });

                // whole section is changed, refresh everything
                NotifyAllDataChanged();
            }
        }

        /// <summary>
        /// Finds the section whose Items collection raised the event, by reference, and reports the
        /// change at that section's rows. Move and any other action fall back to a full refresh.
        /// Every branch except NotifyRowsChanged rebuilds the row cache.
        /// </summary>
        protected virtual void OnSectionItemItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            for (int i = 0; i < this.ViewItems.Count(); i++)
            {
                var viewItem = this.GetSectionItemAt(i);
                if (viewItem.Items == sender)
                {
                    if (args.Action == NotifyCollectionChangedAction.Add)
                    {
                        NotifyRowsInserted(i, args.NewStartingIndex, args.NewItems.Count);
                    }
                    else if (args.Action == NotifyCollectionChangedAction.Replace)
                    {
                        NotifyRowsChanged(i, args.NewStartingIndex, args.NewItems.Count);
                    }
                    else if (args.Action == NotifyCollectionChangedAction.Remove)
                    {
                        NotifyRowsRemoved(i, args.OldStartingIndex, args.OldItems.Count);
                    }
                    else if (args.Action == NotifyCollectionChangedAction.Reset)
                    {
                        NotifySectionCleared(i);
                    }
                    else
                    {
                        NotifyAllDataChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the handlers from every current section before the base disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of subscriptions
                UnregisterPropertyChangedEventsFromSections(this.ViewItems);
            }

            base.Dispose(disposing);
        }
    }
}
