/*
 * Fragment for editing a device configuration. A sectioned recycler view shows the settings, and a
 * toolbar save action runs the view model's save command. Three picker dialogs, opened by adapter
 * events, edit the custom cylinder's weight, level and gas type, and each selection is written
 * back to ViewModel.CustomCylinderViewItem. Bindings forward the view model's saving flag to the
 * host's loading overlay. A property listener scrolls the list to its end when a custom cylinder
 * gets selected.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using IMenuItem = Android.Views.IMenuItem;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class ConfigureDeviceView : ConfigureDeviceBaseFragment<ConfigureDeviceViewModel>
    {
        private const string TagWeightPicker = "tag_weight_picker";
        private const string TagLevelPicker = "tag_level_picker";
        private const string TagGasTypePicker = "tag_gas_type_picker";

        private MvxRecyclerView _recyclerView;
        private DeviceConfigurationSectionedRecyclerViewAdapter _adapter;

        private bool _isSavingConfigurationInProgress;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call creates the toolbar title binding. The view it returns is discarded in
            // favour of the layout inflated below.
            base.OnCreateView(inflater, container, savedInstanceState);

            CreateLoadingIndicatorViewBindings();

            // OnCreateOptionsMenu is only called when this is set, and that method is what adds
            // the save action.
            HasOptionsMenu = true;

            // BindingInflate applies the bindings declared in the layout XML against this
            // fragment's view model.
            var rootView = this.BindingInflate(Resource.Layout.configure_device_view, container, false);

            _recyclerView = rootView.FindViewById<MvxRecyclerView>(Resource.Id.configure_device_recycler_view);

            return rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // This is done after the view exists because the adapter is attached to the
            // _recyclerView found in OnCreateView.
            InitializeRecyclerView();
        }

        protected override int ToolbarResourceId => Resource.Id.configure_device_toolbar;
        protected override int UpButtonDrawableId => Android.Resource.Drawable.IcMenuCloseClearCancel;

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.save_device_configuration_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.save_device_configuration)
            {
                // The menu event is reported as handled at once, without waiting for the command
                // to finish.
                ViewModel.SaveConfigurationCommand.Execute();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }



        public bool IsSavingConfigurationInProgress
        {
            get => _isSavingConfigurationInProgress;
            set
            {
                _isSavingConfigurationInProgress = value;
                // Each set, including the binding's initial value, shows or hides the host
                // overlay.
                UpdateLoadingIndicator();
            }
        }

        private void UpdateLoadingIndicator()
        {
            // If the host does not provide an overlay, changes to the flag are stored but nothing
            // is shown.
            var loadingIndicatorProvider = (this.Activity as ILoadingIndicatorProvidingActivity);
            if (loadingIndicatorProvider != null)
            {
                if (_isSavingConfigurationInProgress)
                {
                    loadingIndicatorProvider.ShowLoadingIndicator(ViewModel.ConfigureDeviceLoadingTitle, ViewModel.ConfigureDeviceLoadingMessage);
                }
                else
                {
                    loadingIndicatorProvider.HideLoadingIndicator();
                }
            }
        }

        private void InitializeRecyclerView()
        {
            // The registration makes this fragment's binding context current while the adapter is
            // constructed, so the adapter can pick it up. Disposing the registration at the end of
            // the block removes it again.
            using (var bindingContextRegistration = new MvxBindingContextStackRegistration<IMvxAndroidBindingContext>(BindingContext as IMvxAndroidBindingContext))
            {
                _adapter = new DeviceConfigurationSectionedRecyclerViewAdapter();

                // The adapter raises these events, and each handler opens one picker dialog.
                _adapter.OpenWeightPicker += OpenWeightPicker;
                _adapter.OpenLevelPicker += OpenLevelPicker;
                _adapter.OpenGasTypePicker += OpenGasTypePicker;

                _recyclerView.Adapter = _adapter;
            }
        }

        private void OpenWeightPicker(object sender, System.EventArgs e)
        {
            var viewItem = ViewModel.CustomCylinderViewItem;

            // A weight that is empty or not a number starts the picker at its maximum. For
            // example, "" opens at MaxWeightValue, while "30" opens at 30.
            if(!float.TryParse(viewItem.WeightInKg, out float selectedValue))
            {
                selectedValue = viewItem.MaxWeightValue;
            }

            var dialog = WeightPicker.NewInstance(viewItem.MinWeightValue, viewItem.MaxWeightValue, selectedValue);
            dialog.OnValueSelected += OnWeightValueSelected;

            // The tag names this dialog within the child fragment manager.
            dialog.Show(ChildFragmentManager, TagWeightPicker);
        }

        private void OnWeightValueSelected(object sender, WeightPicker.PickerEventArgs e)
        {
            // The value is written back as text in the current culture's format, which is the same
            // culture that TryParse reads in OpenWeightPicker.
            ViewModel.CustomCylinderViewItem.WeightInKg = e.SelectedValue.ToString();
        }

        private void OpenLevelPicker(object sender, System.EventArgs e)
        {
            var viewItem = ViewModel.CustomCylinderViewItem;

            // The picker receives the list of allowed levels together with the current one.
            var dialog = LevelPicker.NewInstance(viewItem.LevelValues, viewItem.Level);
            dialog.OnValueSelected += OnLevelValueSelected;

            dialog.Show(ChildFragmentManager, TagLevelPicker);
        }

        private void OnLevelValueSelected(object sender, LevelPicker.PickerEventArgs e)
        {
            ViewModel.CustomCylinderViewItem.Level = e.SelectedValue;
        }

        private void OpenGasTypePicker(object sender, System.EventArgs e)
        {
            var viewItem = ViewModel.CustomCylinderViewItem;

            // The picker receives the list of allowed gas types together with the current one.
            var dialog = GasTypePicker.NewInstance(viewItem.GasTypeValues, viewItem.GasTypeValue);
            dialog.OnValueSelected += OnGasTypeValueSelected;

            dialog.Show(ChildFragmentManager, TagGasTypePicker);
        }

        private void OnGasTypeValueSelected(object sender, GasTypePicker.PickerEventArgs e)
        {
            ViewModel.CustomCylinderViewItem.GasTypeValue = e.SelectedValue;
        }

        private void CreateLoadingIndicatorViewBindings()
        {
            var bindingSet = this.CreateBindingSet<ConfigureDeviceView, ConfigureDeviceViewModel>();

            bindingSet.Bind(this)
                .For(v => v.IsSavingConfigurationInProgress)
                .To(vm => vm.IsSavingConfigurationInProgress);

            bindingSet.Apply();

            // Custom listener because the adapter must be notified at the exact time of the value change.
            new MvxPropertyChangedListener(ViewModel)
                .Listen(() => ViewModel.IsCustomCylinderSelected, ScrollToBottom);
        }

        private void ScrollToBottom()
        {
            // The 100 ms delay lets the list change before the scroll happens. The flag is read
            // again when the delay ends, so deselecting within that time cancels the scroll.
            _recyclerView.PostDelayed(() =>
            {
                // The device is not registered yet, so it won't be shown in the adapter. Therefore the check for IsCustomCylinderSelected is necessary.
                if (ViewModel.IsCustomCylinderSelected)
                {
                    // Scrolls to the last item; for example, with 12 items it scrolls to position
                    // 11.
                    _recyclerView.ScrollToPosition(_adapter.ItemCount - 1);
                }
            }, 100);
        }
    }
}
