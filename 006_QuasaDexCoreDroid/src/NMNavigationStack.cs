/*
 * Keeps a stack of fragment tags for one container, adding, hiding and removing fragments inside
 * fragment transactions so that only the top fragment is displayed. Each method either uses the
 * caller's transaction, which the caller must commit, or begins and commits its own. Fragments are
 * looked up first through the fragment manager and then through a cache keyed by tag. The tag list
 * is saved to and restored from a bundle under a key that includes the container id. Covered
 * fragments are hidden, and in AttachDetach mode they are also detached; stack changes raise
 * NavigationStackChanged.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.App;
using MvvmCross.Platform;
using Android.OS;
using System;

namespace QuasaDex.Core.Droid
{
	public enum NMNavigationStackMode
	{
		AttachDetach,
		Hide
	}

	public class NMNavigationStack
	{
		private const bool EnableFragmentTransitions = true;

		private const string NavigationStackList = "NavigationStackList";

		private readonly FragmentManager _fragmentManager;

		private readonly int _containerResourceId;

		private readonly NMNavigationStackMode _mode;

		/// <summary>
		/// Tags run from the root (first) to the top (last).
		/// </summary>
		private NMStack<string> _fragmentTagsStack = new NMStack<string>();

		/// <summary>
		/// Answers lookups the fragment manager cannot answer yet, such as a fragment added in a
		/// transaction that has not been committed.
		/// </summary>
		private IDictionary<string, Fragment> _fragmentsCache = new Dictionary<string, Fragment>();

		public event EventHandler NavigationStackChanged;

		public NMNavigationStack(FragmentManager fragmentManager, int containerResourceId, NMNavigationStackMode mode = NMNavigationStackMode.AttachDetach)
		{
			_fragmentManager = fragmentManager;
			_containerResourceId = containerResourceId;
			_mode = mode;
		}

		/// <summary>
		/// The container id suffix lets several stacks save into one bundle; for example, container
		/// 42 uses the key NavigationStackList_42.
		/// </summary>
		private string SavedStateBundleKey => "NavigationStackList_" + _containerResourceId;

		/// <summary>
		/// With one entry the root is the current fragment; with none it logs an error and returns
		/// null.
		/// </summary>
		public Fragment RootFragment
		{
			get
			{
				if (Count == 1)
				{
					return CurrentFragment;
				}
				if (Count > 1)
				{
					return FindFragmentByTag(_fragmentTagsStack.PeekFirst());
				}
				Mvx.Error("Fragment stack is empty");
				return null;
			}
		}

		public Fragment CurrentFragment
		{
			get
			{
				if (Count > 0)
				{
					return FindFragmentByTag(_fragmentTagsStack.PeekLast());
				}
				return null;
			}
		}

		public bool CanPopFragment => Count > 0;

		public bool CanPopFragmentKeepingRootFragment => Count > 1;

		public int Count => _fragmentTagsStack.Count;

		public void PushFragment(Fragment fragment, FragmentTransaction tx = null, bool animated = true, string tag = null)
		{
			// flag records that the transaction was begun here and must therefore be committed
			// here; a caller's transaction is left for the caller to commit.
			bool flag = false;
			if (tx == null)
			{
				tx = _fragmentManager.BeginTransaction();
				flag = true;
			}
			if (tag == null)
			{
				// A generated GUID tag keeps each pushed fragment distinct in both the fragment
				// manager and the cache.
				tag = Guid.NewGuid().ToString();
			}
			if (animated)
			{
				tx.SetTransition(4097);
			}
			// The old top is hidden, and in AttachDetach mode detached, before the new fragment is
			// added above it.
			if (Count > 0)
			{
				Fragment fragment2 = FindFragmentByTag(_fragmentTagsStack.PeekLast());
				if (fragment2 != null)
				{
					HideAndDetachFragment(fragment2, tx);
				}
			}
			tx.Add(_containerResourceId, fragment, tag);
			_fragmentTagsStack.Push(tag);
			_fragmentsCache[tag] = fragment;
			if (flag)
			{
				tx.Commit();
			}
			// The event fires even if the caller's transaction has not been committed yet.
			NotifyOnNavigationStackChanged();
		}

		public void PopFragment(FragmentTransaction tx = null, bool animated = true)
		{
			if (Count > 0)
			{
				bool flag = false;
				if (tx == null)
				{
					tx = _fragmentManager.BeginTransaction();
					flag = true;
				}
				if (animated)
				{
					tx.SetTransition(8194);
				}
				// Pops the tag and removes its fragment, then reattaches and shows the fragment
				// below it; an empty stack only logs an error.
				string text = _fragmentTagsStack.Pop();
				RemoveFragmentByTag(tx, text);
				if (Count > 0)
				{
					Fragment fragment = FindFragmentByTag(_fragmentTagsStack.PeekLast());
					if (fragment != null)
					{
						AttachAndShowFragment(fragment, tx);
					}
				}
				if (flag)
				{
					tx.Commit();
				}
				NotifyOnNavigationStackChanged();
			}
			else
			{
				Mvx.Error("Cannot pop fragment from stack. Count={0}", Count);
			}
		}

		public void PopToRootFragment(FragmentTransaction tx = null, bool animated = true)
		{
			bool flag = false;
			if (tx == null)
			{
				tx = _fragmentManager.BeginTransaction();
				flag = true;
			}
			if (animated)
			{
				tx.SetTransition(8194);
			}
			// Removes every entry above the root. For example, with three tags two are removed and
			// the root is shown again.
			while (Count > 1)
			{
				string text = _fragmentTagsStack.Pop();
				RemoveFragmentByTag(tx, text);
			}
			if (Count > 0)
			{
				Fragment fragment = FindFragmentByTag(_fragmentTagsStack.PeekLast());
				if (fragment != null)
				{
					AttachAndShowFragment(fragment, tx);
				}
			}
			if (flag)
			{
				tx.Commit();
			}
			NotifyOnNavigationStackChanged();
		}

		/// <summary>
		/// Removes every existing fragment and adds a single new root under a fresh tag; the caller
		/// must commit tx.
		/// </summary>
		public void ReplaceWithRootFragment(FragmentTransaction tx, Fragment fragment)
		{
			foreach (string item in _fragmentTagsStack)
			{
				RemoveFragmentByTag(tx, item);
			}
			_fragmentTagsStack.Clear();
			string text = Guid.NewGuid().ToString();
			tx.Add(_containerResourceId, fragment, text);
			_fragmentTagsStack.Push(text);
			_fragmentsCache[text] = fragment;
			NotifyOnNavigationStackChanged();
		}

		/// <summary>
		/// Hides the top fragment without popping it, so Count stays the same and no event is
		/// raised.
		/// </summary>
		public void HideAndDetachCurrentFragment(bool animated = true, FragmentTransaction tx = null)
		{
			bool flag = false;
			if (tx == null)
			{
				tx = _fragmentManager.BeginTransaction();
				flag = true;
			}
			if (animated)
			{
				tx.SetTransition(4097);
			}
			if (Count > 0)
			{
				Fragment fragment = FindFragmentByTag(_fragmentTagsStack.PeekLast());
				if (fragment != null)
				{
					HideAndDetachFragment(fragment, tx);
				}
			}
			if (flag)
			{
				tx.Commit();
			}
		}

		/// <summary>
		/// Also empties the cache, including entries for tags whose fragments could not be found.
		/// </summary>
		public void Clear(FragmentTransaction tx)
		{
			foreach (string item in _fragmentTagsStack)
			{
				RemoveFragmentByTag(tx, item);
			}
			_fragmentTagsStack.Clear();
			_fragmentsCache.Clear();
			NotifyOnNavigationStackChanged();
		}

		public void OnSaveInstanceState(Bundle outBundle)
		{
			// Only the tags are saved; the fragment manager restores the fragments under the same
			// tags.
			outBundle.PutStringArrayList(SavedStateBundleKey, new List<string>(_fragmentTagsStack));
		}

		public void OnRestoreSavedInstanceState(Bundle bundle)
		{
			IList<string> stringArrayList = bundle.GetStringArrayList(SavedStateBundleKey);
			// Rebuilds the stack in its saved order, then uses one transaction to hide every found
			// fragment except the top one, which is shown.
			_fragmentTagsStack = new NMStack<string>(stringArrayList);
			FragmentTransaction fragmentTransaction = _fragmentManager.BeginTransaction();
			foreach (string item in _fragmentTagsStack)
			{
				Fragment fragment = FindFragmentByTag(item);
				if (fragment != null)
				{
					if (fragment != CurrentFragment)
					{
						fragmentTransaction.Hide(fragment);
					}
					else
					{
						fragmentTransaction.Show(fragment);
					}
				}
			}
			fragmentTransaction.Commit();
		}

		private Fragment FindFragmentByTag(string tag)
		{
			Fragment fragment = _fragmentManager.FindFragmentByTag(tag);
			if (fragment != null)
			{
				return fragment;
			}
			// Falls back to the cache. An unknown tag logs an error and returns null, which
			// callers treat as nothing to hide, show or remove.
			if (_fragmentsCache.ContainsKey(tag))
			{
				return _fragmentsCache[tag];
			}
			Mvx.Error("Fragment has can neither be obtained using SupportFragmentManager nor using the fragment cache");
			return null;
		}

		private void RemoveFragmentByTag(FragmentTransaction tx, string tag)
		{
			Fragment fragment = FindFragmentByTag(tag);
			if (fragment != null)
			{
				_fragmentsCache.Remove(tag);
				tx.Remove(fragment);
			}
		}

		private void AttachAndShowFragment(Fragment fragment, FragmentTransaction tx)
		{
			if (_mode == NMNavigationStackMode.AttachDetach)
			{
				tx.Attach(fragment);
			}
			tx.Show(fragment);
		}

		private void HideAndDetachFragment(Fragment fragment, FragmentTransaction tx)
		{
			tx.Hide(fragment);
			if (_mode == NMNavigationStackMode.AttachDetach)
			{
				tx.Detach(fragment);
			}
		}

		private void NotifyOnNavigationStackChanged()
		{
			this.NavigationStackChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
