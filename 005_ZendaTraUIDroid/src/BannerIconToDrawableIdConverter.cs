/*
 * Maps a BannerIcon to a drawable resource id for data binding: Location shows the warning image,
 * while Bluetooth and every other value show the info icon.
 */
using System;
using System.Globalization;
using Android.Media;
using MvvmCross.Platform.Converters;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class BannerIconToDrawableIdConverter : MvxValueConverter<BannerIcon, int>
    {
        protected override int Convert(BannerIcon value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any icon value other than Location, new ones included, falls back to the info
            // drawable.
            switch (value)
            {
                // Bluetooth is listed on its own even though it returns the same drawable as the
                // default branch.
                case BannerIcon.Bluetooth:
                    return Resource.Drawable.ic_action_info;
                case BannerIcon.Location:
                    return Resource.Drawable.img_warning;
                default:
                    return Resource.Drawable.ic_action_info;
            }
        }
    }
}
