// Stand-in for Xamarin's Android Support Libraries (v4 widget, v7 appcompat/recyclerview, design,
// constraint-layout; Xamarin.Android.Support, not to be had here), plain and headless: drawer, toolbar
// and action bar, a RecyclerView that binds every row of its adapter, navigation view, constraint
// layout with groups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Support.V4.Widget
{
	using Android.Content;
	using Android.Hosting;
	using Android.Util;
	using Android.Views;
	using Android.Widget;

	/// <summary>Its drawers are the children with a layout_gravity; they show on the screen while open.</summary>
	public class DrawerLayout : ViewGroup
	{
		private readonly HashSet<View> _open = new HashSet<View>();

		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

		public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;

		public event EventHandler<DrawerSlideEventArgs> DrawerSlide;

		public event EventHandler<DrawerStateChangedEventArgs> DrawerStateChanged;

		private static int GravityOf(View child)
		{
			var gravity = XmlAttributeSet.Text(child.Attributes, "layout_gravity") ?? "";
			return gravity.Contains("start") || gravity.Contains("left") ? V4.View.GravityCompat.Start
				: gravity.Contains("end") || gravity.Contains("right") ? V4.View.GravityCompat.End : 0;
		}

		internal bool IsDrawer(View child) => child.Attributes != null && GravityOf(child) != 0;

		internal bool IsOpen(View drawer) => _open.Contains(drawer);

		private View DrawerFor(int gravity) => Children.FirstOrDefault(c => GravityOf(c) == (gravity == 3 ? V4.View.GravityCompat.Start : gravity == 5 ? V4.View.GravityCompat.End : gravity));

		public bool IsDrawerOpen(int drawerGravity)
		{
			var drawer = DrawerFor(drawerGravity);
			return drawer != null && IsOpen(drawer);
		}

		/// <summary>Opens at once; the listeners hear of it on the looper's next turn.</summary>
		public void OpenDrawer(int gravity)
		{
			// Here a gravity with no matching drawer is silently ignored. The support library
			// throws an IllegalArgumentException saying no drawer view was found with that
			// gravity.
			var drawer = DrawerFor(gravity);
			if (drawer != null && _open.Add(drawer))
			{
				Post(() =>
				{
					DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(2));
					DrawerSlide?.Invoke(this, new DrawerSlideEventArgs(drawer, 1f));
					DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
					DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(0));
				});
			}
		}

		public void CloseDrawer(int gravity)
		{
			// As in OpenDrawer, no matching drawer means nothing happens here, while the support
			// library throws an IllegalArgumentException.
			var drawer = DrawerFor(gravity);
			if (drawer != null)
			{
				CloseDrawer(drawer);
			}
		}

		private void CloseDrawer(View drawer)
		{
			if (_open.Remove(drawer))
			{
				Post(() =>
				{
					DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(2));
					DrawerSlide?.Invoke(this, new DrawerSlideEventArgs(drawer, 0f));
					DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
					DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(0));
				});
			}
		}

		public void CloseDrawers()
		{
			foreach (var drawer in _open.ToList())
			{
				CloseDrawer(drawer);
			}
		}

		public class DrawerClosedEventArgs : EventArgs
		{
			public DrawerClosedEventArgs(View drawerView)
			{
				DrawerView = drawerView;
			}

			public View DrawerView { get; }
		}

		public class DrawerOpenedEventArgs : EventArgs
		{
			public DrawerOpenedEventArgs(View drawerView)
			{
				DrawerView = drawerView;
			}

			public View DrawerView { get; }
		}

		public class DrawerSlideEventArgs : EventArgs
		{
			public DrawerSlideEventArgs(View drawerView, float slideOffset)
			{
				DrawerView = drawerView;
				SlideOffset = slideOffset;
			}

			public View DrawerView { get; }

			public float SlideOffset { get; }
		}

		public class DrawerStateChangedEventArgs : EventArgs
		{
			public DrawerStateChangedEventArgs(int newState)
			{
				NewState = newState;
			}

			public int NewState { get; }
		}
	}

	public class TextViewCompat
	{
		/// <summary>Styles are not drawn here.</summary>
		public static void SetTextAppearance(TextView textView, int resId)
		{
		}
	}
}

