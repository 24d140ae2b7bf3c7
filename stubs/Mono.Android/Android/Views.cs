// Stand-in for Xamarin.Android's Android.Views (Mono.Android, not to be had here), plain and headless:
// views keep their state (id, visibility, click handlers), the inflater builds them from the
// app's layout XML files, menus come from its menu XML files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Hosting;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;

		private static int _nextGeneratedId = 1;

		private ViewStates _visibility;
		private EventHandler _click;

		public View(Context context) : this(context, null)
		{
		}

		public View(Context context, IAttributeSet attrs) : this(context, attrs, 0)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr)
		{
			Context = context;
			Attributes = attrs;
			if (attrs != null)
			{
				var table = AppRuntime.Resources;
				var id = attrs.IdAttribute;
				Id = id == null ? NoId : table.Reference(id);
				var visibility = attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "visibility");
				_visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
				ContentDescription = XmlAttributeSet.Text(attrs, "contentDescription");
				Enabled = XmlAttributeSet.Text(attrs, "enabled") != "false";
				Clickable = XmlAttributeSet.Text(attrs, "clickable") == "true";
			}
			else
			{
				Id = NoId;
			}
		}

		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Context = AppRuntime.Application;
			Id = NoId;
		}

		/// <summary>The attributes the view was inflated with (null when made in code).</summary>
		internal IAttributeSet Attributes { get; }

		/// <summary>The layout tag for views of classes the stand-in lacks.</summary>
		internal string TagName { get; set; }

		public Context Context { get; }

		public int Id { get; set; }

		public virtual ViewStates Visibility
		{
			get { return _visibility; }
			set { _visibility = value; }
		}

		public ViewGroup Parent { get; internal set; }

		/// <summary>There is no layout pass here: a view has no size (as on a phone before layout).</summary>
		public int Width => 0;

		public int Height => 0;

		public string ContentDescription { get; set; }

		public bool Enabled { get; set; } = true;

		public bool Clickable { get; set; }

		public bool Selected { get; set; }

		/// <summary>Nothing here reads the focus: the request always succeeds.</summary>
		public bool RequestFocus() => true;

		public void ClearFocus()
		{
		}

		public IBinder WindowToken => AppRuntime.WindowToken;

		public event EventHandler Click
		{
			add
			{
				_click += value;
				Clickable = true;
			}
			remove { _click -= value; }
		}

		/// <summary>The listener hears the touches the host sends (Host.MultiTouch).</summary>
		public void SetOnTouchListener(IOnTouchListener listener) => TouchListener = listener;

		internal IOnTouchListener TouchListener { get; private set; }

		internal bool HasClickHandler => _click != null;

		/// <summary>Runs the click handlers, as a tap does; false when there are none.</summary>
		public virtual bool PerformClick()
		{
			var handled = HasClickHandler;
			_click?.Invoke(this, EventArgs.Empty);
			return handled;
		}

		public bool Post(Action action) => new Handler(Looper.MainLooper).Post(action);

		public bool PostDelayed(Action action, long delayMillis) => new Handler(Looper.MainLooper).PostDelayed(action, delayMillis);

		public void Invalidate()
		{
		}

		public virtual bool DispatchKeyEvent(KeyEvent e) => false;

		public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;

		/// <summary>Called once the view's children (if any) have been inflated.</summary>
		protected virtual void OnFinishInflate()
		{
		}

		internal void FinishInflate() => OnFinishInflate();

		public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref _nextGeneratedId);

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

		internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

		public interface IOnClickListener : IJavaObject
		{
			void OnClick(View v);
		}

		public interface IOnTouchListener : IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}
	}

	public abstract class ViewGroup : View
	{
		private readonly List<View> _children = new List<View>();

		protected ViewGroup(Context context) : base(context)
		{
		}

		protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public int ChildCount => _children.Count;

		public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

		public void AddView(View child) => AddView(child, -1);

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null)
			{
				throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
			}
			_children.Insert(index < 0 ? _children.Count : index, child);
			child.Parent = this;
		}

		public void RemoveView(View child) => RemoveViewAt(_children.IndexOf(child));

		public virtual void RemoveViewAt(int index)
		{
			if (index >= 0 && index < _children.Count)
			{
				_children[index].Parent = null;
				_children.RemoveAt(index);
			}
		}

		public void RemoveAllViews()
		{
			while (_children.Count > 0)
			{
				RemoveViewAt(_children.Count - 1);
			}
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

		internal IEnumerable<View> Children => _children;

		internal override View FindViewTraversal(int id)
		{
			if (Id == id)
			{
				return this;
			}
			foreach (var child in _children)
			{
				var found = child.FindViewTraversal(id);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}

	/// <summary>The context of an activity: it keeps one layout inflater, cloned from its base context's.</summary>
	public class ContextThemeWrapper : ContextWrapper
	{
		private LayoutInflater _inflater;

		public ContextThemeWrapper()
		{
		}

		protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public override Java.Lang.Object GetSystemService(string name)
		{
			if (name == LayoutInflaterService)
			{
				return _inflater ?? (_inflater = ((LayoutInflater)base.GetSystemService(name)).CloneInContext(this));
			}
			return base.GetSystemService(name);
		}
	}

	/// <summary>
	/// Builds views from the app's layout XML files. Tags are framework names (TextView), Java names
	/// (android.support.v7.widget.Toolbar, mvvmcross.droid.support.v7.recyclerview.MvxRecyclerView),
	/// [Register] names or .NET names; each class is found case-insensitively across the loaded
	/// assemblies and built with (Context, IAttributeSet). A Factory2/Factory, when set, is asked
	/// first for every element and sees its attributes; it may build the view itself with
	/// CreateView and then look at it (this is where a binding layer reads "local:MvxBind").
	/// Supports include (with id/visibility override) and merge.
	/// </summary>
	public class LayoutInflater : Java.Lang.Object
	{
		protected internal LayoutInflater(Context context)
		{
			Context = context;
		}

		protected LayoutInflater(LayoutInflater original, Context newContext) : this(newContext)
		{
			Factory = original.Factory;
			Factory2 = original.Factory2;
		}

		public Context Context { get; }

		public IFactory Factory { get; set; }

		public IFactory2 Factory2 { get; set; }

		public static LayoutInflater From(Context context) => (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);

		public virtual LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(this, newContext);

		public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var element = XDocument.Load(AppRuntime.Resources.FilePath(resource)).Root;
			if (element.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot)
				{
					throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				}
				InflateChildren(element, root);
				return root;
			}
			var view = CreateViewFromTag(root, element);
			InflateChildren(element, view);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		private void InflateChildren(XElement element, View parent)
		{
			var group = parent as ViewGroup;
			foreach (var child in group == null ? Enumerable.Empty<XElement>() : element.Elements())
			{
				var name = child.Name.LocalName;
				if (name == "requestFocus" || name == "tag")
				{
					continue;
				}
				if (name == "include")
				{
					var included = XDocument.Load(AppRuntime.Resources.FilePath(AppRuntime.Resources.Reference((string)child.Attribute("layout")))).Root;
					if (included.Name.LocalName == "merge")
					{
						InflateChildren(included, group);
						continue;
					}
					var includedView = CreateViewFromTag(group, included);
					InflateChildren(included, includedView);
					var attrs = new XmlAttributeSet(child);
					if (attrs.IdAttribute != null)
					{
						includedView.Id = AppRuntime.Resources.Reference(attrs.IdAttribute);
					}
					var visibility = attrs.Text("visibility");
					if (visibility != null)
					{
						includedView.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
					}
					group.AddView(includedView);
					continue;
				}
				var view = CreateViewFromTag(group, child);
				InflateChildren(child, view);
				group.AddView(view);
			}
			parent.FinishInflate();
		}

		private View CreateViewFromTag(View parent, XElement element)
		{
			var name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
			var attrs = new XmlAttributeSet(element);
			View view = null;
			if (Factory2 != null)
			{
				view = Factory2.OnCreateView(parent, name, Context, attrs);
			}
			else if (Factory != null)
			{
				view = Factory.OnCreateView(name, Context, attrs);
			}
			return view ?? OnCreateView(parent, name, attrs);
		}

		/// <summary>Builds the view for a tag when no factory did.</summary>
		protected virtual View OnCreateView(View parent, string name, IAttributeSet attrs) => CreateView(name, null, attrs);

		/// <summary>Builds the view of the class the name (with the prefix, if any) names, without asking the factories.</summary>
		public View CreateView(string name, string prefix, IAttributeSet attrs) => ViewClasses.Create(Context, (prefix ?? "") + name, attrs);

		public interface IFactory : IJavaObject
		{
			View OnCreateView(string name, Context context, IAttributeSet attrs);
		}

		public interface IFactory2 : IFactory
		{
			View OnCreateView(View parent, string name, Context context, IAttributeSet attrs);
		}
	}

	public interface IMenuItem : IJavaObject
	{
		int ItemId { get; }

		string Title { get; }

		bool IsVisible { get; }

		bool IsEnabled { get; }

		IMenuItem SetChecked(bool isChecked);
	}

	public interface IMenu : IJavaObject
	{
		IMenuItem FindItem(int id);

		IMenuItem GetItem(int index);

		int Size();
	}

	public class MenuInflater : Java.Lang.Object
	{
		public MenuInflater(Context context)
		{
		}

		public void Inflate(int menuRes, IMenu menu) => ((MenuImpl)menu).Inflate(XDocument.Load(AppRuntime.Resources.FilePath(menuRes)).Root, 0, false);
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		PointerDown = 5,
		PointerUp = 6
	}

	public class MotionEvent : Java.Lang.Object
	{
		internal MotionEvent(MotionEventActions action, int pointerCount, long eventTime)
		{
			ActionMasked = action;
			PointerCount = pointerCount;
			EventTime = eventTime;
		}

		public MotionEventActions ActionMasked { get; }

		public int PointerCount { get; }

		public long EventTime { get; }
	}

	public enum Keycode
	{
		Back = 4
	}

	public enum KeyEventActions
	{
		Up = 1
	}

	/// <summary>The host sends no keys: no key event is made here.</summary>
	public class KeyEvent : Java.Lang.Object
	{
		public KeyEventActions Action { get; }

		public Keycode KeyCode { get; }
	}

	[Flags]
	public enum WindowManagerFlags
	{
		Secure = 0x2000
	}

	public class Window : Java.Lang.Object
	{
		internal Window()
		{
		}

		/// <summary>Nothing here reads the window's flags.</summary>
		public void AddFlags(WindowManagerFlags flags)
		{
		}
	}
}

