// Stand-in for Xamarin.Android's Java bindings (Mono.Android, not to be had here): plain, headless
// .NET classes for the Java.Lang, Java.Lang.Reflect, Java.Util and Java.IO members the app uses.
using System;
using Android.Runtime;

namespace Java.Lang
{
	/// <summary>Base of every Android peer class. There is no Java side.</summary>
	public class Object : IJavaObject, IDisposable
	{
		public Object()
		{
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
		}

		public Class Class => new Class();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public interface ICharSequence
	{
	}

	public sealed class String : Object, ICharSequence
	{
		private readonly string _value;

		public String(string value)
		{
			_value = value ?? "";
		}

		public override string ToString() => _value;

		public override bool Equals(object obj) => obj is String other && other._value == _value;

		public override int GetHashCode() => _value.GetHashCode();
	}

	public sealed class Float : Object
	{
		private readonly float _value;

		public Float(float value)
		{
			_value = value;
		}

		public float FloatValue() => _value;

		public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	public class ClassLoader : Object
	{
	}

	/// <summary>A class seen from Java reflection. The stand-in's classes declare no Java fields.</summary>
	public sealed class Class : Object
	{
		internal Class()
		{
		}

		public Reflect.Field GetDeclaredField(string name)
		{
			throw new NoSuchFieldException(name);
		}

		public Reflect.Field[] GetDeclaredFields() => new Reflect.Field[0];
	}

	public class Throwable : System.Exception
	{
		public Throwable(string message) : base(message)
		{
		}
	}

	public class Exception : Throwable
	{
		public Exception(string message) : base(message)
		{
		}
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message)
		{
		}
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string message) : base(message)
		{
		}
	}

	public class ReflectiveOperationException : Exception
	{
		public ReflectiveOperationException(string message) : base(message)
		{
		}
	}

	public class IllegalAccessException : ReflectiveOperationException
	{
		public IllegalAccessException(string message) : base(message)
		{
		}
	}

	public class NoSuchFieldException : ReflectiveOperationException
	{
		public NoSuchFieldException(string message) : base(message)
		{
		}
	}
}

namespace Java.Lang.Reflect
{
	/// <summary>None is made here: Class finds no fields.</summary>
	public sealed class Field : Java.Lang.Object
	{
		private Field()
		{
		}

		public string Name { get; }

		public bool Accessible { get; set; }

		public Java.Lang.Object Get(Java.Lang.Object obj)
		{
			throw new IllegalAccessException(Name);
		}

		public void Set(Java.Lang.Object obj, Java.Lang.Object value)
		{
			throw new IllegalAccessException(Name);
		}
	}
}

namespace Java.Util
{
	/// <summary>A locale; the default one is the host's setting (HostSettings.Language/Country).</summary>
	public sealed class Locale : Java.Lang.Object
	{
		private Locale(string language, string country = "")
		{
			Language = language ?? "";
			Country = country ?? "";
		}

		public static Locale English { get; } = new Locale("en");

		public static Locale German { get; } = new Locale("de");

		public static Locale Default => new Locale(Android.Hosting.AppRuntime.Settings.Language, Android.Hosting.AppRuntime.Settings.Country);

		public string Language { get; }

		public string Country { get; }

		public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
	}
}

namespace Java.IO
{
	/// <summary>A path in the app-data folder (Context.FilesDir).</summary>
	public sealed class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }

		public override string ToString() => AbsolutePath;
	}
}

// Namespaces the app's files import and use nothing from.
namespace Java.Interop
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Java.Security
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Javax.Crypto.Spec
{
	internal static class NamespacePlaceholder
	{
	}
}