namespace Android.Support.V7.App
{
	using Android.App;
	using Android.Content.Res;
	using Android.Hosting;
	using Android.Runtime;
	using Android.Support.V4.App;
	using Android.Support.V4.Widget;
	using Android.Views;
	using Toolbar = Android.Support.V7.Widget.Toolbar;

	public class AppCompatActivity : FragmentActivity
	{
		private ActionBar _supportActionBar;

		public AppCompatActivity()
		{
		}

		protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public ActionBar SupportActionBar => _supportActionBar;

		/// <summary>The toolbar shows the title; its navigation button picks the Home menu item.</summary>
		public void SetSupportActionBar(Toolbar toolbar)
		{
			_supportActionBar = toolbar == null ? null : new ActionBar.ToolbarActionBar(toolbar);
			toolbar?.SetNavigationOnClickListener(new HomeListener(this));
		}

		private sealed class HomeListener : Java.Lang.Object, View.IOnClickListener
		{
			private readonly Activity _activity;

			public HomeListener(Activity activity)
			{
				_activity = activity;
			}

			public void OnClick(View v) => _activity.DispatchOptionsItemSelected(new MenuItemImpl(new MenuImpl(), 0, Android.Resource.Id.Home, "Home"));
		}
	}

	public abstract class ActionBar : Java.Lang.Object
	{
		public abstract string Title { get; set; }

		public abstract void SetDisplayHomeAsUpEnabled(bool showHomeAsUp);

		public abstract void SetHomeAsUpIndicator(int resId);

		internal sealed class ToolbarActionBar : ActionBar
		{
			private readonly Toolbar _toolbar;

			public ToolbarActionBar(Toolbar toolbar)
			{
				_toolbar = toolbar;
			}

			public Toolbar Toolbar => _toolbar;

			public override string Title
			{
				get { return _toolbar.Title; }
				set { _toolbar.Title = value; }
			}

			public override void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => _toolbar.ShowsUp = showHomeAsUp;

			/// <summary>
			/// The indicator is ignored here. The support library shows the given drawable as the
			/// up button.
			/// </summary>
			public override void SetHomeAsUpIndicator(int resId)
			{
			}
		}
	}

	/// <summary>Ties the toolbar's navigation button to the drawer while the drawer indicator is on.</summary>
	public class ActionBarDrawerToggle : Java.Lang.Object
	{
		private readonly DrawerLayout _drawerLayout;

		public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			_drawerLayout = drawerLayout;
			if (toolbar != null)
			{
				toolbar.Toggle = this;
				toolbar.SetNavigationOnClickListener(new NavigationListener(this));
			}
		}

		public bool DrawerIndicatorEnabled { get; set; } = true;

		public View.IOnClickListener ToolbarNavigationClickListener { get; set; }

		public void SetHomeAsUpIndicator(int resId)
		{
		}

		/// <summary>
		/// SyncState and the drawer callbacks below do nothing here. In the support library they
		/// update the navigation icon to match the drawer's state and slide. Here the toolbar
		/// instead reads DrawerIndicatorEnabled each time it needs its indicator.
		/// </summary>
		public void SyncState()
		{
		}

		public void OnConfigurationChanged(Configuration newConfig)
		{
		}

		public void OnDrawerClosed(View drawerView)
		{
		}

		public void OnDrawerOpened(View drawerView)
		{
		}

		public void OnDrawerSlide(View drawerView, float slideOffset)
		{
		}

		public void OnDrawerStateChanged(int newState)
		{
		}

		private void Toggle()
		{
			if (_drawerLayout.IsDrawerOpen(V4.View.GravityCompat.Start))
			{
				_drawerLayout.CloseDrawer(V4.View.GravityCompat.Start);
			}
			else
			{
				_drawerLayout.OpenDrawer(V4.View.GravityCompat.Start);
			}
		}

		private sealed class NavigationListener : Java.Lang.Object, View.IOnClickListener
		{
			private readonly ActionBarDrawerToggle _toggle;

			public NavigationListener(ActionBarDrawerToggle toggle)
			{
				_toggle = toggle;
			}

			public void OnClick(View v)
			{
				if (_toggle.DrawerIndicatorEnabled)
				{
					_toggle.Toggle();
				}
				else
				{
					_toggle.ToolbarNavigationClickListener?.OnClick(v);
				}
			}
		}
	}
}

namespace Android.Support.V7.Widget
{
	using Android.Content;
	using Android.Graphics;
	using Android.Hosting;
	using Android.Runtime;
	using Android.Util;
	using Android.Views;

