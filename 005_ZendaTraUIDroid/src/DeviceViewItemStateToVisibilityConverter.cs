using System;
using Android.Views;
using MvvmCross.Platform.Converters;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    /// <summary>
    /// The view is visible only for Connecting and Connected; all other states collapse it.
    /// </summary>
    public class DeviceViewItemStateToVisibilityConverter : MvxValueConverter<DeviceViewItemState, ViewStates>
    {
        protected override ViewStates Convert(DeviceViewItemState value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return value == DeviceViewItemState.Connecting || value == DeviceViewItemState.Connected
                ? ViewStates.Visible
                : ViewStates.Gone;
        }
    }
}
