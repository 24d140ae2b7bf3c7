// Stand-in for Android's layout and menu inflation (Xamarin.Android/Android, not to be had here),
// plain and headless: XML attribute sets, view classes by Java or .NET name, menus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Hosting
{
	/// <summary>Every attribute of one layout element, by name as written.</summary>
	internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
	{
		public const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

		private readonly List<XAttribute> _attributes;

		public XmlAttributeSet(XElement element)
		{
			_attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
		}

		public string GetAttributeValue(string namespaceUri, string name)
		{
			var match = _attributes.Where(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))
				.OrderBy(a => a.Name.NamespaceName == AndroidNamespace ? 0 : 1)
				.FirstOrDefault();
			return match?.Value;
		}

		public string IdAttribute => GetAttributeValue(AndroidNamespace, "id");

		/// <summary>The value of an attribute in any namespace (android: first), references followed.</summary>
		public string Text(string name) => AppRuntime.Resources.Text(GetAttributeValue(null, name));

		public int Reference(string name) => AppRuntime.Resources.Reference(GetAttributeValue(null, name));

		public static string Text(IAttributeSet attrs, string name) => (attrs as XmlAttributeSet)?.Text(name) ?? AppRuntime.Resources.Text(attrs?.GetAttributeValue(null, name));
	}

	/// <summary>A layout element whose class the stand-in does not have: it shows under its tag name.</summary>
	internal sealed class GenericLayout : ViewGroup
	{
		public GenericLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	internal sealed class SwitchView : CompoundButton
	{
		public SwitchView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	/// <summary>Finds the .NET class for a layout tag: framework short names, Java names or .NET names.</summary>
	internal static class ViewClasses
	{
		private static readonly object Lock = new object();
		private static Dictionary<string, Type> _types = new Dictionary<string, Type>();
		private static int _assemblyCount;
		private static bool _referencesLoaded;

		private static string Key(string name)
		{
			var key = name.ToLowerInvariant().Replace('$', '.');
			if (key.StartsWith("android.view.", StringComparison.Ordinal))
			{
				key = "android.views." + key.Substring(13);
			}
			return key.Replace("android.support.constraint.", "android.support.constraints.");
		}

		private static Type Lookup(string key)
		{
			lock (Lock)
			{
				var assemblies = AppDomain.CurrentDomain.GetAssemblies();
				if (assemblies.Length != _assemblyCount)
				{
					_assemblyCount = assemblies.Length;
					var types = new Dictionary<string, Type>();
					foreach (var type in assemblies.SelectMany(LoadableTypes).Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition))
					{
						types[type.FullName.ToLowerInvariant().Replace('+', '.')] = type;
						var register = type.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false);
						if (register != null)
						{
							types[Key(register.Name.Replace('/', '.'))] = type;
						}
					}
					_types = types;
				}
				Type found;
				return _types.TryGetValue(key, out found) ? found : null;
			}
		}

		private static IEnumerable<Type> LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}

		public static Type Find(string name)
		{
			var keys = name.IndexOf('.') < 0
				? new[] { "android.widget.", "android.views.", "android.webkit." }.Select(p => p + name.ToLowerInvariant()).ToArray()
				: new[] { Key(name) };
			var type = keys.Select(Lookup).FirstOrDefault(t => t != null);
			if (type == null && !_referencesLoaded && AppRuntime.AppAssembly != null)
			{
				_referencesLoaded = true;
				foreach (var reference in AppRuntime.AppAssembly.GetReferencedAssemblies())
				{
					try
					{
						Assembly.Load(reference);
					}
					catch (Exception)
					{
					}
				}
				type = keys.Select(Lookup).FirstOrDefault(t => t != null);
			}
			return type;
		}

		/// <summary>
		/// Constructs the view with (Context, IAttributeSet) as Android does. Framework and support
		/// classes the stand-in lacks become a plain layout shown under their tag name.
		/// </summary>
		public static View Create(Context context, string name, IAttributeSet attrs)
		{
			var shortName = name.Substring(name.LastIndexOf('.') + 1);
			var type = Find(name);
			if (type == null && name.StartsWith("android.support.v7.widget.AppCompat", StringComparison.Ordinal))
			{
				// If the AppCompat class is not loaded, this stub uses the framework widget with
				// the same short name: "AppCompatButton" minus its first 9 characters gives
				// Button. Android would load the AppCompat class itself or fail.
				type = Find(shortName.Substring("AppCompat".Length));
			}
			if (type == null && (shortName == "Switch" || shortName == "SwitchCompat"))
			{
				type = typeof(SwitchView);
			}
			if (type == null)
			{
				if (name.IndexOf('.') >= 0 && !name.StartsWith("android.", StringComparison.Ordinal))
				{
					// Android's LayoutInflater throws an InflateException for a class it cannot
					// load. This stub throws a Java.Lang.RuntimeException instead, and only for
					// dotted names outside the android. packages.
					throw new Java.Lang.RuntimeException("Error inflating class " + name + ": no such view class in the loaded assemblies");
				}
				// Android would fail to inflate a framework or support class it cannot load. This
				// stub builds a GenericLayout instead, so such a tag still inflates.
				type = typeof(GenericLayout);
			}
			var constructor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
			View view;
			try
			{
				view = constructor != null
					? (View)constructor.Invoke(new object[] { context, attrs })
					: (View)Activator.CreateInstance(type, context);
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			if (type == typeof(GenericLayout) || type == typeof(SwitchView))
			{
				view.TagName = shortName;
			}
			return view;
		}
	}

	internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
	{
		public MenuItemImpl(MenuImpl menu, int groupId, int itemId, string title)
		{
			Menu = menu;
			GroupId = groupId;
			ItemId = itemId;
			Title = title;
		}

		public MenuImpl Menu { get; }

		public int GroupId { get; }

		public int ItemId { get; }

		public string Title { get; }

		public bool IsChecked { get; private set; }

		public bool IsVisible { get; set; } = true;

		public bool IsEnabled { get; set; } = true;

		public bool ExclusiveCheck { get; set; }

		public IMenuItem SetChecked(bool isChecked)
		{
			if (isChecked && ExclusiveCheck)
			{
				foreach (var other in Menu.Items.Where(i => i.GroupId == GroupId && i.ExclusiveCheck))
				{
					other.IsChecked = false;
				}
			}
			IsChecked = isChecked;
			return this;
		}

		public override string ToString() => Title;
	}

	internal sealed class MenuImpl : Java.Lang.Object, IMenu
	{
		public readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();

		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

		public IMenuItem GetItem(int index) => Items[index];

		public int Size() => Items.Count;

		/// <summary>Adds the items of a menu XML file; items of groups are added in place.</summary>
		public void Inflate(XElement element, int groupId, bool exclusive)
		{
			foreach (var child in element.Elements())
			{
				var attrs = new XmlAttributeSet(child);
				if (child.Name.LocalName == "group")
				{
					Inflate(child, attrs.Reference("id"), attrs.Text("checkableBehavior") == "single");
				}
				else if (child.Name.LocalName == "item")
				{
					var item = new MenuItemImpl(this, groupId, attrs.Reference("id"), attrs.Text("title"));
					Items.Add(item);
					item.ExclusiveCheck = exclusive;
					item.SetChecked(attrs.Text("checked") == "true");
					item.IsVisible = attrs.Text("visible") != "false";
					item.IsEnabled = attrs.Text("enabled") != "false";
				}
			}
		}
	}
}