namespace Android.Views.Animations
{
	public interface IInterpolator : Android.Animation.ITimeInterpolator
	{
	}

	public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
	{
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags
	{
	}

	public enum ImeAction
	{
		Done = 6
	}

	/// <summary>There is no soft keyboard: hiding it always succeeds.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		internal InputMethodManager()
		{
		}

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
	}
}

namespace Android.Animation
{
	/// <summary>Animations run at once here (ValueAnimator): no interpolator is asked.</summary>
	public interface ITimeInterpolator : IJavaObject
	{
	}

	public abstract class Animator : Java.Lang.Object
	{
		public event EventHandler AnimationStart;

		public event EventHandler AnimationEnd;

		protected void OnAnimationStart() => AnimationStart?.Invoke(this, EventArgs.Empty);

		protected void OnAnimationEnd() => AnimationEnd?.Invoke(this, EventArgs.Empty);

		public abstract void Start();
	}

	/// <summary>Runs at once: start, then one update per given value on the next looper turn, then end.</summary>
	public class ValueAnimator : Animator
	{
		private readonly float[] _values;

		private ValueAnimator(float[] values)
		{
			_values = values;
		}

		public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator(values);

		public event EventHandler<AnimatorUpdateEventArgs> Update;

		public Java.Lang.Object AnimatedValue { get; private set; }

		public void SetInterpolator(ITimeInterpolator value)
		{
		}

		public ValueAnimator SetDuration(long duration) => this;

		public override void Start()
		{
			OnAnimationStart();
			new Handler(Looper.MainLooper).Post(() =>
			{
				foreach (var value in _values)
				{
					AnimatedValue = new Java.Lang.Float(value);
					Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
				}
				OnAnimationEnd();
			});
		}

		public class AnimatorUpdateEventArgs : EventArgs
		{
			public AnimatorUpdateEventArgs(ValueAnimator animation)
			{
				Animation = animation;
			}

			public ValueAnimator Animation { get; }
		}
	}
}
