using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Core.ViewModels;

namespace QuasaDex.Core.Droid
{
	/// <summary>
	/// Creates the fragment that shows a request, with the request in its arguments.
	/// </summary>
	public interface INMSupportFragmentViewLoader
	{
		Fragment LoadFragment(MvxViewModelRequest request);

		Fragment LoadFragment(MvxViewModelRequest request, Bundle argumentsBundle);
	}
}
