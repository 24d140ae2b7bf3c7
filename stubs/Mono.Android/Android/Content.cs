// Stand-in for Xamarin.Android's Android.Content and its neighbours (Mono.Android, not to be had here),
// plain and headless: contexts, intents, broadcasts, preferences and files under the app-data folder,
// resources from the app's Resources folder, assets from its assets folder, the package info of its
// manifest, graphics values, and the location, network-URI, settings and Bluetooth members the app uses
// (answers from the host's settings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Hosting;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string LocationService = "location";
		public const string InputMethodService = "input_method";
		public const string LayoutInflaterService = "layout_inflater";
		public const string BluetoothService = "bluetooth";

		protected Context()
		{
		}

		protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public virtual Java.Lang.Object GetSystemService(string name) => AppRuntime.GetSystemService(this, name);

		public virtual void StartActivity(Intent intent) => AppRuntime.StartActivity(this, intent, -1, null);

		public string PackageName => AppRuntime.PackageName;

		public PM.PackageManager PackageManager => new PM.PackageManager();

		public Resources Resources => AppRuntime.ResourcesApi;

		public AssetManager Assets => AppRuntime.Assets;

		public Context ApplicationContext => AppRuntime.Application;

		public string GetString(int resId) => Resources.GetString(resId);

		public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);

		/// <summary>
		/// The return value is always null in this stub. Android returns the last sticky broadcast
		/// that matches the filter, if there is one.
		/// </summary>
		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			AppRuntime.Receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			if (AppRuntime.Receivers.RemoveAll(r => r.Key == receiver) == 0)
			{
				throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
			}
		}

		public Java.IO.File FilesDir => new Java.IO.File(AppRuntime.DataFolder("files"));

		/// <summary>A preferences file under the app-data folder (shared_prefs/name.xml).</summary>
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferencesFile.Open(name);
	}

	/// <summary>Hands system services to its base context, once one is attached.</summary>
	public class ContextWrapper : Context
	{
		private Context _base;

		public ContextWrapper()
		{
		}

		protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Context BaseContext => _base;

		protected virtual void AttachBaseContext(Context @base) => _base = @base;

		internal void Attach(Context @base) => AttachBaseContext(@base);

		public override Java.Lang.Object GetSystemService(string name) => _base != null ? _base.GetSystemService(name) : base.GetSystemService(name);
	}

	public enum FileCreationMode
	{
		Private = 0
	}

	[Flags]
	public enum ActivityFlags
	{
		ClearTask = 0x8000,
		ClearTop = 0x4000000,
		NewTask = 0x10000000,
		SingleTop = 0x20000000,
		NoHistory = 0x40000000
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionSendto = "android.intent.action.SENDTO";

		private Bundle _extras;

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri) : this(action)
		{
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			ComponentType = type;
		}

		/// <summary>The activity class the intent names explicitly (null for an action-only intent).</summary>
		public Type ComponentType { get; private set; }

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		public ActivityFlags Flags { get; set; }

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		/// <summary>The type is not kept: nothing reads it.</summary>
		public Intent SetDataAndType(Android.Net.Uri data, string type)
		{
			Data = data;
			return this;
		}

		private Bundle ExtrasForWriting => _extras ?? (_extras = new Bundle());

		public Intent PutExtra(string name, string value)
		{
			ExtrasForWriting.PutString(name, value);
			return this;
		}

		public Intent PutExtra(string name, int value)
		{
			ExtrasForWriting.PutInt(name, value);
			return this;
		}

		public string GetStringExtra(string name) => _extras?.GetString(name);

		public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);

		public override string ToString() => "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") + (ComponentType != null ? "cmp=" + ComponentType.FullName + " " : "") + "}";
	}

	public class IntentFilter : Java.Lang.Object
	{
		private readonly string _action;

		public IntentFilter(string action)
		{
			_action = action;
		}

		public bool HasAction(string action) => _action == action;
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class ActivityNotFoundException : Android.Util.AndroidRuntimeException
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		/// <summary>The button (-1 positive, -2 negative, -3 neutral) or the index of the list item.</summary>
		public int Which { get; }
	}

	public interface ISharedPreferences : IJavaObject
	{
		bool GetBoolean(string key, bool defValue);

		string GetString(string key, string defValue);

		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor : IJavaObject
	{
		ISharedPreferencesEditor PutBoolean(string key, bool value);

		ISharedPreferencesEditor PutString(string key, string value);

		ISharedPreferencesEditor Remove(string key);

		bool Commit();
	}
}

