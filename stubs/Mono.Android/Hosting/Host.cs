// Stand-in for a phone and the person holding it (Xamarin.Android/Android, not to be had here), plain
// and headless: the host starts the app as Android does and does what a person does (tap, pick a row,
// type, switch, pick a menu item, press Back, answer a dialog, wait) and reads the screen. Every action
// runs on the app's main looper, and returns once the looper has gone idle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Android.Hosting
{
	/// <summary>The phone's settings and the person's answers the app finds.</summary>
	public class HostSettings
	{
		public string Language { get; set; } = "en";

		public string Country { get; set; } = "US";

		public bool LocationEnabled { get; set; } = true;

		public bool BluetoothEnabled { get; set; } = true;

		/// <summary>
		/// The Bluetooth LE devices near the phone; the host changes them as the world does. Lock the
		/// list to change it while the app runs.
		/// </summary>
		public IList<ISimulatedPeripheral> Peripherals { get; } = new List<ISimulatedPeripheral>();

		/// <summary>What the person answers when the app asks for a permission.</summary>
		public bool GrantPermissionsWhenAsked { get; set; } = true;

		/// <summary>Intent actions no app on the phone handles (starting them throws ActivityNotFoundException).</summary>
		public ISet<string> UnhandledIntentActions { get; } = new HashSet<string>();
	}

	public sealed class Host : IDisposable
	{
		/// <summary>How long the looper must stay idle before an action counts as done.</summary>
		private const int QuietMillis = 50;
		private const int IdleTimeoutMillis = 15000;

		private static Host _current;
		private readonly Looper _looper;

		private Host(HostSettings settings)
		{
			Settings = settings;
			_looper = new Looper("main");
			Looper.MainLooper = _looper;
		}

		public HostSettings Settings { get; }

		/// <summary>The activity on top (null when the app has left the screen).</summary>
		public Activity TopActivity => _looper.IsCurrentThread ? AppRuntime.Top : Call(() => AppRuntime.Top);

		/// <summary>
		/// Starts the app as Android does: creates the [Application] class of the app assembly (then
		/// OnCreate), then starts the activity marked MainLauncher. Resources (layout, menu, values)
		/// come from the resource folder, assets from the assets folder; preferences and files go to the
		/// app-data folder (kept between starts). One app runs at a time: a running one is stopped first.
		/// </summary>
		public static Host Start(Assembly appAssembly, string resourceFolder, string assetsFolder, string appDataFolder, HostSettings settings = null)
		{
			_current?.Dispose();
			settings = settings ?? new HostSettings();
			AppRuntime.Reset(settings, appAssembly, resourceFolder, assetsFolder, appDataFolder);
			var host = new Host(settings);
			_current = host;
			return host.Act(() =>
			{
				var types = appAssembly.GetTypes();
				var applicationType = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
				var constructor = applicationType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
				var application = constructor != null
					? (Application)constructor.Invoke(null)
					: (Application)Activator.CreateInstance(applicationType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer }, null);
				AppRuntime.Application = application;
				application.Attach(AppRuntime.NewBaseContext());
				application.OnCreate();
				var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				if (launcher == null)
				{
					throw new InvalidOperationException("The app assembly has no activity with [Activity(MainLauncher = true)].");
				}
				application.StartActivity(new Intent(application, launcher).SetAction(Intent.ActionMain).AddFlags(ActivityFlags.NewTask));
			});
		}

		/// <summary>Reads something on the main looper.</summary>
		public T Call<T>(Func<T> func)
		{
			var result = default(T);
			_looper.Run(() => result = func());
			return result;
		}

		private Host Act(Action action)
		{
			_looper.Run(() =>
			{
				AppRuntime.Notices.Clear();
				action();
			});
			if (!_looper.WaitIdle(QuietMillis, IdleTimeoutMillis))
			{
				throw new TimeoutException("The main looper did not go idle within " + IdleTimeoutMillis + " ms.");
			}
			var crash = _looper.TakeCrash();
			if (crash != null)
			{
				throw new InvalidOperationException("The app crashed on the main looper: " + crash.Message, crash);
			}
			return this;
		}

		private static Exception NotOnScreen(string what) => new ArgumentException(what + " is not on the screen:\n" + Display.Print());

		private static View Find(string idOrText)
		{
			var root = Display.ContentRoot;
			var views = root == null ? new List<View>() : Display.VisibleViews(root, true).ToList();
			return views.FirstOrDefault(v => Display.IdName(v) == idOrText)
				?? views.FirstOrDefault(v => (v as TextView)?.Text == idOrText)
				?? views.FirstOrDefault(v => v.ContentDescription == idOrText)
				?? throw NotOnScreen("'" + idOrText + "'");
		}

		/// <summary>
		/// Taps the visible view with this id name (or text, or content description): the tap goes to
		/// the view or its nearest clickable parent, as on a phone. While a dialog is open only the
		/// dialog can be tapped; its buttons by their text.
		/// </summary>
		public Host Tap(string idOrText) => Act(() =>
		{
			var dialog = Display.TopDialog;
			var answer = dialog?.Answers.FirstOrDefault(a => a.Key == idOrText).Value;
			if (answer != null)
			{
				answer();
				return;
			}
			var view = Find(idOrText);
			var target = view;
			while (target != null && !target.Clickable && !target.HasClickHandler)
			{
				target = target.Parent;
			}
			target = target ?? view;
			if (target.Enabled)
			{
				target.PerformClick();
			}
		});

		/// <summary>Taps row "#index" of the visible list (the one with this id name, if given).</summary>
		public Host Row(int index, string listId = null) => Act(() =>
		{
			var root = Display.ContentRoot;
			var lists = (root == null ? Enumerable.Empty<View>() : Display.VisibleViews(root, true)).OfType<RecyclerView>().Where(l => listId == null || Display.IdName(l) == listId).ToList();
			var list = lists.FirstOrDefault(l => Display.Rows(l).Count > 0) ?? lists.FirstOrDefault() ?? throw NotOnScreen("A list " + listId);
			var rows = Display.Rows(list);
			if (index < 0 || index >= rows.Count)
			{
				throw NotOnScreen("Row #" + index);
			}
			if (rows[index].Enabled)
			{
				rows[index].PerformClick();
			}
		});

		/// <summary>Types text into a field (or turns a number picker to the value).</summary>
		public Host Type(string id, string text) => Act(() =>
		{
			var view = Find(id);
			switch (view)
			{
				case NumberPicker picker:
					var index = picker.DisplayedValues == null ? -1 : Array.IndexOf(picker.DisplayedValues, text);
					picker.Turn(index >= 0 ? picker.MinValue + index : int.Parse(text));
					break;
				case EditText edit:
					edit.RequestFocus();
					edit.Text = text;
					break;
				default:
					throw new ArgumentException("'" + id + "' is a " + view.GetType().Name + ", not a field.");
			}
		});

		/// <summary>Ticks a switch, check box or radio button on or off (a tap, if it is not so already).</summary>
		public Host Switch(string id, bool on) => Act(() =>
		{
			var button = Find(id) as CompoundButton ?? throw new ArgumentException("'" + id + "' is not a switch.");
			if (button.Checked != on && button.Enabled)
			{
				button.PerformClick();
			}
		});

		/// <summary>
		/// Picks a menu item by id name (or title): an item of an open drawer's navigation menu, else an
		/// item of the toolbar's options menu. "home" taps the toolbar's navigation button (drawer or up).
		/// </summary>
		public Host Menu(string itemId) => Act(() =>
		{
			var top = AppRuntime.Top ?? throw NotOnScreen("A menu");
			if (itemId == "home")
			{
				if (Display.ActionBarToolbar?.ClickNavigation() != true)
				{
					throw NotOnScreen("The toolbar's navigation button");
				}
				return;
			}
			Func<IMenuItem, bool> matches = i => i.IsVisible && (AppRuntime.Resources.EntryName(i.ItemId) == itemId || i.Title == itemId);
			foreach (var navigation in Display.VisibleViews(top.ContentFrame, true).OfType<NavigationView>())
			{
				var navigationItem = ((MenuImpl)navigation.Menu).Items.FirstOrDefault(matches);
				if (navigationItem != null)
				{
					navigation.Select(navigationItem);
					return;
				}
			}
			var item = ((MenuImpl)top.CreateOptionsMenu()).Items.FirstOrDefault(matches) ?? throw NotOnScreen("Menu item '" + itemId + "'");
			if (item.IsEnabled)
			{
				top.DispatchOptionsItemSelected(item);
			}
		});

		/// <summary>Presses Back: an open dialog is cancelled, an open drawer closed, otherwise the activity hears of it.</summary>
		public Host Back() => Act(() =>
		{
			var dialog = Display.TopDialog;
			if (dialog != null)
			{
				if (dialog.Cancelable)
				{
					dialog.Cancel();
				}
				return;
			}
			var drawerLayout = AppRuntime.Top == null ? null : Display.VisibleViews(AppRuntime.Top.ContentFrame).OfType<DrawerLayout>().FirstOrDefault(d => d.Children.Any(d.IsOpen));
			if (drawerLayout != null)
			{
				drawerLayout.CloseDrawers();
				return;
			}
			AppRuntime.Top?.OnBackPressed();
		});

		/// <summary>Answers the open dialog with the button (or list item) of this text.</summary>
		public Host Dialog(string buttonText) => Act(() =>
		{
			var dialog = Display.TopDialog ?? throw NotOnScreen("A dialog");
			var answer = dialog.Answers.FirstOrDefault(a => a.Key == buttonText).Value
				?? dialog.Answers.FirstOrDefault(a => string.Equals(a.Key, buttonText, StringComparison.OrdinalIgnoreCase)).Value
				?? throw NotOnScreen("Dialog button '" + buttonText + "'");
			answer();
		});

		/// <summary>Follows a link on the page of the visible web view.</summary>
		public Host Link(string url) => Act(() =>
		{
			var root = Display.ContentRoot;
			var web = (root == null ? Enumerable.Empty<View>() : Display.VisibleViews(root, true)).OfType<WebView>().FirstOrDefault() ?? throw NotOnScreen("A web view");
			web.FollowLink(url);
		});

		/// <summary>
		/// Taps the view with several fingers: they touch down one after the other, then lift. As on a
		/// phone, a group on the way to the view that intercepts a touch takes the rest of the gesture;
		/// otherwise the first view upwards that takes the first touch does (a touch listener's, or a
		/// list, which scrolls).
		/// </summary>
		public Host MultiTouch(string idOrText, int fingers) => Act(() =>
		{
			var path = new List<View>();
			for (var view = Find(idOrText); view != null; view = view.Parent)
			{
				path.Insert(0, view);
			}
			View taker = null;
			for (var step = 1; step <= 2 * fingers; step++)
			{
				var down = step <= fingers;
				var count = down ? step : 2 * fingers + 1 - step;
				var action = count == 1 ? (down ? MotionEventActions.Down : MotionEventActions.Up) : (down ? MotionEventActions.PointerDown : MotionEventActions.PointerUp);
				var touch = new MotionEvent(action, count, Environment.TickCount64);
				taker = path.TakeWhile(v => v != taker).OfType<ViewGroup>().FirstOrDefault(g => g.OnInterceptTouchEvent(touch)) ?? taker;
				if (taker != null)
				{
					taker.TouchListener?.OnTouch(taker, touch);
				}
				else
				{
					taker = path.AsEnumerable().Reverse().FirstOrDefault(v => v.TouchListener?.OnTouch(v, touch) == true || v is RecyclerView);
				}
			}
		});

		/// <summary>Turns location on or off in the phone's settings (the app hears PROVIDERS_CHANGED).</summary>
		public Host SetLocation(bool on) => Act(() =>
		{
			Settings.LocationEnabled = on;
			AppRuntime.SendBroadcast(new Intent(Android.Locations.LocationManager.ProvidersChangedAction));
		});

		/// <summary>Turns Bluetooth on or off in the phone's settings (the app hears STATE_CHANGED).</summary>
		public Host SetBluetooth(bool on) => Act(() => Bluetooth.BluetoothAdapter.SetEnabled(on));

		/// <summary>Lets the time pass, then waits for the looper to go idle.</summary>
		public Host Wait(int milliseconds)
		{
			System.Threading.Thread.Sleep(milliseconds);
			return Act(() => { });
		}

		/// <summary>
		/// The screen as indented lines: the toolbar title, open dialogs (with their buttons) and toasts
		/// on top, then the top activity's visible views: type, id name, "text", [x]/[ ] for checked
		/// state; list rows as #0, #1, ...; an open drawer's menu items with * for the checked one.
		/// </summary>
		public string Screen() => Call(Display.Print);

		/// <summary>Destroys the activities and stops the main looper.</summary>
		public void Dispose()
		{
			if (_current != this)
			{
				return;
			}
			_current = null;
			Radio.Reset();
			try
			{
				_looper.Run(AppRuntime.FinishAll);
			}
			finally
			{
				_looper.Quit();
				AppRuntime.Application = null;
				if (Looper.MainLooper == _looper)
				{
					Looper.MainLooper = null;
				}
			}
		}
	}
}
