/*
 * Hosts the device configuration flow. Navigation passes an Input to Init, which stores the device
 * id, name and edit flag. Start then opens ConfigureDeviceViewModel with those same values.
 * CloseCommand shows a localized confirmation dialog and closes the host only when the user
 * confirms.
 */
using System;
using QuasaDex.Core.Core;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Alerts;
using QuasaDex.Resources.Core;
using MvvmCross.Core.ViewModels;

namespace ZendaTra.Core
{
	public class ConfigureDeviceHostViewModel : NMViewModel
	{
		private readonly INMAlertService _alertService;

		private Guid _deviceId;
		private string _deviceName;
		private bool _isEditMode;

		public ConfigureDeviceHostViewModel(INMAlertService alertService)
		{
			_alertService = alertService;
		}

		/// <summary>
		/// Must run before Start, because Start forwards these fields. If it is skipped, the child
		/// receives Guid.Empty, a null name and false.
		/// </summary>
		public void Init(Input input)
		{
			_deviceId = input.DeviceId;
			_deviceName = input.DeviceName;
			_isEditMode = input.IsEditMode;
		}

		public override void Start()
		{
			base.Start();

			ShowViewModel<ConfigureDeviceViewModel>(new ConfigureDeviceViewModel.Input(_deviceId, _deviceName, _isEditMode));
		}

		public string QuitConfigurationDialogTitle => NMResources.GetString("QuitConfigurationDialogTitle");

		public string QuitConfigurationDialogMessage => NMResources.GetString("QuitConfigurationDialogMessage");

		public string QuitConfigurationDialogCancelButtonTitle => NMResources.GetString("CommonCancel");

		public string QuitConfigurationDialogQuitButtonTitle => NMResources.GetString("CommonQuit");

		/// <summary>
		/// Each read of this property builds a new command. Cancelling, or any result other than
		/// Confirmed, leaves the view model open.
		/// </summary>
		public IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(async () =>
		{
			var response = await _alertService.ShowConfirmationAlertAsync(QuitConfigurationDialogTitle,
																		  QuitConfigurationDialogMessage,
																		  QuitConfigurationDialogQuitButtonTitle,
																		  QuitConfigurationDialogCancelButtonTitle);

			if (response == NMConfirmationAlertResult.Confirmed)
			{
				Close(this);
			}
		});

		public class Input
		{
			public Input()
			{
			}

			/// <summary>
			/// isEditMode defaults to false, so leaving it out opens the flow in non-edit mode.
			/// </summary>
			public Input(Guid deviceId, string deviceName, bool isEditMode = false)
			{
				DeviceId = deviceId;
				DeviceName = deviceName;
				IsEditMode = isEditMode;
			}

			public Guid DeviceId { get; private set; }
			public string DeviceName { get; private set; }
			public bool IsEditMode { get; private set; }
		}
	}
}
