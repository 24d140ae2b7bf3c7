using System.Collections.Generic;
using System.Linq;
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;

namespace QuasaDex.Core.Droid
{
	/// <summary>
	/// Keeps the view model of each activity whose state was saved, under a key written into that
	/// state's bundle, so activities of different view-model types stopped one after the other each
	/// keep theirs until they are recreated. A newer save of the same view-model type replaces the
	/// older one.
	/// </summary>
	public class NMSingleViewModelCache : IMvxSingleViewModelCache
	{
		private const string BundleCacheKey = "__nmViewModelCacheKey";

		private readonly IDictionary<int, IMvxViewModel> _viewModels = new Dictionary<int, IMvxViewModel>();
		private int _lastKey;

		public void Cache(IMvxViewModel toCache, Bundle bundle)
		{
			if (toCache == null)
			{
				return;
			}
			foreach (var olderKey in _viewModels.Where(p => p.Value.GetType() == toCache.GetType()).Select(p => p.Key).ToList())
			{
				_viewModels.Remove(olderKey);
			}
			_lastKey++;
			_viewModels[_lastKey] = toCache;
			bundle.PutInt(BundleCacheKey, _lastKey);
		}

		/// <summary>
		/// The view model saved with this bundle, or null; it is taken out of the cache.
		/// </summary>
		public IMvxViewModel GetAndClear(Bundle bundle)
		{
			IMvxViewModel viewModel;
			var key = bundle == null ? 0 : bundle.GetInt(BundleCacheKey, 0);
			if (!_viewModels.TryGetValue(key, out viewModel))
			{
				return null;
			}
			_viewModels.Remove(key);
			return viewModel;
		}
	}
}
