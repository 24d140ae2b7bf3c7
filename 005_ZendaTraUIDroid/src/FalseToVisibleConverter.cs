/*
 * Inverted visibility converter for bindings: false shows the view, and true hides it with Gone,
 * so it also takes no layout space.
 */
using System;
using Android.Views;
using MvvmCross.Platform.Converters;

namespace ZendaTra.UI.Droid
{
    public class FalseToVisibleConverter : MvxValueConverter<bool, ViewStates>
    {
        protected override ViewStates Convert(bool value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
