/*
 * Binding converter that negates a bool in the forward direction, turning true into false and
 * false into true.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace ZendaTra.Core
{
    public class BoolInverterConverter : MvxValueConverter<bool, bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
