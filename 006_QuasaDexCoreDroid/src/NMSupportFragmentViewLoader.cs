/*
 * Builds a fragment for a view model request. It finds the view type mapped to the request's view
 * model, creates it with its parameterless constructor, and stores the serialized request in the
 * fragment's arguments bundle. A missing mapping, or a view that is not a fragment, raises
 * MvxException.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Exceptions;

namespace QuasaDex.Core.Droid
{
	public class NMSupportFragmentViewLoader : INMSupportFragmentViewLoader
	{
		public Fragment LoadFragment(MvxViewModelRequest request)
		{
			// An empty bundle is used when the caller supplies none.
			return LoadFragment(request, new Bundle());
		}

		public Fragment LoadFragment(MvxViewModelRequest request, Bundle argumentsBundle)
		{
			IMvxViewsContainer mvxViewsContainer = Mvx.Resolve<IMvxViewsContainer>();
			Type viewType = mvxViewsContainer.GetViewType(request.ViewModelType);
			if (viewType == null)
			{
				throw new MvxException("View Type not found for " + request.ViewModelType);
			}
			// Activator.CreateInstance needs a public parameterless constructor on the view type
			// and throws if there is none.
			object obj = Activator.CreateInstance(viewType);
			if (obj == null)
			{
				throw new MvxException("View not loaded for " + viewType);
			}
			Fragment fragment = obj as Fragment;
			if (fragment == null)
			{
				throw new MvxException("Loaded View is not a MvxFragment" + viewType);
			}
			// The request is written into the bundle before the bundle becomes the fragment's
			// arguments, so the fragment receives the request with them.
			PutSerializedRequestIntoBundle(request, argumentsBundle);
			fragment.Arguments = argumentsBundle;
			return fragment;
		}

		private void PutSerializedRequestIntoBundle(MvxViewModelRequest request, Bundle bundle)
		{
			IMvxNavigationSerializer mvxNavigationSerializer = Mvx.Resolve<IMvxNavigationSerializer>();
			string value = mvxNavigationSerializer.Serializer.SerializeObject(request);
			bundle.PutString("__mvxViewModelRequest", value);
		}
	}
}
