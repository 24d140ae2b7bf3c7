using MvvmCross.Droid.Views;

namespace QuasaDex.Core.Droid
{
	/// <summary>
	/// Presenter that offers requests to the registered fragment hosts before starting activities.
	/// </summary>
	public interface INMSupportFragmentHostsSupportingPresenter : IMvxAndroidViewPresenter
	{
		void RegisterHost(INMSupportFragmentHost host);

		void UnregisterHost(INMSupportFragmentHost host);
	}
}
