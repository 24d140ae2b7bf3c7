// Stand-in for the Android system around one app (Xamarin.Android/Android, not to be had here), plain
// and headless: the activity manager (task stack, Android's lifecycle order, intent flags, results),
// system services, broadcasts, runtime permissions, the app-data folder and SharedPreferences files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Hosting
{
	internal static class AppRuntime
	{
		private sealed class ResultTarget
		{
			public Activity Caller;
			public int RequestCode;
			public Support.V4.App.Fragment Fragment;
		}

		private static readonly Dictionary<Activity, ResultTarget> ResultTargets = new Dictionary<Activity, ResultTarget>();

		public static HostSettings Settings = new HostSettings();
		public static ResourceTable Resources;
		public static Resources ResourcesApi;
		public static AssetManager Assets;
		public static Application Application;
		public static Assembly AppAssembly;
		public static string PackageName;
		public static string ManifestFile;
		public static string AppDataFolder;
		public static readonly IBinder WindowToken = new Token();
		public static readonly List<Activity> Activities = new List<Activity>();
		public static readonly List<Dialog> Dialogs = new List<Dialog>();
		public static readonly List<string> Notices = new List<string>();
		public static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> Receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
		public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
		public static readonly HashSet<string> DeniedPermissions = new HashSet<string>();
		public static readonly Dictionary<string, SharedPreferencesFile> Preferences = new Dictionary<string, SharedPreferencesFile>();

		private sealed class Token : Java.Lang.Object, IBinder
		{
		}

		private sealed class BaseContext : Context
		{
			private LayoutInflater _inflater;

			public override Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? _inflater ?? (_inflater = new LayoutInflater(this)) : base.GetSystemService(name);
		}

		public static void Reset(HostSettings settings, Assembly appAssembly, string resourceFolder, string assetsFolder, string appDataFolder)
		{
			Radio.Reset();
			Settings = settings;
			AppAssembly = appAssembly;
			Resources = new ResourceTable(appAssembly, resourceFolder, settings.Language);
			ResourcesApi = new Resources();
			Assets = new AssetManager(assetsFolder);
			AppDataFolder = Path.GetFullPath(appDataFolder);
			Directory.CreateDirectory(AppDataFolder);
			// As on Android, HOME is the app's files folder.
			Environment.SetEnvironmentVariable("HOME", DataFolder("files"));
			ManifestFile = resourceFolder == null ? null : Path.Combine(resourceFolder, "..", "Properties", "AndroidManifest.xml");
			PackageName = ManifestPackage(resourceFolder) ?? appAssembly.GetName().Name.ToLowerInvariant();
			Activities.Clear();
			Dialogs.Clear();
			Notices.Clear();
			Receivers.Clear();
			ResultTargets.Clear();
			Preferences.Clear();
			GrantedPermissions.Clear();
			DeniedPermissions.Clear();
			// The answers given before stay, as on a phone (kept next to the app's data here).
			foreach (var line in File.Exists(PermissionsFile) ? File.ReadAllLines(PermissionsFile) : new string[0])
			{
				var answer = line.Split(' ');
				(answer[0] == "granted" ? GrantedPermissions : DeniedPermissions).Add(answer[1]);
			}
			Application = null;
		}

		/// <summary>The package of Properties/AndroidManifest.xml next to the resource folder, if there is one.</summary>
		private static string ManifestPackage(string resourceFolder)
		{
			var manifest = resourceFolder == null ? null : Path.Combine(resourceFolder, "..", "Properties", "AndroidManifest.xml");
			return manifest != null && File.Exists(manifest) ? (string)XDocument.Load(manifest).Root.Attribute("package") : null;
		}

		public static Context NewBaseContext() => new BaseContext();

		public static string DataFolder(string name)
		{
			var folder = Path.Combine(AppDataFolder, name);
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static Java.Lang.Object GetSystemService(Context context, string name)
		{
			switch (name)
			{
				case Context.LocationService:
					return new LocationManager();
				case Context.InputMethodService:
					return new InputMethodManager();
				case Context.LayoutInflaterService:
					return new LayoutInflater(context);
				case Context.BluetoothService:
					return new Bluetooth.BluetoothManager();
				// Names other than these four give null here, where Android also returns its own
				// managers for other known services, such as notifications or connectivity.
				default:
					return null;
			}
		}

		public static Activity Top => Activities.LastOrDefault();

		private static Activity ActivityOf(Context context)
		{
			while (context != null && !(context is Activity))
			{
				context = (context as ContextWrapper)?.BaseContext;
			}
			return (Activity)context;
		}

		/// <summary>
		/// An intent naming an activity class starts it on the looper's next turn; an intent for
		/// another app (an action) is shown on the screen as opened, unless the host's settings say
		/// no app handles it (then ActivityNotFoundException, as on a phone).
		/// </summary>
		public static void StartActivity(Context context, Intent intent, int requestCode, Support.V4.App.Fragment fragment)
		{
			var caller = ActivityOf(context);
			if (intent.ComponentType == null)
			{
				if (Settings.UnhandledIntentActions.Contains(intent.Action))
				{
					throw new ActivityNotFoundException("No Activity found to handle " + intent);
				}
				Notices.Add("Opened: " + intent.Action + (intent.Data != null ? " " + intent.Data : ""));
				if (requestCode >= 0 && caller != null)
				{
					Looper.MainLooper.Post(() => DeliverResult(caller, requestCode, fragment), 0);
				}
				return;
			}
			Looper.MainLooper.Post(() => Launch(intent, caller, requestCode, fragment), 0);
		}

		private static bool NoHistory(Activity activity) =>
			activity.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true || (activity.Intent?.Flags & ActivityFlags.NoHistory) != 0;

		private static void Launch(Intent intent, Activity caller, int requestCode, Support.V4.App.Fragment fragment)
		{
			var type = intent.ComponentType;
			var flags = intent.Flags;
			var top = Top;
			var leaving = new List<Activity>();
			if ((flags & ActivityFlags.ClearTask) != 0 && (flags & ActivityFlags.NewTask) != 0)
			{
				leaving.AddRange(Activities);
			}
			else if ((flags & ActivityFlags.ClearTop) != 0)
			{
				var index = Activities.FindLastIndex(a => a.GetType() == type && !a.IsFinishing);
				if (index >= 0)
				{
					leaving.AddRange(Activities.Skip(index));
				}
			}
			foreach (var activity in leaving)
			{
				activity.IsFinishing = true;
			}
			if (top != null && top.LifeState == 3)
			{
				top.PerformPause();
			}
			var created = Create(type, intent);
			Activities.Add(created);
			if (requestCode >= 0 && caller != null)
			{
				ResultTargets[created] = new ResultTarget { Caller = caller, RequestCode = requestCode, Fragment = fragment };
			}
			created.PerformCreate();
			if (!created.IsFinishing)
			{
				created.PerformStart(false);
				created.PerformPostCreate();
				created.PerformResume();
			}
			if (top != null && !top.IsFinishing && NoHistory(top))
			{
				top.IsFinishing = true;
			}
			if (top != null && !leaving.Contains(top) && !top.IsFinishing)
			{
				Stop(top);
			}
			foreach (var activity in Activities.Where(a => a.IsFinishing && a != created).ToList())
			{
				Destroy(activity);
			}
			if (created.IsFinishing)
			{
				CompleteFinish(created);
			}
		}

		private static Activity Create(Type type, Intent intent)
		{
			var constructor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
			var activity = constructor != null
				? (Activity)constructor.Invoke(null)
				: (Activity)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer }, null);
			activity.Intent = intent;
			activity.Attach(NewBaseContext());
			return activity;
		}

		private static void Stop(Activity activity)
		{
			if (activity.LifeState == 3)
			{
				activity.PerformPause();
			}
			if (activity.LifeState < 2)
			{
				return;
			}
			// From API 28 on (as here) the state is saved after OnStop.
			activity.PerformStop();
			if (!activity.IsFinishing)
			{
				activity.PerformSaveInstanceState();
			}
		}

		private static void Destroy(Activity activity)
		{
			Stop(activity);
			if (!activity.IsDestroyed)
			{
				activity.PerformDestroy();
			}
			Activities.Remove(activity);
			Dialogs.RemoveAll(d => ActivityOf(d.Context) == activity);
		}

		/// <summary>Finish: marked at once, done on the looper's next turn (the activity below comes back).</summary>
		public static void Finish(Activity activity)
		{
			if (activity.IsFinishing && !Activities.Contains(activity))
			{
				return;
			}
			activity.IsFinishing = true;
			Looper.MainLooper.Post(() => CompleteFinish(activity), 0);
		}

		private static void CompleteFinish(Activity activity)
		{
			if (!Activities.Contains(activity))
			{
				return;
			}
			var wasTop = activity == Top;
			if (activity.LifeState == 3)
			{
				activity.PerformPause();
			}
			var next = wasTop ? Activities.LastOrDefault(a => a != activity && !a.IsFinishing) : null;
			if (next != null && next.LifeState < 2)
			{
				next.PerformStart(true);
			}
			ResultTarget target;
			if (ResultTargets.TryGetValue(activity, out target))
			{
				ResultTargets.Remove(activity);
				if (Activities.Contains(target.Caller))
				{
					DeliverResult(target.Caller, target.RequestCode, target.Fragment);
				}
			}
			if (next != null && next.LifeState < 3)
			{
				next.PerformResume();
			}
			Destroy(activity);
		}

		/// <summary>No activity here sets a result (nothing calls SetResult): the caller hears Canceled.</summary>
		private static void DeliverResult(Activity caller, int requestCode, Support.V4.App.Fragment fragment)
		{
			caller.PerformActivityResult(requestCode, Result.Canceled, null);
			fragment?.OnActivityResult(requestCode, Result.Canceled, null);
		}

		/// <summary>Destroys every activity (the app leaves the screen).</summary>
		public static void FinishAll()
		{
			foreach (var activity in Activities.AsEnumerable().Reverse().ToList())
			{
				activity.IsFinishing = true;
				Destroy(activity);
			}
		}

		public static void SendBroadcast(Intent intent)
		{
			foreach (var receiver in Receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList())
			{
				// Each receiver is given Application as its context here, where Android passes the
				// context the receiver was registered on.
				Looper.MainLooper.Post(() => receiver.OnReceive(Application, intent), 0);
			}
		}

		private static string PermissionsFile => Path.Combine(AppDataFolder, "runtime-permissions.txt");

		/// <summary>The person answers as the host's settings say (HostSettings.GrantPermissionsWhenAsked).</summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			var results = permissions.Select(p =>
			{
				if (!GrantedPermissions.Contains(p) && Settings.GrantPermissionsWhenAsked)
				{
					GrantedPermissions.Add(p);
					DeniedPermissions.Remove(p);
				}
				else if (!GrantedPermissions.Contains(p))
				{
					DeniedPermissions.Add(p);
				}
				return GrantedPermissions.Contains(p) ? Permission.Granted : Permission.Denied;
			}).ToArray();
			File.WriteAllLines(PermissionsFile, GrantedPermissions.Select(p => "granted " + p).Concat(DeniedPermissions.Select(p => "denied " + p)));
			Looper.MainLooper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results), 0);
		}
	}

	/// <summary>A SharedPreferences file in Android's own XML format under app-data/shared_prefs.</summary>
	internal sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
	{
		private readonly string _path;
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		private SharedPreferencesFile(string path)
		{
			_path = path;
			if (!File.Exists(path))
			{
				return;
			}
			foreach (var element in XDocument.Load(path).Root.Elements())
			{
				var name = (string)element.Attribute("name");
				// Every element other than boolean is read as its text. An int, long or float
				// entry, which Android writes with a value attribute and no text, becomes an empty
				// string here.
				_values[name] = element.Name.LocalName == "boolean" ? (object)bool.Parse((string)element.Attribute("value")) : element.Value;
			}
		}

		public static SharedPreferencesFile Open(string name)
		{
			lock (AppRuntime.Preferences)
			{
				SharedPreferencesFile file;
				if (!AppRuntime.Preferences.TryGetValue(name, out file))
				{
					file = new SharedPreferencesFile(Path.Combine(AppRuntime.DataFolder("shared_prefs"), name + ".xml"));
					AppRuntime.Preferences[name] = file;
				}
				return file;
			}
		}

		private T Get<T>(string key, T defValue)
		{
			lock (_values)
			{
				object value;
				// A key stored under another type gives defValue here, where Android's getBoolean
				// or getString throws ClassCastException.
				return _values.TryGetValue(key, out value) && value is T typed ? typed : defValue;
			}
		}

		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

		public string GetString(string key, string defValue) => Get(key, defValue);

		public ISharedPreferencesEditor Edit() => new Editor(this);

		private void Write(Dictionary<string, object> changes)
		{
			lock (_values)
			{
				foreach (var change in changes)
				{
					if (change.Value == null)
					{
						_values.Remove(change.Key);
					}
					else
					{
						_values[change.Key] = change.Value;
					}
				}
				var map = new XElement("map", _values.OrderBy(v => v.Key, StringComparer.Ordinal).Select(v =>
					v.Value is string text
						? new XElement("string", new XAttribute("name", v.Key), text)
						: new XElement("boolean", new XAttribute("name", v.Key), new XAttribute("value", (bool)v.Value ? "true" : "false"))));
				new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(_path);
			}
		}

		private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			private readonly SharedPreferencesFile _file;
			private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

			public Editor(SharedPreferencesFile file)
			{
				_file = file;
			}

			private ISharedPreferencesEditor Put(string key, object value)
			{
				_changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

			public ISharedPreferencesEditor Remove(string key) => Put(key, null);

			public bool Commit()
			{
				_file.Write(_changes);
				// Commit here either gives true or lets the exception from the save escape, where
				// Android returns false when the write fails.
				return true;
			}
		}
	}
}
