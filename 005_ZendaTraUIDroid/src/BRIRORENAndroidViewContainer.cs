/*
 * Changes how MvvmCross builds Android navigation intents. A request for RootViewModel gets its
 * intent flags replaced with ClearTop, and every other request is left as it is.
 */
using Android.Content;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
	public class BRIRORENAndroidViewContainer : MvxAndroidViewsContainer
	{
		public BRIRORENAndroidViewContainer(Context context) : base(context)
		{
		}

        protected override void AdjustIntentForPresentation(Intent intent, MvxViewModelRequest request)
        {
            if (request.ViewModelType == typeof(RootViewModel))
            {
                // SetFlags overwrites any flags already on the intent rather than adding ClearTop
                // to them.
                intent.SetFlags(ActivityFlags.ClearTop);
            }
        }
    }
}