namespace Android.Content.PM
{
	public enum PackageInfoFlags
	{
	}

	/// <summary>The app's own package, as its manifest (Properties/AndroidManifest.xml) declares it.</summary>
	public class PackageManager : Java.Lang.Object
	{
		internal PackageManager()
		{
		}

		/// <summary>
		/// This stub ignores packageName and always answers with the app's own manifest. With no
		/// manifest file it gives a null VersionName and a VersionCode of 0. Android throws
		/// NameNotFoundException for a package that is not installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var manifest = AppRuntime.ManifestFile != null && File.Exists(AppRuntime.ManifestFile) ? System.Xml.Linq.XDocument.Load(AppRuntime.ManifestFile).Root : null;
			System.Xml.Linq.XNamespace android = XmlAttributeSet.AndroidNamespace;
			return new PackageInfo
			{
				VersionName = (string)manifest?.Attribute(android + "versionName"),
				VersionCode = (int?)manifest?.Attribute(android + "versionCode") ?? 0
			};
		}
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; set; }

		public int VersionCode { get; set; }
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}

	public enum ScreenOrientation
	{
		Portrait = 1
	}
}

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
	}

	public class Resources : Java.Lang.Object
	{
		internal Resources()
		{
		}

		private static ResourceTable Table => AppRuntime.Resources;

		public string GetString(int id) => Table.GetString(id);

		public float GetDimension(int id) => Table.GetDimension(id);

		/// <summary>The id of "name" (or "type/name", "package:type/name") of the given type; 0 if none.</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			var colon = name.IndexOf(':');
			name = colon >= 0 ? name.Substring(colon + 1) : name;
			var slash = name.IndexOf('/');
			return slash >= 0 ? Table.Id(name.Substring(0, slash), name.Substring(slash + 1)) : Table.Id(defType, name);
		}

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string name) : base(name)
			{
			}
		}
	}

	/// <summary>The values a styleable (an int[] of attribute ids) finds in an attribute set, by index.</summary>
	public class TypedArray : Java.Lang.Object
	{
		private readonly string[] _values;

		internal TypedArray(IAttributeSet set, int[] attrs)
		{
			_values = attrs.Select(id =>
			{
				var name = AppRuntime.Resources.NameOf(id);
				return name == null || set == null ? null : set.GetAttributeValue(name[0] == "android:attr" ? XmlAttributeSet.AndroidNamespace : null, name[1]);
			}).ToArray();
		}

		public int IndexCount => _values.Count(v => v != null);

		/// <summary>The styleable index of the at-th attribute that has a value.</summary>
		public int GetIndex(int at) => Enumerable.Range(0, _values.Length).Where(i => _values[i] != null).ElementAt(at);

		public Drawable GetDrawable(int index) => _values[index] == null ? null : ResourceDrawable.Of(AppRuntime.Resources.Reference(_values[index]));

		/// <summary>Hands the array back to Android's pool; the stand-in pools nothing.</summary>
		public void Recycle()
		{
		}
	}

	public class ColorStateList : Java.Lang.Object
	{
		internal ColorStateList()
		{
		}
	}

	/// <summary>Files of the assets folder the host was given.</summary>
	public sealed class AssetManager : Java.Lang.Object
	{
		private readonly string _folder;

		internal AssetManager(string folder)
		{
			_folder = folder;
		}

		/// <summary>
		/// A missing asset throws System.IO.FileNotFoundException here, while Xamarin.Android
		/// surfaces a Java.IO.FileNotFoundException.
		/// </summary>
		public Stream Open(string fileName) => File.OpenRead(System.IO.Path.Combine(_folder ?? "", fileName));
	}
}

