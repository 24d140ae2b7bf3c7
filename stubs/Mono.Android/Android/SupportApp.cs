// Stand-in for Xamarin's Android Support Library v4 fragments (Xamarin.Android.Support, not to be had
// here), plain and headless: fragments with Android's lifecycle, fragment managers (also child ones)
// whose transactions run on the main looper, and dialog fragments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Support.V4.App
{
	using Android.App;
	using Android.Content;
	using Android.Hosting;
	using Android.OS;
	using Android.Runtime;
	using Android.Views;

	public class Fragment : Java.Lang.Object
	{
		internal const int Initializing = 0;
		internal const int Created = 1;
		internal const int ActivityCreated = 2;
		internal const int Started = 3;
		internal const int Resumed = 4;

		private FragmentManager _childFragmentManager;

		public Fragment()
		{
		}

		protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		// Kept by the fragment manager.
		internal int State;
		internal bool Added;
		internal bool Removing;
		internal bool Detached;
		internal bool Hidden;
		internal int Index = -1;
		internal int ContainerId;
		internal FragmentManager Manager;

		internal FragmentManager ChildManagerOrNull => _childFragmentManager;

		public Bundle Arguments { get; set; }

		public string Tag { get; internal set; }

		public FragmentManager ChildFragmentManager => _childFragmentManager ?? (_childFragmentManager = new FragmentManager(null, this));

		public FragmentActivity Activity => Manager?.Activity;

		public Context Context => Activity;

		public LayoutInflater LayoutInflater => Activity.LayoutInflater;

		public View View { get; internal set; }

		public bool IsAdded => Manager != null && Added;

		public bool IsVisible => IsAdded && !Hidden && View != null && View.Visibility == ViewStates.Visible;

		public bool HasOptionsMenu { get; set; }

		/// <summary>The result comes back to the activity's and to this fragment's OnActivityResult.</summary>
		public void StartActivityForResult(Intent intent, int requestCode) => AppRuntime.StartActivity(Activity, intent, requestCode, this);

		public virtual void OnAttach(Context context)
		{
		}

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

		public virtual void OnViewCreated(View view, Bundle savedInstanceState)
		{
		}

		public virtual void OnActivityCreated(Bundle savedInstanceState)
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnResume()
		{
		}

		public virtual void OnPause()
		{
		}

		public virtual void OnStop()
		{
		}

		public virtual void OnDestroyView()
		{
		}

		public virtual void OnDestroy()
		{
		}

		public virtual void OnDetach()
		{
		}

		public virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		public virtual void OnHiddenChanged(bool hidden)
		{
		}

		public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
		}

		/// <summary>Runs before OnCreateView (a dialog fragment makes its dialog here, as Android does).</summary>
		internal virtual void BeforeCreateView()
		{
		}
	}

	/// <summary>Shown with Show(manager, tag), its dialog (from OnCreateDialog) appears on the screen.</summary>
	public class DialogFragment : Fragment
	{
		public const int StyleNoFrame = 2;

		private bool _dismissed;
		private bool _viewDestroyed;

		public DialogFragment()
		{
		}

		protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public int Theme { get; private set; }

		public bool ShowsDialog { get; set; } = true;

		public bool Cancelable { get; set; } = true;

		public Dialog Dialog { get; private set; }

		/// <summary>
		/// The style argument is ignored here, so only the theme reaches OnCreateDialog. The
		/// support library's DialogFragment also keeps the style, such as StyleNoFrame, and applies
		/// it when it sets up the dialog's window.
		/// </summary>
		public void SetStyle(int style, int theme) => Theme = theme;

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);

		public virtual void Show(FragmentManager manager, string tag)
		{
			_dismissed = false;
			manager.BeginTransaction().Add(this, tag).Commit();
		}

		/// <summary>Closes the dialog and removes the fragment (also when the person answers or cancels the dialog).</summary>
		public virtual void Dismiss()
		{
			if (_dismissed)
			{
				return;
			}
			_dismissed = true;
			Dialog?.Dismiss();
			Manager?.BeginTransaction().Remove(this).CommitAllowingStateLoss();
		}

		internal override void BeforeCreateView()
		{
			ShowsDialog = ShowsDialog && ContainerId == 0;
			if (ShowsDialog)
			{
				_viewDestroyed = false;
				Dialog = OnCreateDialog(null);
				Dialog.SetCancelable(Cancelable);
				Dialog.DismissEvent += (sender, e) =>
				{
					if (!_viewDestroyed)
					{
						Dismiss();
					}
				};
			}
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			if (Dialog != null && View != null)
			{
				Dialog.SetContentView(View);
			}
		}

		public override void OnStart()
		{
			base.OnStart();
			Dialog?.Show();
		}

		public override void OnStop()
		{
			base.OnStop();
			Dialog?.Hide();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			if (Dialog != null)
			{
				_viewDestroyed = true;
				Dialog.Dismiss();
				Dialog = null;
			}
		}
	}

	/// <summary>Hosts support fragments; it moves them along with its own lifecycle.</summary>
	public class FragmentActivity : Activity
	{
		private FragmentManager _fragments;
		private bool _fragmentsActivityCreated;

		public FragmentActivity()
		{
		}

		protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public FragmentManager SupportFragmentManager => _fragments ?? (_fragments = new FragmentManager(this, null));

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SupportFragmentManager.Dispatch(Fragment.Created);
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (!_fragmentsActivityCreated)
			{
				_fragmentsActivityCreated = true;
				SupportFragmentManager.Dispatch(Fragment.ActivityCreated);
			}
			SupportFragmentManager.ExecutePendingTransactions();
			SupportFragmentManager.Dispatch(Fragment.Started);
		}

		protected override void OnPostResume()
		{
			base.OnPostResume();
			SupportFragmentManager.Dispatch(Fragment.Resumed);
			SupportFragmentManager.ExecutePendingTransactions();
		}

		protected override void OnPause()
		{
			base.OnPause();
			SupportFragmentManager.Dispatch(Fragment.Started);
		}

		protected override void OnStop()
		{
			base.OnStop();
			SupportFragmentManager.Dispatch(Fragment.ActivityCreated);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			SupportFragmentManager.Dispatch(Fragment.Initializing);
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			SupportFragmentManager.DispatchSaveInstanceState();
		}

		internal override IMenu CreateOptionsMenu()
		{
			var menu = base.CreateOptionsMenu();
			SupportFragmentManager.DispatchCreateOptionsMenu(menu, MenuInflater);
			return menu;
		}

		internal override bool DispatchOptionsItemSelected(IMenuItem item) => base.DispatchOptionsItemSelected(item) || SupportFragmentManager.DispatchOptionsItemSelected(item);
	}

	public class FragmentManager : Java.Lang.Object
	{
		private static int _nextIndex;

		private readonly FragmentActivity _activity;
		private readonly Fragment _parent;
		private readonly List<Fragment> _added = new List<Fragment>();
		private readonly List<Fragment> _active = new List<Fragment>();
		private readonly List<Action> _pending = new List<Action>();
		private bool _executing;
		private bool _scheduled;
		private int _state;

		internal FragmentManager(FragmentActivity activity, Fragment parent)
		{
			_activity = activity;
			_parent = parent;
			_state = parent?.State ?? Fragment.Initializing;
		}

		internal FragmentActivity Activity => _activity ?? _parent.Activity;

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		public Fragment FindFragmentByTag(string tag) => tag == null ? null : _added.LastOrDefault(f => f.Tag == tag) ?? _active.LastOrDefault(f => f.Tag == tag);

		public void PutFragment(Bundle bundle, string key, Fragment fragment)
		{
			if (fragment.Index < 0)
			{
				// The support library reports this case with an IllegalStateException, not an
				// IllegalArgumentException.
				throw new Java.Lang.IllegalArgumentException("Fragment " + fragment + " is not currently in the FragmentManager");
			}
			bundle.PutInt(key, fragment.Index);
		}

		public Fragment GetFragment(Bundle bundle, string key)
		{
			var index = bundle.GetInt(key, -1);
			// Here an index that no active fragment holds gives null. The support library throws
			// an IllegalStateException saying the fragment no longer exists for the key.
			return index < 0 ? null : _active.FirstOrDefault(f => f.Index == index);
		}

		/// <summary>Runs the committed transactions now; false when there were none (or when already running).</summary>
		public bool ExecutePendingTransactions()
		{
			// Here a call made while transactions are already running returns false. The support
			// library throws an IllegalStateException for such a recursive call.
			if (_executing || _pending.Count == 0)
			{
				return false;
			}
			_executing = true;
			try
			{
				while (_pending.Count > 0)
				{
					var next = _pending[0];
					_pending.RemoveAt(0);
					next();
				}
			}
			finally
			{
				_executing = false;
			}
			return true;
		}

		/// <summary>Commits run on the main looper's next turn, as on Android.</summary>
		internal void Enqueue(Action action)
		{
			_pending.Add(action);
			if (!_scheduled)
			{
				_scheduled = true;
				Looper.MainLooper.Post(() =>
				{
					_scheduled = false;
					ExecutePendingTransactions();
				}, 0);
			}
		}

		internal void AddFragment(Fragment fragment, int containerId, string tag)
		{
			// Here a new tag or container id simply replaces the old one. The support library
			// throws an IllegalStateException when an add tries to change a fragment's tag or
			// container id.
			if (tag != null)
			{
				fragment.Tag = tag;
			}
			if (containerId != 0)
			{
				fragment.ContainerId = containerId;
			}
			if (!_active.Contains(fragment))
			{
				fragment.Index = ++_nextIndex;
				fragment.Manager = this;
				_active.Add(fragment);
			}
			// Here adding a fragment that is already added is accepted and only moves its state.
			// The support library throws an IllegalStateException saying the fragment is already
			// added.
			if (!fragment.Added && !fragment.Detached)
			{
				_added.Add(fragment);
			}
			fragment.Added = !fragment.Detached;
			fragment.Removing = false;
			MoveToState(fragment);
		}

		internal void RemoveFragment(Fragment fragment)
		{
			_added.Remove(fragment);
			fragment.Added = false;
			fragment.Removing = true;
			MoveToState(fragment);
		}

		internal void SetHidden(Fragment fragment, bool hidden)
		{
			if (fragment.Hidden == hidden)
			{
				return;
			}
			fragment.Hidden = hidden;
			if (fragment.View != null)
			{
				fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
			}
			fragment.OnHiddenChanged(hidden);
		}

		internal void SetDetached(Fragment fragment, bool detached)
		{
			if (fragment.Detached == detached)
			{
				return;
			}
			fragment.Detached = detached;
			if (detached && fragment.Added)
			{
				_added.Remove(fragment);
			}
			else if (!detached && !fragment.Removing && _active.Contains(fragment))
			{
				_added.Add(fragment);
			}
			fragment.Added = !detached && !fragment.Removing && _active.Contains(fragment);
			MoveToState(fragment);
		}

		/// <summary>Moves every fragment to the host's new state (children of a fragment follow it).</summary>
		internal void Dispatch(int state)
		{
			_state = state;
			foreach (var fragment in _active.ToList())
			{
				MoveToState(fragment);
			}
		}

		private int TargetState(Fragment fragment)
		{
			var state = _state;
			if (fragment.Removing)
			{
				state = Fragment.Initializing;
			}
			if (fragment.Detached)
			{
				state = Math.Min(state, Fragment.Created);
			}
			return state;
		}

		private ViewGroup FindContainer(Fragment fragment)
		{
			if (fragment.ContainerId == 0)
			{
				return null;
			}
			var container = (_parent != null ? _parent.View?.FindViewById(fragment.ContainerId) : _activity.FindViewById(fragment.ContainerId)) as ViewGroup;
			if (container == null)
			{
				throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + fragment.ContainerId.ToString("x") + " (" + AppRuntime.Resources.EntryName(fragment.ContainerId) + ") for fragment " + fragment.GetType().Name);
			}
			return container;
		}

		private void MoveToState(Fragment f)
		{
			var target = TargetState(f);
			while (f.State < target)
			{
				switch (f.State)
				{
					case Fragment.Initializing:
						f.Manager = this;
						f.OnAttach(Activity);
						f.OnCreate(null);
						f.State = Fragment.Created;
						f.ChildManagerOrNull?.Dispatch(Fragment.Created);
						break;
					case Fragment.Created:
						var container = FindContainer(f);
						f.BeforeCreateView();
						f.View = f.OnCreateView(Activity.LayoutInflater, container, null);
						if (f.View != null)
						{
							container?.AddView(f.View);
							if (f.Hidden)
							{
								f.View.Visibility = ViewStates.Gone;
							}
							f.OnViewCreated(f.View, null);
						}
						f.OnActivityCreated(null);
						f.State = Fragment.ActivityCreated;
						f.ChildManagerOrNull?.Dispatch(Fragment.ActivityCreated);
						break;
					case Fragment.ActivityCreated:
						f.OnStart();
						f.State = Fragment.Started;
						f.ChildManagerOrNull?.Dispatch(Fragment.Started);
						break;
					default:
						f.OnResume();
						f.State = Fragment.Resumed;
						f.ChildManagerOrNull?.Dispatch(Fragment.Resumed);
						break;
				}
				target = TargetState(f);
			}
			while (f.State > target)
			{
				switch (f.State)
				{
					case Fragment.Resumed:
						f.ChildManagerOrNull?.Dispatch(Fragment.Started);
						f.OnPause();
						f.State = Fragment.Started;
						break;
					case Fragment.Started:
						f.ChildManagerOrNull?.Dispatch(Fragment.ActivityCreated);
						f.OnStop();
						f.State = Fragment.ActivityCreated;
						break;
					case Fragment.ActivityCreated:
						f.ChildManagerOrNull?.Dispatch(Fragment.Created);
						f.OnDestroyView();
						f.View?.Parent?.RemoveView(f.View);
						f.View = null;
						f.State = Fragment.Created;
						break;
					default:
						f.ChildManagerOrNull?.Dispatch(Fragment.Initializing);
						f.OnDestroy();
						f.OnDetach();
						f.State = Fragment.Initializing;
						break;
				}
				target = TargetState(f);
			}
			if (f.State == Fragment.Initializing && f.Removing && _active.Remove(f))
			{
				f.Manager = null;
				f.Index = -1;
			}
		}

		internal void DispatchSaveInstanceState()
		{
			foreach (var fragment in _active.Where(f => f.State >= Fragment.Created).ToList())
			{
				// Each fragment writes into a fresh Bundle that is then dropped, and every
				// lifecycle call here gets null for savedInstanceState, so nothing saved comes
				// back. The support library stores this state with the activity's and hands it
				// back after the activity is re-created.
				fragment.OnSaveInstanceState(new Bundle());
				fragment.ChildManagerOrNull?.DispatchSaveInstanceState();
			}
		}

		private IEnumerable<Fragment> MenuFragments => _added.Where(f => !f.Hidden && f.State >= Fragment.Created).ToList();

		internal void DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			foreach (var fragment in MenuFragments)
			{
				if (fragment.HasOptionsMenu)
				{
					fragment.OnCreateOptionsMenu(menu, inflater);
				}
				fragment.ChildManagerOrNull?.DispatchCreateOptionsMenu(menu, inflater);
			}
		}

		internal bool DispatchOptionsItemSelected(IMenuItem item)
		{
			foreach (var fragment in MenuFragments)
			{
				if ((fragment.HasOptionsMenu && fragment.OnOptionsItemSelected(item)) || fragment.ChildManagerOrNull?.DispatchOptionsItemSelected(item) == true)
				{
					return true;
				}
			}
			return false;
		}

	}

	public class FragmentTransaction : Java.Lang.Object
	{
		private enum Command
		{
			Add,
			Remove,
			Hide,
			Show,
			Attach,
			Detach
		}

		private sealed class Op
		{
			public Command Command;
			public Fragment Fragment;
			public int ContainerId;
			public string Tag;
		}

		private readonly FragmentManager _manager;
		private readonly List<Op> _ops = new List<Op>();

		internal FragmentTransaction(FragmentManager manager)
		{
			_manager = manager;
		}

		private FragmentTransaction Do(Command command, Fragment fragment, int containerId = 0, string tag = null)
		{
			_ops.Add(new Op { Command = command, Fragment = fragment, ContainerId = containerId, Tag = tag });
			return this;
		}

		public FragmentTransaction Add(Fragment fragment, string tag) => Do(Command.Add, fragment, 0, tag);

		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Do(Command.Add, fragment, containerViewId, tag);

		public FragmentTransaction Remove(Fragment fragment) => Do(Command.Remove, fragment);

		public FragmentTransaction Hide(Fragment fragment) => Do(Command.Hide, fragment);

		public FragmentTransaction Show(Fragment fragment) => Do(Command.Show, fragment);

		public FragmentTransaction Attach(Fragment fragment) => Do(Command.Attach, fragment);

		public FragmentTransaction Detach(Fragment fragment) => Do(Command.Detach, fragment);

		/// <summary>Transitions and animations are not drawn here.</summary>
		public FragmentTransaction SetTransition(int transit) => this;

		/// <summary>Runs on the main looper's next turn; -1, as there is no back stack here.</summary>
		public int Commit()
		{
			// Here committing the same transaction twice queues its operations twice, and a commit
			// after the activity saved its state is accepted. The support library throws an
			// IllegalStateException for a second commit and, unless CommitAllowingStateLoss is
			// used, for a commit after the state was saved.
			_manager.Enqueue(Run);
			return -1;
		}

		public int CommitAllowingStateLoss() => Commit();

		private void Run()
		{
			foreach (var op in _ops)
			{
				Execute(op);
			}
		}

		private void Execute(Op op)
		{
			switch (op.Command)
			{
				case Command.Add:
					_manager.AddFragment(op.Fragment, op.ContainerId, op.Tag);
					break;
				case Command.Remove:
					_manager.RemoveFragment(op.Fragment);
					break;
				case Command.Hide:
				case Command.Show:
					_manager.SetHidden(op.Fragment, op.Command == Command.Hide);
					break;
				default:
					_manager.SetDetached(op.Fragment, op.Command == Command.Detach);
					break;
			}
		}
	}

	public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		/// <summary>
		/// The manager is ignored here, and no page is ever added as a fragment. The support
		/// library's adapter adds and attaches each page's fragment through this manager when a
		/// ViewPager asks for the page.
		/// </summary>
		protected FragmentPagerAdapter(FragmentManager fm)
		{
		}

		public abstract Fragment GetItem(int position);

		public virtual long GetItemId(int position) => position;

		public override IParcelable SaveState() => null;

		public override void RestoreState(IParcelable state, Java.Lang.ClassLoader loader)
		{
		}
	}

	public class ActivityCompat : Android.Support.V4.Content.ContextCompat
	{
		/// <summary>Answered from the host's settings, then reported to OnRequestPermissionsResult.</summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => AppRuntime.RequestPermissions(activity, permissions, requestCode);
	}
}

