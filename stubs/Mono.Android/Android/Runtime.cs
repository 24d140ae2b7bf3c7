// Stand-in for Xamarin.Android's Mono.Android (not to be had here), plain and headless: runtime
// attributes, attribute sets, the framework's Manifest and Resource constants.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0
	}

	public interface IJavaObject
	{
	}

	/// <summary>The Java name of a class; layouts may name a view class by it.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Constructor, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}

namespace Android.Annotation
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class TargetApiAttribute : Attribute
	{
		public int Value { get; set; }
	}
}

namespace Android.Util
{
	/// <summary>The attributes of one element of a layout XML file, by name.</summary>
	public interface IAttributeSet
	{
		/// <summary>The value of the attribute with this namespace URI (null: any) and local name, or null.</summary>
		string GetAttributeValue(string namespaceUri, string name);

		string IdAttribute { get; }
	}

	public class AndroidRuntimeException : Java.Lang.RuntimeException
	{
		public AndroidRuntimeException(string message) : base(message)
		{
		}
	}
}

namespace Android
{
	public sealed class Manifest
	{
		public static class Permission
		{
			public const string Camera = "android.permission.CAMERA";
			public const string RecordAudio = "android.permission.RECORD_AUDIO";
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	/// <summary>The framework's own resource ids; layouts name them as "@android:type/snake_name".</summary>
	public sealed class Resource
	{
		public static class Id
		{
			public const int Home = 16908332;
		}

		public static class Drawable
		{
			public const int IcMenuCloseClearCancel = 17301560;
		}
	}
}

// Namespaces the app's files import and use nothing from.
namespace Android.Hardware.Display
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Android.Media
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Android.Security.Keystore
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Android.Support.V4.Content.Res
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Android.Support.V4.Graphics.Drawable
{
	internal static class NamespacePlaceholder
	{
	}
}
