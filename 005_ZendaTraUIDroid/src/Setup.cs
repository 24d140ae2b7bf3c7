/*
 * MvvmCross setup for the Android app. It creates the core App, registers platform services in the
 * IoC container, supplies a custom views container and a trace implementation, and adds named
 * custom bindings for TextView and ImageView.
 */
using Android.Content;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Platform;
using QuasaDex.Core.Droid;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
	public class Setup : NMAndroidSetup
	{
		public Setup(Context applicationContext) : base(applicationContext) { }

		protected override IMvxApplication CreateApp()
		{
			return new Core.App();
		}

		protected override void InitializePlatformServices()
		{
			base.InitializePlatformServices();

			// RegisterType builds a new instance on every resolve. The
			// LazyConstructAndRegisterSingleton calls below build one instance on first resolve
			// and reuse it after that.
			MvvmCross.Platform.Mvx.RegisterType<IConfigurationService, ConfigurationService>();

			MvvmCross.Platform.Mvx.RegisterType<INMDeviceCultureInfoService, NMDeviceCultureInfoService>();

			MvvmCross.Platform.Mvx.LazyConstructAndRegisterSingleton<IBleLocationSettingsService, BleLocationSettingsService>();

			MvvmCross.Platform.Mvx.LazyConstructAndRegisterSingleton<ICleanUpSecurePreferencesService, CleanUpSecurePreferencesService>();

			MvvmCross.Platform.Mvx.LazyConstructAndRegisterSingleton<ISasTokenService, Shared.SasTokenService>();
		}

		protected override MvvmCross.Droid.Views.IMvxAndroidViewsContainer CreateViewsContainer(Context applicationContext)
		{
			return new BRIRORENAndroidViewContainer(applicationContext);
		}

		protected override IMvxTrace CreateDebugTrace()
		{
			return new NoLogOutputTrace();
		}

		protected override void FillTargetFactories(MvvmCross.Binding.Bindings.Target.Construction.IMvxTargetBindingFactoryRegistry registry)
		{
			base.FillTargetFactories(registry);

			// The string is the binding target name that layouts use on a TextView. Each binding
			// is built with the TextView it targets.
			registry.RegisterFactory(new MvvmCross.Binding.Bindings.Target.Construction.MvxCustomBindingFactory<Android.Widget.TextView>("PairedDeviceGasLevelStyle", (textView) => new PairedDeviceGasLevelStyleBinding(textView)));
			registry.RegisterFactory(new MvvmCross.Binding.Bindings.Target.Construction.MvxCustomBindingFactory<Android.Widget.TextView>("PairedDeviceGasMassStyle", (textView) => new PairedDeviceGasMassStyleBinding(textView)));
			registry.RegisterFactory(new MvvmCross.Binding.Bindings.Target.Construction.MvxCustomBindingFactory<Android.Widget.TextView>("PairedDeviceDetailValueStyle", (textView) => new PairedDeviceDetailValueStyleBinding(textView)));
			// SrcCompat is the binding target name for ImageView, handled by
			// ImageViewVectorDrawableBinding.
			registry.RegisterFactory(new MvvmCross.Binding.Bindings.Target.Construction.MvxCustomBindingFactory<Android.Widget.ImageView>("SrcCompat", (imageView) => new ImageViewVectorDrawableBinding(imageView)));
		}
	}
}
