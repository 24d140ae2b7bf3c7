using System;
using Android.App;
using Android.Runtime;

namespace QuasaDex.Core.Droid
{
	/// <summary>
	/// Base application class of apps on QuasaDex; MvvmCross is set up by the splash screen, not
	/// here.
	/// </summary>
	public class NMApplication : Application
	{
		public NMApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
		{
		}
	}
}
