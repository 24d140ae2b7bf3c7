/*
 * Gives MvvmCross AppCompat activities a ViewModel property typed to TViewModel, so subclasses
 * read and write their view model without casting.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Display;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Views;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.WeakSubscription;
using Fragment = Android.Support.V4.App.Fragment;

namespace QuasaDex.Core.Droid
{
    public abstract class NMMvxAppCompatActivity<TViewModel> : MvxAppCompatActivity, IMvxAndroidView<TViewModel> where TViewModel : class, MvvmCross.Core.ViewModels.IMvxViewModel
    {
        /// <summary>
        /// Used by the Xamarin runtime when it wraps an existing Java activity instance.
        /// </summary>
        protected NMMvxAppCompatActivity(IntPtr ptr, JniHandleOwnership ownership) : base(ptr, ownership)
        {
        }

        protected NMMvxAppCompatActivity() : base()
        {
        }

        public new TViewModel ViewModel
        {
            // Casts the untyped base view model; null stays null, and a view model of another type
            // throws InvalidCastException.
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
