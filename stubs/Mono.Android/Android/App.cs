// Stand-in for Xamarin.Android's Android.App (Mono.Android, not to be had here), plain and headless:
// the application, activities whose lifecycle the stand-in's activity manager drives in Android's
// order, and dialogs that show on the host's screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Hosting;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Theme { get; set; }

		public bool MainLauncher { get; set; }

		public bool NoHistory { get; set; }

		public ScreenOrientation ScreenOrientation { get; set; }
	}

	public enum Result
	{
		Canceled = 0
	}

	public class Application : ContextWrapper
	{
		protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>The running app's Application object.</summary>
		public static Context Context => AppRuntime.Application;

		public virtual void OnCreate()
		{
		}
	}

	public class Activity : ContextThemeWrapper
	{
		private readonly ViewGroup _content;
		private Window _window;

		public Activity()
		{
			_content = new Hosting.GenericLayout(this, null) { TagName = "Window" };
		}

		protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			_content = new Hosting.GenericLayout(this, null) { TagName = "Window" };
		}

		/// <summary>Lifecycle state the activity manager keeps: 0 new, 1 created (stopped), 2 started (paused), 3 resumed.</summary>
		internal int LifeState { get; set; }

		internal ViewGroup ContentFrame => _content;

		public Intent Intent { get; set; }

		public Window Window => _window ?? (_window = new Window());

		public LayoutInflater LayoutInflater => (LayoutInflater)GetSystemService(LayoutInflaterService);

		public virtual MenuInflater MenuInflater => new MenuInflater(this);

		public bool IsFinishing { get; internal set; }

		public bool IsDestroyed { get; internal set; }

		/// <summary>The stand-in's configuration never changes (no rotation), so no stop is one that restarts the activity.</summary>
		public bool IsChangingConfigurations => false;

		public virtual void SetContentView(int layoutResID)
		{
			_content.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, _content, true);
		}

		public virtual void SetContentView(View view)
		{
			_content.RemoveAllViews();
			_content.AddView(view);
		}

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		public View FindViewById(int id) => _content.FindViewById(id);

		public virtual void Finish() => AppRuntime.Finish(this);

		public override void StartActivity(Intent intent) => AppRuntime.StartActivity(this, intent, -1, null);

		/// <summary>True once the person has denied the permission (host setting HostSettings.GrantPermissionsWhenAsked).</summary>
		public bool ShouldShowRequestPermissionRationale(string permission) => AppRuntime.DeniedPermissions.Contains(permission);

		public virtual void OnBackPressed() => Finish();

		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual void OnConfigurationChanged(Configuration newConfig)
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnPostCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPostResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
		{
		}

		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
		}

		// The activity manager's entry points into the protected lifecycle methods.
		internal void PerformCreate()
		{
			// This stub always passes a null bundle, so saved state never comes back. Android
			// passes the saved bundle when it recreates an activity.
			OnCreate(null);
			LifeState = 1;
		}

		internal void PerformStart(bool restart)
		{
			if (restart)
			{
				OnRestart();
			}
			OnStart();
			LifeState = 2;
		}

		internal void PerformPostCreate() => OnPostCreate(null);

		internal void PerformResume()
		{
			OnResume();
			LifeState = 3;
			OnPostResume();
		}

		internal void PerformPause()
		{
			OnPause();
			LifeState = 2;
		}

		internal void PerformStop()
		{
			OnStop();
			LifeState = 1;
		}

		internal void PerformDestroy()
		{
			OnDestroy();
			LifeState = 0;
			IsDestroyed = true;
		}

		/// <summary>
		/// The bundle given to OnSaveInstanceState is thrown away here. Android keeps it and hands
		/// it to OnCreate on recreation.
		/// </summary>
		internal void PerformSaveInstanceState() => OnSaveInstanceState(new Bundle());

		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

		/// <summary>The menu the toolbar shows: the activity's own items, then those of the fragments it shows.</summary>
		internal virtual IMenu CreateOptionsMenu()
		{
			var menu = new MenuImpl();
			OnCreateOptionsMenu(menu);
			return menu;
		}

		/// <summary>A picked menu item goes to the activity first, then to its fragments.</summary>
		internal virtual bool DispatchOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item);
	}

	/// <summary>A window over the activity; while showing it is printed on top of the screen.</summary>
	public class Dialog : Java.Lang.Object
	{
		private View _contentView;

		public Dialog(Context context) : this(context, 0)
		{
		}

		/// <summary>
		/// This stub ignores themeResId. Android applies that theme to the dialog's window.
		/// </summary>
		public Dialog(Context context, int themeResId)
		{
			Context = context;
		}

		public Context Context { get; }

		public bool IsShowing { get; private set; }

		internal string TitleText { get; private set; }

		internal bool Cancelable { get; private set; } = true;

		internal View ContentView => _contentView;

		public event EventHandler DismissEvent;

		public event EventHandler CancelEvent;

		public void SetTitle(string title) => TitleText = title;

		public void SetCancelable(bool flag) => Cancelable = flag;

		public void SetContentView(View view) => _contentView = view;

		public virtual void Show()
		{
			if (!IsShowing)
			{
				IsShowing = true;
				AppRuntime.Dialogs.Add(this);
			}
		}

		/// <summary>Takes the dialog off the screen without dismissing it.</summary>
		public void Hide()
		{
			IsShowing = false;
			AppRuntime.Dialogs.Remove(this);
		}

		public virtual void Dismiss()
		{
			var wasShown = AppRuntime.Dialogs.Remove(this) || IsShowing;
			IsShowing = false;
			if (wasShown)
			{
				DismissEvent?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}

		/// <summary>Button texts (and list items) the host can answer, with their handlers.</summary>
		internal virtual IList<KeyValuePair<string, Action>> Answers => new List<KeyValuePair<string, Action>>();
	}

	public class AlertDialog : Dialog
	{
		private readonly List<KeyValuePair<string, Action>> _answers = new List<KeyValuePair<string, Action>>();

		protected internal AlertDialog(Context context) : base(context)
		{
		}

		internal string Message { get; private set; }

		public void SetMessage(string message) => Message = message;

		internal override IList<KeyValuePair<string, Action>> Answers => _answers;

		private void AddAnswer(string text, int which, EventHandler<DialogClickEventArgs> handler)
		{
			if (text != null)
			{
				_answers.Add(new KeyValuePair<string, Action>(text, () =>
				{
					handler?.Invoke(this, new DialogClickEventArgs(which));
					Dismiss();
				}));
			}
		}

		public class Builder : Java.Lang.Object
		{
			private readonly Context _context;
			private string _title;
			private string _message;
			private View _view;
			private bool _cancelable = true;
			private string[] _items;
			private EventHandler<DialogClickEventArgs> _itemsHandler;
			private readonly string[] _buttons = new string[3];
			private readonly EventHandler<DialogClickEventArgs>[] _handlers = new EventHandler<DialogClickEventArgs>[3];

			public Builder(Context context) : this(context, 0)
			{
			}

			/// <summary>
			/// The theme id is ignored here, unlike Android, which builds the dialog with that
			/// theme.
			/// </summary>
			public Builder(Context context, int themeResId)
			{
				_context = context;
			}

			public Builder SetTitle(int titleId) => SetTitle(_context.GetString(titleId));

			public Builder SetTitle(string title)
			{
				_title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				_message = message;
				return this;
			}

			public Builder SetView(View view)
			{
				_view = view;
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				_cancelable = cancelable;
				return this;
			}

			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				_items = items;
				_itemsHandler = handler;
				return this;
			}

			private Builder SetButton(int slot, string text, EventHandler<DialogClickEventArgs> handler)
			{
				_buttons[slot] = text;
				_handlers[slot] = handler;
				return this;
			}

			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(0, _context.GetString(textId), handler);

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(0, text, handler);

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(1, _context.GetString(textId), handler);

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(1, text, handler);

			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(2, text, handler);

			public AlertDialog Create()
			{
				var dialog = new AlertDialog(_context);
				dialog.SetTitle(_title);
				dialog.SetMessage(_message);
				dialog.SetCancelable(_cancelable);
				if (_view != null)
				{
					dialog.SetContentView(_view);
				}
				for (var i = 0; _items != null && i < _items.Length; i++)
				{
					dialog.AddAnswer(_items[i], i, _itemsHandler);
				}
				for (var slot = 0; slot < 3; slot++)
				{
					dialog.AddAnswer(_buttons[slot], -1 - slot, _handlers[slot]);
				}
				return dialog;
			}
		}
	}
}
