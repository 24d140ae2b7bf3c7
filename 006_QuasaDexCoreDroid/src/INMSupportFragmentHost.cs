using Android.Support.V4.App;
using MvvmCross.Core.ViewModels;

namespace QuasaDex.Core.Droid
{
	/// <summary>
	/// An activity or fragment that shows view-model requests as support fragments, registered
	/// with the presenter while it is started.
	/// </summary>
	public interface INMSupportFragmentHost
	{
		bool CanShowRequest(MvxViewModelRequest request);

		/// <summary>
		/// True when the host brought back a fragment it already has for the request.
		/// </summary>
		bool ShowCachedFragmentIfAvailable(MvxViewModelRequest request);

		void ShowRequest(MvxViewModelRequest request, Fragment fragment);

		bool CanCloseViewModel(IMvxViewModel viewModel);

		void CloseViewModel(IMvxViewModel viewModel);
	}
}