namespace Android.Support.V4.View
{
	using Android.OS;

	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int POSITION_UNCHANGED = -1;
		public const int POSITION_NONE = -2;

		public abstract int Count { get; }

		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

		public virtual int GetItemPosition(Java.Lang.Object @object) => POSITION_UNCHANGED;

		/// <summary>
		/// This does nothing here. The support library notifies the registered data set observers,
		/// so a ViewPager re-queries its pages.
		/// </summary>
		public void NotifyDataSetChanged()
		{
		}

		public virtual IParcelable SaveState() => null;

		public virtual void RestoreState(IParcelable state, Java.Lang.ClassLoader loader)
		{
		}
	}

	public class GravityCompat
	{
		public const int Start = 8388611;
		public const int End = 8388613;
	}
}

namespace Android.Support.V4.Content
{
	using Android.Content;
	using Android.Content.PM;
	using Android.Content.Res;
	using Android.Graphics.Drawables;
	using Android.Hosting;

	public class ContextCompat : Java.Lang.Object
	{
		/// <summary>Granted once the person granted it when asked (the answers stay between starts).</summary>
		public static Permission CheckSelfPermission(Context context, string permission) => AppRuntime.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

		/// <summary>The list holds no colours: nothing reads them here.</summary>
		public static ColorStateList GetColorStateList(Context context, int id) => new ColorStateList();

		public static int GetColor(Context context, int id) => AppRuntime.Resources.GetColor(id);

		public static Drawable GetDrawable(Context context, int id) => ResourceDrawable.Of(id);
	}
}
