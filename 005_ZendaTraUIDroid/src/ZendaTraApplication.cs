/*
 * Application class registered through [Application]; it adds only the JNI handle constructor,
 * which it passes to NMApplication.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using QuasaDex.Core.Droid;
using QuasaDex.LazyLoading.Core;

namespace ZendaTra.UI.Droid
{
	[Application]
	public class ZendaTraApplication : NMApplication
	{
		public ZendaTraApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}
