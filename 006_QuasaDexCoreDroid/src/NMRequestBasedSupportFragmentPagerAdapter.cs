/*
 * Backs a fragment pager with pages described by MvvmCross view-model requests. Each page carries
 * an optional title and a fragment, which is created lazily on the first GetItem. Every change to
 * the page list calls NotifyDataSetChanged, and GetItemPosition matches fragments by reference, so
 * fragments no longer in the list report POSITION_NONE. SaveState writes the base state and, for
 * each page, its Guid, serialized request, title and added fragment under keys suffixed with the
 * page index. RestoreState reads these back in index order and re-adds the pages.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Support.V4.App;
using Java.Interop;
using Java.Lang;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;

namespace QuasaDex.Core.Droid
{
    public class NMRequestBasedSupportFragmentPagerAdapter : FragmentPagerAdapter
    {
        /// <summary>
        /// Keys for the saved bundle. The per-page prefixes get the page index appended, for
        /// example PageTitle_2 for the third page.
        /// </summary>
        protected const string SuperclassSavedStateKey = "Superclass";
        protected const string PageCountSavedStateKey = "PageCount";
        protected const string PageGuidSavedStateKeyPrefix = "PageGuid_";
        protected const string PageRequestSavedStateKeyPrefix = "PageRequest_";
        protected const string PageTitleSavedStateKeyPrefix = "PageTitle_";
        protected const string PageFragmentSavedStateKeyPrefix = "PageFragment_";

        /// <summary>
        /// Used to store and look up fragment references in the saved bundle.
        /// </summary>
        private readonly FragmentManager _fragmentManager;
        /// <summary>
        /// Resolved from the MvvmCross container in the constructor, so the serializer must be
        /// registered before this adapter is created.
        /// </summary>
        private readonly IMvxNavigationSerializer _navigationSerializer;
        /// <summary>
        /// The list index is the pager position.
        /// </summary>
        private readonly IList<NMFragmentPagerAdapterPage> _pages = new List<NMFragmentPagerAdapterPage>();

        public NMRequestBasedSupportFragmentPagerAdapter(FragmentManager fm)
            : base(fm)
        {
            _fragmentManager = fm;
            _navigationSerializer = Mvx.Resolve<IMvxNavigationSerializer>();
        }

        public void AddPageForRequest(MvxViewModelRequest request, Android.Support.V4.App.Fragment fragment = null, string title = null)
        {
            _pages.Add(new NMFragmentPagerAdapterPage(request, title, fragment));

            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// Removes the page at that position if one exists, then inserts the new page there.
        /// List.Insert throws if position is beyond Count. The new page gets a fresh Guid and
        /// therefore a new item id.
        /// </summary>
        public void ReplacePageForRequest(MvxViewModelRequest request, int position, Android.Support.V4.App.Fragment fragment = null, string title = null)
        {
            if (_pages != null && _pages.Count > 0 && _pages.Count > position && _pages[position] != null)
            {
                _pages.RemoveAt(position);
            }
            _pages.Insert(position, new NMFragmentPagerAdapterPage(request, title, fragment));

            this.NotifyDataSetChanged();
        }

        public void Clear()
        {
            _pages.Clear();

            this.NotifyDataSetChanged();
        }

        public override int Count
        {
            get
            {
                return _pages.Count;
            }
        }

        /// <summary>
        /// Derived from the page's Guid, so a restored page keeps its id and a replaced page gets a
        /// new one.
        /// </summary>
        public override long GetItemId(int position)
        {
            return _pages[position].Guid.GetHashCode();
        }

        /// <summary>
        /// Creates the fragment on first request and caches it; a fragment supplied when the page
        /// was added is returned as is.
        /// </summary>
        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            if (_pages[position].Fragment == null)
            {
                _pages[position].Fragment = CreateFragmentForPage(position, _pages[position].Request);
            }

            return _pages[position].Fragment;
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            if (_pages[position].Title != null)
            {
                return new Java.Lang.String(_pages[position].Title);
            }

            // Falls back to the base title when the page has none.
            return base.GetPageTitleFormatted(position);
        }

        /// <summary>
        /// Overridable fragment factory. By default it hands the request to the registered
        /// INMSupportFragmentViewLoader.
        /// </summary>
        protected virtual Android.Support.V4.App.Fragment CreateFragmentForPage(int pageIndex, MvxViewModelRequest request)
        {
            var viewLoader = Mvx.Resolve<INMSupportFragmentViewLoader>();
            return viewLoader.LoadFragment(request);
        }

        public override IParcelable SaveState()
        {
            var bundle = new Bundle();

            var superclassState = base.SaveState();
            // Written only when non-null; RestoreState passes back whatever it reads, possibly
            // null.
            if (superclassState != null)
            {
                bundle.PutParcelable(SuperclassSavedStateKey, superclassState);
            }

            bundle.PutInt(PageCountSavedStateKey, _pages.Count);
            for (var i = 0; i < _pages.Count; i++)
            {
                bundle.PutString(PageGuidSavedStateKeyPrefix + i, _pages[i].Guid.ToString());

                var serializedRequest = _navigationSerializer.Serializer.SerializeObject(_pages[i].Request);
                bundle.PutString(PageRequestSavedStateKeyPrefix + i, serializedRequest);

                if (_pages[i].Title != null)
                {
                    bundle.PutString(PageTitleSavedStateKeyPrefix + i, _pages[i].Title);
                }

                // Only fragments added to the manager can be stored with PutFragment. Any other
                // fragment restores as null and is recreated later by GetItem.
                if (_pages[i].Fragment != null && _pages[i].Fragment.IsAdded)
                {
                    _fragmentManager.PutFragment(bundle, PageFragmentSavedStateKeyPrefix + i, _pages[i].Fragment);
                }
            }

            return bundle;
        }

        public override int GetItemPosition(Java.Lang.Object objectValue)
        {
            var index = 0;

            foreach (var page in _pages)
            {
                if (page.Fragment != null && page.Fragment == objectValue)
                {
                    return index;
                }

                index++;
            }

            // Returned when the fragment belongs to no page; the pager treats it as removed.
            return POSITION_NONE;
        }

        /// <summary>
        /// Restored pages are appended after any pages already in the list, keeping their saved
        /// Guids, requests, titles and fragment references.
        /// </summary>
        public override void RestoreState(IParcelable state, ClassLoader loader)
        {
            var bundle = state as Bundle;
            if (bundle != null)
            {
                var superclassState = bundle.GetParcelable(SuperclassSavedStateKey) as IParcelable;
                base.RestoreState(superclassState, loader);

                var pageCount = bundle.GetInt(PageCountSavedStateKey);
                for (var i = 0; i < pageCount; i++)
                {
                    // Guid.Parse throws if the key is missing or the value is malformed.
                    var guid = Guid.Parse(bundle.GetString(PageGuidSavedStateKeyPrefix + i));

                    var serializedRequest = bundle.GetString(PageRequestSavedStateKeyPrefix + i);
                    var request = _navigationSerializer.Serializer.DeserializeObject<MvxViewModelRequest>(serializedRequest);

                    string title = null;
                    if (bundle.GetString(PageTitleSavedStateKeyPrefix + i) != null)
                    {
                        title = bundle.GetString(PageTitleSavedStateKeyPrefix + i);
                    }

                    Android.Support.V4.App.Fragment fragment = null;
                    // Checks that the key exists before asking the manager to resolve the fragment
                    // reference.
                    if (bundle.Get(PageFragmentSavedStateKeyPrefix + i) != null)
                    {
                        fragment = _fragmentManager.GetFragment(bundle, PageFragmentSavedStateKeyPrefix + i);
                    }

                    _pages.Add(new NMFragmentPagerAdapterPage(guid, request, title, fragment));
                }
            }
            else
            {
                Mvx.Error("{0}: Cannot restore NMRequestBasedSupportFragmentPagerAdapter state, saved state is not of type Bundle.", this);
            }

            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// Page record. Only Fragment can change after construction, so that GetItem can fill it in
        /// lazily. The short constructor assigns a new Guid; the long one is used on restore.
        /// </summary>
        private class NMFragmentPagerAdapterPage
        {
            public NMFragmentPagerAdapterPage(MvxViewModelRequest request, string title, Android.Support.V4.App.Fragment fragment)
                : this(Guid.NewGuid(), request, title, fragment)
            {
            }

            public NMFragmentPagerAdapterPage(Guid guid, MvxViewModelRequest request, string title, Android.Support.V4.App.Fragment fragment)
            {
                Guid = guid;
                Request = request;
                Title = title;
                Fragment = fragment;
            }

            public Guid Guid { get; private set; }
            public MvxViewModelRequest Request { get; private set; }
            public string Title { get; private set; }
            public Android.Support.V4.App.Fragment Fragment { get; set; }
        }
    }
}