	public class Toolbar : ViewGroup
	{
		private View.IOnClickListener _navigationListener;

		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Title = XmlAttributeSet.Text(attrs, "title");
		}

		public string Title { get; set; }

		internal bool ShowsUp { get; set; }

		internal V7.App.ActionBarDrawerToggle Toggle { get; set; }

		/// <summary>What the navigation button shows: the drawer's burger, an up arrow, or nothing.</summary>
		internal string NavigationIndicator => Toggle != null ? (Toggle.DrawerIndicatorEnabled ? "[menu]" : "[up]") : ShowsUp ? "[up]" : null;

		public void SetNavigationOnClickListener(View.IOnClickListener listener) => _navigationListener = listener;

		/// <summary>A tap on the navigation button.</summary>
		internal bool ClickNavigation()
		{
			if (_navigationListener == null || NavigationIndicator == null)
			{
				return false;
			}
			_navigationListener.OnClick(this);
			return true;
		}
	}

	/// <summary>
	/// Binds every row of its adapter (no scrolling, so all rows are children): rows are rebuilt on
	/// the looper's next turn after the adapter is set or reports a change, reusing view holders of
	/// the same view type. Item clicks are whatever the adapter wires to the row views.
	/// </summary>
	public class RecyclerView : ViewGroup
	{
		private readonly List<ViewHolder> _holders = new List<ViewHolder>();
		private readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
		private Adapter _adapter;
		private bool _rebuildScheduled;

		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		internal IList<ViewHolder> Holders => _holders;

		public Adapter GetAdapter() => _adapter;

		public virtual void SetAdapter(Adapter adapter)
		{
			if (_adapter != null)
			{
				_adapter.Owner = null;
				foreach (var holder in _holders)
				{
					_adapter.OnViewRecycled(holder);
				}
				_holders.Clear();
				RemoveAllViews();
			}
			_adapter = adapter;
			if (adapter != null)
			{
				adapter.Owner = this;
			}
			ScheduleRebuild();
		}

		public void AddItemDecoration(ItemDecoration decor) => _decorations.Add(decor);

		public int GetChildAdapterPosition(View child) => _holders.FindIndex(h => h.ItemView == child);

		/// <summary>Every row is on the screen already.</summary>
		public void ScrollToPosition(int position)
		{
		}

		internal void ScheduleRebuild()
		{
			if (!_rebuildScheduled)
			{
				_rebuildScheduled = true;
				Post(Rebuild);
			}
		}

		private void Rebuild()
		{
			_rebuildScheduled = false;
			var pool = _holders.ToList();
			_holders.Clear();
			RemoveAllViews();
			var adapter = _adapter;
			var count = adapter?.ItemCount ?? 0;
			for (var position = 0; position < count; position++)
			{
				var viewType = adapter.GetItemViewType(position);
				var holder = pool.FirstOrDefault(h => h.ItemViewType == viewType);
				if (holder != null)
				{
					pool.Remove(holder);
				}
				else
				{
					holder = adapter.OnCreateViewHolder(this, viewType);
					holder.ItemViewType = viewType;
				}
				_holders.Add(holder);
				adapter.OnBindViewHolder(holder, position);
				holder.ItemView.Parent?.RemoveView(holder.ItemView);
				AddView(holder.ItemView);
			}
			var state = new State();
			foreach (var holder in _holders)
			{
				foreach (var decoration in _decorations)
				{
					// The offsets each decoration writes go into a throwaway Rect and are never
					// applied, and no decoration is drawn. The support library insets each row by
					// these offsets and calls the decoration's drawing methods.
					decoration.GetItemOffsets(new Rect(), holder.ItemView, this, state);
				}
			}
			foreach (var unused in pool)
			{
				adapter?.OnViewRecycled(unused);
			}
		}

		public abstract class Adapter : Java.Lang.Object
		{
			protected Adapter()
			{
			}

			protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
			{
			}

			internal RecyclerView Owner { get; set; }

			public abstract int ItemCount { get; }

			public virtual int GetItemViewType(int position) => 0;

			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

			public abstract void OnBindViewHolder(ViewHolder holder, int position);

			/// <summary>Called for a row's holder that a rebuild no longer uses.</summary>
			public virtual void OnViewRecycled(Java.Lang.Object holder)
			{
			}

			/// <summary>
			/// This and each ranged call below only schedule one rebuild that rebinds every row on
			/// the next turn, whatever range is given. The support library updates only the named
			/// positions for the ranged calls.
			/// </summary>
			public void NotifyDataSetChanged() => Owner?.ScheduleRebuild();

			public void NotifyItemRangeChanged(int positionStart, int itemCount) => Owner?.ScheduleRebuild();

			public void NotifyItemRangeInserted(int positionStart, int itemCount) => Owner?.ScheduleRebuild();

			public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Owner?.ScheduleRebuild();

			public void NotifyItemMoved(int fromPosition, int toPosition) => Owner?.ScheduleRebuild();
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView)
			{
				// The support library throws an IllegalArgumentException here, not an
				// ArgumentNullException.
				if (itemView == null)
				{
					throw new ArgumentNullException(nameof(itemView));
				}
				ItemView = itemView;
			}

			public View ItemView { get; }

			public int ItemViewType { get; internal set; }
		}

		public abstract class ItemDecoration : Java.Lang.Object
		{
			public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state)
			{
			}
		}

		public class State : Java.Lang.Object
		{
			internal State()
			{
			}
		}
	}

	public class DividerItemDecoration : RecyclerView.ItemDecoration
	{
		public const int Vertical = 1;

		/// <summary>
		/// The context and orientation are ignored here, and nothing is drawn. The support library
		/// draws a divider between the rows along the given orientation.
		/// </summary>
		public DividerItemDecoration(Context context, int orientation)
		{
		}
	}
}