namespace Android.Preferences
{
	public class PreferenceManager : Java.Lang.Object
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context) => context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		private readonly int _argb;

		public Color(int argb)
		{
			_argb = argb;
		}

		/// <summary>#RRGGBB or #AARRGGBB.</summary>
		public static Color ParseColor(string colorString) => new Color(ResourceTable.ParseColor(colorString));

		public override string ToString() => "#" + ((uint)_argb).ToString("x8");
	}

	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }
	}

	public class Rect : Java.Lang.Object
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
	}

	/// <summary>A drawable resource, known by its name (there are no pixels here).</summary>
	internal sealed class ResourceDrawable : Drawable
	{
		private ResourceDrawable(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public static ResourceDrawable Of(int id)
		{
			var name = AppRuntime.Resources.NameOf(id);
			if (name == null)
			{
				throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			}
			return new ResourceDrawable(name[1]);
		}

		public override string ToString() => "@" + Name;
	}
}

namespace Android.Locations
{
	/// <summary>Provider states come from the host's settings (HostSettings.LocationEnabled).</summary>
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string ProvidersChangedAction = "android.location.PROVIDERS_CHANGED";

		internal LocationManager()
		{
		}

		/// <summary>
		/// Every provider name gets the same answer in this stub. Android reports each provider on
		/// its own.
		/// </summary>
		public bool IsProviderEnabled(string provider) => AppRuntime.Settings.LocationEnabled;
	}
}

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object
	{
		public static Uri Parse(string uriString) => new StringUri { Value = uriString };

		private sealed class StringUri : Uri
		{
			public string Value;

			public override string ToString() => Value;
		}
	}
}

namespace Android.Provider
{
	public class Settings : Java.Lang.Object
	{
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
	}
}

namespace Android.Bluetooth
{
	/// <summary>
	/// The phone's Bluetooth radio: on or off as the host's settings say (HostSettings.BluetoothEnabled);
	/// its LE scanner and GATT links reach the host's simulated peripherals (Hosting/Radio.cs).
	/// </summary>
	public class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
		public const string ExtraState = "android.bluetooth.adapter.extra.STATE";
		public const int StateOff = 10;
		public const int StateOn = 12;

		private static readonly BluetoothAdapter Instance = new BluetoothAdapter();
		private static readonly LE.BluetoothLeScanner Scanner = new LE.BluetoothLeScanner();

		protected BluetoothAdapter()
		{
		}

		/// <summary>
		/// This is never null here. On a device without Bluetooth, Android gives null.
		/// </summary>
		public static BluetoothAdapter DefaultAdapter => Instance;

		public bool IsEnabled => AppRuntime.Settings.BluetoothEnabled;

		/// <summary>Null while Bluetooth is off.</summary>
		public LE.BluetoothLeScanner BluetoothLeScanner => IsEnabled ? Scanner : null;

		/// <summary>Turns the radio on and broadcasts ActionStateChanged, as the phone does.</summary>
		public bool Enable() => SetEnabled(true);

		/// <summary>
		/// The change happens at once and only the end state is broadcast. Android switches the
		/// radio asynchronously and first broadcasts StateTurningOn (11) or StateTurningOff (13).
		/// </summary>
		internal static bool SetEnabled(bool enabled)
		{
			if (AppRuntime.Settings.BluetoothEnabled != enabled)
			{
				AppRuntime.Settings.BluetoothEnabled = enabled;
				if (!enabled)
				{
					Radio.PowerOff();
				}
				AppRuntime.SendBroadcast(new Content.Intent(ActionStateChanged).PutExtra(ExtraState, enabled ? StateOn : StateOff));
			}
			return true;
		}
	}
}
