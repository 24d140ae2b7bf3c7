/*
 * Converts a BatteryLevel value into the name of a battery drawable for MvvmCross bindings, so the
 * view picks its icon by resource name rather than by resource id.
 */
using System;
using MvvmCross.Platform.Converters;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    /// <summary>
    /// Maps battery level to a drawable resource name, e.g. ThreeQuarters shows the 60% icon.
    /// </summary>
    public class BatteryLevelToDrawableNameConverter : MvxValueConverter<BatteryLevel, String>
    {
        protected override string Convert(BatteryLevel value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each of the four named levels returns a fixed name. Any other value, such as an
            // undefined integer cast to BatteryLevel, falls through to the low-battery icon below.
            switch (value)
            {
                case BatteryLevel.Full: return "ic_battery_100";
                case BatteryLevel.ThreeQuarters: return "ic_battery_60";
                case BatteryLevel.OneQuarter: return "ic_battery_30";
                case BatteryLevel.Low: return "ic_battery_10";
            }

            // Default
            return "ic_battery_10";
        }
    }
}