namespace Android.Support.V7.Content.Res
{
	using Android.Content;
	using Android.Graphics.Drawables;

	public class AppCompatResources
	{
		public static Drawable GetDrawable(Context context, int resId) => ResourceDrawable.Of(resId);
	}
}

namespace Android.Support.Design.Widget
{
	using Android.Content;
	using Android.Hosting;
	using Android.Runtime;
	using Android.Util;
	using Android.Views;
	using Android.Widget;

	/// <summary>The drawer's menu (app:menu) and header (app:headerLayout); picking an item raises NavigationItemSelected.</summary>
	public class NavigationView : ViewGroup
	{
		private readonly MenuImpl _menu = new MenuImpl();

		public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var menu = (attrs as XmlAttributeSet)?.Reference("menu") ?? 0;
			if (menu != 0)
			{
				InflateMenu(menu);
			}
			var header = (attrs as XmlAttributeSet)?.Reference("headerLayout") ?? 0;
			if (header != 0)
			{
				LayoutInflater.From(context).Inflate(header, this, true);
			}
		}

		public IMenu Menu => _menu;

		private void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, _menu);

		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

		internal void Select(IMenuItem item) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(item));

		public class NavigationItemSelectedEventArgs : EventArgs
		{
			internal NavigationItemSelectedEventArgs(IMenuItem menuItem)
			{
				MenuItem = menuItem;
			}

			public IMenuItem MenuItem { get; }
		}
	}

	public class TextInputEditText : EditText
	{
		public TextInputEditText(Context context) : base(context)
		{
		}

		public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public TextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		protected TextInputEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}
}

namespace Android.Support.Constraints
{
	using Android.Content;
	using Android.Hosting;
	using Android.Runtime;
	using Android.Util;
	using Android.Views;

	public class ConstraintLayout : ViewGroup
	{
		public ConstraintLayout(Context context) : base(context)
		{
		}

		public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ConstraintLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		protected ConstraintLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		protected override void OnFinishInflate()
		{
			base.OnFinishInflate();
			foreach (var group in Children.OfType<Group>())
			{
				group.ApplyVisibility();
			}
		}
	}

	/// <summary>Its visibility is that of the views it names in app:constraint_referenced_ids.</summary>
	public class Group : View
	{
		public Group(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public override ViewStates Visibility
		{
			get { return base.Visibility; }
			set
			{
				base.Visibility = value;
				ApplyVisibility();
			}
		}

		internal void ApplyVisibility()
		{
			var ids = XmlAttributeSet.Text(Attributes, "constraint_referenced_ids");
			foreach (var name in (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var view = Parent?.FindViewById(AppRuntime.Resources.Id("id", name.Trim()));
				if (view != null)
				{
					view.Visibility = Visibility;
				}
			}
		}
	}
}
