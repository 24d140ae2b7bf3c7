using System;
using Android.Views;
using MvvmCross.Platform.Converters;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    /// <summary>
    /// The view is visible only while the device is in range; out-of-range states collapse it.
    /// </summary>
    public class DeviceViewItemStateToVisibilityConverter : MvxValueConverter<DeviceViewItemState, ViewStates>
    {
        protected override ViewStates Convert(DeviceViewItemState value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return value == DeviceViewItemState.InRangeWithoutConfiguration || value == DeviceViewItemState.InRangeWithConfiguration
                ? ViewStates.Visible
                : ViewStates.Gone;
        }
    }
}
