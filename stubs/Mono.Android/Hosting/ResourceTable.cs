// Stand-in for Android's resource system (Xamarin.Android/Android, not to be had here), plain and
// headless: ids come from the app's generated Resource class (found by reflection), values from the
// XML files in the app's Resources/values folder (then values-<language> over them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Hosting
{
	internal sealed class ResourceTable
	{
		private readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
		private readonly Dictionary<int, string[]> _names = new Dictionary<int, string[]>();
		private readonly Dictionary<string, XElement> _values = new Dictionary<string, XElement>();
		/// <summary>
		/// Android's build tools give every @+id a fixed id in R. This stub hands out ids at run
		/// time from this counter for names the Resource class lacks, so each id depends on the
		/// order in which the names are first met.
		/// </summary>
		private int _nextDynamicId = 0x7f7f0000;

		public ResourceTable(Assembly appAssembly, string resourceFolder, string language)
		{
			ResourceFolder = resourceFolder;
			var resourceClass = appAssembly?.GetTypes()
				.Where(t => t.Name == "Resource" && t.GetNestedTypes().Any(n => n.Name == "Id" || n.Name == "Layout"))
				.OrderByDescending(t => t.GetNestedTypes().Sum(n => n.GetFields().Length))
				.FirstOrDefault();
			if (resourceClass != null)
			{
				Register(resourceClass, "");
			}
			Register(typeof(Android.Resource), "android:");
			if (resourceFolder != null)
			{
				LoadValues(Path.Combine(resourceFolder, "values"));
				// Only the default values folder and the one for the language are read, with the
				// language folder overriding entries of the same type and name. Android also
				// chooses by region, density, orientation and other qualifiers.
				LoadValues(Path.Combine(resourceFolder, "values-" + language));
			}
		}

		public string ResourceFolder { get; }

		/// <summary>Xamarin names Resource's nested classes after the R types, a few spelled out.</summary>
		private static string TypeOfNestedClass(string nestedClassName)
		{
			switch (nestedClassName)
			{
				case "Animation": return "anim";
				case "Attribute": return "attr";
				case "Boolean": return "bool";
				case "Dimension": return "dimen";
				default: return nestedClassName.ToLowerInvariant();
			}
		}

		private void Register(Type resourceClass, string package)
		{
			foreach (var nested in resourceClass.GetNestedTypes().Where(n => n.Name != "Styleable"))
			{
				var type = package + TypeOfNestedClass(nested.Name);
				foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
				{
					var name = package.Length == 0 ? field.Name : Regex.Replace(field.Name, "(?<=[a-z0-9])([A-Z])", "_$1").ToLowerInvariant();
					var id = (int)field.GetValue(null);
					_ids[type + "/" + name] = id;
					_names[id] = new[] { type, name };
				}
			}
		}

		private void LoadValues(string folder)
		{
			if (!Directory.Exists(folder))
			{
				return;
			}
			foreach (var file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
			{
				foreach (var element in XDocument.Load(file).Root.Elements())
				{
					var name = (string)element.Attribute("name");
					if (name == null)
					{
						continue;
					}
					var type = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
					type = type == "string-array" || type == "integer-array" ? "array" : type;
					_values[type + "/" + Normalize(name)] = element;
				}
			}
		}

		private static string Normalize(string name) => name.Replace('.', '_');

		/// <summary>The id of a resource, 0 when there is none.</summary>
		public int Id(string type, string name)
		{
			int id;
			return _ids.TryGetValue(type + "/" + Normalize(name), out id) ? id : 0;
		}

		/// <summary>The id of an "@+id/x" that the Resource class lacks: a new one, kept for its name.</summary>
		public int IdOrNew(string type, string name)
		{
			var id = Id(type, name);
			if (id == 0)
			{
				id = _nextDynamicId++;
				_ids[type + "/" + Normalize(name)] = id;
				_names[id] = new[] { type, Normalize(name) };
			}
			return id;
		}

		/// <summary>{type, name} of an id, or null.</summary>
		public string[] NameOf(int id)
		{
			string[] name;
			return _names.TryGetValue(id, out name) ? name : null;
		}

		public string EntryName(int id)
		{
			var name = NameOf(id);
			return name?[1];
		}

		/// <summary>
		/// The id an XML reference names: "@type/name", "@+id/name", "@android:type/name";
		/// 0 for anything else.
		/// </summary>
		public int Reference(string value)
		{
			if (value == null || !value.StartsWith("@", StringComparison.Ordinal) || value.IndexOf('/') < 0)
			{
				return 0;
			}
			var create = value.StartsWith("@+", StringComparison.Ordinal);
			var body = value.Substring(create ? 2 : 1);
			var slash = body.IndexOf('/');
			var type = body.Substring(0, slash);
			var name = body.Substring(slash + 1);
			if (type.StartsWith("android:", StringComparison.Ordinal) || type.StartsWith("*android:", StringComparison.Ordinal))
			{
				type = "android:" + type.Substring(type.IndexOf(':') + 1);
			}
			return create ? IdOrNew(type, name) : Id(type, name) != 0 ? Id(type, name) : type == "id" ? IdOrNew(type, name) : 0;
		}

		private XElement Value(int id)
		{
			var name = NameOf(id);
			XElement element;
			if (name == null || !_values.TryGetValue(name[0] + "/" + name[1], out element))
			{
				throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			}
			return element;
		}

		/// <summary>An attribute or value as text: references to values are followed, others kept.</summary>
		public string Text(string value)
		{
			for (var depth = 0; value != null && value.StartsWith("@", StringComparison.Ordinal) && depth < 10; depth++)
			{
				var id = Reference(value);
				var name = id == 0 ? null : NameOf(id);
				if (name == null || !_values.ContainsKey(name[0] + "/" + name[1]))
				{
					return value;
				}
				value = RawValue(id);
			}
			return value;
		}

		private string RawValue(int id)
		{
			var element = Value(id);
			return element.Name.LocalName == "string" ? Unescape(element) : element.Value.Trim();
		}

		/// <summary>aapt's rules: quotes keep whitespace, otherwise runs collapse; backslash escapes.</summary>
		private static string Unescape(XElement element)
		{
			var raw = string.Concat(element.Nodes().Select(n => n is XElement e ? e.Value : n is XText t ? t.Value : ""));
			var result = new StringBuilder();
			var quoted = false;
			for (var i = 0; i < raw.Length; i++)
			{
				var c = raw[i];
				if (c == '\\' && i + 1 < raw.Length)
				{
					var next = raw[++i];
					if (next == 'u' && i + 4 < raw.Length)
					{
						result.Append((char)int.Parse(raw.Substring(i + 1, 4), NumberStyles.HexNumber));
						i += 4;
					}
					else
					{
						result.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
					}
				}
				else if (c == '"')
				{
					quoted = !quoted;
				}
				else if (!quoted && char.IsWhiteSpace(c))
				{
					if (result.Length > 0 && result[result.Length - 1] != ' ')
					{
						result.Append(' ');
					}
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString().Trim(' ');
		}

		public string GetString(int id) => Text(RawValue(id));

		public int GetColor(int id) => ParseColor(Text(RawValue(id)));

		public float GetDimension(int id) => ParseDimension(Text(RawValue(id)));

		public static int ParseColor(string value)
		{
			var hex = value.TrimStart('#');
			if (hex.Length == 3 || hex.Length == 4)
			{
				hex = string.Concat(hex.Select(c => new string(c, 2)));
			}
			var argb = uint.Parse(hex, NumberStyles.HexNumber);
			return (int)(hex.Length == 6 ? 0xff000000 | argb : argb);
		}

		/// <summary>Pixels at density 1: dp, sp and px count alike.</summary>
		public static float ParseDimension(string value)
		{
			// Android's getDimension scales dp and sp by the display metrics and converts in, mm
			// and pt. Here only the leading number is read, so "1in" gives 1 and "16sp" gives 16.
			var number = Regex.Match(value ?? "", @"^-?[0-9.]+").Value;
			return number.Length == 0 ? 0 : float.Parse(number, CultureInfo.InvariantCulture);
		}

		/// <summary>The XML file of a layout, menu or other file resource.</summary>
		public string FilePath(int id)
		{
			var name = NameOf(id);
			// Only the unqualified folder named after the type is searched, for example
			// layout/main.xml. Android would also choose among qualified folders such as
			// layout-land.
			var path = name == null || ResourceFolder == null ? null : Path.Combine(ResourceFolder, name[0], name[1] + ".xml");
			if (path == null || !File.Exists(path))
			{
				throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + (path == null ? "" : " (" + path + ")"));
			}
			return path;
		}
	}
}
