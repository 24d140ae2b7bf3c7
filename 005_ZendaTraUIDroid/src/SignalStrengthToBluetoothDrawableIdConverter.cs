using System;
using MvvmCross.Platform.Converters;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    /// <summary>
    /// Maps signal strength to a Bluetooth icon. The icon numbers do not follow the strength order,
    /// e.g. Low uses ic_bt_0 and Good uses ic_bt_2.
    /// </summary>
    public class SignalStrengthToBluetoothDrawableIdConverter : MvxValueConverter<SignalStrength, int>
    {
        protected override int Convert(SignalStrength value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch(value)
            {
                case SignalStrength.NoSignal:
                    return Resource.Drawable.ic_bt_1;

                case SignalStrength.Low:
                    return Resource.Drawable.ic_bt_0;

                case SignalStrength.Medium:
                    return Resource.Drawable.ic_bt_3;

                case SignalStrength.Good:
                    return Resource.Drawable.ic_bt_2;

                case SignalStrength.Great:
                    return Resource.Drawable.ic_bt_4;

                default:
                    // Unknown values show the same icon as Great.
                    return Resource.Drawable.ic_bt_4;
            }
        }
    }
}
