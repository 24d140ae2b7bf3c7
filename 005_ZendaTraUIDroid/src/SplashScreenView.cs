/*
 * Launcher activity that shows the splash layout while MvvmCross starts; because of NoHistory it
 * is dropped from the back stack once left.
 */
using Android.App;
using Android.Content.PM;
using MvvmCross.Droid.Views;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
	[Activity(
		Theme = "@style/Theme.ZendaTra.Splash",
		MainLauncher = true,
		NoHistory = true,
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class SplashScreenView : MvxSplashScreenActivity
	{
		public SplashScreenView() : base(Resource.Layout.ViewSplashScreenView) { }
	}
}
